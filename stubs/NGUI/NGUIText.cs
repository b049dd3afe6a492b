// Stand-in for the NGUI plug-in: NGUIText, the text settings shared by labels.
public static class NGUIText
{
	public enum Alignment
	{
		Automatic,
		Left,
		Center,
		Right,
		Justified,
	}
}
