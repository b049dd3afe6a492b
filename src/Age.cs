/// <summary>
/// Ages are numbered from 1; their names are the "age_N" texts.
/// </summary>
public static class Age
{
	public static string GetAgeName(int age)
	{
		return Main.GetInstance().miscMessagesMgr.GetWithLoc("age_" + age);
	}
}
