/*
 * A pick is built by InstantiateGuitarPick from the prefab GetPrefab chooses for its icon, then
 * bound by AttachToEntity to an entity whose overlay holds it. A click then runs OnPickClick,
 * which logs the icon and passes the tap to game input as a tap on that entity. The background,
 * sprite and label setters each skip a reference the prefab left unassigned.
 */
using UnityEngine;

/// <summary>
/// A pick shown over an entity. Tapping it counts as tapping the entity it is attached to; the
/// enabled/disabled backgrounds tell whether the collection can happen now.
/// </summary>
public class GuitarPickController : MonoBehaviour
{
	/// <summary>
	/// Also used to build the object's name and the event-history key for clicks.
	/// </summary>
	public GuitarPick.Icon icon;

	/// <summary>
	/// Either background may be unassigned; SetBackground checks each one.
	/// </summary>
	public GameObject enabledBackground;
	public GameObject disabledBackground;
	public UISprite iconSprite;
	public UISprite generalSprite;
	public UISprite leagueSprite;
	public UILabel shieldLabel;

	/// <summary>
	/// Null until AttachToEntity runs, and clicks before that are ignored.
	/// </summary>
	private EntityController m_ec;

	/// <summary>
	/// Builds a new pick from the prefab of that icon. The object keeps "GuitarPick" in its name,
	/// which is how automation finds the picks to pop.
	/// </summary>
	public static GuitarPickController InstantiateGuitarPick(EntityController ec, GuitarPick.Icon icon)
	{
		// Object here is UnityEngine.Object, as the file imports only UnityEngine.
		GameObject go = Object.Instantiate(GetPrefab(icon)) as GameObject;
		// Example: Icon.Diamond_Mine gives "GuitarPick_Diamond_Mine".
		go.name = "GuitarPick_" + icon.ToString();
		GuitarPickController controller = go.GetComponent<GuitarPickController>();
		// The prefab may lack this component, so it is added to make sure a controller is always
		// returned.
		if (controller == null)
		{
			controller = go.AddComponent<GuitarPickController>();
		}
		controller.icon = icon;
		return controller;
	}

	private static GameObject GetPrefab(GuitarPick.Icon icon)
	{
		UIPrefabFactory prefabs = WinMgr.uiPrefabFactory;
		switch (icon)
		{
			case GuitarPick.Icon.Gold:							return prefabs.goldGuitarPick;
			case GuitarPick.Icon.Food:							return prefabs.foodGuitarPick;
			case GuitarPick.Icon.Oil:							return prefabs.oilGuitarPick;
			case GuitarPick.Icon.Battle:						return prefabs.battleGuitarPick;
			case GuitarPick.Icon.Treasure:						return prefabs.treasureGuitarPick;
			case GuitarPick.Icon.Colosseum:						return prefabs.colosseumGuitarPick;
			case GuitarPick.Icon.Brandenburg:					return prefabs.brandenburgGuitarPick;
			case GuitarPick.Icon.Terracotta:					return prefabs.terracottaGuitarPick;
			case GuitarPick.Icon.Age:							return prefabs.ageGuitarPick;
			// Some icons use prefab fields under other names: Expansion takes clearGuitarPick and
			// League takes boatGuitarPick.
			case GuitarPick.Icon.Expansion:						return prefabs.clearGuitarPick;
			case GuitarPick.Icon.FTUE:							return prefabs.FTUEGuitarPick;
			case GuitarPick.Icon.Armory:						return prefabs.armoryGuitarPick;
			case GuitarPick.Icon.University:					return prefabs.universityGuitarPick;
			case GuitarPick.Icon.Library:						return prefabs.libraryGuitarPick;
			case GuitarPick.Icon.Emissary:						return prefabs.emissaryGuitarPick;
			case GuitarPick.Icon.League:						return prefabs.boatGuitarPick;
			case GuitarPick.Icon.Mercenary:						return prefabs.mercenaryGuitarPick;
			case GuitarPick.Icon.AssignedGeneral:				return prefabs.generalLevelGuitarPick;
			case GuitarPick.Icon.Vault:							return prefabs.vaultGuitarPick;
			case GuitarPick.Icon.Rearm_Trap:					return prefabs.rearmTrapGuitarPick;
			case GuitarPick.Icon.Event_Ninja_Camp:				return prefabs.ninjaCampGuitarPick;
			case GuitarPick.Icon.Diamond_Mine:					return prefabs.diamondMineGuitarPick;
			case GuitarPick.Icon.War_Loot:						return prefabs.warLootGuitarPick;
			case GuitarPick.Icon.Event_Present_Workshop:		return prefabs.GiftGuitarPick;
			case GuitarPick.Icon.Event_Genghiskhan_Building:	return prefabs.GenghisGuitarPick;
			case GuitarPick.Icon.Joan:							return prefabs.JoanGuitarPick;
			case GuitarPick.Icon.Event_French_Consulate:		return prefabs.VoltigeurGuitarPick;
			case GuitarPick.Icon.Expedition:					return prefabs.expeditionGuitarPick;
			case GuitarPick.Icon.Event_Zulu_Camp:				return prefabs.ZuluGuitarPick;
			case GuitarPick.Icon.Event_Night_Witch:				return prefabs.NightWitchGuitarPick;
			case GuitarPick.Icon.Hourglass:						return prefabs.hourglassGuitarPick;
			case GuitarPick.Icon.Mysterious_Fragment:			return prefabs.mysteriousFragmentGuitarPick;
			case GuitarPick.Icon.Museum_Artifact_Upgrade:		return prefabs.museumArtifactGuitarPick;
			case GuitarPick.Icon.Crown:							return prefabs.crownGuitarPick;
			case GuitarPick.Icon.New_Treasure_Pass:				return prefabs.newCrownPassGuitarPick;
			case GuitarPick.Icon.Marco_Polo:					return prefabs.marcoPoloGuitarPick;
			case GuitarPick.Icon.Treasure_Pass:					return prefabs.treasurePassGuitarPick;
			case GuitarPick.Icon.Video:							return prefabs.videoGuitarPick;
			case GuitarPick.Icon.Speed_Up:						return prefabs.speedUpGuitarPick;
			case GuitarPick.Icon.Rubies:						return prefabs.rubiesGuitarPick;
			case GuitarPick.Icon.Satellites:					return prefabs.satellitesGuitarPick;
			case GuitarPick.Icon.Lotus_Temple:					return prefabs.lotusTempleGuitarPick;
			// The default also catches any value cast from an integer that is not a named member.
			case GuitarPick.Icon.Loot:
			default:											return prefabs.lootGuitarPick;
		}
	}

	/// <summary>
	/// Binds the pick to the entity and hangs it on the entity's overlay. Pooled picks are bound
	/// again each time they are reused.
	/// </summary>
	public void AttachToEntity(EntityController ec)
	{
		m_ec = ec;
		ec.GetOverlayComponent().addGuitarPick(gameObject);
		gameObject.SetActive(true);
		// Plain assignment replaces any earlier handler, so reattaching a pooled pick does not
		// stack click handlers.
		UIEventListener.Get(gameObject).onClick = OnPickClick;
	}

	private void OnPickClick(GameObject go)
	{
		if (m_ec == null)
		{
			return;
		}
		// Example key: a Gold pick logs "guitar_pick_Gold".
		DBG.AddEventHistory("guitar_pick_" + icon.ToString());
		Main.GetInstance().GameInput.OnHomeObjectTap(m_ec);
	}

	public void ShowEnabledBackground()
	{
		SetBackground(true);
	}

	public void ShowDisabledBackground()
	{
		SetBackground(false);
	}

	private void SetBackground(bool enabled)
	{
		// The two backgrounds are always set opposite to each other, so at most one shows.
		if (enabledBackground != null)
		{
			enabledBackground.SetActive(enabled);
		}
		if (disabledBackground != null)
		{
			disabledBackground.SetActive(!enabled);
		}
	}

	public void SetGeneralIcon(string spriteName)
	{
		// The sprite may be unassigned on a given prefab, in which case the name is dropped.
		if (generalSprite != null)
		{
			generalSprite.spriteName = spriteName;
		}
	}

	public void SetLeagueIcon(string spriteName)
	{
		if (leagueSprite != null)
		{
			leagueSprite.spriteName = spriteName;
		}
	}

	public void SetShieldLabel(string text)
	{
		// The label may be unassigned, in which case the text is dropped.
		if (shieldLabel != null)
		{
			shieldLabel.text = text;
		}
	}
}
