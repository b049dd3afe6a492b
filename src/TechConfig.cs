using System.Collections.Generic;

/// <summary>
/// A library tech: researched for its cost in time seconds, it gives xp and its non-persistent
/// deltas. Requirements map "LEVEL" to the library level needed, or a tech id to "1".
/// </summary>
public class TechConfig
{
	public string id;

	public string name;

	public double time;

	public int xp;

	public List<DeltaConfig> costDeltas;

	public List<DeltaConfig> nonPersistentDeltas;

	public Dictionary<string, string> requirements;

	private LocID displayNameID;

	private LocID flavorTextID;

	private LocID descriptionID;

	public static TechConfig Get(string id)
	{
		return Main.gameConfig.techs[id];
	}

	public static TechConfig TryGet(string id)
	{
		TechConfig techConfig;
		Main.gameConfig.techs.TryGetValue(id, out techConfig);
		return techConfig;
	}

	/// <summary>
	/// The icon name of the tech.
	/// </summary>
	public string GetName()
	{
		return name;
	}

	public string GetDisplayName()
	{
		return LocMgr.instance.Get(displayNameID);
	}

	public string GetFlavorText()
	{
		return LocMgr.instance.Get(flavorTextID);
	}

	/// <summary>
	/// The description, with {0} filled by the amount of its first delta.
	/// </summary>
	public string GetFormattedDescriptionText()
	{
		string text = LocMgr.instance.Get(descriptionID);
		if (nonPersistentDeltas.Count > 0)
		{
			text = string.Format(text, nonPersistentDeltas[0].GetAmount());
		}
		return text;
	}

	public double GetTime()
	{
		return time;
	}

	public int GetXP()
	{
		return xp;
	}

	/// <summary>
	/// The resource and amount of the (first) cost.
	/// </summary>
	public KeyValuePair<TagEnum, int> GetCostWithBonus()
	{
		if (costDeltas.Count == 0)
		{
			return new KeyValuePair<TagEnum, int>(TagEnum.GOLD, 0);
		}
		return new KeyValuePair<TagEnum, int>(costDeltas[0].tag, costDeltas[0].GetAmount());
	}

	/// <summary>
	/// The resource of the cost and how much of its original amount is taken off, in percent.
	/// </summary>
	public KeyValuePair<TagEnum, float> GetDiscount()
	{
		if (costDeltas.Count == 0)
		{
			return new KeyValuePair<TagEnum, float>(TagEnum.GOLD, 0f);
		}
		return new KeyValuePair<TagEnum, float>(costDeltas[0].tag, costDeltas[0].GetAmountPercentDiscount());
	}

	public static TechConfig GetByXml(BXmlNode node)
	{
		TechConfig techConfig = new TechConfig();
		techConfig.id = Util.BXmlString(node, "id", string.Empty);
		techConfig.name = Util.BXmlString(node, "name", techConfig.id);
		techConfig.time = Util.BXmlDouble(node, "time", 0.0);
		techConfig.xp = Util.BXmlInt(node, "xp", 0);
		techConfig.displayNameID = Util.BXmlLocID(node, "displayName", "displayNameID");
		techConfig.flavorTextID = Util.BXmlLocID(node, "flavorText", "flavorTextID");
		techConfig.descriptionID = Util.BXmlLocID(node, "description", "descriptionID");
		techConfig.costDeltas = DeltaConfig.GetManyByXml(node.FindChild("costDeltas").FindChildren("delta"));
		techConfig.nonPersistentDeltas = DeltaConfig.GetManyByXml(node.FindChild("nonPersistentDeltas").FindChildren("delta"));
		techConfig.requirements = new Dictionary<string, string>();
		foreach (BXmlNode child in node.FindChildren("requirement"))
		{
			techConfig.requirements[Util.BXmlString(child, "name", string.Empty)] = Util.BXmlString(child, "value", "1");
		}
		return techConfig;
	}
}
