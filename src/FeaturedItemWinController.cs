/*
 * Fills one featured-item panel of a promotion window from a SaleItem and its SaleConfig. Init
 * stores both and calls UpdateItem, which first puts every widget into a default visible or hidden
 * state and then walks an if/else-if chain on the item key. The first matching category sets the
 * sprite, title, info text, any prerequisite label and the click handler. Mystery boxes also show
 * a small sprite for the config's highlighted tag, and for an artifact highlight that sprite comes
 * from a loot table fetched from the server. A global expiration date, when present, is added last
 * for every category.
 */
using System.Collections.Generic;
using UnityEngine;

public class FeaturedItemWinController : MonoBehaviour
{
	public UISprite featuredItemSprite;
	public GameObject featuredTroopFlagContainer;
	public UISprite featuredTroopSprite;
	public UISprite featuredMysteryBoxSprite;
	public UISprite featuredMysteryBoxItemSprite;
	/// <summary>
	/// Troop flag shown on top of a mystery box; it is separate from featuredTroopFlagContainer,
	/// which is used for non-box summon items.
	/// </summary>
	public GameObject featuredMysteryTroopFlagContainer;
	public UISprite featuredMysteryTroopSprite;
	public UILabel featuredItemLabel;
	public UILabel featuredItemAmountLabel;
	public UILabel infoLabel;
	public UILabel includesLabel;
	public UILabel requiresLabel;
	public UILabel expirationLabel;
	public UILabel oldPriceLabel;	// Used to display full gem price over discounted price
	public GameObject infoPanel;	// Panel that slides over promo win to show more information
	public UILabel infoPanelLabel;

	/// <summary>
	/// Set only by Init; UpdateItem and every click handler read it, so the handlers use whatever
	/// item is stored when they run.
	/// </summary>
	private SaleItem m_item;
	/// <summary>
	/// Supplies highlightedTag for mystery boxes and oldAmount and bannerText for resource items.
	/// </summary>
	private SaleConfig m_saleConfig;

	//========================================================================================
	public void Init(SaleItem item, SaleConfig saleConfig)
	{
		// UpdateItem only toggles includesLabel's visibility and never writes its text, so the
		// text is set once here.
		this.includesLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("step_up_sale_includes");
		m_item = item;
		m_saleConfig = saleConfig;
		// Both arguments must be non-null: UpdateItem reads m_item.amount straight away, and the
		// mystery-box and resource branches read m_saleConfig.
		UpdateItem();
	}

	//========================================================================================
	public void UpdateItem()
	{
		featuredItemAmountLabel.gameObject.SetActive(true);
		// An amount of 5 shows as "x5". The resource branch hides this label again because it puts
		// the amount in the title.
		featuredItemAmountLabel.text = "x" + m_item.amount;

		// Disable everything by default, show only relevant stuff below
		featuredMysteryBoxSprite.gameObject.SetActive(false);
		featuredMysteryBoxItemSprite.gameObject.SetActive(false);
		oldPriceLabel.gameObject.SetActive(false);
		infoLabel.gameObject.SetActive(false);
		// requiresLabel is optional on this panel, so every use of it is null-checked.
		if(requiresLabel != null)
		{
			requiresLabel.gameObject.SetActive(false);
		}
		expirationLabel.gameObject.SetActive(false);
		featuredItemSprite.gameObject.SetActive(true);
		includesLabel.gameObject.SetActive(true);
		infoPanel.gameObject.SetActive(false);

		// Assign this so the black box doesn't interfere
		UIEventListener.Get(featuredItemSprite.gameObject).onClick = (go) => {};

		// The order of checks matters: a key is tested as a mystery box, then as an artifact, then
		// as museum currency, before the general tag chain. If mysteryBox or artifact is null,
		// only the defaults above apply.
		if(Util.IsMysteryBox(m_item.key))
		{
			if(m_item.mysteryBox != null)
			{
				featuredItemSprite.gameObject.SetActive(false);
				// featuredTroopFlagContainer is not reset with the other widgets, so each branch
				// sets it explicitly.
				featuredTroopFlagContainer.SetActive(false);
				
				featuredMysteryBoxSprite.gameObject.SetActive(true);
				featuredMysteryBoxSprite.SetUISpriteNameUsingXmlId(m_item.mysteryBox.sprite);
				WinMgr.MakePixelPerfectTimesPercent(featuredMysteryBoxSprite, 0.75f);

				// t stays NULL and inventoryIndex stays -1 when the highlighted tag is itself a
				// mystery box or an artifact. Otherwise ParseInventoryKey returns an index and the
				// tag string, and the tag string is turned into a tag.
				TagEnum t = TagEnum.NULL;
				int inventoryIndex = -1;
				if(!Util.IsMysteryBox(m_saleConfig.highlightedTag) && !Util.IsArtifact(m_saleConfig.highlightedTag))
				{
					string unused = string.Empty;
					inventoryIndex = Util.ParseInventoryKey(m_saleConfig.highlightedTag, out unused);
					t = Tag.GetTagFromString(unused);
				}
				
				string titleDisplayName = string.Empty;
				if(Util.IsArtifactToken(t))
				{
					featuredMysteryBoxItemSprite.gameObject.SetActive(true);
					featuredMysteryTroopFlagContainer.SetActive(false);
					
					// Unlike the fallback branch below, the sprite is applied only when an icon id
					// comes back.
					string spriteId = WinMgr.GetInventoryIcon(m_saleConfig.highlightedTag, 1);
					if(!string.IsNullOrEmpty(spriteId))
					{
						featuredMysteryBoxItemSprite.SetUISpriteNameUsingXmlId(spriteId);
					}

					titleDisplayName = Util.GetSaleItemDisplayName(t);
				}
				else if(Util.IsArtifact(m_saleConfig.highlightedTag))
				{
					// Making a WebRequest is expensive, so only do it then called for when absolutely necessary
					Main.GetInstance().GetServer().GetLootTable(m_item.mysteryBox.lootTable, (json) =>
					{
						// This callback runs after UpdateItem has returned. By then the
						// synchronous code below has already written infoLabel with an empty
						// titleDisplayName and scaled the mini sprite; the callback overwrites
						// both for the matching item.
						LootTable lootTable = LootTable.GetFromServer(json);
						
						// Guaranteed items are searched before possible ones, and the break keeps
						// the first item whose key equals the highlighted tag. If nothing matches,
						// the mini sprite stays hidden.
						List<LootItem> allPossibleItems = new List<LootItem>(lootTable.guaranteedItems);
						allPossibleItems.AddRange(lootTable.possibleItems);
						
						foreach(LootItem item in allPossibleItems)
						{
							if(item.key == m_saleConfig.highlightedTag)
							{
								// Grab this to obtain sprite id
								Artifact artifact = Artifact.GetFromPayload(item.extraData);
								
								featuredMysteryBoxItemSprite.gameObject.SetActive(true);
								featuredTroopFlagContainer.SetActive(false);
								
								featuredMysteryBoxItemSprite.SetUISpriteNameUsingXmlId(artifact.spriteName);	// Not an actual artifact because m_saleConfig.highlightedTag is set to "artifact_*"
								WinMgr.MakePixelPerfectTimesPercent(featuredMysteryBoxItemSprite, 1.0f);
								infoLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("step_up_sale_chance_at"), artifact.displayName);
								break;
							}
						}
					});
				}
				else if(Util.IsConsumable(t))
				{
					featuredMysteryBoxItemSprite.gameObject.SetActive(true);
					featuredMysteryTroopFlagContainer.SetActive(false);
					
					ConsumableConfig config = ConsumableConfig.Get(t);
					// The index parsed from the highlighted tag selects the consumable level for
					// both the sprite and the title.
					featuredMysteryBoxItemSprite.SetUISpriteNameUsingXmlId(config.GetLevelSpriteName(inventoryIndex));
					titleDisplayName = config.GetLevelDisplayName(inventoryIndex);
				}
				else if(Util.ShouldShowTroopFlagContainer(t))
				{
					featuredMysteryBoxItemSprite.gameObject.SetActive(false);
					featuredMysteryTroopFlagContainer.SetActive(true);
					
					SpellEffectConfig effectConfig = SpellConfig.GetSummonTroopEffect(t);
					// Only the first summoned troop's key, level and nation are used. The level is
					// evaluated with the shared effect coefficients.
					string troopSpriteName = Util.GetUnitSpriteName(effectConfig.summonedTroopKeys[0], effectConfig.summonedTroopLevels[0].Get(ref SpellEffectConfig.spellEffectConfigCoefficients), Tag.GetStringFromTag(effectConfig.summonedTroopNations[0]));
					featuredMysteryTroopSprite.SetUISpriteNameUsingXmlId(troopSpriteName);
					titleDisplayName = SpellMgr.instance.GetDisplayName(t);
				}
				else
				{
					featuredMysteryBoxItemSprite.gameObject.SetActive(true);
					featuredMysteryTroopFlagContainer.SetActive(false);

					featuredMysteryBoxItemSprite.SetUISpriteNameUsingXmlId(WinMgr.GetInventoryIcon(m_saleConfig.highlightedTag, 1));
					titleDisplayName = Util.GetSaleItemDisplayName(t);
				}
				
				// This runs for every highlight branch. A building gets 0.8 and anything else gets
				// 1.2, so with t NULL the artifact path uses 1.2 until its callback rescales to
				// 1.0.
				float miniSpritePercent = Util.IsBuilding(t) ? 0.8f : 1.2f;
				WinMgr.MakePixelPerfectTimesPercent(featuredMysteryBoxItemSprite, miniSpritePercent);

				featuredItemLabel.text = m_item.mysteryBox.displayName;
				infoLabel.gameObject.SetActive(true);
				infoLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("step_up_sale_chance_at"), titleDisplayName);	// Standard for w/ other promos: troop or magic item name.

				// Show info window on click
				UIEventListener.Get(featuredMysteryBoxItemSprite.gameObject).onClick = (go) => 
				{
					WinMgr.GetInstance().ShowMysteryBoxWinInfoOnly(m_item.mysteryBox, null);
				};
				
				UIEventListener.Get(featuredMysteryBoxSprite.gameObject).onClick = (go) => 
				{
					WinMgr.GetInstance().ShowMysteryBoxWinInfoOnly(m_item.mysteryBox, null);
				};
			}
		}
		else if(Util.IsArtifact(m_item.key))
		{
			if(m_item.artifact != null)
			{
				featuredItemSprite.gameObject.SetActive(true);
				featuredTroopFlagContainer.SetActive(false);
				featuredItemSprite.SetUISpriteNameUsingXmlId(m_item.artifact.spriteName);
				WinMgr.MakePixelPerfectTimesPercent(featuredItemSprite, 1.0f);
				featuredItemLabel.text = m_item.artifact.displayName;

				if(requiresLabel != null)
				{
					// The museum requirement text shows only while the player has no active
					// museum.
					bool hasMuseum = Util.HasActiveMuseum();
					requiresLabel.gameObject.SetActive(!hasMuseum);
					requiresLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("sale_item_needs_museum");
				}

				UIEventListener.Get(featuredItemSprite.gameObject).onClick = (obj) => 
				{
					WinMgr.GetInstance().ShowArtifactWin(m_item.artifact, true, false);
				};
			}
		}
		else if(Util.IsMuseumCurrency(m_item.key))
		{
			TagEnum t = Tag.GetTagFromString(m_item.key);
			featuredItemSprite.gameObject.SetActive(true);
			featuredTroopFlagContainer.SetActive(false);
			featuredItemLabel.text = UIMarkup.GetResourceTextName(t);
			// The sprite id is the key in lower case, and the title comes from the resource text
			// name for the parsed tag.
			featuredItemSprite.SetUISpriteNameUsingXmlId(m_item.key.ToLower());
			WinMgr.MakePixelPerfectTimesPercent(featuredItemSprite, 1.0f);

			UIEventListener.Get(featuredItemSprite.gameObject).onClick = (obj) =>
			{
				WinMgr.GetInstance().ShowInfoWinTradeItem(t);
			};
		}
		else
		{
			// Each else-if below is tried in order and the first match wins. For example, an event
			// blessing skips the blessing branch and can still reach the placeable-or-blessing
			// branch further down.
			TagEnum tag = Tag.GetTagFromString(m_item.key);
			featuredItemSprite.gameObject.SetActive(true);
			featuredTroopFlagContainer.SetActive(false);

			string info = string.Empty;
			// The sprite name defaults to the raw key. Gems and rubies swap in a fixed sprite and
			// help text, and other resources keep an empty info string.
			if(Util.IsResource(tag) || tag == TagEnum.RUBIES)
			{
				string spriteName = m_item.key;
				if(tag == TagEnum.GEMS)
				{
					spriteName = "purchased_crowns_smalltest";
					info = Main.GetInstance().miscMessagesMgr.GetWithLoc("hud_crowns_help");
				}
				else if(tag == TagEnum.RUBIES)
				{
					spriteName = "ruby";
					info = Main.GetInstance().miscMessagesMgr.GetWithLoc("hud_rubies_help");
				}
				featuredItemSprite.SetUISpriteNameUsingXmlId(spriteName);
				WinMgr.MakePixelPerfectTimesPercent(featuredItemSprite, 1.0f);
				// The amount goes into the title in delimited form, followed by the [crown]
				// markup, so the separate amount label is hidden.
				featuredItemLabel.text = NumericFormatter.ToDelimitedString(m_item.amount) + "[crown]";
				featuredItemAmountLabel.gameObject.SetActive(false);

				// Crystal Specific: Old prices
				if(m_saleConfig.oldAmount > 0)
				{
					// A positive oldAmount replaces the includes text with the struck price.
					// Otherwise both labels go back to their defaults.
					includesLabel.gameObject.SetActive(false);
	
					oldPriceLabel.gameObject.SetActive(true);
					oldPriceLabel.text = NumericFormatter.ToDelimitedString(m_saleConfig.oldAmount);
				}
				else
				{
					includesLabel.gameObject.SetActive(true);
					oldPriceLabel.gameObject.SetActive(false);
				}
				
				// Specific When there is text
				if(!string.IsNullOrEmpty(m_saleConfig.bannerText))
				{
					infoLabel.gameObject.SetActive(true);
					infoLabel.text = m_saleConfig.bannerText;
				}
				else
				{
					infoLabel.gameObject.SetActive(false);
				}

				UIEventListener.Get(featuredItemSprite.gameObject).onClick = (go) => 
				{
					// The panel's state is read before HideAllInfoBubbles runs, so the click
					// toggles based on how it looked beforehand, and info is the text captured
					// when UpdateItem ran.
					bool active = infoPanel.activeInHierarchy;
					WinMgr.GetInstance().promoWin.HideAllInfoBubbles();
					
					if(!active)
					{
						infoPanel.SetActive(true);
						infoPanelLabel.text = info;
					}
					else
					{
						infoPanel.SetActive(false);
					}
				};
			}
			else if(Util.ShouldShowTroopFlagContainer(tag))
			{
				featuredItemSprite.gameObject.SetActive(false);
				featuredTroopFlagContainer.SetActive(true);

				SpellEffectConfig effectConfig = SpellConfig.GetSummonTroopEffect(tag);
				// Same first-summoned-troop lookup as the mystery-box case, drawn at 0.7 scale
				// inside the flag container.
				string troopSpriteName = Util.GetUnitSpriteName(effectConfig.summonedTroopKeys[0], effectConfig.summonedTroopLevels[0].Get(ref SpellEffectConfig.spellEffectConfigCoefficients), Tag.GetStringFromTag(effectConfig.summonedTroopNations[0]));
				featuredTroopSprite.SetUISpriteNameUsingXmlId(troopSpriteName);
				WinMgr.MakePixelPerfectTimesPercent(featuredTroopSprite, 0.7f);

				// The spell level is read once here and captured, so the info window shows the
				// level as of the last UpdateItem call.
				int spellLevel = Main.GetInstance().pm.GetSpellLevel(tag);
				featuredItemLabel.text = SpellMgr.instance.GetDisplayName(tag);

				UIEventListener.Get(featuredTroopSprite.gameObject).onClick = (go) => 
				{
					// A tag whose string contains "summon" opens the army marker window; any other
					// tag opens the spell window at the captured level.
					if(Tag.GetStringFromTag(tag).Contains("summon"))
					{
						WinMgr.GetInstance().ShowArmyMarkerInfoWin(tag);
					}
					else
					{
						WinMgr.GetInstance().ShowSpellInfoWin(tag, spellLevel);
					}
				};
			}
			else if(Util.IsItem(tag))
			{
				// Hack to get the artifact token sprite!
				string spriteName = string.Copy(m_item.key);
				// The call can replace the local spriteName through ref; m_item.key is not
				// reassigned.
				Util.CheckArtifactTokenSpriteName(ref spriteName);
				featuredItemSprite.SetUISpriteNameUsingXmlId(spriteName);
				WinMgr.MakePixelPerfectTimesPercent(featuredItemSprite, 1.0f);
				featuredItemLabel.text = EntityConfig.Get(tag).GetDisplayName(null);

				// Only artifact tokens among items show the museum requirement.
				if(Util.IsArtifactToken(tag) && requiresLabel != null)
				{
					bool hasMuseum = Util.HasActiveMuseum();
					requiresLabel.gameObject.SetActive(!hasMuseum);
					requiresLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("sale_item_needs_museum");
				}

				UIEventListener.Get(featuredItemSprite.gameObject).onClick = (obj) => 
				{
					WinMgr.GetInstance().ShowInfoWinSimple(tag, 0, null);
				};
			}
			else if(Util.IsCollectible(tag))
			{
				// National collectibles.
				if(Util.IsNationalCollectible(tag) && requiresLabel != null)
				{
					bool hasEmbassy = Util.HasActiveEmbassy();
					requiresLabel.gameObject.SetActive(!hasEmbassy);
					requiresLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("sale_item_needs_embassy");
				}

				featuredItemSprite.SetUISpriteNameUsingXmlId(m_item.key.ToLower());
				WinMgr.MakePixelPerfectTimesPercent(featuredItemSprite, 1.0f);
				featuredItemLabel.text = CollectibleConfig.Get(tag).GetDisplayName();

				UIEventListener.Get(featuredItemSprite.gameObject).onClick = (obj) =>
				{
					WinMgr.GetInstance().ShowInfoWinTradeItem(tag);
				};
			}
			else if(Util.IsBlessing(tag) && !Util.IsEventBuilding(tag) && !Util.IsEventBlessing(tag))
			{
				featuredItemSprite.SetUISpriteNameUsingXmlId(m_item.key);
				WinMgr.MakePixelPerfectTimesPercent(featuredItemSprite, 1.0f);
				featuredItemLabel.text = EntityConfig.Get(tag).GetDisplayName(null);

				UIEventListener.Get(featuredItemSprite.gameObject).onClick = (obj) => 
				{
					WinMgr.GetInstance().ShowBlessingInfoWin(tag, 1, false);
				};
			}
			else if(Util.IsLibraryTech(m_item.key))
			{
				// The tech's name doubles as its sprite id.
				TechConfig techConfig = Main.gameConfig.techs[m_item.key];
				string spriteName = techConfig.GetName();
				featuredItemSprite.SetUISpriteNameUsingXmlId(spriteName);
				WinMgr.MakePixelPerfectTimesPercent(featuredItemSprite, 1.0f);
				featuredItemLabel.text = techConfig.GetDisplayName();

				UIEventListener.Get(featuredItemSprite.gameObject).onClick = (obj) => 
				{
					// The library is looked up at click time, so the click does nothing when the
					// player has none.
					EntityController library = Main.GetInstance().tagQuery.GetOne(TagEnum.library);
					if(library != null)
					{
						WinMgr.GetInstance().ShowTechInfoWin(library, library.GetTech(m_item.key));
					}
				};
			}
			else if(Util.IsTroop(tag))
			{
				// The sprite reflects the player's current troop level, with no nation string.
				int troopLevel = Main.GetInstance().pm.GetTroopLevel(tag);
				string spriteName = Util.GetUnitSpriteName(tag, troopLevel, string.Empty);
				featuredItemSprite.SetUISpriteNameUsingXmlId(spriteName);
				WinMgr.MakePixelPerfectTimesPercent(featuredItemSprite, 1.0f);
				featuredItemLabel.text = TroopConfig.GetDisplayName(tag);

				UIEventListener.Get(featuredItemSprite.gameObject).onClick = (obj) => 
				{
					WinMgr.GetInstance().ShowTroopInfoWin(TroopConfig.Get(tag), 0, TagEnum.NULL, false, TagEnum.NULL);
				};
			}
			else if(Util.IsSpell(tag))
			{
				int spellLevel = Main.GetInstance().pm.GetSpellLevel(tag);
				string spriteName = Util.GetSpellSpriteName(tag, spellLevel);
				featuredItemSprite.SetUISpriteNameUsingXmlId(spriteName);
				WinMgr.MakePixelPerfectTimesPercent(featuredItemSprite, 1.0f);
				featuredItemLabel.text = SpellMgr.instance.GetDisplayName(tag);

				UIEventListener.Get(featuredItemSprite.gameObject).onClick = (obj) => 
				{
					if(Tag.GetStringFromTag(tag).Contains("summon"))
					{
						WinMgr.GetInstance().ShowArmyMarkerInfoWin(tag);
					}
					else
					{
						WinMgr.GetInstance().ShowSpellInfoWin(tag, spellLevel);
					}
				};
			}
			else if(Util.IsCoalition(tag))
			{
				// The coalition level is captured here and passed to the info window on click.
				int coalitionLevel = Main.GetInstance().pm.GetCoalitionLevel(tag);
				featuredItemSprite.SetUISpriteNameUsingXmlId(Tag.GetStringFromTag(tag));
				WinMgr.MakePixelPerfectTimesPercent(featuredItemSprite, 1.0f);
				featuredItemLabel.text = EntityConfig.Get(tag).GetAltDisplayName();

				UIEventListener.Get(featuredItemSprite.gameObject).onClick = (obj) => 
				{
					WinMgr.GetInstance().ShowInfoWinSimple(tag, coalitionLevel, null);
				};
			}
			else if(Util.IsGift(tag))
			{
				featuredItemSprite.SetUISpriteNameUsingXmlId(m_item.key);
				WinMgr.MakePixelPerfectTimesPercent(featuredItemSprite, 1.0f);

				// For gifts the amount is treated as the gift size for the name and the info
				// window, while the amount label still reads "x" plus that number.
				featuredItemLabel.text = AllianceGiftData.GetNameBySize(m_item.amount);

				UIEventListener.Get(featuredItemSprite.gameObject).onClick = (obj) =>
				{
					WinMgr.GetInstance().ShowInfoWinAllianceGift(m_item.amount);
				};
			}
			else if(Util.IsTravelingMerchant(tag))
			{
				featuredItemSprite.SetUISpriteNameUsingXmlId(m_item.key);
				WinMgr.MakePixelPerfectTimesPercent(featuredItemSprite, 1.0f);
				featuredItemLabel.text = EntityConfig.Get(tag).GetDisplayName(null);

				UIEventListener.Get(featuredItemSprite.gameObject).onClick = (obj) => 
				{
					// Center on TM
					EntityController TM = Main.GetInstance().tagQuery.GetOne(TagEnum.traveling_merchant);
					if(TM != null)
					{
						// Both the promo and event windows are hidden before the camera moves to
						// the merchant's iso position.
						WinMgr.GetInstance().HidePromoWin();
						WinMgr.GetInstance().HideEventWin();
						
						Util.CenterCameraOnIsoPosition(TM.isobody.position, () => {});
					}
				};
			}
			else if(Util.IsPlaceableObject(tag) || Util.IsBlessing(tag))
			{
				featuredItemSprite.SetUISpriteNameUsingXmlId(m_item.key);
				WinMgr.MakePixelPerfectTimesPercent(featuredItemSprite, 1.0f);
				featuredItemLabel.text = EntityConfig.Get(tag).GetDisplayName(null);

				UIEventListener.Get(featuredItemSprite.gameObject).onClick = (obj) => 
				{
					// Global expiration data goes to the info window only when the item is flagged
					// as globally expiring.
					if(m_item.isGlobalExpiration)
					{
						WinMgr.GetInstance().ShowInfoWinSimple(tag, m_item.level, m_item.globalExpirationData);
					}
					else
					{
						WinMgr.GetInstance().ShowInfoWinSimple(tag, m_item.level, null);
					}
				};
			}
			else if(Util.IsConsumable(tag))
			{
				ConsumableConfig consumableConfig = ConsumableConfig.Get(tag);
				// m_item.level picks the consumable level here, whereas the mystery-box path uses
				// the index parsed from the highlighted tag.
				featuredItemSprite.SetUISpriteNameUsingXmlId(consumableConfig.GetLevelSpriteName(m_item.level));
				WinMgr.MakePixelPerfectTimesPercent(featuredItemSprite, 1.0f);
				featuredItemLabel.text = consumableConfig.GetLevelDisplayName(m_item.level);
				
				if(requiresLabel != null)
				{
					// The archive requirement appears only while the player has no active archive.
					bool hasArchive = Util.HasActiveArchive();
					requiresLabel.gameObject.SetActive(!hasArchive);
					requiresLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("sale_item_needs_archive");
				}
				
				UIEventListener.Get(featuredItemSprite.gameObject).onClick = (obj) => 
				{
					WinMgr.GetInstance().ShowInfoWinConsumable(tag, m_item.level);
				};
			}
		}
		
		// Expiration Date, local
		if(m_item.globalExpirationData != null)
		{
			// This runs after every category branch; without expiration data the label stays
			// hidden by the reset at the top.
			string localExpireDate = Main.GetInstance().miscMessagesMgr.GetWithLoc("global_expiration_expire_text");
			string timeDate = UIMarkup.GetDateStringSansYear(m_item.globalExpirationData.expirationTimeSeconds);
			
			// The text is the localized prefix, then the orange color markup, then the date
			// without its year, then a space and the localized UTC label.
			expirationLabel.text = localExpireDate + UIMarkup.orangeColor + timeDate + " " + Main.GetInstance().miscMessagesMgr.GetWithLoc("inventory_utc_label");
			expirationLabel.gameObject.SetActive(true);
		}
	}
}
