/*
 * Drives one slot of the battle-prep screen. An Enable method fills the slot with a troop,
 * coalition, blessing or tactic icon and a count, an Init method binds its info and add buttons to
 * the handlers for that kind of content, and the Update methods refresh level and count in place.
 * The fields m_type, m_level, m_nation and m_count hold what the slot shows, and the click
 * handlers read them to pick the window to open. Clear hides the visuals and disables the slot,
 * while SetIsAddButton chooses which button is visible and enables it. Every click handler first
 * asks RailsMgr whether battle-prep actions are allowed, and it does nothing if they are not.
 */
using System.Collections.ObjectModel;
using UnityEngine;

public class BattlePrepSlotController : MonoBehaviour
{
	public GameObject controllerContainer;
	public GameObject infoButton;
	public GameObject addButton;
	public UISprite infoSprite;
	public UISprite addSprite;
	public UILabel countLabel;
	public UILabel defensiveLabel;
	public UISprite textBacking;
	public GameObject troopFlagContainer;
	public UISprite troopSprite;

	/// <summary>
	/// Tag of the shown content; Clear resets it to TagEnum.NULL, and the info handlers pass it to
	/// the window they open.
	/// </summary>
	private TagEnum m_type;
	private TagEnum m_nation;
	private int m_level;
	private int m_count;
	/// <summary>
	/// Set true by every Enable method and by SetIsAddButton, and false by Clear; while it is false
	/// the Update methods return early and every handler except the donated-troop one ignores
	/// clicks.
	/// </summary>
	private bool m_enabled;

	public BattlePrepSlotController()
	{
	}

	public void Clear ()
	{
		infoSprite.gameObject.SetActive(false);
		addSprite.gameObject.SetActive(false);
		countLabel.gameObject.SetActive(false);
		textBacking.gameObject.SetActive(false);
		troopFlagContainer.gameObject.SetActive(false);
		troopSprite.gameObject.SetActive(false);
		// Restores opaque white, undoing the 0.5 grey at 0.75 alpha that a dimmed
		// EnableTroopExplicit or EnableCoalition call leaves behind.
		infoSprite.color = new Color(1.0f,1.0f,1.0f,1.0f);
		addSprite.color = new Color(1.0f,1.0f,1.0f,1.0f);
		m_type = TagEnum.NULL;
		m_enabled = false;
	}

	public void SetScrollView(UIScrollView sv)
	{
		// Lets a drag that starts on either button scroll the shared list; both buttons must carry
		// a UIDragScrollView, or GetComponent returns null and the assignment throws.
		infoButton.GetComponent<UIDragScrollView>().scrollView = sv;
		addButton.GetComponent<UIDragScrollView>().scrollView = sv;
	}
	
	public TagEnum GetObjectType()
	{
		return m_type;
	}
	
	public TagEnum GetNation()
	{
		return m_nation;
	}

	public int GetLevel()
	{
		return m_level;
	}

	/// <summary>
	/// Builds the sprite name from type, level and the nation's tag string, and stores all four
	/// values so UpdateTroopUI can rebuild the sprite later; a count of 5 shows as "[x]5".
	/// </summary>
	public void EnableTroop(TagEnum type, TagEnum nation, int level, int count)
	{
		m_type = type;
		m_level = level;
		m_count = count;
		m_nation = nation;

		string spriteName = Util.GetUnitSpriteName(m_type, m_level, Tag.GetStringFromTag(m_nation));
		infoSprite.SetUISpriteNameUsingXmlId(spriteName);
		WinMgr.MakePixelPerfectTimesPercent(infoSprite, 0.9f);
		infoSprite.gameObject.SetActive(true);
		
		// The check is on the config's type, not on m_type itself; generals show no count or
		// backing.
		if(TroopConfig.Get(m_type).type == TagEnum.general)
		{
			countLabel.gameObject.SetActive(false);
			textBacking.gameObject.SetActive(false);
		}
		else
		{
			countLabel.gameObject.SetActive(true);
			textBacking.gameObject.SetActive(true);
			countLabel.text = "[x]" + m_count.ToString();
		}

		m_enabled = true;
	}
	
	/// <summary>
	/// Takes a ready sprite name instead of deriving one; always hides the count label.
	/// </summary>
	public void EnableTroopExplicit(string spriteName, TagEnum type, TagEnum nation, int level, int count, bool dim = false)
	{
		m_type = type;
		m_level = level;
		m_count = count;
		m_nation = nation;
		
		infoSprite.SetUISpriteNameUsingXmlId(spriteName);

		// Dimmed slots get a grey, partly transparent icon and the localized
		// "battle_prep_defending" text.
		if (dim)
		{
			infoSprite.color = new Color(0.5f, 0.5f, 0.5f, 0.75f);
			defensiveLabel.gameObject.SetActive(true);
			defensiveLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_prep_defending");
		}
		else
		{
			infoSprite.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
			defensiveLabel.gameObject.SetActive(false);
		}

		WinMgr.MakePixelPerfectTimesPercent(infoSprite, 0.9f);
		infoSprite.gameObject.SetActive(true);
		countLabel.gameObject.SetActive(false);
		
		m_enabled = true;
	}

	/// <summary>
	/// The sprite name is the type's tag string itself; m_nation and m_count keep whatever an
	/// earlier Enable call stored.
	/// </summary>
	public void EnableCoalition(TagEnum type, int level, bool dim = false)
	{
		m_type = type;
		m_level = level;

		infoSprite.SetUISpriteNameUsingXmlId(Tag.GetStringFromTag(m_type));

		if (dim)
		{
			infoSprite.color = new Color(0.5f, 0.5f, 0.5f, 0.75f);
			defensiveLabel.gameObject.SetActive(true);
			defensiveLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_prep_defending");
		}
		else
		{
			infoSprite.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
			defensiveLabel.gameObject.SetActive(false);
		}

		WinMgr.MakePixelPerfectTimesPercent(infoSprite, 0.9f);
		infoSprite.gameObject.SetActive(true);
		countLabel.gameObject.SetActive(false);

		m_enabled = true;
	}
	
	/// <summary>
	/// Rebuilds the sprite only when the level changed and relabels only when the count changed;
	/// with level 3 and count 4 stored, calling (3, 6) leaves the sprite alone and sets the label
	/// to "[x]6". It does not re-show a label that EnableTroop hid for a general.
	/// </summary>
	public void UpdateTroopUI(int level, int count)
	{
		if(!m_enabled)
		{
			return;
		}

		if(m_level != level)
		{
			m_level = level;

			string spriteName = Util.GetUnitSpriteName(m_type, m_level, Tag.GetStringFromTag(m_nation));
			infoSprite.SetUISpriteNameUsingXmlId(spriteName);
			WinMgr.MakePixelPerfectTimesPercent(infoSprite, 0.9f);
		}
		
		if(m_count != count)
		{
			m_count = count;
			countLabel.text = "[x]" + m_count.ToString();
		}
	}

	/// <summary>
	/// Only the type is stored; the info handler always asks for level 1.
	/// </summary>
	public void EnableBlessing(TagEnum type)
	{
		m_type = type;

		infoSprite.SetUISpriteNameUsingXmlId(Tag.GetStringFromTag(m_type));
		
		WinMgr.MakePixelPerfectTimesPercent(infoSprite, 0.9f);
		infoSprite.gameObject.SetActive(true);
		countLabel.gameObject.SetActive(false);
		textBacking.gameObject.SetActive(false);
		
		m_enabled = true;
	}

	public void EnableTactic(TagEnum type, int level, int count)
	{
		m_type = type;
		m_level = level;
		m_count = count;

		// Summon-style tactics show the first summoned troop's unit sprite at 0.7 scale inside the
		// flag container instead of the spell icon; the config must list at least one summoned
		// troop, since index 0 is read.
		if(Util.ShouldShowTroopFlagContainer(m_type))
		{
			troopFlagContainer.SetActive(true);
			infoSprite.gameObject.SetActive(false);

			SpellEffectConfig config = SpellConfig.GetSummonTroopEffect(m_type);;
			// The troop level is computed from the config's first level entry using the shared
			// effect coefficients, not from m_level.
			string spriteName = Util.GetUnitSpriteName(config.summonedTroopKeys[0], config.summonedTroopLevels[0].Get(ref SpellEffectConfig.spellEffectConfigCoefficients), Tag.GetStringFromTag(config.summonedTroopNations[0]));

			troopSprite.SetUISpriteNameUsingXmlId(spriteName);

			troopSprite.gameObject.SetActive(true);
			WinMgr.MakePixelPerfectTimesPercent(troopSprite, 0.7f);
		}
		else
		{
			troopFlagContainer.SetActive(false);
			infoSprite.gameObject.SetActive(true);

			string spriteName = Util.GetSpellSpriteName(m_type, m_level);
			infoSprite.SetUISpriteNameUsingXmlId(spriteName);

			WinMgr.MakePixelPerfectTimesPercent(infoSprite, 0.9f);
		}


		// The label text is set on both paths, but label and backing are hidden for spells whose
		// config marks recursiveCast.
		countLabel.text = "[x]" + m_count.ToString();

		SpellConfig config2 = SpellConfig.Get(m_type);

		countLabel.gameObject.SetActive(!config2.recursiveCast);
		textBacking.gameObject.SetActive(!config2.recursiveCast);

		m_enabled = true;
	}

	/// <summary>
	/// Uses the spell sprite name for infoSprite whenever the level changes, just as the non-flag
	/// path of EnableTactic does.
	/// </summary>
	public void UpdateTacticUI(int level, int count)
	{
		if(!m_enabled)
		{
			return;
		}
	
		if(m_level != level)
		{
			m_level = level;

			string spriteName = Util.GetSpellSpriteName(m_type, m_level);
			infoSprite.SetUISpriteNameUsingXmlId(spriteName);

			WinMgr.MakePixelPerfectTimesPercent(infoSprite, 0.9f);
		}
		
		if(m_count != count)
		{
			m_count = count;
			countLabel.text = "[x]" + m_count.ToString();
		}
	}

	/// <summary>
	/// Each Init method assigns onClick with "=", so a later Init call replaces the handlers of an
	/// earlier one rather than adding to them.
	/// </summary>
	public void InitTroop()
	{
		UIEventListener.Get(infoButton).onClick = OnClickInfoButtonTroop;
		UIEventListener.Get(addButton).onClick = OnClickAddButtonTroop;
	}

	public void InitCoalition()
	{
		UIEventListener.Get(infoButton).onClick = OnClickInfoButtonCoalition;
		UIEventListener.Get(addButton).onClick = OnClickAddButtonCoalition;
	}
	
	public void InitMercenary()
	{
		UIEventListener.Get(infoButton).onClick = OnClickInfoButtonTroop;
		UIEventListener.Get(addButton).onClick = OnClickAddButtonMercenary;
	}

	public void InitGeneral()
	{
		UIEventListener.Get(infoButton).onClick = OnClickInfoButtonTroop;
		UIEventListener.Get(addButton).onClick = OnClickAddButtonGeneral;
	}

	public void InitBlessing()
	{
		UIEventListener.Get(infoButton).onClick = OnClickInfoButtonBlessing;
		UIEventListener.Get(addButton).onClick = OnClickAddButtonBlessing;
	}

	public void InitTactic()
	{
		UIEventListener.Get(infoButton).onClick = OnClickInfoButtonTactic;
		UIEventListener.Get(addButton).onClick = OnClickAddButtonTactic;
	}

	public void InitTroopTactic()
	{
		UIEventListener.Get(infoButton).onClick = OnClickInfoButtonTroopTactic;
		UIEventListener.Get(addButton).onClick = OnClickAddButtonTroopTactic;
	}
	
	public void InitDonatedTroop()
	{
		UIEventListener.Get(infoButton).onClick = OnClickInfoButtonTroop;
		UIEventListener.Get(addButton).onClick = OnClickAddButtonDonatedTroop;
	}
	
	public void InitAirTroop()
	{
		UIEventListener.Get(infoButton).onClick = OnClickInfoButtonTroop;
		UIEventListener.Get(addButton).onClick = OnClickAddButtonAirTroop;
	}

	public void InitMissileSilo()
	{
		UIEventListener.Get(infoButton).onClick = OnClickInfoButtonTactic;
		UIEventListener.Get(addButton).onClick = OnClickAddButtonMissileSilo;
	}

	/// <summary>
	/// Exactly one of the two buttons ends up active; the add sprite follows the add button's
	/// visibility.
	/// </summary>
	public void SetIsAddButton(bool isAddButton, bool ftueRename = false)
	{
		infoButton.SetActive(!isAddButton);
		addButton.SetActive(isAddButton);

		m_enabled = true;
		addSprite.gameObject.SetActive(isAddButton);

		if (ftueRename)
		{
			// With ftueRename, the add button and its parent get fixed GameObject names.
			addButton.transform.parent.name = "ftueSlotController";
			addButton.name = "ftueAddButton";
		}
	}

	private void OnClickInfoButtonTroop(GameObject go)
	{
		if(!RailsMgr.Instance.ShouldAllowBattlePrepWinAction())
		{
			return;
		}

		if(!m_enabled)
		{
			return;
		}

		WinMgr.GetInstance().ShowTroopInfoWin(TroopConfig.Get(m_type), m_level, m_nation, false, TagEnum.NULL);
	}

	private void OnClickInfoButtonCoalition(GameObject go)
	{
		if(!RailsMgr.Instance.ShouldAllowBattlePrepWinAction())
		{
			return;
		}

		if(!m_enabled)
		{
			return;
		}

		WinMgr.GetInstance().ShowInfoWinSimple(m_type, m_level, (GlobalExpirationData)null);
	}

	private void OnClickInfoButtonBlessing(GameObject go)
	{
		if(!RailsMgr.Instance.ShouldAllowBattlePrepWinAction())
		{
			return;
		}

		if(!m_enabled)
		{
			return;
		}

		WinMgr.GetInstance().ShowBlessingInfoWin(m_type, 1, false);
	}

	private void OnClickInfoButtonTactic(GameObject go)
	{
		if(!RailsMgr.Instance.ShouldAllowBattlePrepWinAction())
		{
			return;
		}

		if(!m_enabled)
		{
			return;
		}

		// Routing is chosen by substring: any tag whose string contains "summon" opens the army
		// marker window, and every other tag opens the spell window at m_level.
		if(Tag.GetStringFromTag(m_type).Contains("summon"))
		{
			WinMgr.GetInstance().ShowArmyMarkerInfoWin(m_type);
		}
		else
		{
			WinMgr.GetInstance().ShowSpellInfoWin(m_type, m_level);
		}
	}

	private void OnClickInfoButtonTroopTactic(GameObject go)
	{
		if(!RailsMgr.Instance.ShouldAllowBattlePrepWinAction())
		{
			return;
		}

		if(!m_enabled)
		{
			return;
		}

		// Stronghold air mercenaries open troop info with the stored level and nation; all other
		// types open the army marker window.
		if(Util.IsStrongholdAirMerc(m_type))
		{
			WinMgr.GetInstance().ShowTroopInfoWin(TroopConfig.Get(m_type), m_level, m_nation, false, TagEnum.NULL);
		}
		else
		{
			WinMgr.GetInstance().ShowArmyMarkerInfoWin(m_type);
		}
	}

	private void OnClickAddButtonTroop(GameObject go)
	{
		if(!RailsMgr.Instance.ShouldAllowBattlePrepWinAction())
		{
			return;
		}

		if(!m_enabled)
		{
			return;
		}

		// Barracks are tried before ground factories, and the first building that is not upgrading
		// opens the train window; if every building is upgrading, or none exists, the click does
		// nothing.
		ReadOnlyCollection<EntityController> barracksContainer = Main.GetInstance().tagQuery.Get(TagEnum.barracks);
		ReadOnlyCollection<EntityController> gfContainer = Main.GetInstance().tagQuery.Get(TagEnum.ground_factory);
	
		foreach(EntityController ec in barracksContainer)
		{
			if(!ec.IsUpgrading())
			{
				WinMgr.GetInstance().ShowTrainTroops(ec, true);
				return;
			}
		}

		foreach(EntityController ec in gfContainer)
		{
			if(!ec.IsUpgrading())
			{
				WinMgr.GetInstance().ShowTrainTroops(ec, true);
				return;
			}
		}
	}

	private void OnClickAddButtonCoalition(GameObject go)
	{
		if(!RailsMgr.Instance.ShouldAllowBattlePrepWinAction())
		{
			return;
		}

		if(!m_enabled)
		{
			return;
		}

		EntityController embassy = Main.GetInstance().tagQuery.GetOne(TagEnum.embassy);
		// Without an embassy the click is silently ignored.
		if(embassy != null)
		{
			embassy.OpenCoalitionsWin(true);
		}
	}
	
	private void OnClickAddButtonMercenary(GameObject go)
	{
		if(!RailsMgr.Instance.ShouldAllowBattlePrepWinAction())
		{
			return;
		}

		if(!m_enabled)
		{
			return;
		}

		// Opens the mercenary window for the single mercenary camp entity that the tag query
		// returns.
		EntityController mercTemple = Main.GetInstance().tagQuery.GetOne(TagEnum.mercenary_camp);
		WinMgr.GetInstance().ShowMercWin(mercTemple, true);
	}

	private void OnClickAddButtonGeneral(GameObject go)
	{
		if(!RailsMgr.Instance.ShouldAllowBattlePrepWinAction())
		{
			return;
		}

		if(!m_enabled)
		{
			return;
		}

		// The train-general window is opened for the castle entity.
		EntityController castle = Main.GetInstance().tagQuery.GetOne(TagEnum.castle);
		WinMgr.GetInstance().ShowTrainGeneral(castle, true);
	}

	private void OnClickAddButtonBlessing(GameObject go)
	{
		if(!RailsMgr.Instance.ShouldAllowBattlePrepWinAction())
		{
			return;
		}

		if(!m_enabled)
		{
			return;
		}

		// The temple is opened in the trade window with the last flag set to true.
		EntityController temple = Main.GetInstance().tagQuery.GetOne(TagEnum.temple);
		WinMgr.GetInstance().ShowTradeWin(temple, false, false, true);
	}

	private void OnClickAddButtonTactic(GameObject go)
	{
		if(!RailsMgr.Instance.ShouldAllowBattlePrepWinAction())
		{
			return;
		}

		if(!m_enabled)
		{
			return;
		}

		// The spell training window is opened for the war academy entity.
		EntityController war_academy = Main.GetInstance().tagQuery.GetOne(TagEnum.war_academy);
		WinMgr.GetInstance().ShowTrainSpells(war_academy, true);
	}

	private void OnClickAddButtonTroopTactic(GameObject go)
	{
		if(!RailsMgr.Instance.ShouldAllowBattlePrepWinAction())
		{
			return;
		}

		if(!m_enabled)
		{
			return;
		}

		// Troop-spells training is opened for the stronghold entity.
		EntityController stronghold = Main.GetInstance().tagQuery.GetOne(TagEnum.stronghold);
		WinMgr.GetInstance().ShowTrainTroopSpells(stronghold, true);
	}

	private void OnClickAddButtonDonatedTroop(GameObject go)
	{
		if(!RailsMgr.Instance.ShouldAllowBattlePrepWinAction())
		{
			return;
		}

		// This is the one handler without the m_enabled check, so it acts even on a cleared slot.
		Util.RequestAllianceTroops();
	}

	private void OnClickAddButtonAirTroop(GameObject go)
	{
		if(!RailsMgr.Instance.ShouldAllowBattlePrepWinAction())
		{
			return;
		}

		if(!m_enabled)
		{
			return;
		}

		// Training is opened for the single air barracks entity rather than searching barracks as
		// the ground-troop handler does.
		EntityController air_barracks = Main.GetInstance().tagQuery.GetOne(TagEnum.air_barracks);
		WinMgr.GetInstance().ShowTrainTroops(air_barracks, true);
	}
	
	private void OnClickAddButtonMissileSilo(GameObject go)
	{
		if(!RailsMgr.Instance.ShouldAllowBattlePrepWinAction())
		{
			return;
		}

		if(!m_enabled)
		{
			return;
		}

		EntityController tower_silo = Main.GetInstance().tagQuery.GetOne(TagEnum.tower_silo);
		string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_prep_type_missile_silo");
		// The localized body receives the silo's display name and its fill cost followed by the
		// resource's text icon.
		string message = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_prep_rearm_prompt_body", tower_silo.GetDisplayName(), tower_silo.GetFillCost() + UIMarkup.GetResourceTextIcon(tower_silo.GetFillResource()));
		// Confirming calls tower_silo.Fill; cancel passes null, so it only closes the popup.
		WinMgr.GetInstance().ShowOkCancelPopup(title, message, tower_silo.Fill, null);
	}
}
