/// <summary>
/// Reads a tag override with no default and a minimum level that defaults to 0.
/// </summary>
public class NextHelperConfig
{
	public TagEnum tagOverride;

	public int minLevel;

	public NextHelperConfig(BXmlNode config)
	{
		this.tagOverride = config.BXmlTagEnumNoEdit("tagOverride");
		this.minLevel = config.BXmlInt("minLevel", 0);
	}
}
