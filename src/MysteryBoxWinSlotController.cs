/*
 * Fills one reward slot of a mystery box result from a LootItem and wires the slot's info button
 * to open a detail window for that reward. Init sorts the item by its key (mystery box, artifact,
 * museum currency, or any other tag) to set the title, description and icon, and for some tags it
 * shows a troop portrait in place of the icon. It then colours the slot by rarity and scales the
 * icon by drop chance. Init stores the item and the enclosing box for ShowInfo, so it must run
 * before the button is clicked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MysteryBoxWinSlotController : MonoBehaviour
{
	public UILabel titleLabel;

	public UILabel descriptionLabel;

	public UILabel amountLabel;

	public UISprite itemSprite;

	public UISprite backingSprite;

	public GameObject troopFlagContainer;

	public UISprite troopSprite;

	public GameObject infoButton;

	/// <summary>
	/// Set by Init and read by ShowInfo when the info button is clicked.
	/// </summary>
	private LootItem m_item;

	private MysteryBox m_currentBox;

	public void Init(LootItem item, MysteryBox currentBox)
	{
		m_item = item;
		m_currentBox = currentBox;
		// Each branch below fills this description; it is written out only after branching because
		// descriptionLabel may be unassigned.
		string str = string.Empty;
		amountLabel.text = "x" + NumericFormatter.ToDelimitedString(item.amount);
		// Resets to the icon layout first; only the troop-flag branch below switches to the troop
		// portrait.
		troopFlagContainer.SetActive(false);
		itemSprite.gameObject.SetActive(true);
		if (Util.IsMysteryBox(item.key))
		{
			MysteryBox fromPayload = MysteryBox.GetFromPayload(item.extraData);
			titleLabel.text = fromPayload.displayName;
			str = fromPayload.description;
			string text = fromPayload.sprite;
			if (!string.IsNullOrEmpty(text))
			{
				itemSprite.SetUISpriteNameUsingXmlId(text, false);
			}
		}
		else if (Util.IsArtifact(item.key))
		{
			Artifact fromPayload2 = Artifact.GetFromPayload(item.extraData);
			titleLabel.text = fromPayload2.displayName;
			str = Main.GetInstance().miscMessagesMgr.GetWithLoc("mystery_box_artifact_description");
			string text2 = fromPayload2.spriteName;
			if (!string.IsNullOrEmpty(text2))
			{
				itemSprite.SetUISpriteNameUsingXmlId(text2, false);
			}
		}
		else if (Util.IsMuseumCurrency(item.key))
		{
			TagEnum tag = Tag.GetTagFromString(item.key);
			titleLabel.text = UIMarkup.GetResourceTextName(tag);
			itemSprite.SetUISpriteNameUsingXmlId(item.key.ToLower(), false);
			str = Main.GetInstance().miscMessagesMgr.GetWithLoc("mystery_box_museum_currency_description");
		}
		else
		{
			TagEnum tag2 = Tag.GetTagFromString(item.key);
			titleLabel.text = item.GetDisplayName();
			// The tag-specific mystery box description is tried first, falling back to the generic
			// inventory description for the key and level when it is empty.
			str = Util.GetMysteryBoxDescription(tag2);
			if (string.IsNullOrEmpty(str))
			{
				str = Util.GetInventoryItemDescription(item.key, item.level);
			}
			if (Util.ShouldShowTroopFlagContainer(tag2))
			{
				troopFlagContainer.SetActive(true);
				itemSprite.gameObject.SetActive(false);
				SpellEffectConfig summonTroopEffect = SpellConfig.GetSummonTroopEffect(tag2);
				// Only entry 0 of the summon effect's parallel key, level and nation arrays is
				// used for the portrait.
				int levelIndex = 0;
				string unitSpriteName = Util.GetUnitSpriteName(summonTroopEffect.summonedTroopKeys[levelIndex], summonTroopEffect.summonedTroopLevels[levelIndex].Get(ref SpellEffectConfig.spellEffectConfigCoefficients), Tag.GetStringFromTag(summonTroopEffect.summonedTroopNations[levelIndex]));
				troopSprite.SetUISpriteNameUsingXmlId(unitSpriteName, false);
				WinMgr.MakePixelPerfectTimesPercent(troopSprite, 0.6f);
			}
			else
			{
				troopFlagContainer.SetActive(false);
				itemSprite.gameObject.SetActive(true);
				string inventoryIcon = WinMgr.GetInventoryIcon(item.key, item.level);
				if (!string.IsNullOrEmpty(inventoryIcon))
				{
					itemSprite.SetUISpriteNameUsingXmlId(inventoryIcon, false);
				}
			}
		}
		if (descriptionLabel != null)
		{
			descriptionLabel.text = str;
		}
		// Rare rewards get a pink title and a translucent magenta backing; all others get a gold
		// title and a translucent blue backing, and backingSprite is optional.
		if (item.IsRare())
		{
			titleLabel.color = new Color(1f, 0.44f, 0.91f, 1f);
			if (backingSprite != null)
			{
				backingSprite.color = new Color(0.87f, 0.21f, 0.77f, 0.33f);
			}
		}
		else
		{
			titleLabel.color = new Color(1f, 0.8f, 0.02f, 1f);
			if (backingSprite != null)
			{
				backingSprite.color = new Color(0.21f, 0.22f, 0.87f, 0.23f);
			}
		}
		// Items with a chance of at least 1 draw their icon at 75% of pixel-perfect size, and all
		// others at 60%.
		if (item.chance >= 1f)
		{
			WinMgr.MakePixelPerfectTimesPercent(itemSprite, 0.75f);
		}
		else
		{
			WinMgr.MakePixelPerfectTimesPercent(itemSprite, 0.6f);
		}
		// Assigning onClick replaces any earlier handler, so repeated Init calls still leave a
		// single click action.
		UIEventListener.Get(infoButton).onClick = delegate
		{
			ShowInfo();
		};
	}

	/// <summary>
	/// Branch order matters, because later checks rely on earlier ones having failed, and a key
	/// matching no branch opens nothing.
	/// </summary>
	private void ShowInfo()
	{
		string key = m_item.key;
		if (Util.IsMysteryBox(key))
		{
			MysteryBox fromPayload = MysteryBox.GetFromPayload(m_item.extraData);
			WinMgr.GetInstance().ShowMysteryBoxWinInfoOnly(fromPayload, m_currentBox);
		}
		else if (Util.IsArtifact(key))
		{
			Artifact fromPayload2 = Artifact.GetFromPayload(m_item.extraData);
			WinMgr.GetInstance().ShowArtifactWin(fromPayload2, true, true);
		}
		else
		{
			TagEnum tagFromString = Tag.GetTagFromString(key);
			int level = m_item.level;
			// Collectibles and museum currency share the trade-item window.
			if (Util.IsCollectible(tagFromString) || Util.IsMuseumCurrency(key))
			{
				WinMgr.GetInstance().ShowInfoWinTradeItem(tagFromString);
			}
			else if (Util.IsBlessing(tagFromString) && !Util.IsEventBuilding(tagFromString) && !Util.IsEventBlessing(tagFromString))
			{
				WinMgr.GetInstance().ShowBlessingInfoWin(tagFromString, level, false);
			}
			else if (Util.IsPlaceableObject(tagFromString) || Util.IsBlessing(tagFromString))
			{
				bool flag = false;
				GlobalExpirationData globalExpirationData = null;
				// Expiration data is passed only when extraData is JSON whose payloadType is
				// GLOBAL_EXPIRATION_BUILDING; otherwise the plain simple window is used.
				if (m_item.extraData != null)
				{
					Dictionary<string, string> dictionary = Util.JsonDeserialize<Dictionary<string, string>>(m_item.extraData);
					if (dictionary.ContainsKey("payloadType") && dictionary["payloadType"] == "GLOBAL_EXPIRATION_BUILDING")
					{
						flag = true;
						globalExpirationData = GlobalExpirationData.GetFromPayload(m_item.extraData, Tag.GetStringFromTag(tagFromString), 1);
					}
				}
				if (flag)
				{
					WinMgr.GetInstance().ShowInfoWinSimple(tagFromString, level, globalExpirationData);
				}
				else
				{
					WinMgr.GetInstance().ShowInfoWinSimple(tagFromString, level);
				}
			}
			else if (Util.IsLibraryTech(key))
			{
				// The tech window needs the library entity, so nothing opens if there is none.
				EntityController one = Main.GetInstance().tagQuery.GetOne(TagEnum.library);
				if (one != null)
				{
					WinMgr.GetInstance().ShowTechInfoWin(one, one.GetTech(key));
				}
			}
			else if (Util.IsTroop(tagFromString))
			{
				WinMgr.GetInstance().ShowTroopInfoWin(TroopConfig.Get(tagFromString));
			}
			else if (Util.IsSpell(tagFromString))
			{
				// The level shown comes from the player's current spell level, not the loot item's
				// level, and keys containing "summon" open the army marker window instead.
				int spellLevel = Main.GetInstance().pm.GetSpellLevel(tagFromString);
				if (key.Contains("summon"))
				{
					WinMgr.GetInstance().ShowArmyMarkerInfoWin(tagFromString);
				}
				else
				{
					WinMgr.GetInstance().ShowSpellInfoWin(tagFromString, spellLevel);
				}
			}
			else if (Util.IsItem(tagFromString))
			{
				// Items are always shown at level 1, whatever m_item.level is.
				WinMgr.GetInstance().ShowInfoWinInventory(tagFromString, 1);
			}
			else if (Util.IsCoalition(tagFromString))
			{
				// The coalition level comes from player state rather than from the loot item.
				int coalitionLevel = Main.GetInstance().pm.GetCoalitionLevel(tagFromString);
				WinMgr.GetInstance().ShowInfoWinSimple(tagFromString, coalitionLevel);
			}
			else if (Util.IsConsumable(tagFromString))
			{
				WinMgr.GetInstance().ShowInfoWinConsumable(tagFromString, level);
			}
		}
	}
}
