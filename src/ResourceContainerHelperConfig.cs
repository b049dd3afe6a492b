using System.Collections.Generic;

public class ResourceContainerHelperConfig
{
	public List<TagEnum> resources;
    /// <summary>
    /// Reads the tag list under the config's list child into resources.
    /// </summary>
    public ResourceContainerHelperConfig(BXmlNode config)
	{
		resources = Util.BXml2StatList(config.FindChild("list"));
	}
}
