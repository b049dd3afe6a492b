namespace ModifierIO
{
	/// <summary>
	/// One game system's part of the modifier export: its modifiers of a category as XML lines.
	/// </summary>
	public interface IModifierModule
	{
		string Online_GetStringXML(Modifiers.EModCategory category);
	}
}
