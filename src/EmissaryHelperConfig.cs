/*
 * Turns each reward child of an XML node into a DeltaConfig that keeps the reward's type, amount
 * and name, in document order.
 */
using System.Collections.Generic;
using UnityEngine;

public class EmissaryHelperConfig
{
	public EmissaryHelperConfig(BXmlNode config)
	{
		this.rewards = new List<DeltaConfig>();
		foreach (BXmlNode node in config.FindChildren("reward"))
		{
			DeltaConfig deltaConfig = DeltaConfig.Get(Util.BXmlTagEnumNoEdit(node, "type"), Util.BXmlInt(node, "amount", 0));
			deltaConfig.name = Util.BXmlString(node, "name", string.Empty);
			this.rewards.Add(deltaConfig);
		}
	}

	/// <summary>
	/// Returns true when any parsed reward has the supplydrop tag, and false when the list is
	/// empty.
	/// </summary>
	public bool HasSupplyDropReward()
	{
		return this.rewards.Exists((DeltaConfig delta) => delta.tag == TagEnum.supplydrop);
	}

	public List<DeltaConfig> rewards;

	public string boxBaseSprite;

	public string boxTopOpen;

	public string boxTopClosed;

	public string boxTitleId;

	public string supplyDropSprite;

	public string supplyDropGuitarPick;
}
