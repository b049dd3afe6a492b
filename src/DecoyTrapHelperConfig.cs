using UnityEngine;

/// <summary>
/// Configurable settings for a decoy trap.
/// </summary>
public class DecoyTrapHelperConfig
{
	public AoeManager.PossibleTargets	possibleTargets;

	public DecoyTrapHelperConfig(BXmlNode config)
	{
		// When the attribute is absent the trap targets PlayerGround.
		possibleTargets = Util.BXmlEnum<AoeManager.PossibleTargets>(config, "possibleTargets", AoeManager.PossibleTargets.PlayerGround);
	}
}
