/*
 * Keeps an index from tag values to the entities that carry them, so game code can look entities
 * up by tag instead of scanning every entity. AddTag reads the ushort values in a Tag's tags
 * collection, keeps only the values found in the whitelist built by the constructor, and appends
 * the Tag's entity to a list for each kept value, creating that list the first time the value is
 * seen. RemoveTag walks the tags that already have lists and takes the entity out of each one the
 * Tag carries. Get hands out a read-only live view of one list, and GetAlive, GetOne,
 * GetByEntityId, GetOneByEntityId and GetByString build filtered copies, single results or
 * string-keyed lookups from those lists. Clear drops every list but keeps the whitelist, so the
 * instance can be refilled with later AddTag calls.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Per-instance tag index: each TagQuery has its own dictionary and whitelist, and only the
/// empty-result collection is shared across instances. Entities reach the index only through AddTag
/// and leave it only through RemoveTag or Clear, so the index is only as current as those calls
/// make it.
/// </summary>
public class TagQuery
{
    /// <summary>
    /// Returned by Get for any tag that has no list yet. It wraps a list that nothing else
    /// references, so no code path can add to it, and one instance can be shared by every TagQuery
    /// and every caller without copying.
    /// </summary>
    private static ReadOnlyCollection<EntityController> m_emptyList = new List<EntityController>().AsReadOnly();

    /// <summary>
    /// Maps each whitelisted tag value that has been seen by AddTag to its pair of mutable list and
    /// read-only view. Keys are only ever added, by AddTag, or removed all at once, by Clear;
    /// RemoveTag empties lists but never removes a key, so a tag whose entities are all removed
    /// still has an entry holding an empty list.
    /// </summary>
    Dictionary<TagEnum,MutableImmutableListPair<EntityController>> m_tagListings;
	/// <summary>
	/// Set of tag values AddTag will index; any value not in this set is dropped without error. The
	/// field is public and read again on every AddTag call, so changing its contents after
	/// construction affects later AddTag calls only and leaves already-indexed entities in place.
	/// Setting it to null makes the next AddTag throw a NullReferenceException from the Contains
	/// call.
	/// </summary>
	public HashSet<TagEnum> whiteListTagsHashSet;

    /// <summary>
    /// Creates an empty index and fills the whitelist; no entity is indexed until AddTag is called.
    /// </summary>
    public TagQuery()
    {
        // The dictionary is given TagEnumComparer.Instance, so key equality and hashing for
        // lookups in AddTag, RemoveTag and the Get methods go through that comparer rather than
        // the default one.
        m_tagListings = new Dictionary<TagEnum,MutableImmutableListPair<EntityController>>(TagEnumComparer.Instance);
        // The whitelist is built in a local set and assigned to the field only at the end. A
        // HashSet with the default comparer is used, so membership tests in AddTag are a hash
        // lookup on the enum value rather than a scan of this long list, and the order of the Add
        // calls below has no effect.
        HashSet<TagEnum> tetempWhiteList = new HashSet<TagEnum>();
        // Every value a caller wants to query must appear in this list: a tag value left out here
        // is never given a list, so Get returns the shared empty collection for it even when
        // entities carry it.
        tetempWhiteList.Add(TagEnum.emissary);
        tetempWhiteList.Add(TagEnum.citizen);
        tetempWhiteList.Add(TagEnum.citizen_f);
        tetempWhiteList.Add(TagEnum.peasant_workable);
        tetempWhiteList.Add(TagEnum.event_econ_building);
        tetempWhiteList.Add(TagEnum.building);
        tetempWhiteList.Add(TagEnum.barracks);
        tetempWhiteList.Add(TagEnum.oil_barracks);
        tetempWhiteList.Add(TagEnum.air_barracks);
        tetempWhiteList.Add(TagEnum.tower_air);
        tetempWhiteList.Add(TagEnum.house);
        tetempWhiteList.Add(TagEnum.troop_camp);
        tetempWhiteList.Add(TagEnum.troop_camp_ground);
        tetempWhiteList.Add(TagEnum.troop_camp_air);
        tetempWhiteList.Add(TagEnum.merc_camp);
        tetempWhiteList.Add(TagEnum.mercenary_camp);
        tetempWhiteList.Add(TagEnum.caravan);
        tetempWhiteList.Add(TagEnum.market);
        tetempWhiteList.Add(TagEnum.town_hall);
        tetempWhiteList.Add(TagEnum.alliance_gate);
        tetempWhiteList.Add(TagEnum.gate_base);
        tetempWhiteList.Add(TagEnum.road);
        tetempWhiteList.Add(TagEnum.temple);
        tetempWhiteList.Add(TagEnum.power_plant);
        tetempWhiteList.Add(TagEnum.citizen_home);
        tetempWhiteList.Add(TagEnum.citizen_estate);
        tetempWhiteList.Add(TagEnum.food_mine);
        tetempWhiteList.Add(TagEnum.oil_mine);
        tetempWhiteList.Add(TagEnum.library);
        tetempWhiteList.Add(TagEnum.university);
        tetempWhiteList.Add(TagEnum.museum);
        tetempWhiteList.Add(TagEnum.armory);
        tetempWhiteList.Add(TagEnum.spell_factory);
        // stronghold is added here and again further down; HashSet.Add returns false and leaves
        // the set unchanged on the second call, so the set holds it once. Removing the tag from
        // the whitelist means deleting every line that adds it.
        tetempWhiteList.Add(TagEnum.stronghold);
        tetempWhiteList.Add(TagEnum.fort);
        tetempWhiteList.Add(TagEnum.road_loot_container);
        tetempWhiteList.Add(TagEnum.castle);
        tetempWhiteList.Add(TagEnum.war_academy);
        tetempWhiteList.Add(TagEnum.goody_hut);
        tetempWhiteList.Add(TagEnum.mine);
        tetempWhiteList.Add(TagEnum.economic_building);
        tetempWhiteList.Add(TagEnum.military_building);
        tetempWhiteList.Add(TagEnum.research_building);
        tetempWhiteList.Add(TagEnum.starter_house);
        tetempWhiteList.Add(TagEnum.starter_house2);
        tetempWhiteList.Add(TagEnum.starter_house3);
        tetempWhiteList.Add(TagEnum.oil_barracks_special_deal);
        tetempWhiteList.Add(TagEnum.ur_town_hall);
        tetempWhiteList.Add(TagEnum.acropolis_town_hall);
        tetempWhiteList.Add(TagEnum.pyramid_town_hall);
        tetempWhiteList.Add(TagEnum.CTW_Plague_House);
        // defender_tower_siege is also added again later in the list; the repeat has no effect on
        // the set, and both lines must go to drop it.
        tetempWhiteList.Add(TagEnum.defender_tower_siege);
        tetempWhiteList.Add(TagEnum.CTW_Medieval_Castle);
        tetempWhiteList.Add(TagEnum.air_defense);
        // Flag-like tags are whitelisted next to type tags, so Get can also answer questions such
        // as which entities carry this flag, not only which entities are of this kind.
        tetempWhiteList.Add(TagEnum.has_retrain_army_button);
        tetempWhiteList.Add(TagEnum.command_post);
        tetempWhiteList.Add(TagEnum.world_war_loot_container);
        tetempWhiteList.Add(TagEnum.embassy);
        tetempWhiteList.Add(TagEnum.port);
        tetempWhiteList.Add(TagEnum.expeditionBoat);
        tetempWhiteList.Add(TagEnum.crownPassBoat);
        tetempWhiteList.Add(TagEnum.crownPassBoatContainer);
        tetempWhiteList.Add(TagEnum.crown_dock);
        tetempWhiteList.Add(TagEnum.archive);
        tetempWhiteList.Add(TagEnum.general_defender);
        tetempWhiteList.Add(TagEnum.debris_3x3);
        tetempWhiteList.Add(TagEnum.debris_2x2);
        tetempWhiteList.Add(TagEnum.buildingslot_3x3);
        tetempWhiteList.Add(TagEnum.buildingslot_2x2);
        tetempWhiteList.Add(TagEnum.trap_area);
        tetempWhiteList.Add(TagEnum.hiddenObject);
        tetempWhiteList.Add(TagEnum.khan_building);
        tetempWhiteList.Add(TagEnum.trade_good_container);
        tetempWhiteList.Add(TagEnum.defender_tower_rangedcav);
        tetempWhiteList.Add(TagEnum.mongol_gold_storage);
        tetempWhiteList.Add(TagEnum.mongol_food_storage);
        tetempWhiteList.Add(TagEnum.mongol_tradegood_storage);
        tetempWhiteList.Add(TagEnum.mongol_tent);
        tetempWhiteList.Add(TagEnum.mongol_camp);
        tetempWhiteList.Add(TagEnum.mongol_campslot_3x3);
        // The generic general tag and each named general tag are separate set members. AddTag
        // checks each value an entity carries on its own, so an entity is listed under general
        // only if general itself is among its tag values; a named general tag does not imply it.
        tetempWhiteList.Add(TagEnum.general);
        tetempWhiteList.Add(TagEnum.general_alexander);
        tetempWhiteList.Add(TagEnum.general_cleopatra);
        tetempWhiteList.Add(TagEnum.general_napoleon);
        tetempWhiteList.Add(TagEnum.general_nobunaga);
        tetempWhiteList.Add(TagEnum.general_zhukov);
        tetempWhiteList.Add(TagEnum.general_joanofarc);
        tetempWhiteList.Add(TagEnum.general_churchill);
        tetempWhiteList.Add(TagEnum.general_mongol);
        tetempWhiteList.Add(TagEnum.general_mongol_genghiskhan);
        tetempWhiteList.Add(TagEnum.general_hannibal);
        tetempWhiteList.Add(TagEnum.supplywagon);
        // Broad category tags are listed as well as specific unit tags. An entity carrying several
        // of them, for example a category tag and a unit tag, is appended to one list per
        // whitelisted value it carries.
        tetempWhiteList.Add(TagEnum.player_troop);
        tetempWhiteList.Add(TagEnum.troop);
        tetempWhiteList.Add(TagEnum.mercenary);
        tetempWhiteList.Add(TagEnum.rangedcav);
        tetempWhiteList.Add(TagEnum.soldier);
        tetempWhiteList.Add(TagEnum.archer);
        tetempWhiteList.Add(TagEnum.cavalry);
        tetempWhiteList.Add(TagEnum.rangedsiege);
        tetempWhiteList.Add(TagEnum.lightsiege);
        tetempWhiteList.Add(TagEnum.machinegun);
        tetempWhiteList.Add(TagEnum.commando);
        tetempWhiteList.Add(TagEnum.spy);
        tetempWhiteList.Add(TagEnum.bazooka);
        tetempWhiteList.Add(TagEnum.heavytank);
        tetempWhiteList.Add(TagEnum.armoredcar);
        tetempWhiteList.Add(TagEnum.apc);
        tetempWhiteList.Add(TagEnum.support_heli);
        tetempWhiteList.Add(TagEnum.fighter);
        tetempWhiteList.Add(TagEnum.bomber);
        tetempWhiteList.Add(TagEnum.transport);
        tetempWhiteList.Add(TagEnum.paratrooper);
        tetempWhiteList.Add(TagEnum.heli);
        tetempWhiteList.Add(TagEnum.attack_heli);
        tetempWhiteList.Add(TagEnum.decoy_tank);
        tetempWhiteList.Add(TagEnum.decoy_soldier);
        tetempWhiteList.Add(TagEnum.decoy_assassin);
        tetempWhiteList.Add(TagEnum.ground_unit);
        tetempWhiteList.Add(TagEnum.air_unit);
        tetempWhiteList.Add(TagEnum.flying);
        tetempWhiteList.Add(TagEnum.traveling_merchant);
        tetempWhiteList.Add(TagEnum.traveling_merchant_debris);
        tetempWhiteList.Add(TagEnum.mrl);
        tetempWhiteList.Add(TagEnum.afv);
        tetempWhiteList.Add(TagEnum.eagle_warrior);
        tetempWhiteList.Add(TagEnum.mangonel);
        tetempWhiteList.Add(TagEnum.ghigau);
        tetempWhiteList.Add(TagEnum.marine);
        tetempWhiteList.Add(TagEnum.defender_chariot_archer);
        tetempWhiteList.Add(TagEnum.defender_toa);
        tetempWhiteList.Add(TagEnum.defender_urumi);
        tetempWhiteList.Add(TagEnum.defender_t34);
        tetempWhiteList.Add(TagEnum.kagnew_infantry);
        tetempWhiteList.Add(TagEnum.event_eagle_warrior);
        tetempWhiteList.Add(TagEnum.event_mangonel);
        tetempWhiteList.Add(TagEnum.event_ghigau);
        tetempWhiteList.Add(TagEnum.event_marine);
        tetempWhiteList.Add(TagEnum.event_defender_chariot_archer);
        tetempWhiteList.Add(TagEnum.event_defender_toa);
        tetempWhiteList.Add(TagEnum.event_defender_urumi);
        tetempWhiteList.Add(TagEnum.event_defender_t34);
        tetempWhiteList.Add(TagEnum.event_kagnew_infantry);
        // Tags that differ only by an extra prefix or suffix are distinct values; each one an
        // entity may carry needs its own entry for that entity to show up under it.
        tetempWhiteList.Add(TagEnum.global_expiration_event_present_workshop_v2);
        tetempWhiteList.Add(TagEnum.event_building);
        tetempWhiteList.Add(TagEnum.event_blessing);
        tetempWhiteList.Add(TagEnum.event_troop);
        tetempWhiteList.Add(TagEnum.event_ninja);
        tetempWhiteList.Add(TagEnum.event_ninja_camp);
        tetempWhiteList.Add(TagEnum.event_camel_cataphract);
        tetempWhiteList.Add(TagEnum.event_camel_cataphract_camp);
        tetempWhiteList.Add(TagEnum.event_assassin);
        tetempWhiteList.Add(TagEnum.event_defender_assassin);
        tetempWhiteList.Add(TagEnum.event_assassin_fortress);
        tetempWhiteList.Add(TagEnum.event_elephant_archer);
        tetempWhiteList.Add(TagEnum.event_diamond_mine);
        tetempWhiteList.Add(TagEnum.global_expiration_event_diamond_mine);
        tetempWhiteList.Add(TagEnum.event_tomahawk);
        tetempWhiteList.Add(TagEnum.event_pathfinder);
        // event_turkey, event_boost_turkey and event_boost_tactics are added here and again
        // further down; the later calls leave the set unchanged.
        tetempWhiteList.Add(TagEnum.event_turkey);
        tetempWhiteList.Add(TagEnum.event_boost_turkey);
        tetempWhiteList.Add(TagEnum.event_boost_tactics);
        tetempWhiteList.Add(TagEnum.event_genghiskhan);
        tetempWhiteList.Add(TagEnum.event_genghiskhan_building);
        tetempWhiteList.Add(TagEnum.event_mystery_present);
        tetempWhiteList.Add(TagEnum.event_present_workshop);
        tetempWhiteList.Add(TagEnum.event_voltigeur);
        tetempWhiteList.Add(TagEnum.event_french_consulate);
        tetempWhiteList.Add(TagEnum.event_elephant_stable);
        tetempWhiteList.Add(TagEnum.event_b15_bomber);
        tetempWhiteList.Add(TagEnum.event_b17_bomber);
        tetempWhiteList.Add(TagEnum.event_hanger);
        tetempWhiteList.Add(TagEnum.event_flamethrower);
        tetempWhiteList.Add(TagEnum.event_flamethrower_camp);
        tetempWhiteList.Add(TagEnum.event_mortar);
        tetempWhiteList.Add(TagEnum.event_machinegun);
        tetempWhiteList.Add(TagEnum.event_heavytank);
        tetempWhiteList.Add(TagEnum.event_bazooka);
        tetempWhiteList.Add(TagEnum.event_flammpanzer);
        tetempWhiteList.Add(TagEnum.event_boost_wolf);
        tetempWhiteList.Add(TagEnum.event_wolf);
        tetempWhiteList.Add(TagEnum.event_pirate);
        tetempWhiteList.Add(TagEnum.event_pirate_camp);
        tetempWhiteList.Add(TagEnum.event_jaguar_warrior);
        tetempWhiteList.Add(TagEnum.event_boost_mayan);
        tetempWhiteList.Add(TagEnum.event_transport);
        tetempWhiteList.Add(TagEnum.event_transport_merc);
        tetempWhiteList.Add(TagEnum.special_deal_event_transport_merc);
        tetempWhiteList.Add(TagEnum.event_paratrooper_car);
        tetempWhiteList.Add(TagEnum.event_transport_hangar);
        tetempWhiteList.Add(TagEnum.event_white_ninja);
        tetempWhiteList.Add(TagEnum.event_shieldmaiden);
        tetempWhiteList.Add(TagEnum.event_shieldmaiden_camp);
        tetempWhiteList.Add(TagEnum.event_impi);
        tetempWhiteList.Add(TagEnum.event_zulu_camp);
        tetempWhiteList.Add(TagEnum.event_samurai_bowman_stable);
        tetempWhiteList.Add(TagEnum.event_korean_archer);
        tetempWhiteList.Add(TagEnum.event_greek_cavalry);
        tetempWhiteList.Add(TagEnum.event_roman_soldier);
        tetempWhiteList.Add(TagEnum.event_chinese_archer);
        tetempWhiteList.Add(TagEnum.event_japanese_soldier);
        tetempWhiteList.Add(TagEnum.event_british_archer);
        tetempWhiteList.Add(TagEnum.event_french_cavalry);
        tetempWhiteList.Add(TagEnum.event_german_soldier);
        tetempWhiteList.Add(TagEnum.event_red_baron);
        tetempWhiteList.Add(TagEnum.event_airlift_hangar);
        tetempWhiteList.Add(TagEnum.event_janissary);
        tetempWhiteList.Add(TagEnum.event_defender_janissary);
        tetempWhiteList.Add(TagEnum.event_janissary_camp);
        tetempWhiteList.Add(TagEnum.event_night_witch);
        tetempWhiteList.Add(TagEnum.event_night_witch_merc);
        tetempWhiteList.Add(TagEnum.event_night_witch_hangar);
        tetempWhiteList.Add(TagEnum.event_nato_hangar);
        tetempWhiteList.Add(TagEnum.event_bazooka_tower);
        tetempWhiteList.Add(TagEnum.event_bazooka_sentry);
        tetempWhiteList.Add(TagEnum.global_expiration_event_bazooka_sentry);
        tetempWhiteList.Add(TagEnum.event_b45_tornado);
        tetempWhiteList.Add(TagEnum.event_b45_tornado_merc);
        tetempWhiteList.Add(TagEnum.event_rabbit_warrior);
        tetempWhiteList.Add(TagEnum.event_yumi_samurai);
        tetempWhiteList.Add(TagEnum.event_defender_yumi_samurai);
        tetempWhiteList.Add(TagEnum.event_doppelsoldner);
        tetempWhiteList.Add(TagEnum.event_retiarius_gladiator);
        tetempWhiteList.Add(TagEnum.event_defender_retiarius_gladiator);
        tetempWhiteList.Add(TagEnum.event_mongol_orlok);
        tetempWhiteList.Add(TagEnum.event_power_plant);
        tetempWhiteList.Add(TagEnum.global_expiration_event_power_plant);
        tetempWhiteList.Add(TagEnum.event_cold_war_power_plant);
        tetempWhiteList.Add(TagEnum.global_expiration_event_cold_war_power_plant);
        tetempWhiteList.Add(TagEnum.event_plague_ward);
        tetempWhiteList.Add(TagEnum.event_anniversary_ancient_soldier);
        tetempWhiteList.Add(TagEnum.event_anniversary_ancient_archer);
        tetempWhiteList.Add(TagEnum.event_anniversary_feudal_cavalry);
        tetempWhiteList.Add(TagEnum.event_anniversary_feudal_supplywagon);
        tetempWhiteList.Add(TagEnum.event_anniversary_renaissance_lightsiege);
        tetempWhiteList.Add(TagEnum.event_anniversary_renaissance_rangedsiege);
        tetempWhiteList.Add(TagEnum.event_anniversary_worldwar_bazooka);
        tetempWhiteList.Add(TagEnum.event_anniversary_worldwar_apc);
        tetempWhiteList.Add(TagEnum.event_hydarnes);
        tetempWhiteList.Add(TagEnum.event_immortal);
        tetempWhiteList.Add(TagEnum.event_spy);
        tetempWhiteList.Add(TagEnum.event_avre);
        tetempWhiteList.Add(TagEnum.event_minuteman);
        tetempWhiteList.Add(TagEnum.event_p40_warhawk);
        tetempWhiteList.Add(TagEnum.event_hato);
        tetempWhiteList.Add(TagEnum.event_hwacha);
        tetempWhiteList.Add(TagEnum.event_plague_doctor);
        tetempWhiteList.Add(TagEnum.event_master_assassin);
        tetempWhiteList.Add(TagEnum.event_winged_hussar);
        tetempWhiteList.Add(TagEnum.event_lady_death);
        tetempWhiteList.Add(TagEnum.event_celtic_chariot);
        tetempWhiteList.Add(TagEnum.event_guan_yu);
        tetempWhiteList.Add(TagEnum.event_ferdinand_foch);
        tetempWhiteList.Add(TagEnum.event_general_pershing);
        tetempWhiteList.Add(TagEnum.event_gun_samurai);
        tetempWhiteList.Add(TagEnum.event_scottish_highlander);
        tetempWhiteList.Add(TagEnum.event_outlaw);
        tetempWhiteList.Add(TagEnum.event_sherman_crab_tank);
        tetempWhiteList.Add(TagEnum.event_plague_catapult);
        tetempWhiteList.Add(TagEnum.event_thief);
        tetempWhiteList.Add(TagEnum.event_defender_atomic_attack_heli);
        tetempWhiteList.Add(TagEnum.event_igo_tank);
        tetempWhiteList.Add(TagEnum.event_p51_redtail);
        tetempWhiteList.Add(TagEnum.event_finnish_ski);
        tetempWhiteList.Add(TagEnum.event_ni_tank);
        tetempWhiteList.Add(TagEnum.event_mrl);
        tetempWhiteList.Add(TagEnum.event_afv);
        tetempWhiteList.Add(TagEnum.event_safe_house);
        tetempWhiteList.Add(TagEnum.event_can_open_presents);
        tetempWhiteList.Add(TagEnum.event_war_mastodon);
        tetempWhiteList.Add(TagEnum.event_sheridan_tank);
        tetempWhiteList.Add(TagEnum.event_m109);
        tetempWhiteList.Add(TagEnum.event_male_viking);
        tetempWhiteList.Add(TagEnum.event_admiral_yi);
        tetempWhiteList.Add(TagEnum.turtleShip);
        tetempWhiteList.Add(TagEnum.event_paratrooper_sheridan_tank);
        tetempWhiteList.Add(TagEnum.event_c130_transport);
        tetempWhiteList.Add(TagEnum.event_duster_tank);
        tetempWhiteList.Add(TagEnum.event_ontos);
        tetempWhiteList.Add(TagEnum.event_walloon_guard);
        tetempWhiteList.Add(TagEnum.event_medjay_warrior);
        tetempWhiteList.Add(TagEnum.event_shaolin_monk);
        tetempWhiteList.Add(TagEnum.event_shaolin_temple);
        tetempWhiteList.Add(TagEnum.event_villa);
        tetempWhiteList.Add(TagEnum.global_expiration_event_villa);
        tetempWhiteList.Add(TagEnum.event_korean_war_machine_gunner);
        tetempWhiteList.Add(TagEnum.event_mandekalu_cavalry);
        tetempWhiteList.Add(TagEnum.event_vickers_virginia);
        tetempWhiteList.Add(TagEnum.event_buffalo_soldier);
        tetempWhiteList.Add(TagEnum.event_miyamoto_musashi);
        tetempWhiteList.Add(TagEnum.event_korean_war_paratrooper);
        tetempWhiteList.Add(TagEnum.event_executioner);
        tetempWhiteList.Add(TagEnum.event_defender_executioner);
        tetempWhiteList.Add(TagEnum.event_defender_char_2c);
        tetempWhiteList.Add(TagEnum.event_defender_T28_super_heavy_tank);
        tetempWhiteList.Add(TagEnum.event_gallows);
        tetempWhiteList.Add(TagEnum.event_super_tank_factory);
        tetempWhiteList.Add(TagEnum.event_helicopter_hangar);
        tetempWhiteList.Add(TagEnum.event_forge);
        tetempWhiteList.Add(TagEnum.event_wonhwa);
        tetempWhiteList.Add(TagEnum.event_wonhwa_hwarang);
        tetempWhiteList.Add(TagEnum.event_rajput_warrior);
        tetempWhiteList.Add(TagEnum.event_black_band_mercenary);
        tetempWhiteList.Add(TagEnum.event_french_arbalestier);
        tetempWhiteList.Add(TagEnum.event_oni_ninja);
        tetempWhiteList.Add(TagEnum.event_kensei);
        tetempWhiteList.Add(TagEnum.event_dutch_civil_guard);
        tetempWhiteList.Add(TagEnum.event_dutch_militia);
        tetempWhiteList.Add(TagEnum.event_qinglong_halberdier);
        tetempWhiteList.Add(TagEnum.event_hannibal_elephant);
        tetempWhiteList.Add(TagEnum.event_ironside_cavalry);
        tetempWhiteList.Add(TagEnum.event_brotherhood_in_arms_a);
        tetempWhiteList.Add(TagEnum.event_brotherhood_in_arms_b);
        tetempWhiteList.Add(TagEnum.event_leopard_1);
        tetempWhiteList.Add(TagEnum.event_mil_mi24);
        tetempWhiteList.Add(TagEnum.event_defender_mil_mi24);
        tetempWhiteList.Add(TagEnum.event_soviet_paratrooper);
        tetempWhiteList.Add(TagEnum.event_big_bertha);
        tetempWhiteList.Add(TagEnum.event_livens_large);
        tetempWhiteList.Add(TagEnum.event_a7v_tank);
        tetempWhiteList.Add(TagEnum.event_a7v_spawned_riflemen);
        tetempWhiteList.Add(TagEnum.event_general_pershing_spawned_riflemen);
        tetempWhiteList.Add(TagEnum.event_harlem_hellfighters);
        tetempWhiteList.Add(TagEnum.event_colonial_ranger);
        tetempWhiteList.Add(TagEnum.event_whippet_tank);
        tetempWhiteList.Add(TagEnum.event_captain_rickenbacker);
        tetempWhiteList.Add(TagEnum.event_char_2c);
        tetempWhiteList.Add(TagEnum.event_m46_patton);
        tetempWhiteList.Add(TagEnum.event_super_cobra);
        tetempWhiteList.Add(TagEnum.event_defender_super_cobra);
        tetempWhiteList.Add(TagEnum.event_marine_paratrooper);
        tetempWhiteList.Add(TagEnum.event_panther_tank);
        tetempWhiteList.Add(TagEnum.event_mmgs);
        tetempWhiteList.Add(TagEnum.event_T28_super_heavy_tank);
        tetempWhiteList.Add(TagEnum.event_gozen_mounted);
        tetempWhiteList.Add(TagEnum.event_gozen);
        tetempWhiteList.Add(TagEnum.event_dual_pistol_cuirassier);
        tetempWhiteList.Add(TagEnum.event_big_red_machinegunner);
        tetempWhiteList.Add(TagEnum.event_big_red_mortar);
        tetempWhiteList.Add(TagEnum.event_big_red_burst);
        tetempWhiteList.Add(TagEnum.event_big_red_shotgun);
        tetempWhiteList.Add(TagEnum.event_carro_veloce_flamethrower_tank);
        tetempWhiteList.Add(TagEnum.event_nighthawk);
        tetempWhiteList.Add(TagEnum.event_war_rhino);
        tetempWhiteList.Add(TagEnum.event_ball_tank);
        tetempWhiteList.Add(TagEnum.event_super_stallion);
        tetempWhiteList.Add(TagEnum.event_super_stallion_paratrooper);
        tetempWhiteList.Add(TagEnum.event_humvee);
        tetempWhiteList.Add(TagEnum.event_super_stallion_humvee);
        tetempWhiteList.Add(TagEnum.event_platformexclusives_apple_apc);
        tetempWhiteList.Add(TagEnum.event_platformexclusives_apple_ka25_heli);
        tetempWhiteList.Add(TagEnum.event_defender_ka25);
        tetempWhiteList.Add(TagEnum.event_platformexclusives_android_attack_heli);
        tetempWhiteList.Add(TagEnum.event_platformexclusives_android_zippo_tank);
        tetempWhiteList.Add(TagEnum.event_atomic_soldier);
        tetempWhiteList.Add(TagEnum.event_atomic_germany_soldier);
        tetempWhiteList.Add(TagEnum.event_atomic_japan_soldier);
        tetempWhiteList.Add(TagEnum.event_atomic_rome_soldier);
        tetempWhiteList.Add(TagEnum.event_atomic_archer);
        tetempWhiteList.Add(TagEnum.event_atomic_china_archer);
        tetempWhiteList.Add(TagEnum.event_atomic_britain_archer);
        tetempWhiteList.Add(TagEnum.event_atomic_korea_archer);
        tetempWhiteList.Add(TagEnum.event_atomic_cavalry);
        tetempWhiteList.Add(TagEnum.event_atomic_france_cavalry);
        tetempWhiteList.Add(TagEnum.event_atomic_greece_cavalry);
        tetempWhiteList.Add(TagEnum.event_atomic_rangedcav);
        tetempWhiteList.Add(TagEnum.event_atomic_supplywagon);
        tetempWhiteList.Add(TagEnum.event_atomic_batteringram);
        tetempWhiteList.Add(TagEnum.event_atomic_rangedsiege);
        tetempWhiteList.Add(TagEnum.event_atomic_machinegun);
        tetempWhiteList.Add(TagEnum.event_atomic_commando);
        tetempWhiteList.Add(TagEnum.event_atomic_lightsiege);
        tetempWhiteList.Add(TagEnum.event_atomic_heavytank);
        tetempWhiteList.Add(TagEnum.event_atomic_bazooka);
        tetempWhiteList.Add(TagEnum.event_atomic_armoredcar);
        tetempWhiteList.Add(TagEnum.event_atomic_apc);
        tetempWhiteList.Add(TagEnum.event_atomic_attack_heli);
        tetempWhiteList.Add(TagEnum.event_atomic_fighter);
        tetempWhiteList.Add(TagEnum.event_atomic_bomber);
        tetempWhiteList.Add(TagEnum.event_atomic_transport);
        tetempWhiteList.Add(TagEnum.event_atomic_paratrooper);
        tetempWhiteList.Add(TagEnum.event_atomic_greek_fire_thrower);
        tetempWhiteList.Add(TagEnum.event_atomic_sepoy);
        tetempWhiteList.Add(TagEnum.event_atomic_support_heli);
        tetempWhiteList.Add(TagEnum.event_coldwar_cavalry);
        tetempWhiteList.Add(TagEnum.event_coldwar_attack_heli);
        tetempWhiteList.Add(TagEnum.event_coldwar_heavytank);
        tetempWhiteList.Add(TagEnum.event_coldwar_rangedsiege);
        // The numbered tags are each their own key. Get(TagEnum.event_troop) returns only entities
        // whose tag values include event_troop itself, never those that carry only event_troop_3.
        tetempWhiteList.Add(TagEnum.event_troop_1);
        tetempWhiteList.Add(TagEnum.event_troop_2);
        tetempWhiteList.Add(TagEnum.event_troop_3);
        tetempWhiteList.Add(TagEnum.event_troop_4);
        tetempWhiteList.Add(TagEnum.event_troop_5);
        tetempWhiteList.Add(TagEnum.event_troop_6);
        tetempWhiteList.Add(TagEnum.event_troop_7);
        tetempWhiteList.Add(TagEnum.event_troop_8);
        tetempWhiteList.Add(TagEnum.event_troop_9);
        tetempWhiteList.Add(TagEnum.event_troop_10);
        // Same as the numbered troop tags above: each numbered building tag is a separate list,
        // and a query for event_building does not pick up entities carrying only event_building_4.
        tetempWhiteList.Add(TagEnum.event_building_1);
        tetempWhiteList.Add(TagEnum.event_building_2);
        tetempWhiteList.Add(TagEnum.event_building_3);
        tetempWhiteList.Add(TagEnum.event_building_4);
        tetempWhiteList.Add(TagEnum.event_building_5);
        tetempWhiteList.Add(TagEnum.event_building_6);
        tetempWhiteList.Add(TagEnum.event_building_7);
        tetempWhiteList.Add(TagEnum.event_building_8);
        tetempWhiteList.Add(TagEnum.event_building_9);
        tetempWhiteList.Add(TagEnum.event_building_10);
        tetempWhiteList.Add(TagEnum.expedition_greek_fire_thrower);
        tetempWhiteList.Add(TagEnum.expedition_sepoy);
        tetempWhiteList.Add(TagEnum.expedition_zero);
        // Boost tags start here; whitelisting them means boost entities are indexed and can be
        // fetched with Get or GetAlive just like units or buildings.
        tetempWhiteList.Add(TagEnum.boost);
        tetempWhiteList.Add(TagEnum.attack_lootable);
        tetempWhiteList.Add(TagEnum.attack_goal_civic);
        tetempWhiteList.Add(TagEnum.attack_goal_food);
        tetempWhiteList.Add(TagEnum.attack_goal_gold);
        tetempWhiteList.Add(TagEnum.attack_goal_oil);
        tetempWhiteList.Add(TagEnum.attack_goal_defensive);
        tetempWhiteList.Add(TagEnum.resource_container);
        tetempWhiteList.Add(TagEnum.attackable);
        tetempWhiteList.Add(TagEnum.troop_factory);
        tetempWhiteList.Add(TagEnum.air_factory);
        tetempWhiteList.Add(TagEnum.ground_factory);
        tetempWhiteList.Add(TagEnum.donated_troops_marker);
        tetempWhiteList.Add(TagEnum.mercenary_army_marker);
        tetempWhiteList.Add(TagEnum.can_rally);
        tetempWhiteList.Add(TagEnum.batteringram);
        tetempWhiteList.Add(TagEnum.ignores_attackers);
        tetempWhiteList.Add(TagEnum.disabled_by_blitzkrieg);
        tetempWhiteList.Add(TagEnum.scan_for_defenders);
        tetempWhiteList.Add(TagEnum.trap);
        tetempWhiteList.Add(TagEnum.trap_spike_pit);
        tetempWhiteList.Add(TagEnum.defender_tower_soldier);
        tetempWhiteList.Add(TagEnum.defender_tower_elite);
        tetempWhiteList.Add(TagEnum.trap_caltrops);
        tetempWhiteList.Add(TagEnum.trap_tripwire);
        tetempWhiteList.Add(TagEnum.trap_air);
        tetempWhiteList.Add(TagEnum.trap_claymore);
        tetempWhiteList.Add(TagEnum.trap_claymore_explosion);
        tetempWhiteList.Add(TagEnum.tilesetter);
        tetempWhiteList.Add(TagEnum.selectable);
        tetempWhiteList.Add(TagEnum.shipment_provider);
        tetempWhiteList.Add(TagEnum.defender_tower_archer);
        tetempWhiteList.Add(TagEnum.defender_tower_heavy);
        tetempWhiteList.Add(TagEnum.defender_tower_bazooka);
        tetempWhiteList.Add(TagEnum.defender_tower_cavalry);
        tetempWhiteList.Add(TagEnum.defender_tower_redoubt);
        tetempWhiteList.Add(TagEnum.defender_tower_elephant);
        tetempWhiteList.Add(TagEnum.defender_tower_sniper);
        tetempWhiteList.Add(TagEnum.trap_ambush);
        tetempWhiteList.Add(TagEnum.tower_redoubt);
        // Second Add of stronghold; HashSet ignores it because the value is already present.
        tetempWhiteList.Add(TagEnum.stronghold);
        tetempWhiteList.Add(TagEnum.trap_slow);
        tetempWhiteList.Add(TagEnum.tower_troop);
        tetempWhiteList.Add(TagEnum.defender);
        tetempWhiteList.Add(TagEnum.cannon);
        tetempWhiteList.Add(TagEnum.wall);
        tetempWhiteList.Add(TagEnum.defender_infantry);
        tetempWhiteList.Add(TagEnum.defensive);
        tetempWhiteList.Add(TagEnum.defensive_building);
        tetempWhiteList.Add(TagEnum.barracks_troop);
        tetempWhiteList.Add(TagEnum.tower_aoe);
        tetempWhiteList.Add(TagEnum.trap_decoy);
        tetempWhiteList.Add(TagEnum.bastion);
        tetempWhiteList.Add(TagEnum.spell_marker);
        tetempWhiteList.Add(TagEnum.fruit_tree);
        tetempWhiteList.Add(TagEnum.debris);
        tetempWhiteList.Add(TagEnum.expansion);
        tetempWhiteList.Add(TagEnum.huntable);
        // huntable_spawner and huntableSpawner are listed as separate identifiers. The set stores
        // enum values, so every identifier an entity's tag values may map to needs its value
        // present here for that entity to be indexed under it.
        tetempWhiteList.Add(TagEnum.huntable_spawner);
        tetempWhiteList.Add(TagEnum.huntableSpawner);
        tetempWhiteList.Add(TagEnum.deer);
        tetempWhiteList.Add(TagEnum.boar);
        tetempWhiteList.Add(TagEnum.rabbit);
        tetempWhiteList.Add(TagEnum.fox);
        tetempWhiteList.Add(TagEnum.stag);
        tetempWhiteList.Add(TagEnum.bear);
        tetempWhiteList.Add(TagEnum.bear_easy);
        // Repeat of event_turkey; the set is unchanged by this call.
        tetempWhiteList.Add(TagEnum.event_turkey);
        tetempWhiteList.Add(TagEnum.tree);
        tetempWhiteList.Add(TagEnum.gatherable);
        tetempWhiteList.Add(TagEnum.spawn_goody);
        tetempWhiteList.Add(TagEnum.boost_hitpoints);
        tetempWhiteList.Add(TagEnum.boost_hunting_gathering);
        tetempWhiteList.Add(TagEnum.boost_oil_harvest_time);
        tetempWhiteList.Add(TagEnum.boost_attack_damage);
        tetempWhiteList.Add(TagEnum.boost_storage_guard);
        tetempWhiteList.Add(TagEnum.boost_storage_refund);
        tetempWhiteList.Add(TagEnum.boost_defensive);
        tetempWhiteList.Add(TagEnum.boost_harvest_time);
        tetempWhiteList.Add(TagEnum.boost_unit_training_time);
        tetempWhiteList.Add(TagEnum.boost_attack_bonus);
        tetempWhiteList.Add(TagEnum.boost_attack_resources);
        tetempWhiteList.Add(TagEnum.boost_attack_hitpoints);
        tetempWhiteList.Add(TagEnum.boost_storage_hitpoints);
        tetempWhiteList.Add(TagEnum.boost_defense_hitpoints);
        tetempWhiteList.Add(TagEnum.boost_wall_hitpoints);
        tetempWhiteList.Add(TagEnum.boost_freeunderfifteen);
        tetempWhiteList.Add(TagEnum.boost_more_animals);
        tetempWhiteList.Add(TagEnum.boost_forest_defenders);
        // event_boost_tactics and event_boost_turkey were already added with the event tags; these
        // calls return false and change nothing.
        tetempWhiteList.Add(TagEnum.event_boost_tactics);
        tetempWhiteList.Add(TagEnum.event_boost_turkey);
        tetempWhiteList.Add(TagEnum.player_boost);
        tetempWhiteList.Add(TagEnum.freeunderfiveperage);
        tetempWhiteList.Add(TagEnum.attack_blessing);
        tetempWhiteList.Add(TagEnum.defense_blessing);
        tetempWhiteList.Add(TagEnum.boost_air_defense);
        tetempWhiteList.Add(TagEnum.boost_oil);
        tetempWhiteList.Add(TagEnum.boost_industrial);
        tetempWhiteList.Add(TagEnum.boost_harvest_food);
        tetempWhiteList.Add(TagEnum.boost_harvest_gold);
        tetempWhiteList.Add(TagEnum.boost_toll_bonus);
        tetempWhiteList.Add(TagEnum.boost_league_rewards);
        tetempWhiteList.Add(TagEnum.boost_air_unit_hitpoints);
        tetempWhiteList.Add(TagEnum.event_boost_mayan_amount);
        tetempWhiteList.Add(TagEnum.event_boost_mayan_duration);
        tetempWhiteList.Add(TagEnum.event_boost_mayan_multiplier);
        tetempWhiteList.Add(TagEnum.boost_trap_rearm);
        tetempWhiteList.Add(TagEnum.rearm);
        tetempWhiteList.Add(TagEnum.boost_farm_harvest_time);
        tetempWhiteList.Add(TagEnum.boost_caravan_harvest_time);
        tetempWhiteList.Add(TagEnum.boost_wall);
        tetempWhiteList.Add(TagEnum.boost_attack_healing);
        tetempWhiteList.Add(TagEnum.boost_time_limited_air_training_time);
        tetempWhiteList.Add(TagEnum.treaty_store_small);
        tetempWhiteList.Add(TagEnum.treaty_store_medium);
        tetempWhiteList.Add(TagEnum.treaty_store_large);
        tetempWhiteList.Add(TagEnum.FTUE_fruit_tree);
        tetempWhiteList.Add(TagEnum.FTUE_deer);
        tetempWhiteList.Add(TagEnum.ftue_house);
        tetempWhiteList.Add(TagEnum.ftue_house_select);
        tetempWhiteList.Add(TagEnum.ftue_forest);
        tetempWhiteList.Add(TagEnum.ftue_first_achievement);
        tetempWhiteList.Add(TagEnum.home_attacker);
        // Scenery and tileset tags are indexed too, so map objects with these values get per-tag
        // lists just like gameplay entities, and each such entity adds one list append per
        // whitelisted value in AddTag.
        tetempWhiteList.Add(TagEnum.Tileset01_TreeLarge1);
        tetempWhiteList.Add(TagEnum.Tileset01_TreeMed1);
        tetempWhiteList.Add(TagEnum.Tileset01_TreeMed2);
        tetempWhiteList.Add(TagEnum.Tileset01_TreeSm1);
        tetempWhiteList.Add(TagEnum.Tileset01_TreeSm2);
        tetempWhiteList.Add(TagEnum.OilSpill);
        tetempWhiteList.Add(TagEnum.food_storage);
        tetempWhiteList.Add(TagEnum.food_store);
        tetempWhiteList.Add(TagEnum.oil_storage);
        tetempWhiteList.Add(TagEnum.oil_store);
        tetempWhiteList.Add(TagEnum.gold_mine);
        tetempWhiteList.Add(TagEnum.gold_store);
        tetempWhiteList.Add(TagEnum.gold_storage_2);
        tetempWhiteList.Add(TagEnum.storage);
        tetempWhiteList.Add(TagEnum.storage_building);
        tetempWhiteList.Add(TagEnum.debug_storage);
        tetempWhiteList.Add(TagEnum.trade_good_storage);
        tetempWhiteList.Add(TagEnum.purchased_crowns_starter);
        tetempWhiteList.Add(TagEnum.purchased_crowns_xsmalltest);
        tetempWhiteList.Add(TagEnum.purchased_crowns_smalltest);
        tetempWhiteList.Add(TagEnum.purchased_crowns_mediumtest);
        tetempWhiteList.Add(TagEnum.purchased_crowns_largetest);
        tetempWhiteList.Add(TagEnum.purchased_crowns_xlargetest);
        tetempWhiteList.Add(TagEnum.purchased_gold);
        tetempWhiteList.Add(TagEnum.purchased_gold_half);
        tetempWhiteList.Add(TagEnum.purchased_gold_tenth);
        tetempWhiteList.Add(TagEnum.purchased_food);
        tetempWhiteList.Add(TagEnum.purchased_food_half);
        tetempWhiteList.Add(TagEnum.purchased_food_tenth);
        tetempWhiteList.Add(TagEnum.purchased_oil);
        tetempWhiteList.Add(TagEnum.purchased_oil_half);
        tetempWhiteList.Add(TagEnum.purchased_oil_tenth);
        tetempWhiteList.Add(TagEnum.wonder);
        tetempWhiteList.Add(TagEnum.wonder_pyramid);
        tetempWhiteList.Add(TagEnum.wonder_stonehenge);
        tetempWhiteList.Add(TagEnum.wonder_acropolis);
        tetempWhiteList.Add(TagEnum.wonder_hanging_gardens);
        tetempWhiteList.Add(TagEnum.wonder_colosseum);
        tetempWhiteList.Add(TagEnum.wonder_terra_cotta_army);
        tetempWhiteList.Add(TagEnum.wonder_notre_dame);
        tetempWhiteList.Add(TagEnum.wonder_forbidden_city);
        tetempWhiteList.Add(TagEnum.wonder_temple_of_tikal);
        tetempWhiteList.Add(TagEnum.wonder_versailles);
        tetempWhiteList.Add(TagEnum.wonder_angkor_wat);
        tetempWhiteList.Add(TagEnum.wonder_taj_mahal);
        tetempWhiteList.Add(TagEnum.wonder_brandenberg_gate);
        tetempWhiteList.Add(TagEnum.wonder_kremlin);
        tetempWhiteList.Add(TagEnum.wonder_statue_of_liberty);
        tetempWhiteList.Add(TagEnum.wonder_eiffel_tower);
        tetempWhiteList.Add(TagEnum.wonder_harvest);
        tetempWhiteList.Add(TagEnum.wonder_opera_house);
        tetempWhiteList.Add(TagEnum.wonder_pentagon);
        tetempWhiteList.Add(TagEnum.wonder_atomium);
        tetempWhiteList.Add(TagEnum.wonder_united_nations);
        tetempWhiteList.Add(TagEnum.wonder_space_shuttle);
        tetempWhiteList.Add(TagEnum.wonder_very_large_array);
        tetempWhiteList.Add(TagEnum.wonder_lotus_temple);
        tetempWhiteList.Add(TagEnum.wonder_unisphere);
        tetempWhiteList.Add(TagEnum.hidden_in_attack_history);
        tetempWhiteList.Add(TagEnum.single_battle_type);
        tetempWhiteList.Add(TagEnum.fighter_type);
        tetempWhiteList.Add(TagEnum.bomber_type);
        tetempWhiteList.Add(TagEnum.can_be_spy_highlighted);
        tetempWhiteList.Add(TagEnum.can_be_spy_tampered);
        tetempWhiteList.Add(TagEnum.ignored_by_traps);
        tetempWhiteList.Add(TagEnum.toll_generator);
        tetempWhiteList.Add(TagEnum.toll_collector);
        tetempWhiteList.Add(TagEnum.object_tap_listener);
        tetempWhiteList.Add(TagEnum.shipment);
        tetempWhiteList.Add(TagEnum.player_area);
        tetempWhiteList.Add(TagEnum.gravestone);
        tetempWhiteList.Add(TagEnum.emissary_spawn_point);
        tetempWhiteList.Add(TagEnum.hide_overlay_during_map_edit);
        tetempWhiteList.Add(TagEnum.resource);
        tetempWhiteList.Add(TagEnum.away_selectable);
        tetempWhiteList.Add(TagEnum.blessing);
        tetempWhiteList.Add(TagEnum.drag_placeable);
        tetempWhiteList.Add(TagEnum.ur);
        tetempWhiteList.Add(TagEnum.giza);
        tetempWhiteList.Add(TagEnum.CTW_China_Palace);
        tetempWhiteList.Add(TagEnum.CTW_Tunnel);
        tetempWhiteList.Add(TagEnum.CTW_fort);
        tetempWhiteList.Add(TagEnum.has_min_range);
        tetempWhiteList.Add(TagEnum.invisible);
        tetempWhiteList.Add(TagEnum.message);
        tetempWhiteList.Add(TagEnum.moveable);
        tetempWhiteList.Add(TagEnum.no_target);
        tetempWhiteList.Add(TagEnum.defender_factory_stealth);
        tetempWhiteList.Add(TagEnum.no_troops_zone);
        tetempWhiteList.Add(TagEnum.path_blocker);
        tetempWhiteList.Add(TagEnum.place_anywhere);
        tetempWhiteList.Add(TagEnum.place_on_road);
        tetempWhiteList.Add(TagEnum.place_on_trap);
        tetempWhiteList.Add(TagEnum.rally_speed_low);
        tetempWhiteList.Add(TagEnum.retarget_to_attacking_defender);
        tetempWhiteList.Add(TagEnum.road_buffable);
        tetempWhiteList.Add(TagEnum.salutes);
        tetempWhiteList.Add(TagEnum.spawn_area);
        tetempWhiteList.Add(TagEnum.vulnerable_to_heavytanks);
        tetempWhiteList.Add(TagEnum.vulnerable_to_armoredcars);
        tetempWhiteList.Add(TagEnum.should_snap_to_camp);
        tetempWhiteList.Add(TagEnum.tree_stump);
        tetempWhiteList.Add(TagEnum.troop_zone_placer);
        tetempWhiteList.Add(TagEnum.troop_zone_remover);
        tetempWhiteList.Add(TagEnum.forest_template);
        tetempWhiteList.Add(TagEnum.Forest01);
        tetempWhiteList.Add(TagEnum.Forest02);
        tetempWhiteList.Add(TagEnum.Forest03);
        tetempWhiteList.Add(TagEnum.Forest04);
        tetempWhiteList.Add(TagEnum.Forest05);
        tetempWhiteList.Add(TagEnum.Forest06);
        tetempWhiteList.Add(TagEnum.Forest07);
        tetempWhiteList.Add(TagEnum.Forest08);
        tetempWhiteList.Add(TagEnum.ForestOuter01);
        tetempWhiteList.Add(TagEnum.ForestOuter02);
        tetempWhiteList.Add(TagEnum.ForestOuter03);
        tetempWhiteList.Add(TagEnum.ForestOuter04);
        tetempWhiteList.Add(TagEnum.Wonder_Terracotta_Center_shrine);
        tetempWhiteList.Add(TagEnum.Castle_Flag);
        tetempWhiteList.Add(TagEnum.CTW_FTUE_TownCenter);
        tetempWhiteList.Add(TagEnum.CTW_01_TownCenter);
        tetempWhiteList.Add(TagEnum.CTW_01_House01);
        tetempWhiteList.Add(TagEnum.CTW_01_House02);
        tetempWhiteList.Add(TagEnum.CTW_01_GoldBin);
        tetempWhiteList.Add(TagEnum.CTW_01_FoodBin);
        tetempWhiteList.Add(TagEnum.CTW_01_SplatLarge);
        tetempWhiteList.Add(TagEnum.CTW_01_SplatSmall);
        tetempWhiteList.Add(TagEnum.CTW_01_Flag);
        tetempWhiteList.Add(TagEnum.CTW_Acrop_Column01);
        tetempWhiteList.Add(TagEnum.CTW_Acrop_Column02);
        tetempWhiteList.Add(TagEnum.CTW_Acrop_Corner);
        tetempWhiteList.Add(TagEnum.CTW_Acrop_Garden);
        tetempWhiteList.Add(TagEnum.CTW_Acrop_House01);
        tetempWhiteList.Add(TagEnum.CTW_Acrop_House02);
        tetempWhiteList.Add(TagEnum.CTW_Acrop_House03);
        tetempWhiteList.Add(TagEnum.CTW_Acrop_Statue01);
        tetempWhiteList.Add(TagEnum.CTW_Acrop_Statue02);
        tetempWhiteList.Add(TagEnum.CTW_Egypt_Column01);
        tetempWhiteList.Add(TagEnum.CTW_Egypt_Column02);
        tetempWhiteList.Add(TagEnum.CTW_Egypt_Column03);
        tetempWhiteList.Add(TagEnum.CTW_Egypt_Hut);
        tetempWhiteList.Add(TagEnum.CTW_Egypt_Obelisk);
        tetempWhiteList.Add(TagEnum.CTW_Egypt_Obelisk_Decoration);
        tetempWhiteList.Add(TagEnum.CTW_Egypt_Shrine);
        tetempWhiteList.Add(TagEnum.CTW_Egypt_Splat01);
        tetempWhiteList.Add(TagEnum.CTW_Egypt_Splat01m);
        tetempWhiteList.Add(TagEnum.CTW_Egypt_Statue01);
        tetempWhiteList.Add(TagEnum.CTW_Egypt_Statue02);
        tetempWhiteList.Add(TagEnum.CTW_Egypt_Zig);
        tetempWhiteList.Add(TagEnum.CTW_Egypt_Zig2);
        tetempWhiteList.Add(TagEnum.Splat4x4_3a);
        tetempWhiteList.Add(TagEnum.Splat6x6_3a);
        tetempWhiteList.Add(TagEnum.Splat4x4_5a);
        tetempWhiteList.Add(TagEnum.Splat6x6_5a);
        tetempWhiteList.Add(TagEnum.Splat4x4_3ne);
        tetempWhiteList.Add(TagEnum.Splat6x6_3ne);
        tetempWhiteList.Add(TagEnum.Splat4x4_5ne);
        tetempWhiteList.Add(TagEnum.Splat6x6_5ne);
        tetempWhiteList.Add(TagEnum.Splat6x6_3m);
        tetempWhiteList.Add(TagEnum.Splat3x3_3m);
        tetempWhiteList.Add(TagEnum.Splat3x3_Military_1m);
        tetempWhiteList.Add(TagEnum.Splat3x3_Military_5m);
        tetempWhiteList.Add(TagEnum.Splat3x3_1m);
        // gold_storage is added here rather than next to the other storage tags; placement in this
        // list makes no difference because the set is unordered.
        tetempWhiteList.Add(TagEnum.gold_storage);
        tetempWhiteList.Add(TagEnum.town_hall_barbarian);
        tetempWhiteList.Add(TagEnum.colosseum_town_hall);
        tetempWhiteList.Add(TagEnum.siegeworks);
        tetempWhiteList.Add(TagEnum.fort_elephant);
        tetempWhiteList.Add(TagEnum.food_mine_fake);
        tetempWhiteList.Add(TagEnum.academy);
        tetempWhiteList.Add(TagEnum.barbarian_melee_attacker);
        tetempWhiteList.Add(TagEnum.barbarian_ranged_attacker);
        tetempWhiteList.Add(TagEnum.caravan_fake);
        tetempWhiteList.Add(TagEnum.ftue_barbarian_melee);
        tetempWhiteList.Add(TagEnum.barbarian_melee);
        tetempWhiteList.Add(TagEnum.barbarian_ranged);
        tetempWhiteList.Add(TagEnum.merc_defender_hittite);
        tetempWhiteList.Add(TagEnum.merc_defender_nubian);
        tetempWhiteList.Add(TagEnum.defender_soldier);
        tetempWhiteList.Add(TagEnum.defender_archer);
        tetempWhiteList.Add(TagEnum.defender_cavalry);
        tetempWhiteList.Add(TagEnum.defender_rangedcav);
        tetempWhiteList.Add(TagEnum.defender_siege);
        tetempWhiteList.Add(TagEnum.defender_elephant);
        tetempWhiteList.Add(TagEnum.defender_heavytank);
        tetempWhiteList.Add(TagEnum.defender_machinegun);
        tetempWhiteList.Add(TagEnum.defender_bazooka);
        tetempWhiteList.Add(TagEnum.defender_unique_soldier);
        tetempWhiteList.Add(TagEnum.defender_unique_archer);
        tetempWhiteList.Add(TagEnum.defender_unique_cavalry);
        tetempWhiteList.Add(TagEnum.defender_tower_archer_camp);
        tetempWhiteList.Add(TagEnum.defender_tower_warrior_camp);
        tetempWhiteList.Add(TagEnum.defender_tower_mercenary_hittite);
        tetempWhiteList.Add(TagEnum.defender_tower_mercenary_nubian);
        tetempWhiteList.Add(TagEnum.defender_tower_barbarian);
        tetempWhiteList.Add(TagEnum.defender_tower_barbarian_archer);
        tetempWhiteList.Add(TagEnum.defender_tower_barbarian_lookout);
        tetempWhiteList.Add(TagEnum.defender_tower_ftue);
        tetempWhiteList.Add(TagEnum.defender_tower_cavalry_flag);
        tetempWhiteList.Add(TagEnum.defender_tower_cavalry_flag_small);
        // Repeat of defender_tower_siege, which was first added near the top of the list; no
        // effect on the set.
        tetempWhiteList.Add(TagEnum.defender_tower_siege);
        tetempWhiteList.Add(TagEnum.merc_bronze_soldier);
        tetempWhiteList.Add(TagEnum.merc_bronze_archer);
        tetempWhiteList.Add(TagEnum.merc_bronze_rangedcav);
        tetempWhiteList.Add(TagEnum.merc_iron_archer);
        tetempWhiteList.Add(TagEnum.merc_iron_cavalry);
        tetempWhiteList.Add(TagEnum.merc_classical_soldier);
        tetempWhiteList.Add(TagEnum.merc_classical_rangedcav);
        tetempWhiteList.Add(TagEnum.merc_classical_warelephant);
        tetempWhiteList.Add(TagEnum.merc_medieval_archer);
        tetempWhiteList.Add(TagEnum.merc_medieval_cavalry);
        tetempWhiteList.Add(TagEnum.merc_gunpowder_soldier);
        tetempWhiteList.Add(TagEnum.merc_gunpowder_rangedcav);
        tetempWhiteList.Add(TagEnum.merc_gunpowder_warelephant);
        tetempWhiteList.Add(TagEnum.merc_enlightenment_archer);
        tetempWhiteList.Add(TagEnum.merc_enlightenment_cavalry);
        tetempWhiteList.Add(TagEnum.merc_industrial_soldier);
        tetempWhiteList.Add(TagEnum.merc_industrial_rangedcav);
        tetempWhiteList.Add(TagEnum.merc_industrial_heavytank);
        tetempWhiteList.Add(TagEnum.defender_merc_industrial_heavytank);
        tetempWhiteList.Add(TagEnum.merc_global_archer);
        tetempWhiteList.Add(TagEnum.merc_global_cavalry);
        tetempWhiteList.Add(TagEnum.merc_atomic_soldier);
        tetempWhiteList.Add(TagEnum.merc_atomic_rangedcav);
        tetempWhiteList.Add(TagEnum.merc_atomic_heavytank);
        tetempWhiteList.Add(TagEnum.merc_coldwar_archer);
        tetempWhiteList.Add(TagEnum.merc_coldwar_cavalry);
        tetempWhiteList.Add(TagEnum.merc_space_soldier);
        tetempWhiteList.Add(TagEnum.merc_space_rangedcav);
        tetempWhiteList.Add(TagEnum.merc_space_heavytank);
        tetempWhiteList.Add(TagEnum.general_genghiskhan);
        tetempWhiteList.Add(TagEnum.Shipment_Food01);
        tetempWhiteList.Add(TagEnum.Shipment_Food02);
        tetempWhiteList.Add(TagEnum.Shipment_Food03);
        tetempWhiteList.Add(TagEnum.Shipment_Food04);
        tetempWhiteList.Add(TagEnum.Shipment_Food05);
        tetempWhiteList.Add(TagEnum.Shipment_Food06);
        tetempWhiteList.Add(TagEnum.Shipment_Food07);
        tetempWhiteList.Add(TagEnum.Shipment_Food08);
        tetempWhiteList.Add(TagEnum.Shipment_Food09);
        tetempWhiteList.Add(TagEnum.Shipment_Gold01);
        tetempWhiteList.Add(TagEnum.Shipment_Gold02);
        tetempWhiteList.Add(TagEnum.Shipment_Gold03);
        tetempWhiteList.Add(TagEnum.Shipment_Gold04);
        tetempWhiteList.Add(TagEnum.Shipment_Gold05);
        tetempWhiteList.Add(TagEnum.Shipment_Gold06);
        tetempWhiteList.Add(TagEnum.Shipment_Gold07);
        tetempWhiteList.Add(TagEnum.Shipment_Gold08);
        tetempWhiteList.Add(TagEnum.Shipment_Gold09);
        tetempWhiteList.Add(TagEnum.Shipment_Oil01);
        tetempWhiteList.Add(TagEnum.Shipment_Oil02);
        tetempWhiteList.Add(TagEnum.Shipment_Oil03);
        tetempWhiteList.Add(TagEnum.Shipment_Oil04);
        tetempWhiteList.Add(TagEnum.Shipment_Oil05);
        tetempWhiteList.Add(TagEnum.Shipment_Oil06);
        tetempWhiteList.Add(TagEnum.Shipment_Oil07);
        tetempWhiteList.Add(TagEnum.Shipment_Oil08);
        tetempWhiteList.Add(TagEnum.Shipment_TradeGood01);
        tetempWhiteList.Add(TagEnum.Shipment_TradeGood02);
        tetempWhiteList.Add(TagEnum.Shipment_TradeGood03);
        tetempWhiteList.Add(TagEnum.Shipment_TradeGood04);
        tetempWhiteList.Add(TagEnum.Shipment_TradeGood05);
        tetempWhiteList.Add(TagEnum.Shipment_TradeGood06);
        tetempWhiteList.Add(TagEnum.MercCampSmall);
        tetempWhiteList.Add(TagEnum.CampSmallHittite);
        tetempWhiteList.Add(TagEnum.CampSmallNubian);
        tetempWhiteList.Add(TagEnum.CampLargeHittite);
        tetempWhiteList.Add(TagEnum.CampLargeNubian);
        tetempWhiteList.Add(TagEnum.CampSmallAssyrian);
        tetempWhiteList.Add(TagEnum.CampLargeAssyrian);
        tetempWhiteList.Add(TagEnum.CampSmallPersian);
        tetempWhiteList.Add(TagEnum.CampSmallGreek);
        tetempWhiteList.Add(TagEnum.CampLargePersian);
        tetempWhiteList.Add(TagEnum.CampLargeGreek);
        tetempWhiteList.Add(TagEnum.CampSmallSteppe);
        tetempWhiteList.Add(TagEnum.CampSmallElephant);
        tetempWhiteList.Add(TagEnum.CampSmallCrusaders);
        tetempWhiteList.Add(TagEnum.CampLargeSteppe);
        tetempWhiteList.Add(TagEnum.CampSmallChinese);
        tetempWhiteList.Add(TagEnum.CampLargeCrusaders);
        tetempWhiteList.Add(TagEnum.CampLargeChinese);
        tetempWhiteList.Add(TagEnum.CampSmallRonin);
        tetempWhiteList.Add(TagEnum.CampSmallCondottieri);
        tetempWhiteList.Add(TagEnum.Tileset01_Tree01);
        tetempWhiteList.Add(TagEnum.Tileset01_Tree02);
        tetempWhiteList.Add(TagEnum.Tileset01_RockSmall);
        tetempWhiteList.Add(TagEnum.Tileset01_RockLarge);
        tetempWhiteList.Add(TagEnum.Tileset01_RockMed);
        tetempWhiteList.Add(TagEnum.Tileset01_TreePineMed);
        tetempWhiteList.Add(TagEnum.Tileset01_TreePineSmall);
        tetempWhiteList.Add(TagEnum.Tileset01_Grass01);
        tetempWhiteList.Add(TagEnum.Tileset01_GrassRoad);
        tetempWhiteList.Add(TagEnum.GoodyRuins);
        tetempWhiteList.Add(TagEnum.GoodyRuins2);
        tetempWhiteList.Add(TagEnum.GoodyRuins3);
        tetempWhiteList.Add(TagEnum.GoodyRuins4);
        tetempWhiteList.Add(TagEnum.GoodyRuins5);
        tetempWhiteList.Add(TagEnum.GoodyRuins6);
        tetempWhiteList.Add(TagEnum.GoodyObelisk);
        tetempWhiteList.Add(TagEnum.GoodyPottery);
        tetempWhiteList.Add(TagEnum.GoodyPottery2);
        tetempWhiteList.Add(TagEnum.GoodyPottery3);
        tetempWhiteList.Add(TagEnum.GoodyPottery4);
        tetempWhiteList.Add(TagEnum.GoodyPottery5);
        tetempWhiteList.Add(TagEnum.GoodyPottery6);
        tetempWhiteList.Add(TagEnum.GoodyPottery7);
        tetempWhiteList.Add(TagEnum.GoodyChest);
        tetempWhiteList.Add(TagEnum.GoodyChest2);
        tetempWhiteList.Add(TagEnum.GoodyChest3);
        tetempWhiteList.Add(TagEnum.GoodyChest4);
        tetempWhiteList.Add(TagEnum.GoodyChest5);
        tetempWhiteList.Add(TagEnum.GoodyChest6);
        tetempWhiteList.Add(TagEnum.GoodyChest7);
        tetempWhiteList.Add(TagEnum.GoldMine);
        tetempWhiteList.Add(TagEnum.GoldMine2);
        tetempWhiteList.Add(TagEnum.GoldMineMedium);
        tetempWhiteList.Add(TagEnum.GoldMineLarge);
        tetempWhiteList.Add(TagEnum.GoldMineVast);
        tetempWhiteList.Add(TagEnum.GoldMineColossal);
        tetempWhiteList.Add(TagEnum.GoldDeposit);
        tetempWhiteList.Add(TagEnum.GoldDepositMedium);
        tetempWhiteList.Add(TagEnum.GoldDepositLarge);
        tetempWhiteList.Add(TagEnum.GoldDepositVast);
        tetempWhiteList.Add(TagEnum.GoldDepositColossal);
        tetempWhiteList.Add(TagEnum.Tileset01_Background_Forest01);
        tetempWhiteList.Add(TagEnum.Tileset01_Background_Forest02);
        tetempWhiteList.Add(TagEnum.Tileset01_Background_Forest03);
        tetempWhiteList.Add(TagEnum.Tileset01_Background_Forest04);
        tetempWhiteList.Add(TagEnum.Tileset01_Background_Forest04m);
        tetempWhiteList.Add(TagEnum.Tileset01_Background_ForestFill);
        tetempWhiteList.Add(TagEnum.Tileset01_Background_Grass);
        tetempWhiteList.Add(TagEnum.Tileset01_Background_Grass_m);
        tetempWhiteList.Add(TagEnum.Tileset01_Large_Forest01);
        tetempWhiteList.Add(TagEnum.Tileset01_Large_Forest02);
        tetempWhiteList.Add(TagEnum.Tileset01_Large_Forest03);
        tetempWhiteList.Add(TagEnum.Tileset01_Large_Forest04);
        tetempWhiteList.Add(TagEnum.Tileset01_Large_Forest01m);
        tetempWhiteList.Add(TagEnum.Tileset01_Large_Forest02m);
        tetempWhiteList.Add(TagEnum.Tileset01_Large_Forest03m);
        tetempWhiteList.Add(TagEnum.Tileset01_Large_Forest04m);
        tetempWhiteList.Add(TagEnum.Tileset01_ForestEdge);
        tetempWhiteList.Add(TagEnum.Desert_Forest01);
        tetempWhiteList.Add(TagEnum.Desert_Forest02);
        tetempWhiteList.Add(TagEnum.Desert_Forest03);
        tetempWhiteList.Add(TagEnum.Desert_Forest04);
        tetempWhiteList.Add(TagEnum.Desert_Forest05);
        tetempWhiteList.Add(TagEnum.Desert_Forest01m);
        tetempWhiteList.Add(TagEnum.Desert_Forest02m);
        tetempWhiteList.Add(TagEnum.Desert_Forest03m);
        tetempWhiteList.Add(TagEnum.Desert_Forest04m);
        tetempWhiteList.Add(TagEnum.Desert_Forest05m);
        tetempWhiteList.Add(TagEnum.Desert_Tree01);
        tetempWhiteList.Add(TagEnum.Desert_Cliff01);
        tetempWhiteList.Add(TagEnum.Desert_Cliff01m);
        tetempWhiteList.Add(TagEnum.Desert_Cliff02);
        tetempWhiteList.Add(TagEnum.Desert_Cliff02m);
        tetempWhiteList.Add(TagEnum.Tileset01_Large_Grass01);
        tetempWhiteList.Add(TagEnum.defender_spawner);
        tetempWhiteList.Add(TagEnum.leagueBoat);
        tetempWhiteList.Add(TagEnum.leagueDock);
        tetempWhiteList.Add(TagEnum.tower_silo);
        tetempWhiteList.Add(TagEnum.tracks_threat_level);
        tetempWhiteList.Add(TagEnum.supplydrop);
        tetempWhiteList.Add(TagEnum.supplydrop_spawner);
        tetempWhiteList.Add(TagEnum.global_expiration);
        tetempWhiteList.Add(TagEnum.emissary_supplydrop);
        // Last whitelist entry. Values added to TagEnum later are not indexed until a line like
        // this is added for them.
        tetempWhiteList.Add(TagEnum.oil_refillable);
        // Publishes the finished set. From here on, code outside the class may read or change it
        // through the public field, and AddTag sees any such change on its next call.
        whiteListTagsHashSet = tetempWhiteList;
    }

    /// <summary>
    /// Resets the index to empty while keeping the whitelist, so later AddTag calls rebuild it with
    /// the same filter.
    /// </summary>
    public void Clear()
    {
        // Removes the dictionary entries but does not empty the lists themselves. A
        // ReadOnlyCollection returned by Get before Clear still wraps its old list, keeps its old
        // entities and no longer receives updates, because the next AddTag for that tag creates a
        // fresh list. Callers holding views across a Clear must call Get again.
        m_tagListings.Clear();
    }

    /// <summary>
    /// Takes the Tag's entity out of every list whose tag value appears in tag.tags. It should be
    /// given a Tag whose tags still match what was passed to AddTag; a value dropped from tag.tags
    /// in between leaves the entity in that list.
    /// </summary>
    public void RemoveTag(Tag tag)
    {
        // Iterates the keys of tags that have lists rather than tag.tags, so values that were
        // never whitelisted or never added are skipped without a lookup. Changing the List values
        // inside this loop is allowed because the dictionary itself is not modified.
        foreach (TagEnum tagValue in m_tagListings.Keys)
        {
            // tag.tags holds ushort values, so each TagEnum key is cast down to ushort before the
            // membership test; the cost of this test is paid once per key in the dictionary.
            if (tag.tags.Contains((ushort)tagValue))
            {
                // List.Remove removes only the first matching element and returns false when the
                // entity is absent. If the same entity was appended twice, for example by two
                // AddTag calls with the same Tag, one copy is left behind after a single
                // RemoveTag.
                m_tagListings[tagValue].list.Remove(tag.GetEntity());
            }
        }
    }

    /// <summary>
    /// Indexes the Tag's entity under each whitelisted value in tag.tags. There is no duplicate
    /// check: calling AddTag twice for the same Tag, or a tags collection that repeats a value,
    /// appends the entity again, and Get and GetAlive then return it more than once.
    /// </summary>
    public void AddTag(Tag tag)
    {
        // The tag values are raw ushorts; each is handled on its own, so one entity can land in
        // many lists.
        foreach (ushort tagValue in tag.tags)
        {
            // Casting a ushort to TagEnum succeeds even when no named member has that value; such
            // a value is simply not in the whitelist and is skipped by the next check.
            var tagEnumval = (TagEnum)tagValue;
			// Only whitelisted values get a list. A Tag whose values are all outside the whitelist
			// leaves the index unchanged.
			if(TagIsOnWhiteListHashSet(tagEnumval))
			{
	            // Lists are created lazily, so the dictionary only ever holds keys that were added
	            // at least once since construction or the last Clear.
	            if (!m_tagListings.ContainsKey(tagEnumval))
	            {
	                // The pair builds its read-only wrapper once, around this same list, so views
	                // returned by Get reflect every later Add and Remove on it.
	                m_tagListings[tagEnumval] = new MutableImmutableListPair<EntityController>(new List<EntityController>());
	            }
	            // The dictionary indexer returns a copy of the struct, but the copy holds a
	            // reference to the same List, so this Add changes the stored list. Any Get view
	            // for this tag being enumerated at that moment will throw
	            // InvalidOperationException on its next step, as List enumerators do after a
	            // change.
	            m_tagListings[tagEnumval].list.Add(tag.GetEntity());
			}
        }
    }

    /// <summary>
    /// Returns a new list of the entities under tagValue for which IsDead returns false, in list
    /// order. The result is a snapshot: later AddTag, RemoveTag or deaths do not change it, and the
    /// caller may modify it freely. An unknown tag gives an empty list.
    /// </summary>
    public List<EntityController> GetAlive(TagEnum tagValue)
    {
        // A fresh list is allocated on every call, even when the result is empty.
        List<EntityController> results = new List<EntityController>();
        // Reads through Get, so an unknown tag iterates the shared empty collection and the loop
        // body never runs. Nothing in the loop may add or remove entities for this tag, or the
        // enumeration fails.
        foreach (EntityController ent in Get(tagValue))
        {
            // Dead entities stay in the index until RemoveTag is called for them; this is the
            // filter that keeps them out of this result. Get and GetOne do not apply it.
            if (!ent.IsDead())
            {
                results.Add(ent);
            }
        }
        // An empty result means no live entity carries the tag, whether the tag was never added,
        // was cleared, or all its entities are dead.
        return results;
    }

    /// <summary>
    /// Returns the live read-only view for tagValue, or the shared empty collection when the tag
    /// has no list. The view tracks later changes to the list, so callers that need a stable set
    /// should copy it, and must not call AddTag or RemoveTag for this tag while enumerating it.
    /// </summary>
    public ReadOnlyCollection<EntityController> Get(TagEnum tagValue)
    {
        MutableImmutableListPair<EntityController> listPair;
        // TryGetValue does the lookup once, where a ContainsKey test followed by the indexer would
        // hash the key twice.
        if (m_tagListings.TryGetValue(tagValue, out listPair))
        {
            // Returns the wrapper stored in the pair, so repeated calls allocate nothing and
            // return the same object for the same list.
            return listPair.listAsReadonly;
        }
        else
        {
            // Covers tags never added since construction or the last Clear, including every
            // non-whitelisted tag. A tag that was added and whose entities were all removed takes
            // the branch above instead and gets its own, empty, live view.
            return m_emptyList;
        }
    }

    /// <summary>
    /// Returns, as a new list, the entities stored under tagValue whose entityId equals that same
    /// tagValue. For example, with three entities under town_hall whose entityId values are
    /// town_hall, ur_town_hall and town_hall, the result holds the first and third.
    /// </summary>
    public List<EntityController> GetByEntityId(TagEnum tagValue)
    {
        // The result is always a new list the caller owns; it is empty when the tag has no list or
        // no entity matches.
        List<EntityController> results = new List<EntityController>();

        // The check avoids the exception the indexer would throw for a missing key; the indexer
        // below then looks the key up a second time.
        if (m_tagListings.ContainsKey(tagValue))
        {
            // Iterates the mutable list directly, so the same rule applies as for Get views: it
            // must not be changed for this tag during the loop.
            foreach (var entity in m_tagListings[tagValue].list)
            {
                // entityId is compared with the same value used to pick the list, so an entity is
                // returned only if it is both indexed under tagValue and has that value as its
                // entityId.
                if (entity.entityId == tagValue)
                {
                    results.Add(entity);
                }
            }
        }

        // Order follows the stored list, which is AddTag order for the entities that remain after
        // any removals.
        return results;
    }

    /// <summary>
    /// Returns the first entity under tagValue whose entityId equals tagValue, or null when there
    /// is none. Dead entities are not filtered out.
    /// </summary>
    public EntityController GetOneByEntityId(TagEnum tagValue)
    {
        // Builds the full filtered list first, so the cost is a pass over every entity under the
        // tag even though only one is kept.
        List<EntityController> results = GetByEntityId(tagValue);
        
        // Callers must handle null here: no list for the tag and a list with no matching entityId
        // both end up on this branch.
        if (results.Count == 0)
        {
            return null;
        }

        // First in list order, that is, the earliest surviving AddTag among the matches.
        return results[0];
    }

	/// <summary>
	/// Returns the first entity listed under tagValue, or null when the list is missing or empty.
	/// Unlike GetAlive, it does not check IsDead, so the entity returned may be dead.
	/// </summary>
	public EntityController GetOne(TagEnum tagValue)
    {
        // Uses the live view rather than a copy, so no list is allocated for this lookup.
        ReadOnlyCollection<EntityController> results = Get(tagValue);
        // Both a tag with no list and a tag whose list was emptied by RemoveTag give a count of 0
        // and a null result.
        if (results.Count == 0)
        {
            return null;
        }
        // The first element is the oldest surviving addition under this tag; removing it with
        // RemoveTag makes the next one the result.
        return results[0];
    }
	
	/// <summary>
	/// Membership test used by AddTag; it reads the current whitelist field each time, so it
	/// reflects any change made to the public set after construction.
	/// </summary>
	private bool TagIsOnWhiteListHashSet(TagEnum tag)
    {
		// HashSet.Contains uses the set's default comparer for TagEnum, which compares enum
		// values, not names.
		if(whiteListTagsHashSet.Contains(tag))
		{
			return true;
		}
		
		return false;

    }

    /// <summary>
    /// String-keyed form of Get: the string is turned into a tag by Tag.GetTagFromString and the
    /// matching live view is returned. The result is typed as IList but is the ReadOnlyCollection
    /// from Get, so Add, Remove and the indexer setter throw NotSupportedException.
    /// </summary>
    public IList<EntityController> GetByString(string tagValue)
    {
        // Whatever Tag.GetTagFromString returns is passed straight to Get; a tag without a list
        // gives the shared empty collection.
        return Get(Tag.GetTagFromString(tagValue));
    }

    /// <summary>
    /// Holds a mutable list together with one read-only wrapper around it, so Get can return a view
    /// without allocating a new wrapper on each call. As a struct it is copied when read from the
    /// dictionary, but both copies point at the same list and wrapper.
    /// </summary>
    private struct MutableImmutableListPair<T>
    {
        /// <summary>
        /// The list that AddTag appends to and RemoveTag removes from; only this class writes to
        /// it.
        /// </summary>
        public List<T> list;
        /// <summary>
        /// Read-only view over the same list; every change to the list shows through it, which is
        /// why Get callers see later additions and removals.
        /// </summary>
        public ReadOnlyCollection<T> listAsReadonly;

        /// <summary>
        /// Takes ownership of the given list; AddTag always passes a fresh empty one, so no other
        /// code holds a reference that could change it outside this class.
        /// </summary>
        public MutableImmutableListPair(List<T> list)
        {
            this.list = list;
            // AsReadOnly creates the wrapper here once; it holds a reference to the list rather
            // than a copy, so it stays in step with the list for the life of the pair.
            this.listAsReadonly = list.AsReadOnly();
        }
    }
}
