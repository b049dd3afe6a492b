/*
 * Builds info bar rows that describe an item's effects, read from the item helper config taken
 * from the entity controller at construction. FillInfoBarDataList walks config.effects in order
 * and appends one InfoBarData for each effect whose tag is one of eight handled tags. Other tags
 * add nothing, and the list is never cleared, so earlier entries stay. Every row's title is the
 * effect amount as text. The subtitle is localized text, filled for spawn, rearm and upgrade
 * effects with a display name looked up from effect.extra.
 */
using UnityEngine;
using System.Collections.Generic;

public class ItemHelper
{
    private ItemHelperConfig config;

    public ItemHelper(EntityController ec)
    {
        // Only the reference read here is used, so if the controller later points at a different
        // config, this helper keeps the old one.
        this.config = ec.c.itemHelperConfig;
    }

    public void FillInfoBarDataList(List<InfoBarData> infoBarDataList)
    {
        foreach (ItemHelperConfig.ItemEffect effect in config.effects)
        {
            if (effect.tag == TagEnum.random_mercenary)
            {
                var infoBarData = new InfoBarData();
                // For random_mercenary, peace_treaty and random_artifact, the subtitle is fixed
                // localized text with no placeholder, so effect.extra is not read.
                infoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_random_mercenary_army");
                infoBarData.title = effect.amount.ToString();
                infoBarData.spriteId = "icon_action_merc_army_cap";
                infoBarDataList.Add(infoBarData);
            }
            else if (effect.tag == TagEnum.peace_treaty)
            {
                var infoBarData = new InfoBarData();
                infoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("info_treaty_length");
                infoBarData.title = effect.amount.ToString();
                infoBarData.spriteId = "icon_action_duration";
                infoBarDataList.Add(infoBarData);
            }
            else if (effect.tag == TagEnum.spawn_animal)
            {
                var infoBarData = new InfoBarData();
                string animalName;
                // The plural display name is used only when amount is above 1, so 0 or 1 reads as
                // singular. For example, amount 3 puts the plural animal name into the subtitle.
                if (effect.amount > 1)
                    animalName = EntityConfig.Get(effect.extra).GetDisplayNamePlural();
                else
                    animalName = EntityConfig.Get(effect.extra).GetDisplayName();
                infoBarData.subtitle = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("info_spawn_animals"), animalName);
                infoBarData.title = effect.amount.ToString();
                infoBarData.spriteId = "icon_action_hunt";
                infoBarDataList.Add(infoBarData);
            }
            else if (effect.tag == TagEnum.spawn_troop)
            {
                var infoBarData = new InfoBarData();
                // effect.extra is used as the troop identifier whose display name fills the
                // localized text's placeholder.
                infoBarData.subtitle = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("info_spawn_troops"), TroopConfig.GetDisplayName(effect.extra));
                infoBarData.title = effect.amount.ToString();
                infoBarData.spriteId = "icon_action_wave_size";
                infoBarDataList.Add(infoBarData);
            }
            else if (effect.tag == TagEnum.spawn_mercenary)
            {
                var infoBarData = new InfoBarData();
                infoBarData.subtitle = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("info_spawn_mercenaries"), TroopConfig.GetDisplayName(effect.extra));
                infoBarData.title = effect.amount.ToString();
                infoBarData.spriteId = "icon_action_wave_size";
                infoBarDataList.Add(infoBarData);
            }
            else if (effect.tag == TagEnum.rearm_trap)
            {
                var infoBarData = new InfoBarData();
                string trapName;
                // This follows the same singular/plural rule as animals: an amount of 1 names the
                // trap in the singular, and 2 or more in the plural.
                if (effect.amount > 1)
                    trapName = EntityConfig.Get(effect.extra).GetDisplayNamePlural();
                else
                    trapName = EntityConfig.Get(effect.extra).GetDisplayName();
                infoBarData.subtitle = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("info_rearm_traps"), trapName);
                infoBarData.title = effect.amount.ToString();
                infoBarData.spriteId = "icon_wonder_stages";
                infoBarDataList.Add(infoBarData);
            }
            else if (effect.tag == TagEnum.upgrade_building)
            {
                var infoBarData = new InfoBarData();
                // The name is always singular here, whatever the amount, and the amount itself
                // becomes the title.
                string buildingName = EntityConfig.Get(effect.extra).GetDisplayName();
                infoBarData.subtitle = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("coalition_troop_level_title"), buildingName);
                infoBarData.title = effect.amount.ToString();
                infoBarData.spriteId = "icon_wonder_stages";
                infoBarDataList.Add(infoBarData);
            }
            else if (effect.tag == TagEnum.random_artifact)
            {
                var infoBarData = new InfoBarData();
                infoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_random_artifact");
                infoBarData.title = effect.amount.ToString();
                infoBarData.spriteId = "icon_action_duration";
                infoBarDataList.Add(infoBarData);
            }
        }
    }
}
