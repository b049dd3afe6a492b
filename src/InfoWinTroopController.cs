/*
 * Binds a slot's info button to the info window that matches what the slot shows: a troop, a
 * donated troop model, a spell, a tech, a recipe, a blessing, a building, the revolution notice or
 * a loot item. Each Init stores what its handler needs in fields and replaces the onClick
 * delegate, so the last Init call on an instance wins. Several handlers call
 * SetInfoWinCloseOverride with the previous marker tag or entity controller after opening a
 * window, so that closing it returns to the earlier view. InitTroopModel also wires toggling and
 * removal of troops donated in a world war.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class InfoWinTroopController : MonoBehaviour {
	public GameObject slotButton;
	public GameObject infoRemoveWin;
	public GameObject removeButton;
	public GameObject infoButton;
	public GameObject loadingSprite;

	TagEnum m_type;
	TroopModel m_tm;
	string m_name;
	int m_level;
	TagEnum m_nation;
	bool m_simple;

	/// <summary>
	/// Previous window context. A NULL tag or a null controller means that no close override is
	/// set.
	/// </summary>
	TagEnum m_prevTag;
	EntityController m_prevEC;
	int m_prevLevel;

	public void InitTroop(TagEnum type, TagEnum previousMarker, EntityController previousEC, int level = 0, TagEnum nation = TagEnum.DEFAULT, bool simple = false, int prevLevel = 1, bool wasDonateWin = false, System.Collections.Generic.List<TagEnum> donateTactics = null, Action<TagEnum> donateAction = null) {
		m_type = type;
		m_prevTag = previousMarker;
		m_prevEC = previousEC;
		m_prevLevel = prevLevel;
		m_level = level;
		m_nation = nation;
		m_simple = simple;
		UIEventListener.Get(infoButton).onClick = delegate (GameObject go) {
			if (m_type == TagEnum.NULL) {
				return;
			}
			WinMgr.GetInstance().ShowTroopInfoWin(TroopConfig.Get(m_type), m_level, m_nation, false, m_prevTag);
			// If both a tag and a controller are given, both overrides are set. The donate-window
			// arguments are passed through unchanged.
			if (m_prevTag != TagEnum.NULL) {
				WinMgr.GetInstance().SetInfoWinCloseOverride(m_prevTag, m_simple, m_prevLevel, wasDonateWin, donateTactics, donateAction);
			}
			if (m_prevEC != null) {
				WinMgr.GetInstance().SetInfoWinCloseOverride(m_prevEC, wasDonateWin, donateTactics, donateAction);
			}
		};
	}

	public void InitTroopModel(TroopModel tm, TagEnum previousMarker = TagEnum.NULL, EntityController previousEC = null) {
		m_tm = tm;
		m_prevTag = previousMarker;
		m_prevEC = previousEC;
		// The toggle and removal handlers are wired only when the layout includes the remove
		// window.
		if (infoRemoveWin != null) {
			UIEventListener.Get(gameObject).onClick = delegate (GameObject go) {
				infoRemoveWin.SetActive(!infoRemoveWin.activeSelf);
			};
			if (removeButton != null) {
				UIEventListener.Get(removeButton).onClick = delegate (GameObject go) {
					WorldWarMgr wwMgr = Main.GetInstance().worldWarMgr;
					int warID = wwMgr.GetWarID();
					// Removal goes ahead only if the player's dot exists and has a controller in
					// the world war window. The territory ID is looked up from that controller's
					// object name.
					WorldWarDotData myDot = wwMgr.GetDot(Main.GetInstance().pm.GetPlayerID().id);
					if (myDot != null) {
						WorldWarDotController c = WinMgr.GetInstance().worldWarWin.GetDotController(myDot);
						if (c != null) {
							string cName = c.name;
							Main.GetInstance().GetServer().WorldWarRemoveDonatedTroops(warID, wwMgr.GetTerritoryID(cName), m_tm, delegate (int status) {
								// A status of 0 means success. One donated troop with the same
								// type and nation is then removed from the local list.
								if (status == 0) {
									for (int i = 0 ; i < myDot.currentDonatedTroops.Count ; i++) {
										if (myDot.currentDonatedTroops[i].troopType == m_tm.troopType && myDot.currentDonatedTroops[i].nation == m_tm.nation) {
											myDot.currentDonatedTroops.RemoveAt(i);
											break;
										}
									}
									int count = 0;
									for (int i = 0 ; i < myDot.currentDonatedTroops.Count ; i++) {
										if (myDot.currentDonatedTroops[i].troopType == m_tm.troopType && myDot.currentDonatedTroops[i].nation == m_tm.nation) {
											++count;
										}
									}
									// If matches remain, the CountLabel child shows the new count,
									// so 3 donated minus one removed shows 2. If none remain, the
									// slot is hidden.
									if (count > 0) {
										transform.Find("CountLabel").GetComponent<UILabel>().text = count.ToString();
									} else {
										gameObject.SetActive(false);
									}
									// Flags the parent grid and repositions it at once, then
									// refreshes the swap window and the donated-troop list from
									// the updated dot.
									transform.parent.GetComponent<UIGrid>().repositionNow = true;
									transform.parent.GetComponent<UIGrid>().Reposition();
									WinMgr.GetInstance().worldWarHud.UpdateSwapWin(c);
									WinMgr.GetInstance().worldWarHud.UpdateMyDonateTroops(myDot);
								} else if (Main.GetInstance().IsAtPeacefulHome()) {
									GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("worldwar_donate_error_server_error"),
										TroopConfig.GetDisplayName(m_tm.troopType, m_tm.nation, m_tm.level)));
								}
							});
						}
					}
				};
			}
		}
		UIEventListener.Get(infoButton).onClick = delegate (GameObject go) {
			if (m_tm.troopType == TagEnum.NULL) {
				return;
			}
			WinMgr.GetInstance().ShowTroopInfoWin(TroopConfig.Get(m_tm.troopType), m_tm.level, m_tm.nation);
			if (m_prevTag != TagEnum.NULL) {
				WinMgr.GetInstance().SetInfoWinCloseOverride(m_prevTag);
			}
			if (m_prevEC != null) {
				WinMgr.GetInstance().SetInfoWinCloseOverride(m_prevEC);
			}
		};
	}

	public void InitSpell(string name, TagEnum previousMarker, EntityController previousEC) {
		m_name = name;
		m_prevTag = previousMarker;
		m_prevEC = previousEC;
		UIEventListener.Get(infoButton).onClick = delegate (GameObject go) {
			TagEnum spellName = Tag.GetTagFromString(m_name);
			// Passes the player's current spell level to the spell window.
			int maxLevel = Main.GetInstance().pm.GetSpellLevel(spellName);
			// Troop spells open the army marker window instead of the spell window.
			if (Util.IsTroopSpell(spellName))
				WinMgr.GetInstance().ShowArmyMarkerInfoWin(spellName);
			else
				WinMgr.GetInstance().ShowSpellInfoWin(spellName, maxLevel);
			if (m_prevTag != TagEnum.NULL) {
				WinMgr.GetInstance().SetInfoWinCloseOverride(m_prevTag);
			}
			if (m_prevEC != null) {
				WinMgr.GetInstance().SetInfoWinCloseOverride(m_prevEC);
			}
		};
	}

	public void InitTech(string recipe, EntityController ec) {
		m_name = recipe;
		m_prevEC = ec;
		UIEventListener.Get(infoButton).onClick = delegate (GameObject go) {
			// The tech is looked up on the given controller when the button is clicked.
			WinMgr.GetInstance().ShowTechInfoWin(ec, ec.GetTech(m_name));
		};
	}

	public void InitRecipe(string recipe, EntityController ec) {
		m_name = recipe;
		m_prevEC = ec;
		UIEventListener.Get(infoButton).onClick = delegate (GameObject go) {
			// The recipe is looked up by name on the stored controller at click time, not during
			// Init.
			RecipeConfig tempRC = m_prevEC.GetRecipe(m_name);
			WinMgr.GetInstance().ShowRecipeInfoWin(tempRC);
		};
	}

	public void InitBlessing(TagEnum blessing, EntityController ec = null, bool showBlessingBonus = false) {
		m_type = blessing;
		m_prevEC = ec;
		UIEventListener.Get(infoButton).onClick = delegate (GameObject go) {
			// Blessing info always opens at level 1.
			WinMgr.GetInstance().ShowBlessingInfoWin(m_type, 1, showBlessingBonus);
		};
	}

	public void InitSpell(string name, int spellLevel) {
		m_name = name;
		m_level = spellLevel;
		UIEventListener.Get(infoButton).onClick = delegate (GameObject go) {
			// Names that contain "summon" open as army markers, and all others open the spell
			// window at the stored level.
			if (m_name.Contains("summon"))
				WinMgr.GetInstance().ShowArmyMarkerInfoWin(Tag.GetTagFromString(m_name));
			else
				WinMgr.GetInstance().ShowSpellInfoWin(Tag.GetTagFromString(m_name), m_level);
		};
	}

	public void InitDonatedTroopSpell(TagEnum spellName, int spellLevel) {
		m_name = Tag.GetStringFromTag(spellName);
		m_level = spellLevel;
		UIEventListener.Get(slotButton).onClick = delegate (GameObject go) {
			WinMgr.GetInstance().ShowArmyMarkerInfoWin(spellName);
		};
	}

	public void InitBuilding(TagEnum building, int level) {
		UIEventListener.Get(infoButton).onClick = delegate (GameObject go) {
			WinMgr.GetInstance().ShowInfoWinSimple(building, level);
		};
	}

	public void InitRevolution() {
		// The texts are localized once during Init, with the body filled in with the name of the
		// nation-change age. The popup's callback does nothing.
		string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_icon_revolution_title");
		string body = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_icon_revolution_body"), Age.GetAgeName(GlobalVars.NATION_CHANGE_AGE));
		string ok = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_ok");
		UIEventListener.Get(infoButton).onClick = delegate (GameObject go) {
			WinMgr.GetInstance().ShowOkClosePopup(title, body, delegate (){}, ok);
		};
	}

	/// <summary>
	/// The loot key is resolved on click. Mystery boxes show their contents from the item's extra
	/// data. Any other key is tested against each category in order, and the first match opens its
	/// window; a key that matches no category does nothing.
	/// </summary>
	public void InitLikeMysteryBox(LootItem item) {
		string keyString = item.key;
		UIEventListener.Get(infoButton).onClick = delegate (GameObject go) {
			if (Util.IsMysteryBox(keyString)) {
				MysteryBox box = MysteryBox.GetFromPayload(item.extraData);
				WinMgr.GetInstance().ShowMysteryBoxWinInfoOnly(box);
			}
			else {
				TagEnum tag = Tag.GetTagFromString(keyString);
				int level = item.level;
				if (Util.IsCollectible(tag)) {
					WinMgr.GetInstance().ShowInfoWinTradeItem(tag);
				}
				else if (Util.IsBlessing(tag) && !Util.IsEventBuilding(tag)) {
					WinMgr.GetInstance().ShowBlessingInfoWin(tag, level);
				}
				else if (Util.IsPlaceableObject(tag)) {
					WinMgr.GetInstance().ShowInfoWinSimple(tag, level);
				}
				else if (Util.IsLibraryTech(keyString)) {
					EntityController library = Main.GetInstance().tagQuery.GetOne(TagEnum.library);
					if (library != null)
						WinMgr.GetInstance().ShowTechInfoWin(library, library.GetTech(keyString));
				}
				else if (Util.IsTroop(tag)) {
					WinMgr.GetInstance().ShowTroopInfoWin(TroopConfig.Get(tag), 0);
				}
				else if (Util.IsSpell(tag)) {
					int spellLevel = Main.GetInstance().pm.GetSpellLevel(tag);
					if (keyString.Contains("summon"))
						WinMgr.GetInstance().ShowArmyMarkerInfoWin(tag);
					else
						WinMgr.GetInstance().ShowSpellInfoWin(tag, spellLevel);
				}
				else if (Util.IsItem(tag)) {
					WinMgr.GetInstance().ShowInfoWinInventory(tag, 1);
				}
				else if (Util.IsCoalition(tag)) {
					int coalitionLevel = Main.GetInstance().pm.GetCoalitionLevel(tag);
					// Coalitions open at the player's current coalition level rather than the loot
					// level.
					WinMgr.GetInstance().ShowInfoWinSimple(tag, coalitionLevel);
				}
				else if (Util.IsConsumable(tag)) {
					WinMgr.GetInstance().ShowInfoWinConsumable(tag, level);
				}
			}
		};
	}

}
