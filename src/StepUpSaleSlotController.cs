/*
 * Fills one tier card of a step-up sale from a SaleConfig and keeps it current when the card is
 * reused. Init copies the sale items and picks a featured item by key. UpdateRecommendationSlots
 * then hides old slots, applies the lock tint and fills either the large featured area plus a grid
 * or the grid alone. The card's size and the grid's position follow from the number of grid items.
 * The price label shows a placeholder until UpdatePrice is called, and UpdateItemGrid asks the
 * grid to lay itself out again one frame after it is shown.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class StepUpSaleSlotController : MonoBehaviour {
	public UILabel tierTitleLabel;
	public UILabel tierNumberLabel;
	public UILabel priceLabel;
	public UILabel limitLabel;
	public GameObject infoButton;
	public GameObject infoPanel;
	public UILabel infoPanelLabel;
	public GameObject itemGrid;
	public GameObject itemSlot;

	public GameObject featuredItemContainer;
	public GameObject featuredSpriteContainer;
	public UISprite featuredItemSprite;
	public GameObject featuredTroopFlagContainer;
	public UISprite featuredTroopFlagSprite;
	public UISprite featuredTroopSprite;
	public UISprite featuredMysteryBoxSprite;
	public UISprite featuredMysteryBoxItemSprite;
	public GameObject featuredMysteryTroopFlagContainer;
	public UISprite featuredMysteryTroopFlagSprite;
	public UISprite featuredMysteryTroopSprite;
	public UILabel featuredItemLabel;
	public UILabel featuredItemAmountLabel;

	public UILabel infoLabel;
	public UILabel includesLabel;
	public UILabel requiresLabel;
	public UILabel expirationLabel;
	public UILabel oldPriceLabel;
	public UILabel andLabel;

	public GameObject sideGradContainer;
	public GameObject sideSpecialGradContainer;
	public GameObject featuredGradContainer;
	public GameObject featuredSpecialGradContainer;
	public UISprite backingSprite;

	public GameObject lockSprite;
	public GameObject panelContainer;

	/// <summary>
	/// Grey tint at half brightness with full alpha, used for the featured sprites while the tier
	/// is locked.
	/// </summary>
	readonly Color lockedColor = new Color(0.5f, 0.5f, 0.5f, 1f);
	/// <summary>
	/// Slots made for earlier calls are kept here and reused by index, so a card filled more than
	/// once does not keep adding children to the grid.
	/// </summary>
	List<RecommendationSlotController> recommendedSaleSlots;
	int tier;
	int tierCount;
	bool isLocked;

	/// <summary>
	/// Card height with no extra grid rows; each row of up to ITEMS_PER_ROW items adds
	/// ITEM_ROW_OFFSET (see UpdateBackingSpriteHeight).
	/// </summary>
	const int DEFAULT_BACKING_SPRITE_HEIGHT = 375;
	const int ITEMS_PER_ROW = 3;
	const int ITEM_ROW_OFFSET = 350;

	/// <summary>
	/// tier and tierCount must be set before UpdateRecommendationSlots runs, because the featured
	/// and grid code compare them to pick the gradients for the last tier.
	/// </summary>
	public void Init(SaleConfig saleConfig, int tier, int tierCount, bool isLocked) {
		this.tier = tier;
		this.tierCount = tierCount;
		this.isLocked = isLocked;

		// GetFeaturedItem receives this list by ref, so a new list is built and
		// saleConfig.saleItems itself is not the one handed over; after the call, items is what
		// the grid shows next to the featured item.
		List<SaleItem> items = new List<SaleItem>(saleConfig.saleItems);
		this.tierNumberLabel.text = tier.ToString();

		string limitText;
		// A limit of -1 selects the unlimited text; any other value is put into the limit message,
		// e.g. 3 fills the message's placeholder with 3.
		if (saleConfig.purchaseLimitCount == -1) {
			limitText = Main.GetInstance().miscMessagesMgr.GetWithLoc("step_up_sale_unlimited");
		} else {
			limitText = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("step_up_sale_limit"), saleConfig.purchaseLimitCount);
		}
		this.limitLabel.text = limitText;

		// A highlighted chest key takes priority; the highlighted tag is used only when the chest
		// key is null or empty.
		string featuredItemKey = string.IsNullOrEmpty(saleConfig.highlightedChest) ? saleConfig.highlightedTag : saleConfig.highlightedChest;
		SaleItem featuredItem = Util.GetFeaturedItem(ref items, featuredItemKey);

		UpdateRecommendationSlots(items, featuredItem, saleConfig);

		// A localized wait message fills the price until UpdatePrice supplies the formatted store
		// price.
		this.priceLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_please_wait");
		this.andLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("step_up_sale_and");
		this.includesLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("step_up_sale_includes");
		this.tierTitleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("step_up_sale_tier");
	}

	public void UpdatePrice(string formattedPrice) {
		priceLabel.text = formattedPrice;
	}

	/// <summary>
	/// The grid is activated now and repositioned one frame later, after the newly active children
	/// are in place; the second null check covers the grid being destroyed during that frame.
	/// </summary>
	public void UpdateItemGrid() {
		if (itemGrid != null) {
			itemGrid.gameObject.SetActive(true);

			Util.WaitForNextFrame(() => {
				if (itemGrid != null) {
					UIGrid uiGrid = itemGrid.GetComponent<UIGrid>();
					if (uiGrid != null) {
						uiGrid.repositionNow = true;
					}
				}
			});
		}
	}

	/// <summary>
	/// Both branches set every featured sprite, so a reused card that was locked before returns to
	/// white when it is unlocked.
	/// </summary>
	void UpdateLockedState() {
		if (isLocked) {
			lockSprite.SetActive(true);

			featuredItemSprite.color = lockedColor;
			featuredMysteryBoxSprite.color = lockedColor;
			featuredMysteryBoxItemSprite.color = lockedColor;

			featuredTroopFlagSprite.color = lockedColor;
			featuredTroopSprite.color = lockedColor;

			featuredMysteryTroopFlagSprite.color = lockedColor;
			featuredMysteryTroopSprite.color = lockedColor;
		} else {
			lockSprite.SetActive(false);

			featuredItemSprite.color = Color.white;
			featuredMysteryBoxSprite.color = Color.white;
			featuredMysteryBoxItemSprite.color = Color.white;

			featuredTroopFlagSprite.color = Color.white;
			featuredTroopSprite.color = Color.white;

			featuredMysteryTroopFlagSprite.color = Color.white;
			featuredMysteryTroopSprite.color = Color.white;
		}
	}

	/// <summary>
	/// On the first call the list is only created. On later calls every old slot is hidden, and
	/// only the slots that UpdateNormalItems reuses are shown again, so a shorter item list leaves
	/// the surplus slots hidden.
	/// </summary>
	void ResetRecommendationSlots() {
		if (recommendedSaleSlots == null) {
			recommendedSaleSlots = new List<RecommendationSlotController>();
		} else if (recommendedSaleSlots != null) {
			foreach (RecommendationSlotController slot in recommendedSaleSlots._foreach()) {
				slot.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Old slots are reset and the lock tint is applied before any content is set; the branch
	/// depends on whether GetFeaturedItem found an item.
	/// </summary>
	void UpdateRecommendationSlots(List<SaleItem> items, SaleItem featuredItem, SaleConfig saleConfig) {
		ResetRecommendationSlots();
		UpdateLockedState();

		panelContainer.SetActive(true);

		if (featuredItem != null) {
			UpdateFeaturedItem(featuredItem, saleConfig);

			// With a featured item and nothing else to list, the grid, the "and" label and the
			// template slot are hidden and the card keeps its default height.
			if (items.Count == 0) {
				itemGrid.SetActive(false);
				andLabel.gameObject.SetActive(false);
				backingSprite.height = DEFAULT_BACKING_SPRITE_HEIGHT;
				itemSlot.SetActive(false);
			} else if (items.Count > 0) {
				itemGrid.SetActive(true);
				andLabel.gameObject.SetActive(true);
				UpdateNormalItems(items, true);
			}
		} else {
			// With no featured item, the plain gradients are put back in case this card was last
			// used for a final tier, and the whole featured area is hidden so only the grid shows.
			sideGradContainer.SetActive(true);
			sideSpecialGradContainer.SetActive(false);
			featuredGradContainer.SetActive(true);
			featuredSpecialGradContainer.SetActive(false);

			includesLabel.gameObject.SetActive(false);
			featuredItemContainer.SetActive(false);
			featuredSpriteContainer.SetActive(false);
			UpdateNormalItems(items, false);
		}
	}

	/// <summary>
	/// Every optional label and sprite is first set to its default state. The type branches below
	/// then turn on only what their item needs, so nothing is left over from an earlier fill of the
	/// same card.
	/// </summary>
	void UpdateFeaturedItem(SaleItem item, SaleConfig saleConfig) {
		featuredItemContainer.SetActive(true);
		featuredSpriteContainer.SetActive(true);
		featuredItemAmountLabel.gameObject.SetActive(true);
		featuredItemAmountLabel.text = "x" + item.amount;

		featuredMysteryBoxSprite.gameObject.SetActive(false);
		featuredMysteryBoxItemSprite.gameObject.SetActive(false);
		oldPriceLabel.gameObject.SetActive(false);
		infoLabel.gameObject.SetActive(false);
		if (requiresLabel != null) {
			requiresLabel.gameObject.SetActive(false);
		}
		expirationLabel.gameObject.SetActive(false);
		featuredItemSprite.gameObject.SetActive(true);
		includesLabel.gameObject.SetActive(true);
		infoPanel.gameObject.SetActive(false);
		// An empty handler replaces any click action bound by an earlier fill; the branches below
		// bind a new one where the item type has an info view.
		UIEventListener.Get(featuredItemSprite.gameObject).onClick = (GameObject go) => {};

		// Only the highest tier gets the special gradients on both the side and the featured area.
		if (tier == tierCount) {
			sideGradContainer.SetActive(false);
			sideSpecialGradContainer.SetActive(true);
			featuredGradContainer.SetActive(false);
			featuredSpecialGradContainer.SetActive(true);
		}

		// Branch order matters: mystery boxes first, then artifacts, then museum currency, and
		// only then is the key turned into a tag for the remaining types.
		if (Util.IsMysteryBox(item.key)) {
			if (item.mysteryBox != null) {
				featuredItemSprite.gameObject.SetActive(false);
				featuredTroopFlagContainer.SetActive(false);

				featuredMysteryBoxSprite.gameObject.SetActive(true);
				featuredMysteryBoxSprite.SetUISpriteNameUsingXmlId(item.mysteryBox.sprite);
				WinMgr.MakePixelPerfectTimesPercent(featuredMysteryBoxSprite, 0.75f);

				// baseTag and level stay NULL and -1 when the highlighted tag names a mystery box
				// or an artifact. Otherwise the inventory key is split into a level and a base
				// name, which is stored in the variable named unused and turned into a tag.
				TagEnum baseTag = TagEnum.NULL;
				int level = -1;
				if (!Util.IsMysteryBox(saleConfig.highlightedTag) && !Util.IsArtifact(saleConfig.highlightedTag)) {
					string unused;
					level = Util.ParseInventoryKey(saleConfig.highlightedTag, out unused);
					baseTag = Tag.GetTagFromString(unused);
				}

				string entityName = String.Empty;

				// This chain picks the picture shown inside the box from the highlighted tag and
				// sets entityName for the "chance at" text.
				if (Util.IsArtifactToken(baseTag)) {
					featuredMysteryBoxItemSprite.gameObject.SetActive(true);
					featuredMysteryTroopFlagContainer.SetActive(false);

					string artifactTokenSpriteName = WinMgr.GetInventoryIcon(saleConfig.highlightedTag); // Artifact token
					if (!String.IsNullOrEmpty(artifactTokenSpriteName)) {
						featuredMysteryBoxItemSprite.SetUISpriteNameUsingXmlId(artifactTokenSpriteName);
					}

					entityName = Util.GetSaleItemDisplayName(baseTag);
				} else if (Util.IsArtifact(saleConfig.highlightedTag)) {
					// The artifact's sprite and name come from the box's loot table, which is
					// fetched from the server. The callback searches guaranteed and possible items
					// together, stops at the first key equal to the highlighted tag, and writes
					// the sprite and info text itself. entityName stays empty on this path.
					Main.GetInstance().GetServer().GetLootTable(item.mysteryBox.lootTable, (Dictionary<string, object> json) => {
						LootTable serverLootTable = LootTable.GetFromServer(json);
						List<LootItem> lootItems = new List<LootItem>(serverLootTable.guaranteedItems);
						lootItems.AddRange(serverLootTable.possibleItems);

						Artifact artifactItem;
						foreach(LootItem lootItem in lootItems) {
							if (lootItem.key == saleConfig.highlightedTag) {
								artifactItem = Artifact.GetFromPayload(lootItem.extraData);
								featuredMysteryBoxItemSprite.gameObject.SetActive(true);
								featuredTroopFlagContainer.SetActive(false);
								featuredMysteryBoxItemSprite.SetUISpriteNameUsingXmlId(artifactItem.spriteName);
								WinMgr.MakePixelPerfectTimesPercent(featuredMysteryBoxItemSprite, 1f);
								infoLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("step_up_sale_chance_at"), artifactItem.displayName);
								break;
							}
						}
					});
				} else if (Util.IsConsumable(baseTag)) {
					featuredMysteryBoxItemSprite.gameObject.SetActive(true);
					featuredMysteryTroopFlagContainer.SetActive(false);

					ConsumableConfig config = ConsumableConfig.Get(baseTag);
					// level comes from the parsed highlighted key, so the icon and name match the
					// level being advertised.
					featuredMysteryBoxItemSprite.SetUISpriteNameUsingXmlId(config.GetLevelSpriteName(level));
					entityName = config.GetLevelDisplayName(level);
				} else if (Util.ShouldShowTroopFlagContainer(baseTag)) {
					featuredMysteryBoxItemSprite.gameObject.SetActive(false);
					featuredMysteryTroopFlagContainer.SetActive(true);
					// Troop-style tags show the first summoned troop, using its key, its level
					// from the shared coefficients and its nation.
					SpellEffectConfig spellEffectConfig = SpellConfig.GetSummonTroopEffect(baseTag);
					string troopSpriteName = Util.GetUnitSpriteName(
						spellEffectConfig.summonedTroopKeys[0],
						spellEffectConfig.summonedTroopLevels[0].Get(ref SpellEffectConfig.spellEffectConfigCoefficients),
						Tag.GetStringFromTag(spellEffectConfig.summonedTroopNations[0]));
					featuredMysteryTroopSprite.SetUISpriteNameUsingXmlId(troopSpriteName);
					entityName = SpellMgr.instance.GetDisplayName(baseTag);
				} else {
					featuredMysteryBoxItemSprite.gameObject.SetActive(true);
					featuredMysteryTroopFlagContainer.SetActive(false);
					featuredMysteryBoxItemSprite.SetUISpriteNameUsingXmlId(WinMgr.GetInventoryIcon(saleConfig.highlightedTag));
					entityName = Util.GetSaleItemDisplayName(baseTag);
				}
				// Buildings are drawn at 0.8 of pixel-perfect size and everything else at 1.2.
				float scale = Util.IsBuilding(baseTag) ? 0.8f : 1.2f;

				WinMgr.MakePixelPerfectTimesPercent(featuredMysteryBoxItemSprite, scale);
				featuredItemLabel.text = item.mysteryBox.displayName;

				infoLabel.gameObject.SetActive(true);
				infoLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("step_up_sale_chance_at"), entityName);

				// A tap on the box or on the item inside it opens the same info-only view of the
				// box.
				UIEventListener.Get(featuredMysteryBoxItemSprite.gameObject).onClick = (GameObject go) => {
					WinMgr.GetInstance().ShowMysteryBoxWinInfoOnly(item.mysteryBox);
				};
				UIEventListener.Get(featuredMysteryBoxSprite.gameObject).onClick = (GameObject go) => {
					WinMgr.GetInstance().ShowMysteryBoxWinInfoOnly(item.mysteryBox);
				};
			}
		} else if (Util.IsArtifact(item.key)) {
			if (item.artifact != null) {
				featuredItemSprite.gameObject.SetActive(true);
				featuredTroopFlagContainer.SetActive(false);

				featuredItemSprite.SetUISpriteNameUsingXmlId(item.artifact.spriteName);
				WinMgr.MakePixelPerfectTimesPercent(featuredItemSprite, 1f);

				featuredItemLabel.text = item.artifact.displayName;

				if (requiresLabel != null) {
					// The museum note appears only when no active museum exists; it is hidden for
					// players who already have one.
					bool hasActiveMuseum = Util.HasActiveMuseum();
					requiresLabel.gameObject.SetActive(!hasActiveMuseum);
					requiresLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("sale_item_needs_museum");
				}

				UIEventListener.Get(featuredItemSprite.gameObject).onClick = (GameObject go) => {
					WinMgr.GetInstance().ShowArtifactWin(item.artifact, showPlaceButton: true, showUpgradeTimeRuby: false);
				};
			}
		} else if (Util.IsMuseumCurrency(item.key)) {
			// The tag supplies the display name and the info window, while the lowercased key is
			// used as the sprite name.
			TagEnum currencyTag = Tag.GetTagFromString(item.key);

			featuredItemSprite.gameObject.SetActive(true);
			featuredTroopFlagContainer.SetActive(false);

			featuredItemLabel.text = UIMarkup.GetResourceTextName(currencyTag);
			featuredItemSprite.SetUISpriteNameUsingXmlId(item.key.ToLower());
			WinMgr.MakePixelPerfectTimesPercent(featuredItemSprite, 1f);

			UIEventListener.Get(featuredItemSprite.gameObject).onClick = (GameObject go) => {
				WinMgr.GetInstance().ShowInfoWinTradeItem(currencyTag);
			};
		} else {
			// all other item types
			TagEnum baseTag = Tag.GetTagFromString(item.key);

			featuredItemSprite.gameObject.SetActive(true);
			featuredTroopFlagContainer.SetActive(false);

			string info = string.Empty;
			// Rubies are checked here explicitly alongside resources. Gems and rubies get fixed
			// sprites and help text; other resources use the key as sprite name and have empty
			// help text.
			if (Util.IsResource(baseTag) || baseTag == TagEnum.RUBIES) {
				string sprite = item.key;
				if (baseTag == TagEnum.GEMS) {
					sprite = "purchased_crowns_smalltest";
					info = Main.GetInstance().miscMessagesMgr.GetWithLoc("hud_crowns_help");
				} else if (baseTag == TagEnum.RUBIES) {
					sprite = "ruby";
					info = Main.GetInstance().miscMessagesMgr.GetWithLoc("hud_rubies_help");
				}

				featuredItemSprite.SetUISpriteNameUsingXmlId(sprite);
				WinMgr.MakePixelPerfectTimesPercent(featuredItemSprite, 1f);

				// The amount is shown in the title with thousands separators, so the separate "x"
				// amount label is hidden.
				featuredItemLabel.text = NumericFormatter.ToDelimitedString(item.amount) + "[crown]";
				featuredItemAmountLabel.gameObject.SetActive(false);

				// A positive oldAmount shows the earlier amount in place of the "includes" label;
				// zero or less keeps the "includes" label.
				if (saleConfig.oldAmount > 0) {
					includesLabel.gameObject.SetActive(false);
					oldPriceLabel.gameObject.SetActive(true);
					oldPriceLabel.text = NumericFormatter.ToDelimitedString(saleConfig.oldAmount);
				} else {
					includesLabel.gameObject.SetActive(true);
					oldPriceLabel.gameObject.SetActive(false);
				}

				if (!string.IsNullOrEmpty(saleConfig.bannerText)) {
					infoLabel.gameObject.SetActive(true);
					infoLabel.text = saleConfig.bannerText;
				} else {
					infoLabel.gameObject.SetActive(false);
				}

				// Tapping the sprite toggles the local info panel. Its state is read before the
				// other bubbles are hidden, so the toggle follows how the panel looked before the
				// tap.
				UIEventListener.Get(featuredItemSprite.gameObject).onClick = (GameObject go) => {
					bool infoPanelActive = infoPanel.activeInHierarchy;

					WinMgr.GetInstance().promoWin.HideAllInfoBubbles();

					if (!infoPanelActive) {
						infoPanel.SetActive(true);
						infoPanelLabel.text = info;
					} else {
						infoPanel.SetActive(false);
					}
				};
			} else if (Util.ShouldShowTroopFlagContainer(baseTag)) {
				featuredItemSprite.gameObject.SetActive(false);
				featuredTroopFlagContainer.SetActive(true);
				SpellEffectConfig spellEffectConfig = SpellConfig.GetSummonTroopEffect(baseTag);
				string troopSpriteName = Util.GetUnitSpriteName(
					spellEffectConfig.summonedTroopKeys[0],
					spellEffectConfig.summonedTroopLevels[0].Get(ref SpellEffectConfig.spellEffectConfigCoefficients),
					Tag.GetStringFromTag(spellEffectConfig.summonedTroopNations[0]));
				featuredTroopSprite.SetUISpriteNameUsingXmlId(troopSpriteName);
				WinMgr.MakePixelPerfectTimesPercent(featuredTroopSprite, 0.7f);
				// The spell level is read once, when the card is filled, and the click handler
				// captures that value.
				int spellLevel = Main.GetInstance().pm.GetSpellLevel(baseTag);

				featuredItemLabel.text = SpellMgr.instance.GetDisplayName(baseTag);

				UIEventListener.Get(featuredTroopSprite.gameObject).onClick = (GameObject go) => {
					// Tags whose name contains "summon" open the army marker info; all others open
					// spell info at the captured level.
					if (Tag.GetStringFromTag(baseTag).Contains("summon")) {
						WinMgr.GetInstance().ShowArmyMarkerInfoWin(baseTag);
					} else {
						WinMgr.GetInstance().ShowSpellInfoWin(baseTag, spellLevel);
					}
				};
			} else if (Util.IsItem(baseTag)) {
				// The sprite name may be rewritten by ref for artifact tokens; working on a local
				// copy leaves item.key as it is.
				string spriteName = string.Copy(item.key);
				Util.CheckArtifactTokenSpriteName(ref spriteName);

				featuredItemSprite.SetUISpriteNameUsingXmlId(spriteName);
				WinMgr.MakePixelPerfectTimesPercent(featuredItemSprite, 1f);
				featuredItemLabel.text = EntityConfig.Get(baseTag).GetDisplayName();

				if (Util.IsArtifactToken(baseTag) && requiresLabel != null) {
					bool hasActiveMuseum = Util.HasActiveMuseum();
					requiresLabel.gameObject.SetActive(!hasActiveMuseum);
					requiresLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("sale_item_needs_museum");
				}

				UIEventListener.Get(featuredItemSprite.gameObject).onClick = (GameObject go) => {
					WinMgr.GetInstance().ShowInfoWinSimple(baseTag);
				};
			} else if (Util.IsCollectible(baseTag)) {
				// Only national collectibles carry the embassy note, and it appears only when no
				// active embassy exists.
				if (Util.IsNationalCollectible(baseTag) && requiresLabel != null) {
					bool hasActiveEmbassy = Util.HasActiveEmbassy();
					requiresLabel.gameObject.SetActive(!hasActiveEmbassy);
					requiresLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("sale_item_needs_embassy");
				}

				featuredItemSprite.SetUISpriteNameUsingXmlId(item.key.ToLower());
				WinMgr.MakePixelPerfectTimesPercent(featuredItemSprite, 1f);
				featuredItemLabel.text = CollectibleConfig.Get(baseTag).GetDisplayName();

				UIEventListener.Get(featuredItemSprite.gameObject).onClick = (GameObject go) => {
					WinMgr.GetInstance().ShowInfoWinTradeItem(baseTag);
				};
			} else if (Util.IsBlessing(baseTag) && !Util.IsEventBuilding(baseTag) && !Util.IsEventBlessing(baseTag)) {
				featuredItemSprite.SetUISpriteNameUsingXmlId(item.key);
				WinMgr.MakePixelPerfectTimesPercent(featuredItemSprite, 1f);
				featuredItemLabel.text = EntityConfig.Get(baseTag).GetDisplayName();

				UIEventListener.Get(featuredItemSprite.gameObject).onClick = (GameObject go) => {
					WinMgr.GetInstance().ShowBlessingInfoWin(baseTag, level: 1);
				};
			} else if (Util.IsLibraryTech(item.key)) {
				// Techs are looked up by the raw key. The click handler opens info only when a
				// library entity exists, and does nothing otherwise.
				TechConfig techConfig = Main.gameConfig.techs[item.key];
				string spriteName = techConfig.GetName();
				featuredItemSprite.SetUISpriteNameUsingXmlId(spriteName);
				WinMgr.MakePixelPerfectTimesPercent(featuredItemSprite, 1f);
				featuredItemLabel.text = techConfig.GetDisplayName();

				UIEventListener.Get(featuredItemSprite.gameObject).onClick = (GameObject go) => {
					EntityController k = Main.GetInstance().tagQuery.GetOne(TagEnum.library);
					if (k != null) {
						WinMgr.GetInstance().ShowTechInfoWin(k, k.GetTech(item.key));
					}
				};
			} else if (Util.IsTroop(baseTag)) {
				// The sprite follows the player's current troop level, not a level stored on the
				// sale item.
				int level = Main.GetInstance().pm.GetTroopLevel(baseTag);
				string spriteName = Util.GetUnitSpriteName(baseTag, level, string.Empty);

				featuredItemSprite.SetUISpriteNameUsingXmlId(spriteName);
				WinMgr.MakePixelPerfectTimesPercent(featuredItemSprite, 1f);
				featuredItemLabel.text = TroopConfig.GetDisplayName(baseTag);

				UIEventListener.Get(featuredItemSprite.gameObject).onClick = (GameObject go) => {
					WinMgr.GetInstance().ShowTroopInfoWin(TroopConfig.Get(baseTag));
				};
			} else if (Util.IsSpell(baseTag)) {
				int spellLevel = Main.GetInstance().pm.GetSpellLevel(baseTag);
				string spriteName = Util.GetSpellSpriteName(baseTag, spellLevel);

				featuredItemSprite.SetUISpriteNameUsingXmlId(spriteName);
				WinMgr.MakePixelPerfectTimesPercent(featuredItemSprite, 1f);
				featuredItemLabel.text = SpellMgr.instance.GetDisplayName(baseTag);

				UIEventListener.Get(featuredItemSprite.gameObject).onClick = (GameObject go) => {
					if (Tag.GetStringFromTag(baseTag).Contains("summon")) {
						WinMgr.GetInstance().ShowArmyMarkerInfoWin(baseTag);
					} else {
						WinMgr.GetInstance().ShowSpellInfoWin(baseTag, spellLevel);
					}
				};
			} else if (Util.IsCoalition(baseTag)) {
				// The coalition level is read once, when the card is filled, and passed to the
				// info window.
				int coalitionLevel = Main.GetInstance().pm.GetCoalitionLevel(baseTag);

				featuredItemSprite.SetUISpriteNameUsingXmlId(Tag.GetStringFromTag(baseTag));
				WinMgr.MakePixelPerfectTimesPercent(featuredItemSprite, 1f);
				featuredItemLabel.text = EntityConfig.Get(baseTag).GetAltDisplayName();

				UIEventListener.Get(featuredItemSprite.gameObject).onClick = (GameObject go) => {
					WinMgr.GetInstance().ShowInfoWinSimple(baseTag, coalitionLevel);
				};
			} else if (Util.IsGift(baseTag)) {
				featuredItemSprite.SetUISpriteNameUsingXmlId(item.key);
				WinMgr.MakePixelPerfectTimesPercent(featuredItemSprite, 1f);
				// For gifts, amount is used as the gift size when looking up both the name and the
				// info window.
				featuredItemLabel.text = AllianceGiftData.GetNameBySize(item.amount);

				UIEventListener.Get(featuredItemSprite.gameObject).onClick = (GameObject go) => {
					WinMgr.GetInstance().ShowInfoWinAllianceGift(item.amount);
				};
			} else if (Util.IsTravelingMerchant(baseTag)) {
				featuredItemSprite.SetUISpriteNameUsingXmlId(item.key);
				WinMgr.MakePixelPerfectTimesPercent(featuredItemSprite, 1f);
				featuredItemLabel.text = EntityConfig.Get(baseTag).GetDisplayName();

				UIEventListener.Get(featuredItemSprite.gameObject).onClick = (GameObject go) => {
					// The tap closes the promo and event windows and centers the camera on the
					// merchant building, but only if one is placed.
					EntityController merchantBuilding = Main.GetInstance().tagQuery.GetOne(TagEnum.traveling_merchant);
					if (merchantBuilding != null) {
						WinMgr.GetInstance().HidePromoWin();
						WinMgr.GetInstance().HideEventWin();

						Util.CenterCameraOnIsoPosition(merchantBuilding.isobody.position, () => {});
					}
				};
			} else if (Util.IsPlaceableObject(baseTag) || Util.IsBlessing(baseTag)) {
				featuredItemSprite.SetUISpriteNameUsingXmlId(item.key);
				WinMgr.MakePixelPerfectTimesPercent(featuredItemSprite, 1f);
				featuredItemLabel.text = EntityConfig.Get(baseTag).GetDisplayName();

				UIEventListener.Get(featuredItemSprite.gameObject).onClick = (GameObject go) => {
					// Items with a global expiration pass its data on, so the info window can show
					// it.
					if (item.isGlobalExpiration) {
						WinMgr.GetInstance().ShowInfoWinSimple(baseTag, item.level, item.globalExpirationData);
					} else {
						WinMgr.GetInstance().ShowInfoWinSimple(baseTag, item.level);
					}
				};
			} else if (Util.IsConsumable(baseTag)) {
				ConsumableConfig config = ConsumableConfig.Get(baseTag);

				featuredItemSprite.SetUISpriteNameUsingXmlId(config.GetLevelSpriteName(item.level));
				WinMgr.MakePixelPerfectTimesPercent(featuredItemSprite, 1f);
				featuredItemLabel.text = config.GetLevelDisplayName(item.level);

				// Consumables show the archive note when no active archive exists.
				if (requiresLabel != null) {
					bool hasActiveArchive = Util.HasActiveArchive();
					requiresLabel.gameObject.SetActive(!hasActiveArchive);
					requiresLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("sale_item_needs_archive");
				}

				UIEventListener.Get(featuredItemSprite.gameObject).onClick = (GameObject go) => {
					WinMgr.GetInstance().ShowInfoWinConsumable(baseTag, item.level);
				};
			}
		}

		// Expiration is turned off near the top of this method and turned on here only when data
		// is present. The text is the localized prefix, orange markup, the end date without a
		// year, and the UTC label.
		if (item.globalExpirationData != null) {
			string expireText = Main.GetInstance().miscMessagesMgr.GetWithLoc("global_expiration_expire_text");
			string endDate = UIMarkup.GetDateStringSansYear(item.globalExpirationData.expirationTimeSeconds);
			expirationLabel.text = expireText + UIMarkup.orangeColor + endDate + " " + Main.GetInstance().miscMessagesMgr.GetWithLoc("inventory_utc_label");
			expirationLabel.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// The card height, gradients and grid offset are set first. Each item then reuses the slot at
	/// its index or clones the template into the grid.
	/// </summary>
	void UpdateNormalItems(List<SaleItem> items, bool hasFeaturedItem) {
		UpdateBackingSpriteHeight(items.Count, hasFeaturedItem);

		if (tier == tierCount) {
			sideGradContainer.SetActive(false);
			sideSpecialGradContainer.SetActive(true);
		}

		UpdateItemGridPosition(hasFeaturedItem);

		int index = 0;
		RecommendationSlotController slot;
		foreach (SaleItem item in items._foreach()) {
			// Slots are reused in order; only when the list runs out is a new child created from
			// the itemSlot template and stored for later fills.
			if (index < recommendedSaleSlots.Count) {
				slot = recommendedSaleSlots[index];
			} else {
				GameObject go = NGUITools.AddChild(itemGrid.gameObject, itemSlot.gameObject);
				slot = go.GetComponent<RecommendationSlotController>();
				recommendedSaleSlots.Add(slot);
			}

			// The index is zero-padded so that name order matches item order, e.g. "009" before
			// "010" rather than "10" before "9".
			slot.name = index.ToString("000") + "_" + item.GetSpriteName();

			// Only mystery boxes and artifacts pass extra data to the slot; all other items pass
			// null.
			object data = null;
			if (Util.IsMysteryBox(item.key)) {
				data = item.mysteryBox;
			} else if (Util.IsArtifact(item.key)) {
				data = item.artifact;
			}

			slot.InitInfoOnly(item.key, item.amount, item.level, data, false, item.globalExpirationData);
			slot.gameObject.SetActive(true);

			index++;
		}

		// The template stays in the grid but is hidden, so only the filled copies are visible.
		itemSlot.SetActive(false);
	}

	/// <summary>
	/// With a featured item, every grid row adds height: 4 items give ceil(4/3) = 2 rows, so 375 +
	/// 2 × 350 = 1075. Without one, the first row fits in the base height: 4 items give 2 − 1 = 1
	/// row, so 725, and 3 items stay at 375. The itemCount &gt; 0 check keeps an empty list from
	/// giving −1 rows.
	/// </summary>
	void UpdateBackingSpriteHeight(int itemCount, bool hasFeaturedItem) {
		backingSprite.height = DEFAULT_BACKING_SPRITE_HEIGHT;

		if (hasFeaturedItem) {
			if (itemCount > 0) {
				int itemRows = Mathf.CeilToInt(itemCount / (float) ITEMS_PER_ROW);
				backingSprite.height += ITEM_ROW_OFFSET * itemRows;
			}
		} else {
			backingSprite.height = 375;

			if (itemCount > 0) {
				int itemRows = Mathf.CeilToInt(itemCount / (float) ITEMS_PER_ROW) - 1;
				backingSprite.height += ITEM_ROW_OFFSET * itemRows;
			}
		}
	}

	/// <summary>
	/// With a featured item the grid moves down to y = −300, below the featured area; otherwise it
	/// sits at y = 0. The x and z positions are kept as they are.
	/// </summary>
	void UpdateItemGridPosition(bool hasFeaturedItem) {
		if (hasFeaturedItem) {
			Vector3 position = itemGrid.transform.localPosition;
			position.y = -300f;
			itemGrid.transform.localPosition = position;
		} else {
			Vector3 position = itemGrid.transform.localPosition;
			position.y = 0;
			itemGrid.transform.localPosition = position;
		}
	}
}
