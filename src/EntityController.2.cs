using System;
using System.Collections.Generic;
using UnityEngine;

public partial class EntityController : MonoBehaviour
{
   public void OnRemovedFromSimulation()
   {
      // The per-type count is decremented first, before any component is told, and InSimulation is
      // cleared before any component callback runs.
      this.RemoveCountByType(this.entityId);
      this.InSimulation = false;
      if (this.isobody != null)
      {
         this.isobody.OnRemovedFromSimulation();
      }

      if (this.m_tag != null)
      {
         this.m_tag.OnRemovedFromSimulation();
      }

      // Deselection happens before the display and overlays are torn down, so the selection UI
      // does not keep pointing at the removed entity.
      if (Main.GetInstance().GameInput.isSelected(this))
      {
         Main.GetInstance().GameInput.DoUnselect(false);
      }

      if (this.display != null)
      {
         this.display.OnRemovedFromSimulation();
      }

      if (this.m_healthBar != null)
      {
         this.m_healthBar.OnRemoveFromSimulation();
      }

      if (this.m_overlay != null)
      {
         this.m_overlay.OnRemovedFromSimulation();
      }

      // The Unity null check on gameObject guards GetComponent against an entity whose GameObject
      // has already been destroyed.
      if (base.gameObject != null)
      {
         SelectedUnitCircle component = base.GetComponent<SelectedUnitCircle>();
         if (component && component)
         {
            component.OnRemovedFromSimulation();
         }
      }

      if (this.m_building != null)
      {
         this.m_building.OnRemovedFromSimulation();
      }

      if (this.m_troopContainer != null)
      {
         this.m_troopContainer.OnRemovedFromSimulation();
      }

      if (this.m_troop != null)
      {
         this.m_troop.OnRemovedFromSimulation();
      }

      if (this.m_group != null)
      {
         this.m_group.OnRemovedFromSimulation();
      }

      if (this.m_ammoBar != null)
      {
         this.m_ammoBar.OnRemovedFromSimulation();
      }

      if (this.m_citizenHome != null)
      {
         this.m_citizenHome.OnRemovedFromSimulation();
      }

      if (this.m_garrisonedDefender != null)
      {
         this.m_garrisonedDefender.OnRemovedFromSimulation();
      }

      if (this.m_spellResearch != null)
      {
         this.m_spellResearch.OnRemovedFromSimulation();
      }

      if (this.m_gatherable != null)
      {
         this.m_gatherable.OnRemovedFromSimulation();
      }

      if (this.m_terraCottaCamp != null)
      {
         this.m_terraCottaCamp.OnRemovedFromSimulation();
      }

      if (this.m_spellMarker != null)
      {
         this.m_spellMarker.OnRemovedFromSimulation();
      }

      if (this.m_road != null)
      {
         this.m_road.OnRemovedFromSimulation();
      }

      if (this.m_trap != null)
      {
         this.m_trap.OnRemovedFromSimulation();
      }

      if (this.m_wonder != null)
      {
         this.m_wonder.OnRemovedFromSimulation();
      }

      if (this.m_ninjaCamp != null)
      {
         this.m_ninjaCamp.OnRemovedFromSimulation();
      }

      if (this.m_eventBuilding != null)
      {
         this.m_eventBuilding.OnRemovedFromSimulation();
      }

      if (this.m_eventGeneralBuilding != null)
      {
         this.m_eventGeneralBuilding.OnRemovedFromSimulation();
      }

      if (this.m_eventSpellFactory != null)
      {
         this.m_eventSpellFactory.OnRemovedFromSimulation();
      }

      if (this.m_tollCollector != null)
      {
         this.m_tollCollector.OnRemovedFromSimulation();
      }

      if (this.m_harvest != null)
      {
         this.m_harvest.OnRemovedFromSimulation();
      }

      if (this.m_armory != null)
      {
         this.m_armory.OnRemovedFromSimulation();
      }

      if (this.m_university != null)
      {
         this.m_university.OnRemovedFromSimulation();
      }

      if (this.m_museum != null)
      {
         this.m_museum.OnRemovedFromSimulation();
      }

      if (this.m_serverHarvest != null)
      {
         this.m_serverHarvest.OnRemovedFromSimulation();
      }

      if (this.m_emissary != null)
      {
         this.m_emissary.OnRemovedFromSimulation();
      }

      if (this.m_eventPresentWorkshop != null)
      {
         this.m_eventPresentWorkshop.OnRemovedFromSimulation();
      }

      if (this.m_eventPresentWorkshopV2 != null)
      {
         this.m_eventPresentWorkshopV2.OnRemovedFromSimulation();
      }

      if (this.m_leagueBoat != null)
      {
         this.m_leagueBoat.OnRemovedFromSimulation();
      }

      if (this.m_port != null)
      {
         this.m_port.OnRemovedFromSimulation();
      }

      if (this.m_turtleShip != null)
      {
         this.m_turtleShip.OnRemovedFromSimulation();
      }

      if (this.m_library != null)
      {
         this.m_library.OnRemovedFromSimulation();
      }

      if (this.m_upgrade != null)
      {
         this.m_upgrade.OnRemovedFromSimulation();
      }

      if (this.m_vault != null)
      {
         this.m_vault.OnRemovedFromSimulation();
      }

      if (this.m_activation != null)
      {
         this.m_activation.OnRemovedFromSimulation();
      }

      if (this.m_generalDefender != null)
      {
         this.m_generalDefender.OnRemovedFromSimulation();
      }

      if (this.m_supplyDrop != null)
      {
         this.m_supplyDrop.OnRemovedFromSimulation();
      }

      if (this.m_eventHarvest != null)
      {
         this.m_eventHarvest.OnRemoveFromSimulation();
      }

      if (this.m_decoyTrap != null)
      {
         this.m_decoyTrap.OnRemovedFromSimulation();
      }

      if (this.m_crownDock != null)
      {
         this.m_crownDock.OnRemovedFromSimulation();
      }

      if (this.m_archiveHelper != null)
      {
         this.m_archiveHelper.OnRemovedFromSimulation();
      }

      if (this.m_worldWarLoot != null)
      {
         this.m_worldWarLoot.OnRemovedFromSimulation();
      }
   }

   public Tag GetTagComponent()
   {
      return this.m_tag;
   }

   public GroupChild GetGroupChild()
   {
      return this.m_groupChild;
   }

   public Overlay GetOverlayComponent()
   {
      return this.m_overlay;
   }

   public void LoadPersistenceData(object jsonEntity)
   {
      if (jsonEntity == null)
      {
         return;
      }

      Dictionary<string, object>[] array =
          (jsonEntity as Dictionary<string, object>)["components"] as Dictionary<string, object>[];
      foreach (Dictionary<string, object> dictionary in array)
      {
         string componentType = (string)dictionary["componentType"];
         // Both the current and the legacy IsoBody type strings load into the same isobody, so
         // older saves still place the entity.
         if (!(componentType == "I2") && !(componentType == "IsoBody"))
         {
            // Any component type other than EntityController and the IsoBody strings is ignored at
            // this level.
            if (componentType == "EntityController")
            {
               this.LoadObject(dictionary["data"]);
            }
         }
         else
         {
            // A version mismatch is only logged; the data is still loaded into isobody below, so a
            // wrong-version save is not rejected here.
            if (!(componentType == Util.GetCorrectIsoBodyString(this.isobody.ec.pm)))
            {
               UnityEngine.Debug.LogError("Mismatched IsoBody Version");
            }

            this.isobody.LoadObject(dictionary["data"]);
         }
      }
   }

   public void RemoveNonPersistentStats()
   {
      if (this.m_upgrade != null)
      {
         this.m_upgrade.RemoveNonPersistentStats();
      }
   }

   public void DeltaCitizensReadyToAttack(int val)
   {
      // Only huntable entities track citizens ready to attack; on others the delta is dropped.
      if (this.m_huntable != null)
      {
         this.m_huntable.numCitizensReadyToAttack += val;
      }
   }

   public void LoadUpgradeHelper(object obj)
   {
      // obj must be a dictionary; a null or non-dictionary value throws here, unlike
      // LoadStatsHelper which returns quietly.
      if ((obj as Dictionary<string, object>).Count > 0 && this.m_upgrade != null)
      {
         this.m_upgrade.LoadObject(obj);
      }
   }

   public void LoadStatsHelper(object obj)
   {
      if (!(obj is Dictionary<string, object>))
      {
         return;
      }

      // An empty stats dictionary leaves the current stats as they are instead of loading over
      // them.
      if ((obj as Dictionary<string, object>).Count > 0)
      {
         this.m_stats.LoadObject(obj);
      }
   }

   public void FillInfoBarDataList(List<InfoBarData> infoBarDataList, bool includeBonuses = false, bool simple = false)
   {
      if (this.m_building != null)
      {
         this.m_building.FillInfoBarDataList(infoBarDataList, includeBonuses);
      }

      if (this.m_townHall != null)
      {
         this.m_townHall.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_activation != null)
      {
         this.m_activation.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_cannon != null)
      {
         this.m_cannon.FillInfoBarDataList(infoBarDataList, includeBonuses);
      }

      if (this.m_doDamageAoE != null)
      {
         this.m_doDamageAoE.FillInfoBarDataList(infoBarDataList, includeBonuses);
      }

      if (this.m_goldMine != null)
      {
         this.m_goldMine.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_goodyHut != null)
      {
         this.m_goodyHut.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_item != null)
      {
         this.m_item.FillInfoBarDataList(infoBarDataList);
      }

      // Entities that harvest show only the harvest data; container and server-harvest data appear
      // only when there is no m_harvest.
      if (this.m_harvest != null)
      {
         this.m_harvest.FillInfoBarDataList(infoBarDataList);
      }
      else
      {
         if (this.m_resourceContainer != null)
         {
            this.m_resourceContainer.FillInfoBarDataList(infoBarDataList);
         }

         if (this.m_serverHarvest != null)
         {
            this.m_serverHarvest.FillInfoBarDataList(infoBarDataList);
         }
      }

      if (this.m_toll != null)
      {
         this.m_toll.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_troopContainer != null)
      {
         this.m_troopContainer.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_trade != null)
      {
         this.m_trade.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_port != null)
      {
         this.m_port.FillInfoBarData(infoBarDataList);
      }

      if (this.m_wonder != null)
      {
         this.m_wonder.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_defenderFactory != null)
      {
         this.m_defenderFactory.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_trap != null)
      {
         this.m_trap.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_goodyCamp != null)
      {
         this.m_goodyCamp.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_general != null)
      {
         this.m_general.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_generalDefender != null)
      {
         this.m_generalDefender.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_allianceGate != null)
      {
         this.m_allianceGate.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_spellFactory != null)
      {
         this.m_spellFactory.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_troopSpellContainer != null)
      {
         this.m_troopSpellContainer.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_tradeGoodContainer != null)
      {
         this.m_tradeGoodContainer.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_huntable != null)
      {
         this.m_huntable.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_gatherable != null)
      {
         this.m_gatherable.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_vault != null)
      {
         this.m_vault.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_powerPlant != null)
      {
         this.m_powerPlant.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_eventBuilding != null)
      {
         this.m_eventBuilding.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_boost != null)
      {
         this.m_boost.FillInfoBarDataList(infoBarDataList, simple);
      }

      if (this.m_ninjaCamp != null)
      {
         this.m_ninjaCamp.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_eventGeneralBuilding != null)
      {
         this.m_eventGeneralBuilding.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_eventSpellFactory != null)
      {
         this.m_eventSpellFactory.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_eventDonateBuilding != null)
      {
         this.m_eventDonateBuilding.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_embassy != null)
      {
         this.m_embassy.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_coalition != null)
      {
         this.m_coalition.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_troop != null)
      {
         this.m_troop.FillInfoBarDataList(infoBarDataList, includeBonuses);
      }

      if (this.m_eventHarvest != null)
      {
         this.m_eventHarvest.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_museum != null)
      {
         this.m_museum.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_partisan != null)
      {
         this.m_partisan.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_bastion != null)
      {
         this.m_bastion.FillInfoBarDataList(infoBarDataList);
      }

      if (this.m_troopDamageReductionHelper != null)
      {
         this.m_troopDamageReductionHelper.FillInfoBarDataList(infoBarDataList);
      }
   }

   public bool IsTowerTroop()
   {
      return Tag.HasTag(this, TagEnum.tower_troop);
   }

   public bool IsTower()
   {
      return this.m_cannon != null || this.m_doDamageAoE != null;
   }

   public void SetIsExpandSelectionChild(bool value)
   {
      if (this.m_expandSelection != null)
      {
         this.m_expandSelection.IsChild = value;
      }

      if (this.m_gate != null)
      {
         this.m_gate.IsChild = value;
      }
   }

   public bool IsChildInExpandSelection()
   {
      return (this.m_expandSelection != null && this.m_expandSelection.IsChild) ||
             (this.m_gate != null && this.m_gate.IsChild);
   }

   public bool IsParentInExpandSelection()
   {
      return this.m_expandSelection != null && this.m_expandSelection.GetAllSelected().Count > 0;
   }

   public bool IsRebateAvailable()
   {
      // Child entities in an expanded selection never offer a rebate themselves; the parent
      // handles the group.
      if (this.IsChildInExpandSelection())
      {
         return false;
      }

      if (this.m_upgrade != null)
      {
         // The rebate is checked with index 0 for an upgrade; a gem rebate is never offered.
         KeyValuePair<TagEnum, int> rebate = this.m_upgrade.GetRebate(true, 0, false);
         if (rebate.Key == TagEnum.GEMS || !this.m_upgrade.CanDoRebate())
         {
            return false;
         }
      }

      // A port at level 0 gets no rebate, and no entity gets one unless the player's
      // BUILDING_REBATE_AMOUNT stat is positive.
      return !this.IsEventBuilding() && (this.m_port == null || this.GetLevel() != 0) &&
             this.pm.GetTotalStat(TagEnum.BUILDING_REBATE_AMOUNT) > 0;
   }

   public bool IsInLowestEntitiesSelection()
   {
      // Without an expanded selection, or with an empty lowest set, every entity counts as lowest.
      return this.m_expandSelection == null ||
             (this.m_expandSelection.GetLowestEntitiesInSelection().Count == 0 ||
              this.m_expandSelection.GetLowestEntitiesInSelection().Contains(this));
   }

   public void GiveRebate_Upgrade_SingleAndExpandedSelection(bool isUpgrade = true, int numPreviousAdded = 0,
       bool isLastRoad = false, bool useAlternateResource = false)
   {
      // flag means "rebate the whole expanded selection", flag2 means "rebate this entity alone".
      bool flag = this.m_expandSelection != null;
      bool flag2 = this.m_upgrade != null;
      // Roads never use the expanded-selection path even when they have m_expandSelection, so each
      // road segment rebates on its own.
      if (this.HasTag(TagEnum.road))
      {
         flag = false;
      }

      if (!flag2 && !flag)
      {
         return;
      }

      TagEnum key = TagEnum.DEFAULT;
      int total_value = 0;
      // When there is no expanded selection an empty list stands in, so the loop below is skipped
      // and the single-entity branch runs.
      List<EntityController> list = flag ? this.m_expandSelection.GetLowestEntitiesInSelection() : new List<EntityController>();
      // An expanded selection with no lowest entities falls through to the single-entity rebate,
      // as if nothing were selected.
      if (flag && list.Count > 0)
      {
         foreach (EntityController entityController in list)
         {
            if (entityController.m_upgrade != null)
            {
               this.DoRebate(entityController, ref key, ref total_value, isUpgrade, numPreviousAdded, useAlternateResource);
               // Only the entity that started the action pays through StartUpgrade_WithPay; the
               // other selected entities start without paying.
               if (entityController != this)
               {
                  entityController.StartUpgrade(false, useAlternateResource);
               }
               else
               {
                  entityController.StartUpgrade_WithPay(false, useAlternateResource);
               }
            }
         }
      }
      else if (flag2)
      {
         this.DoRebate(this, ref key, ref total_value, isUpgrade, numPreviousAdded, useAlternateResource);
         // The state is saved right after the single rebate, because the rebate has already been
         // added to the player's stats.
         Main.GetInstance().SavePlayerState();
      }

      // Ordinary buildings always show one message carrying the summed rebate of everything
      // upgraded in this call.
      if (!this.HasTag(TagEnum.road) && !this.HasTag(TagEnum.wall))
      {
         this.DoRebateMessage(key, total_value, true);
         return;
      }

      if (this.HasTag(TagEnum.wall))
      {
         if (isUpgrade)
         {
            this.DoRebateMessage(key, total_value, true);
            return;
         }

         // A wall placement shows a message only for the last wall in a batch, scaling one rebate
         // by the count, e.g. a rebate of 50 with numPreviousAdded 3 shows 50 * 4 = 200.
         if (isLastRoad)
         {
            this.DoRebateMessage(key, total_value * (numPreviousAdded + 1), true);
            return;
         }

         return;
      }
      else
      {
         // Clears the flag set by RoadUpgradeStarted; m_upgrade is used here without a null check,
         // so a road reaching this point must have an upgrade component.
         this.m_upgrade.isRoadUpgrading = false;
         if (isUpgrade)
         {
            this.DoRebateMessage(key, total_value, true);
            return;
         }

         // Road placements only announce on the last road, adding up the rebate for each index
         // 0..numPreviousAdded, since the rebate can change with that index.
         if (isLastRoad)
         {
            int num = 0;
            for (int i = 0; i <= numPreviousAdded; i++)
            {
               KeyValuePair<TagEnum, int> rebate = this.m_upgrade.GetRebate(isUpgrade, i, false);
               num += rebate.Value;
            }

            // isUpgrade is false here, so the message always uses the construction text.
            this.DoRebateMessage(key, num, isUpgrade);
         }
      }
   }

   public void RoadUpgradeStarted()
   {
      this.m_upgrade.isRoadUpgrading = true;
   }

   private void DoRebate(EntityController ec, ref TagEnum key, ref int total_value, bool isUpdate = true,
       int numPreviousAdded = 0, bool useAlternateResource = false)
   {
      // The rebate's key decides which resource is credited; key and total_value keep the last key
      // and the running sum over every call in a batch.
      KeyValuePair<TagEnum, int> rebate = ec.m_upgrade.GetRebate(isUpdate, numPreviousAdded, useAlternateResource);
      // These totals are read before SimAdd, so the analytics event records the player's balance
      // before the rebate.
      int totalStat = this.pm.GetTotalStat(rebate.Key);
      int totalMaxStat = this.pm.GetTotalMaxStat(rebate.Key);
      Analytics.GetEvent<EarnEvent>(null).Rebate(this, rebate.Key, rebate.Value, totalStat, totalMaxStat);
      this.pm.SimAdd(rebate.Key, rebate.Value);
      key = rebate.Key;
      total_value += rebate.Value;
   }

   private void DoRebateMessage(TagEnum rebate_key, int rebate_value, bool isUpdate = true)
   {
      // A zero or negative rebate shows no message at all.
      if (rebate_value > 0)
      {
         // The upgrade text needs both a level above 0 and an upgrade; a level-0 entity always
         // gets the construction text.
         string key = this.GetLevel() > 0 && isUpdate ? "upgrade_complete_rebate" : "construction_complete_rebate";
         string withLoc = Main.GetInstance().miscMessagesMgr.GetWithLoc(key);
         GlobalMessage.Add(string.Format(withLoc, NumericFormatter.ToDelimitedString(rebate_value),
             UIMarkup.GetResourceTextIcon(rebate_key),
             this.GetDisplayName()));
      }
   }

   /// <summary>
   /// Starts upgrades across the expanded selection without granting rebates; only the initiating
   /// entity pays.
   /// </summary>
   public void Upgrade_ExpandedSelection(bool useAlternateResource)
   {
      // The initiating entity must itself be upgradeable, or nothing in the selection is started.
      if (this.m_upgrade == null)
      {
         return;
      }

      if (this.m_expandSelection != null)
      {
         List<EntityController> lowestEntitiesInSelection = this.m_expandSelection.GetLowestEntitiesInSelection();
         if (lowestEntitiesInSelection.Count > 0)
         {
            foreach (EntityController entityController in lowestEntitiesInSelection)
            {
               if (entityController.m_upgrade != null)
               {
                  if (entityController != this)
                  {
                     entityController.StartUpgrade(false, useAlternateResource);
                  }
                  else
                  {
                     entityController.StartUpgrade_WithPay(false, useAlternateResource);
                  }
               }
            }
         }
      }
   }

   public void FillNextLevelDataList(List<InfoBarData> infoBarDataList)
   {
      if (this.m_building != null)
      {
         this.m_building.FillNextLevelDataList(infoBarDataList);
      }

      // A wonder shows only its current-level list in the next-level panel, and every component
      // after it is skipped.
      if (this.m_wonder != null)
      {
         this.m_wonder.FillInfoBarDataList(infoBarDataList);
         return;
      }

      if (this.m_cannon != null)
      {
         this.m_cannon.FillNextLevelDataList(infoBarDataList);
      }

      if (this.m_doDamageAoE != null)
      {
         this.m_doDamageAoE.FillNextLevelDataList(infoBarDataList);
      }

      // The same harvest-first rule as the current-level list, so both panels list the same
      // sections.
      if (this.m_harvest != null)
      {
         this.m_harvest.FillNextLevelDataList(infoBarDataList);
      }
      else
      {
         if (this.m_resourceContainer != null)
         {
            this.m_resourceContainer.FillNextLevelDataList(infoBarDataList);
         }

         if (this.m_serverHarvest != null)
         {
            this.m_serverHarvest.FillNextLevelDataList(infoBarDataList);
         }
      }

      if (this.m_toll != null)
      {
         this.m_toll.FillNextLevelDataList(infoBarDataList);
      }

      if (this.m_trade != null)
      {
         this.m_trade.FillNextLevelDataList(infoBarDataList);
      }

      if (this.m_troopContainer != null)
      {
         this.m_troopContainer.FillNextLevelDataList(infoBarDataList);
      }

      if (this.m_defenderFactory != null)
      {
         this.m_defenderFactory.FillNextLevelDataList(infoBarDataList);
      }

      if (this.m_trap != null)
      {
         this.m_trap.FillNextLevelDataList(infoBarDataList);
      }

      if (this.m_allianceGate != null)
      {
         this.m_allianceGate.FillNextLevelDataList(infoBarDataList);
      }

      if (this.m_vault != null)
      {
         this.m_vault.FillNextLevelDataList(infoBarDataList);
      }

      if (this.m_spellFactory != null)
      {
         this.m_spellFactory.FillNextLevelDataList(infoBarDataList);
      }

      if (this.m_troopSpellContainer != null)
      {
         this.m_troopSpellContainer.FillNextLevelDataList(infoBarDataList);
      }

      if (this.m_tradeGoodContainer != null)
      {
         this.m_tradeGoodContainer.FillNextLevelDataList(infoBarDataList);
      }

      if (this.m_embassy != null)
      {
         this.m_embassy.FillNextLevelDataList(infoBarDataList);
      }

      if (this.m_activation != null)
      {
         this.m_activation.FillNextLevelDataList(infoBarDataList);
      }

      if (this.m_port != null)
      {
         this.m_port.FillNextLevelDataList(infoBarDataList);
      }

      if (this.m_troopFactory != null)
      {
         this.m_troopFactory.FillNextLevelDataList(infoBarDataList);
      }

      if (this.m_museum != null)
      {
         this.m_museum.FillNextLevelDataList(infoBarDataList);
      }

      if (this.m_bastion != null)
      {
         this.m_bastion.FillNextLevelDataList(infoBarDataList);
      }
   }

   public void OnSoftReset()
   {
      if (this.m_replaceOnBuilt != null)
      {
         this.m_replaceOnBuilt.OnSoftReset();
      }
   }

   public void FillWonderPowerList(List<InfoBarData> infoBarDataList)
   {
      if (this.m_wonder != null)
      {
         this.m_wonder.FillInfoBarDataList(infoBarDataList);
      }
   }

   public string GetRecipeDisplayName(string recipeName)
   {
      if (this.m_trade != null)
      {
         return this.m_trade.GetRecipeDisplayName(recipeName);
      }

      if (this.m_shipment != null)
      {
         return this.m_shipment.GetRecipeDisplayName(recipeName);
      }

      return string.Empty;
   }

   public int GetTradeLevelRequirement(string recipeName)
   {
      if (this.m_trade != null)
      {
         return this.m_trade.GetTradeLevelRequirement(recipeName);
      }

      return 0;
   }

   public List<RecipeConfig> GetRecipes()
   {
      if (this.m_trade != null)
      {
         return this.m_trade.GetRecipes();
      }

      return null;
   }

   public List<TagEnum> GetMercenaryTypes()
   {
      if (this.m_trade != null)
      {
         return this.m_trade.GetMercenaryTypes();
      }

      return null;
   }

   public RecipeConfig GetRecipe(string name)
   {
      if (this.m_trade != null)
      {
         return this.m_trade.GetRecipe(name);
      }

      return null;
   }

   public void GetAndUpdateCoalitionInputs(Action OnComplete)
   {
      if (this.m_trade != null)
      {
         this.m_trade.GetAndUpdateCoalitionInputs(OnComplete);
      }
   }

   public int GetQueuedMercenaryCount()
   {
      if (this.m_trade != null)
      {
         return this.m_trade.GetQueuedMercenaryCount();
      }

      return 0;
   }

   public int GetMercenaryCap()
   {
      return this.pm.GetTotalStat(TagEnum.MERCENARIES);
   }

   public TagEnum GetRewardType()
   {
      if (this.m_goldMine != null)
      {
         return this.m_goldMine.GetRewardType();
      }

      if (this.m_goodyHut != null)
      {
         return this.m_goodyHut.GetRewardType();
      }

      return TagEnum.NULL;
   }

   public void CancelExplore()
   {
      if (this.m_goldMine != null)
      {
         this.m_goldMine.CancelMine();
      }

      if (this.m_goodyHut != null)
      {
         this.m_goodyHut.CancelExplore();
      }

      if (this.m_goodyCamp != null)
      {
         this.m_goodyCamp.CancelExplore();
      }
   }

   public void FinishCollect()
   {
      if (this.m_goldMine != null)
      {
         this.m_goldMine.FinishCollect(false);
      }

      if (this.m_goodyHut != null)
      {
         this.m_goodyHut.FinishCollect();
      }

      if (this.m_goodyCamp != null)
      {
         this.m_goodyCamp.FinishCollect();
      }
   }

   public void StartCollect()
   {
      if (this.m_goldMine != null)
      {
         this.m_goldMine.StartCollect();
      }

      if (this.m_goodyHut != null)
      {
         this.m_goodyHut.StartCollect();
      }

      if (this.m_goodyCamp != null)
      {
         this.m_goodyCamp.StartCollect();
      }
   }

   public bool CanCollect()
   {
      if (this.m_goldMine != null)
      {
         return this.m_goldMine.CanCollect();
      }

      if (this.m_goodyHut != null)
      {
         return this.m_goodyHut.CanCollect();
      }

      // Gold mine first, then goody hut, then goody camp; only the first present component
      // answers.
      return this.m_goodyCamp != null && this.m_goodyCamp.CanCollect();
   }

   public int GetMaxUpgradeLevel()
   {
      if (this.m_upgrade != null)
      {
         return this.m_upgrade.GetMaxUpgradeLevel();
      }

      // Entities without an upgrade component report 100 as their level cap.
      return 100;
   }

   public int GetExplorations()
   {
      if (this.m_goldMine != null)
      {
         return this.m_goldMine.GetMaxUses();
      }

      if (this.m_goodyHut != null)
      {
         return this.m_goodyHut.GetExplorations();
      }

      return 0;
   }

   public bool IsCollecting()
   {
      return this.m_goodyCamp != null && this.m_goodyCamp.IsCollecting();
   }

   public int GetRewardAmount()
   {
      if (this.m_goldMine != null)
      {
         return this.m_goldMine.GetRewardAmount();
      }

      if (this.m_goodyHut != null)
      {
         return this.m_goodyHut.GetRewardAmount();
      }

      if (this.m_huntable != null)
      {
         return this.m_huntable.GetRewardAmount();
      }

      if (this.m_gatherable != null)
      {
         return this.m_gatherable.GetRewardAmount();
      }

      if (this.m_goodyCamp != null)
      {
         return this.m_goodyCamp.GetRewardAmount();
      }

      return 0;
   }

   public float GetCooldownTime()
   {
      if (this.m_goldMine != null)
      {
         return this.m_goldMine.GetCooldownTime();
      }

      if (this.m_goodyHut != null)
      {
         return this.m_goodyHut.GetCooldownTime();
      }

      if (this.m_goodyCamp != null)
      {
         return this.m_goodyCamp.GetCooldownTime();
      }

      return 0f;
   }

   public double GetCooldownTimeLeft()
   {
      if (this.m_goldMine != null)
      {
         // This returns the full cooldown time, not the remaining time, for gold mines and goody
         // huts; goody camps fall through to 0.
         return this.m_goldMine.GetCooldownTime();
      }

      if (this.m_goodyHut != null)
      {
         return this.m_goodyHut.GetCooldownTime();
      }

      return 0.0;
   }

   public float GetCollectTime()
   {
      if (this.m_goldMine != null)
      {
         return this.m_goldMine.GetCollectTime();
      }

      if (this.m_goodyHut != null)
      {
         return this.m_goodyHut.GetCollectTime();
      }

      if (this.m_goodyCamp != null)
      {
         return this.m_goodyCamp.GetCollectTime();
      }

      return 0f;
   }

   public List<TagEnum> GetResourceTypes()
   {
      if (this.m_resourceContainer != null)
      {
         return this.m_resourceContainer.GetResourceTypes();
      }

      return new List<TagEnum>();
   }

   public bool HasResourceType(TagEnum type)
   {
      // No null check: callers must only ask entities that have m_resourceContainer.
      return this.m_resourceContainer.HasResourceType(type);
   }

   public void AddResource(TagEnum type, int amount)
   {
      // These helpers write m_stats directly and do not check that the entity is a container.
      this.m_stats.Add(type, amount);
   }

   public void SetResource(TagEnum type, int amount)
   {
      this.m_stats.Set(type, amount);
   }

   public void RemoveResource(TagEnum type, int amount)
   {
      this.m_stats.Remove(type, amount);
   }

   public int GetResourceAvailable(TagEnum type)
   {
      return this.m_stats.Get(type);
   }

   public bool IsResourceGenerator()
   {
      return this.m_harvest != null;
   }

   public bool IsResourceContainer()
   {
      return this.m_resourceContainer != null;
   }

   public void InitLootableContainerFood(int amount)
   {
      if (this.m_resourceContainer != null)
      {
          m_resourceContainer.InitLootableFood(amount);
      }
   }

   public void InitLootableContainerGold(int amount)
   {
      if (this.m_resourceContainer != null)
      {
         this.m_resourceContainer.InitLootableGold(amount);
      }
   }

   public void InitLootableContainerOil(int amount)
   {
      if (this.m_resourceContainer != null)
      {
         this.m_resourceContainer.InitLootableOil(amount);
      }
   }

   public void InitLootableGeneratorFood(int amount)
   {
      if (this.m_harvest != null)
      {
         this.m_harvest.InitLootableFood(amount);
      }
   }

   public void InitLootableGeneratorGold(int amount)
   {
      if (this.m_harvest != null)
      {
         this.m_harvest.InitLootableGold(amount);
      }
   }

   public void InitLootableGeneratorOil(int amount)
   {
      if (this.m_harvest != null)
      {
         this.m_harvest.InitLootableOil(amount);
      }
   }

   public void InitLootableTradeGoodContainer(TagEnum key)
   {
      if (this.m_tradeGoodContainer != null)
      {
         this.m_tradeGoodContainer.InitLootableTradeGoodContainer(key);
      }
   }

   public int GetAvailableBattleResources(TagEnum type)
   {
      // A harvester that also has a caravan reports the caravan's loot instead of the harvester's.
      if (this.m_harvest != null)
      {
         if (this.m_caravan != null)
         {
            return this.m_caravan.GetAvailableBattleResources(type);
         }

         return this.m_harvest.GetAvailableBattleResources(type);
      }
      else
      {
         // Caravan loot is used only when the entity has neither a harvester nor a resource
         // container.
         if (this.m_resourceContainer != null)
         {
            return this.m_resourceContainer.GetAvailableBattleResources(type);
         }

         if (this.m_caravanLoot != null)
         {
            return this.m_caravanLoot.GetAvailableBattleResources(type);
         }
      }

      return 0;
   }

   public int GetFoodAvailableInGenerator()
   {
      // Food counts both the FOOD resource and the food_mine type; the gold and oil pairs below
      // follow the same pattern.
      if (this.m_harvest != null && (this.m_harvest.GetHarvestResourceType() == TagEnum.FOOD ||
                                     this.m_harvest.GetHarvestResourceType() == TagEnum.food_mine))
      {
         return this.m_harvest.GetHarvestResourceAvailable();
      }

      return 0;
   }

   public float GetGeneratorFoodCap()
   {
      if (this.m_harvest != null && (this.m_harvest.GetHarvestResourceType() == TagEnum.FOOD ||
                                     this.m_harvest.GetHarvestResourceType() == TagEnum.food_mine))
      {
         return this.m_harvest.GetMaxResourceAmount();
      }

      return 0f;
   }

   public int GetGoldAvailableInGenerator()
   {
      if (this.m_harvest != null && (this.m_harvest.GetHarvestResourceType() == TagEnum.GOLD ||
                                     this.m_harvest.GetHarvestResourceType() == TagEnum.caravan))
      {
         return this.m_harvest.GetHarvestResourceAvailable();
      }

      return 0;
   }

   public int GetGeneratorGoldCap()
   {
      if (this.m_harvest != null && (this.m_harvest.GetHarvestResourceType() == TagEnum.GOLD ||
                                     this.m_harvest.GetHarvestResourceType() == TagEnum.caravan))
      {
         return this.m_harvest.GetMaxResourceAmount();
      }

      return 0;
   }

   public int GetOilAvailableInGenerator()
   {
      if (this.m_harvest != null && (this.m_harvest.GetHarvestResourceType() == TagEnum.OIL ||
                                     this.m_harvest.GetHarvestResourceType() == TagEnum.oil_mine))
      {
         return this.m_harvest.GetHarvestResourceAvailable();
      }

      return 0;
   }

   public float GetGeneratorOilCap()
   {
      if (this.m_harvest != null && (this.m_harvest.GetHarvestResourceType() == TagEnum.OIL ||
                                     this.m_harvest.GetHarvestResourceType() == TagEnum.oil_mine))
      {
         return this.m_harvest.GetMaxResourceAmount();
      }

      return 0f;
   }

   public int GetFragmentAvailable()
   {
      if (this.m_serverHarvest != null && (this.m_serverHarvest.GetHarvestResourceType() ==
                                           TagEnum.MYSTERIOUS_FRAGMENT ||
                                           this.m_serverHarvest.GetHarvestResourceType() == TagEnum.museum))
      {
         return this.m_serverHarvest.GetHarvestResourceAvailable();
      }

      return 0;
   }

   public int GetFragmentCap()
   {
      if (this.m_serverHarvest != null && (this.m_serverHarvest.GetHarvestResourceType() ==
                                           TagEnum.MYSTERIOUS_FRAGMENT ||
                                           this.m_serverHarvest.GetHarvestResourceType() == TagEnum.museum))
      {
         return this.m_serverHarvest.GetMaxResourceAmount();
      }

      return 0;
   }

   public double GetTimeUntilCap()
   {
      if (this.m_harvest != null && (this.m_harvest.GetHarvestResourceType() == TagEnum.food_mine ||
                                     this.m_harvest.GetHarvestResourceType() == TagEnum.caravan ||
                                     this.m_harvest.GetHarvestResourceType() == TagEnum.oil_mine ||
                                     this.m_harvest.GetHarvestResourceType() == TagEnum.GOLD ||
                                     this.m_harvest.GetHarvestResourceType() == TagEnum.FOOD ||
                                     this.m_harvest.GetHarvestResourceType() == TagEnum.OIL))
      {
         return this.m_harvest.GetTimeUntilCap();
      }

      if (this.m_serverHarvest != null)
      {
         return this.m_serverHarvest.GetTimeUntilCap();
      }

      // -1 means the entity has no harvester of a listed type and no server harvest, so there is
      // no cap time.
      return -1.0;
   }

   /// <summary>
   /// The container amounts come from m_stats, not from the resource container component.
   /// </summary>
   public int GetGoldAvailableInContainer()
   {
      return this.GetGoldAvailable();
   }

   public int GetFoodAvailableInContainer()
   {
      return this.GetFoodAvailable();
   }

   public int GetOilAvailableInContainer()
   {
      return this.GetOilAvailable();
   }

   public int GetAvailableBattleRoadResources(TagEnum type)
   {
      if (this.m_roadLoot != null)
      {
         return this.m_roadLoot.GetAvailableBattleResources(type);
      }

      return 0;
   }

   public StatsHelper2 GetMaxStats()
   {
      return this.m_maxStats;
   }

   public StatsHelper2 GetStats()
   {
      return this.m_stats;
   }

   public int GetGoldAvailable()
   {
      return this.GetResourceAvailable(TagEnum.GOLD);
   }

   public int GetFoodAvailable()
   {
      return this.GetResourceAvailable(TagEnum.FOOD);
   }

   public int GetOilAvailable()
   {
      return this.GetResourceAvailable(TagEnum.OIL);
   }
}
