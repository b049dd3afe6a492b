/// <summary>
/// An image of the game world: a static image (frame collectionId of sprite collection), a static
/// prefab, or an animation.
/// </summary>
public class ImageConfig
{
	public string id;

	public TagEnum type;

	public string collection;

	public string collectionId;

	public static ImageConfig Get(string imageId)
	{
		ImageConfig imageConfig;
		Main.gameConfig.images.TryGetValue(imageId, out imageConfig);
		return imageConfig;
	}

	public static ImageConfig GetByXml(BXmlNode node)
	{
		ImageConfig imageConfig = new ImageConfig();
		imageConfig.id = Util.BXmlString(node, "id", string.Empty);
		imageConfig.type = Util.BXmlTagEnum(node, "type", TagEnum.static_image);
		imageConfig.collection = Util.BXmlString(node, "collection", string.Empty);
		imageConfig.collectionId = Util.BXmlString(node, "collectionId", string.Empty);
		return imageConfig;
	}
}
