/*
 * Represents one drop in a loot group. It can be built from a server response dictionary or a
 * saved blob, and each source uses its own key names. The sprite and display name are resolved by
 * testing the key in a fixed order. Mystery boxes and artifacts decode the extraData payload; any
 * other key becomes a tag and is tried against spell, resource, item, entity, peace treaty and
 * consumable lookups. The first match wins, and an empty string is returned when nothing matches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

///<summary>
/// a loot item within lootgroups
///</summary>

public class LootItem {
    public string key;
    public int amount; //how many to drop
    public int level;
    public float chance; //percent chance that loot drops based on normalized chances of loot of this type
    public bool showCase;
    public string extraData; //Valid only for loot pulled from server end loot table.
    public int rollNum = 0; //Set when loot is pulled from a server loot table. Can be used to check if an item was within the first roll.

    public LootItem () {

    }

    /// <summary>
    /// A strict less-than test: with a threshold of 5, a chance of 2.5 is rare but exactly 5 is
    /// not.
    /// </summary>
    public bool IsRare () {
        return chance < GlobalVars.MysteryBoxRarityThreshold;
        
    }

    public string GetSpriteName () {
        // Mystery box and artifact items are built from extraData, which is only set when the
        // source dictionary carried a payload.
        if (Util.IsMysteryBox(key)) {
            MysteryBox mysteryBox = MysteryBox.GetFromPayload(extraData);
            return mysteryBox.sprite;
        } else if (Util.IsArtifact(key)) {
            Artifact artifact = Artifact.GetFromPayload(extraData);
            return artifact.spriteName;

        }
        string spriteName = string.Empty;
        TagEnum tag = Tag.GetTagFromString(key);


        // Spells are tested first, so a tag that is also a resource gets the level-1 spell sprite.
        if (SpellConfig.Get(tag) != null) {
            spriteName = Util.GetSpellSpriteName(tag, 1);
        } else if (Util.IsResource(tag) || Util.IsCollectible(tag) || Util.IsMuseumCurrency(key) ||
            tag == TagEnum.GEMS || tag == TagEnum.RUBIES) {
            spriteName = UIMarkup.GetResourceXmlId(tag);
        } else if (Util.IsItem(tag)) {
            spriteName = Util.GetItemIcon(tag, key);
        } else if (EntityConfig.Get(tag) != null) {
            spriteName = Tag.GetStringFromTag(tag);
        } else if (Util.IsConsumable(tag)) {
            spriteName = WinMgr.GetInventoryIcon(key, level);
        }

        return spriteName;
    }

    public string GetDisplayName () {
        if (Util.IsMysteryBox(key)) {
            MysteryBox mysteryBox = MysteryBox.GetFromPayload(extraData);
            return mysteryBox.displayName;
        } else if (Util.IsArtifact(key)) {
            Artifact artifact = Artifact.GetFromPayload(extraData);
            return artifact.displayName;
        }
            string displayName = string.Empty;
        TagEnum tag = Tag.GetTagFromString(key);
        // The order here differs from GetSpriteName: resources, collectibles and entities are
        // checked before spells.
        if (Util.IsResource(tag) || Util.IsMuseumCurrency(key) || tag == TagEnum.RUBIES) {
            displayName = UIMarkup.GetResourceTextName(tag);
        } else if (Util.IsCollectible(tag)) {
            displayName = CollectibleConfig.Get(tag).GetDisplayName();
        } else if (EntityConfig.Get(tag) != null) {
            displayName = EntityConfig.Get(tag).GetDisplayName(null);
        } else if (SpellConfig.Get(tag) != null) {
            displayName = SpellConfig.Get(tag).GetDisplayName();
        } else if (PeaceTreatyConfig.Get(tag) != null) {
            // A peace treaty is named by its treaty length as a time string, followed by a
            // localized label.
            displayName = UIMarkup.GetTimeString(PeaceTreatyConfig.Get(tag).GetTreatyLength(Main.GetInstance().pm, true), false) +
                " " + Main.GetInstance().miscMessagesMgr.GetWithLoc("market_treaty_name_display");
        } else if (Util.IsConsumable(tag)) {
            displayName = ConsumableConfig.Get(tag).GetLevelDisplayName(level);
        }
        return displayName;
    }


    /// <summary>
    /// Reads the server field names. tag, quantity, percentChance, level and showcase are required,
    /// and Dictionary indexing throws KeyNotFoundException if any is absent. jsonPayload and
    /// rollNum are optional, and rollNum stays 0 without one.
    /// </summary>
    public static LootItem GetFromServer (Dictionary<string,object> item) {

        LootItem loot = new LootItem();
        loot.key = (string)item["tag"];
        loot.amount = Convert.ToInt32(item["quantity"]);
        loot.chance = Convert.ToSingle(item["percentChance"]);
        loot.level = Convert.ToInt32(item["level"]);
        loot.showCase = Convert.ToBoolean(item["showcase"]);

        if (item.ContainsKey("jsonPayload")) {
            loot.extraData = (string)item["jsonPayload"];
        }
        if (item.ContainsKey("rollNum")) {
            loot.rollNum = Convert.ToInt32(item["rollNum"]);
        }
        return loot;
    }

    /// <summary>
    /// Uses keys that match this class's field names (key, amount, chance, showCase, extraData),
    /// unlike the server format above. extraData and rollNum are again optional.
    /// </summary>
    public static LootItem GetFromBlob (Dictionary<string, object> item) {
        LootItem loot = new LootItem();
        loot.key = (string)item["key"];
        loot.amount = Convert.ToInt32(item["amount"]);
        loot.chance = Convert.ToSingle(item["chance"]);
        loot.level = Convert.ToInt32(item["level"]);
        loot.showCase = Convert.ToBoolean(item["showCase"]);

        if (item.ContainsKey("extraData")) {
            loot.extraData = (string)item["extraData"];
        }
        if (item.ContainsKey("rollNum")) {
            loot.rollNum = Convert.ToInt32(item["rollNum"]);
        }
        return loot;
    }
}
