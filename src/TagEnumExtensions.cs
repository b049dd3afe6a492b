/// <summary>
/// Resource names for a tag, as UIMarkup gives them; lets callers write key.GetResourceXmlId().
/// </summary>
public static class TagEnumExtensions
{
	public static string GetResourceXmlId(this Core.Enums.TagEnum key)
	{
		return UIMarkup.GetResourceXmlId(key);
	}

	public static string GetResourceTextName(this Core.Enums.TagEnum key)
	{
		return UIMarkup.GetResourceTextName(key);
	}
}
