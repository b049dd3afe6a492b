/*
 * Decides whether an inventory item's effects can be applied, applies them, and posts the matching
 * player messages. CanClaimItem, ClaimItem and ShowCannotClaimMessage each walk the same effect
 * list from the item's ItemHelperConfig and dispatch on the effect tag to a per-effect helper, so
 * a new effect kind needs a case in all three. Coalition items skip the effect list and go
 * straight to CanClaimCoalition. Several checks carry running totals across effects so that two
 * effects of one kind are tested together against one cap. Upgrade and artifact claims share
 * InboxSlotController.isClaimingAnotherToken: the upgrade claim refuses while it is set and the
 * artifact server callback clears it.
 */
using System;
using System.Collections.Generic;

public class ItemUtil
{
	private static System.Action<int[]> DeliverFreeDefenderCompleteCallback;
	private static System.Action updateTMPCompleteCallback;

	/// <summary>
	/// Starts false and turns true only once a helper config is found, then ANDs in each effect's
	/// check. Because of the &amp;&amp; short-circuit, once one effect fails the later checks are
	/// not called. An item that has a helper config but an empty effect list is claimable.
	/// </summary>
	public static bool CanClaimItem(TagEnum key, int level)
	{
		bool canClaim = false;

		if (Util.IsCoalition(key))
		{
			return CanClaimCoalition(key);
		}
		else
		{
			ItemHelperConfig ihc = EntityConfig.Get(key).itemHelperConfig;
			if (ihc != null)
			{
				canClaim = true;
				// Running totals shared across effects of one kind: animals so far, troop queue
				// cost so far and mercenary armies so far. Example: spawn_animal effects of 3 and
				// then 2 make the second check test 5 new animals.
				int qUnitPopRequirement = 0;
				int qModifer = 0;
				int numMercs = 0;
				foreach (ItemHelperConfig.ItemEffect effect in ihc.effects)
				{
					switch (effect.tag)
					{
						case TagEnum.random_mercenary:
							canClaim = canClaim && CanClaimRandomMercenary();
							break;
						case TagEnum.peace_treaty:
							canClaim = canClaim && CanClaimPeaceTreaty();
							break;
						case TagEnum.spawn_animal:
							qUnitPopRequirement += effect.amount;
							canClaim = canClaim && CanClaimSpawnAnimal(qUnitPopRequirement);
							break;
						case TagEnum.spawn_troop:
							// The queue cost added by this effect comes back through the out
							// parameter and becomes the modifier for the next spawn_troop check.
							canClaim = canClaim && CanClaimSpawnTroop(effect.extra, effect.amount, qModifer, out qModifer);
							break;
						case TagEnum.spawn_mercenary:
							numMercs += effect.amount;
							canClaim = canClaim && CanClaimSpawnMercenary(effect.extra, numMercs);
							break;
						case TagEnum.rearm_trap:
							canClaim = canClaim && CanClaimRearmTrap(effect.extra);
							break;
						case TagEnum.upgrade_building:
							// level is passed as the target building level.
							canClaim = canClaim && CanClaimUpgradeBuilding(effect.extra, level);
							break;
						case TagEnum.random_artifact:
							canClaim = canClaim && CanClaimRandomArtifact();
							break;
					}
				}
			}
		}

		return canClaim;
	}

	/// <summary>
	/// Does not re-run CanClaimItem. Only the helpers' own guards stop an effect: a built camp, cap
	/// checks and a present building. Coalition keys get no special handling here.
	/// </summary>
	public static void ClaimItem(TagEnum key, int level)
	{
		ItemHelperConfig ihc = EntityConfig.Get(key).itemHelperConfig;
		if (ihc != null)
		{
			foreach (ItemHelperConfig.ItemEffect effect in ihc.effects)
			{
				switch (effect.tag)
				{
					case TagEnum.random_mercenary:
						ClaimRandomMercenary();
						break;
					case TagEnum.peace_treaty:
						ClaimPeaceTreaty(effect.amount);
						break;
					case TagEnum.spawn_animal:
						ClaimSpawnAnimal(effect.extra, effect.amount);
						break;
					case TagEnum.spawn_troop:
						ClaimSpawnTroop(effect.extra, effect.amount);
						break;
					case TagEnum.spawn_mercenary:
						ClaimSpawnMercenary(effect.extra, effect.amount);
						break;
					case TagEnum.rearm_trap:
						ClaimRearmTrap(effect.extra, effect.amount);
						break;
					case TagEnum.upgrade_building:
						ClaimUpgradeBuilding(effect.extra, level);
						break;
					case TagEnum.random_artifact:
						ClaimRandomArtifact(effect);
						break;
				}
			}
		}
	}

	/// <summary>
	/// Formats the localized "event_present_boost" template with the item's display name and posts
	/// it. Nothing is posted when EntityConfig.Get returns null.
	/// </summary>
	public static void ShowClaimMessage(TagEnum key)
	{
		EntityConfig config = EntityConfig.Get(key);
		if (config != null)
		{
			string redeemMessage = string.Empty;
			redeemMessage = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("event_present_boost"), config.GetDisplayName(null));
			GlobalMessage.Add(redeemMessage);
		}
	}

	/// <summary>
	/// Posts one error per effect kind in the list, not only for the effect that failed. The
	/// exception is spawn_troop, whose queue costs are summed during the loop and reported in a
	/// single message afterwards.
	/// </summary>
	public static void ShowCannotClaimMessage(TagEnum key, int level)
	{
		EntityConfig config = EntityConfig.Get(key);
		if (config != null)
		{
			ItemHelperConfig ihc = EntityConfig.Get(key).itemHelperConfig;
			if (ihc != null)
			{
				int qUnitPopRequirement = 0;
				int qAirPopRequirement = 0;
				foreach (ItemHelperConfig.ItemEffect effect in ihc.effects)
				{
					switch (effect.tag)
					{
						case TagEnum.random_mercenary:
							ShowCannotClaimMercenaryMessage();
							break;
						case TagEnum.peace_treaty:
							ShowCannotClaimPeaceTreatyMessage();
							break;
						case TagEnum.spawn_animal:
							ShowCannotClaimSpawnAnimalMessage();
							break;
						case TagEnum.spawn_troop:
							level = Main.GetInstance().pm.GetTroopLevel(effect.extra);
							// The cost is the queue cost at the player's current troop level times
							// the count, kept apart for air and ground troops. For example, 3
							// troops of queue cost 5 add 15.
							if (TroopConfig.IsAir(effect.extra))
								qAirPopRequirement += TroopConfig.GetQueueCost(effect.extra, level) * effect.amount;
							else
								qUnitPopRequirement += TroopConfig.GetQueueCost(effect.extra, level) * effect.amount;
							break;
						case TagEnum.spawn_mercenary:
							ShowCannotClaimSpawnMercenaryMessage();
							break;
						case TagEnum.rearm_trap:
							ShowCannotClaimRearmTrapMessage();
							break;
						case TagEnum.upgrade_building:
							ShowCannotClaimUpgradeBuilding(effect.extra, level);
							break;
						case TagEnum.random_artifact:
							ShowCannotClaimRandomArtifactMessage();
							break;
					}
				}

				if (qUnitPopRequirement > 0 || qAirPopRequirement > 0)
				{
					ShowCannotClaimSpawnTroopMessage(key, qUnitPopRequirement, qAirPopRequirement);
				}
			}
		}
	}

	private static void ShowCannotClaimMercenaryMessage()
	{
		// Chooses the message by camp state. No camp gives "goody_mercs_build" and an
		// unconstructed camp gives "goody_mercs_finished". A built camp whose block count has
		// reached its cap gives "goody_mercs_no_room".
		EntityController em = Main.GetInstance().tagQuery.GetOne(TagEnum.mercenary_camp);
		string messageKey = string.Empty;
		if (em != null)
		{
			if (em.IsConstructed())
			{
				// Population and cap are both measured in whole blocks by integer division.
				int blockOffset = Main.GetInstance().troopMgr.GetTotalMercenaryPopulation() / GlobalVars.MercArmyBlockSize;
				int blockCap = em.GetMercenaryCap() / GlobalVars.MercArmyBlockSize;
				if (blockOffset >= blockCap)
				{
					messageKey = Main.GetInstance().miscMessagesMgr.GetWithLoc("goody_mercs_no_room");
				}
			}
			else
			{
				messageKey = Main.GetInstance().miscMessagesMgr.GetWithLoc("goody_mercs_finished");
			}
		}
		else
		{
			messageKey = Main.GetInstance().miscMessagesMgr.GetWithLoc("goody_mercs_build");
		}
		GlobalMessage.Add(messageKey);
	}
	/// <summary>
	/// Claimable only with a constructed camp that still has a free block. Example: with block size
	/// 10, a population of 25 and a cap of 40 give 2 blocks used of 4, so true. A population of 40
	/// gives 4 of 4, so false.
	/// </summary>
	private static bool CanClaimRandomMercenary()
	{
		EntityController em = Main.GetInstance().tagQuery.GetOne(TagEnum.mercenary_camp);
		if (em != null && em.IsConstructed())
		{
			int blockOffset = Main.GetInstance().troopMgr.GetTotalMercenaryPopulation() / GlobalVars.MercArmyBlockSize;
			int blockCap = em.GetMercenaryCap() / GlobalVars.MercArmyBlockSize;
			if (blockOffset < blockCap)
			{
				return true;
			}
		}
		return false;
	}
	private static void ClaimRandomMercenary()
	{
		bool claimedMercenary = false;
		EntityController em = Main.GetInstance().tagQuery.GetOne(TagEnum.mercenary_camp);
		if (em == null)
		{
			claimedMercenary = false;
		}
		else
		{
			// Picks one recipe at random from those the camp unlocks at its current level.
			// Delivery still requires a constructed camp and a passing cap check for that recipe.
			List<string> unlockedMercs = em.GetRecipeUnlocks(em.GetLevel());
			int mercIndex = Util.RandomRange(0, unlockedMercs.Count);

			if (em.IsConstructed() && em.MercenaryCapCheck(unlockedMercs[mercIndex]))
			{
				em.DeliverFreeMercenary(unlockedMercs[mercIndex]);
				claimedMercenary = true;
			}
		}

		// Retrain data is invalidated and the player model saved only after a delivery; no message
		// is posted either way.
		if (claimedMercenary)
		{
			Main.GetInstance().pm.InvalidateRetrainMercenaries();
			Main.GetInstance().SavePlayerModel();
		}
	}

	private static void ShowCannotClaimPeaceTreatyMessage()
	{
		GlobalMessage.Add(UIMarkup.errorColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("market_treaty_active") + UIMarkup.endMarkup);
	}
	private static bool CanClaimPeaceTreaty()
	{
		PlayerStatusModel model = Main.GetInstance().player.GetPlayerStatusModel();
		// Refuses only while a visible shield is still running; an expired shield or a hidden one
		// allows the claim.
		if (model.shieldEndTime - Main.getTime() > 0d && !model.shieldHidden)
			return false;
		return true;
	}
	private static void ClaimPeaceTreaty(int length)
	{
		PlayerStatusModel model = Main.GetInstance().player.GetPlayerStatusModel();
		// length is in hours, and the bonus is a percentage added on top. For example, 24 hours
		// with a bonus of 10 gives 86400 * 110 / 100 = 95040 seconds.
		double length_seconds = length * 3600;
		double bonus = Util.GetPeaceTreatyBonus(Main.GetInstance().pm);
		double bonusSeconds = length_seconds * (100d + bonus) / 100d;
		double now = Main.getUnwarpedTime();
		double endtime = now + bonusSeconds;
		// The new end time replaces any existing one rather than extending it, and the shield is
		// made visible. The status model is written back before the HUD timer is updated.
		model.shieldEndTime = endtime;
		model.shieldHidden = false;
		PlayerStatusQuery.Update(model, false, false);
		HudWinController hwc = WinMgr.GetInstance().hudWin;
		hwc.SetShieldEndTime(model.shieldEndTime);
	}

	private static void ShowCannotClaimSpawnAnimalMessage()
	{
		GlobalMessage.Add(UIMarkup.errorColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("item_spawn_animal_error") + UIMarkup.endMarkup);
	}
	/// <summary>
	/// amount is the running total of animals from all spawn_animal effects checked so far. The
	/// limit is 1.5 times the spawner's maximum: with a maximum of 10, 12 live animals plus 4 new
	/// make 16, which is above 15, so false.
	/// </summary>
	private static bool CanClaimSpawnAnimal(int amount)
	{
		EntityController huntableSpawner = Main.GetInstance().tagQuery.GetOne(TagEnum.huntableSpawner);
		int numHuntables = Main.GetInstance().tagQuery.Get(TagEnum.huntable).Count;
		if (numHuntables + amount > huntableSpawner.MaxAnimals() * 1.5f)
		{
			return false;
		}
		return true;
	}
	/// <summary>
	/// Spawns the animals one at a time through the single huntable spawner and posts one message
	/// for the whole batch.
	/// </summary>
	private static void ClaimSpawnAnimal(TagEnum animal, int amount)
	{
		EntityController huntableSpawner = Main.GetInstance().tagQuery.GetOne(TagEnum.huntableSpawner);
		for (int i = 0; i < amount; ++i)
		{
			huntableSpawner.SpawnAnimal(animal);
		}
		GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("item_spawn_animals_message"));
	}

	/// <summary>
	/// Air and ground shortfalls are reported separately, and both can appear. Without an air
	/// factory, the air message asks for one instead of showing the required population.
	/// </summary>
	private static void ShowCannotClaimSpawnTroopMessage(TagEnum item, int troopPopRequirement, int airPopRequirement)
	{
		if (airPopRequirement > 0)
		{
			if (Main.GetInstance().tagQuery.GetOne(TagEnum.air_factory) != null)
			{
				GlobalMessage.Add(UIMarkup.errorColor + string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("train_airtroop_queue_cap_error"), Util.GetItemDisplayName(item, false, 1), airPopRequirement) + UIMarkup.endMarkup);
			}
			else
			{
				GlobalMessage.Add(UIMarkup.errorColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("item_spawn_air_factory_error") + UIMarkup.endMarkup);
			}
		}

		if (troopPopRequirement > 0)
		{
			GlobalMessage.Add(UIMarkup.errorColor + string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("traintroop_queue_cap_error"), Util.GetItemDisplayName(item, false, 1), troopPopRequirement) + UIMarkup.endMarkup);
		}
	}
	/// <summary>
	/// Sums the population already queued at the matching queue spawn points, the current army
	/// population, the earlier spawn_troop cost (modifier) and this effect's cost, then compares
	/// the total with army capacity. Example: 10 queued, 50 in the army and a modifier of 8, plus 4
	/// troops of cost 3 (12), make 80. That passes against a cap of 80, and newModifer becomes 20.
	/// </summary>
	private static bool CanClaimSpawnTroop(TagEnum troop, int amount, int modifier, out int newModifer)
	{
		TagEnum troopKind = TroopConfig.IsAir(troop) ? TagEnum.air : TagEnum.unit;

		int qCurrUnitPop = 0;
		IList<EntityController> qs = Main.GetInstance().tagQuery.Get(troopKind == TagEnum.air ? TagEnum.air_queue_spawn_points : TagEnum.unit_queue_spawn_points);
		foreach (EntityController e in qs)
		{
			qCurrUnitPop += e.GetEnqueuedTroopPopulation();
		}
		TagEnum tPoolTag = TroopConfig.IsAir(troop) ? TagEnum.AIR_ARMY : TagEnum.UNIT_ARMY;
		int totalUnitPop = qCurrUnitPop + Main.GetInstance().troopMgr.GetTotalTroopPopulation(tPoolTag);
		int unitCap = Main.GetInstance().troopMgr.GetTroopCapacityNoWarning(tPoolTag);

		int addAmount = amount * TroopConfig.GetQueueCost(troop, TroopConfig.GetUpgradeLevel(troop));

		// newModifer is set before the comparison, so it carries the accumulated cost even when
		// the check fails.
		newModifer = addAmount + modifier;
		if (modifier + addAmount + totalUnitPop > unitCap)
		{
			return false;
		}

		return true;
	}
	private static void ClaimSpawnTroop(TagEnum troop, int amount)
	{
		// Air troops come from the air factory, factory units from the oil barracks and all others
		// from the barracks.
		TagEnum faTag =
			TroopConfig.IsAir(troop) ? TagEnum.air_factory : (
			TroopConfig.IsFactoryUnit(troop) ? TagEnum.oil_barracks :
			TagEnum.barracks);

		EntityController fa = Main.GetInstance().tagQuery.GetOne(faTag);
		// air factory/ barracks may have been destroyed, so default back to barracks
		if (fa == null)
		{
			fa = Main.GetInstance().tagQuery.GetOne(TagEnum.barracks);
		}

		// With no usable building, nothing is spawned and no message is posted. Each troop is
		// added to the simulation through the building, removed from the retrain army and counted
		// in its lifetime stats. The entity update and save happen once, after the loop.
		if (fa != null && fa.IsConstructed())
		{
			EntityController miscPooler = Main.GetInstance().tagQuery.GetOne(TagEnum.emissary_spawn_point);
			for (int i = 0; i < amount; ++i)
			{
				Util.AddTroopToSimulation(fa, troop, TroopCampHelper.MethodToFormation.MOVE, true, miscPooler);
				Main.GetInstance().pm.TryToRemoveFromRetrainArmy(troop);
				fa.AddTroopTrainLifetimeStats(troop);
			}
			Main.GetInstance().UpdateEntity(fa, null);
			Main.GetInstance().SavePlayerModel();
			GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("item_spawn_troops_message"));
		}
	}

	private static void ShowCannotClaimSpawnMercenaryMessage()
	{
		GlobalMessage.Add(UIMarkup.errorColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("item_spawn_mercenary_error") + UIMarkup.endMarkup);
	}
	/// <summary>
	/// amount is the running total of armies from all spawn_mercenary effects checked so far.
	/// </summary>
	private static bool CanClaimSpawnMercenary(TagEnum mercArmyTag, int amount)
	{
		EntityController em = Main.GetInstance().tagQuery.GetOneByEntityId(TagEnum.mercenary_camp);
		if (em != null && em.IsConstructed())
		{
			int troopCost = 0;
			// The cost of one army of this recipe is, for each MERCENARY output, its count times
			// the unit's mercenary cost for the camp's nation at the unit's upgrade level.
			RecipeConfig rc = em.GetMercenaryRecipe(mercArmyTag);
			foreach (DeltaConfig dc in rc.outputs)
			{
				if (dc.type == TagEnum.MERCENARY)
				{
					TagEnum mercTag = dc.tag;
					troopCost += dc.GetAmount() * TroopConfig.GetMercenaryCost(mercTag, em.GetNation(), TroopConfig.GetUpgradeLevel(mercTag));
				}
			}
			// Converted to blocks by integer division, so any remainder is dropped. Example:
			// outputs costing 20 with block size 10 give 2 blocks, so 3 armies need 6. With 2
			// blocks used of 8, the claim passes because 8 <= 8.
			troopCost /= GlobalVars.MercArmyBlockSize;
			int blockOffset = Main.GetInstance().troopMgr.GetTotalMercenaryPopulation() / GlobalVars.MercArmyBlockSize;
			int blockCap = em.GetMercenaryCap() / GlobalVars.MercArmyBlockSize;
			if (blockOffset + amount * troopCost <= blockCap)
			{
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Each of the amount deliveries is checked against the camp cap separately, so some can
	/// succeed and the rest be skipped. Saving and the message happen only if at least one army was
	/// delivered.
	/// </summary>
	private static void ClaimSpawnMercenary(TagEnum troop, int amount)
	{
		bool claimedMercenary = false;
		EntityController em = Main.GetInstance().tagQuery.GetOneByEntityId(TagEnum.mercenary_camp);
		if (em != null)
		{
			RecipeConfig rc = em.GetMercenaryRecipe(troop);
			if (em.IsConstructed())
			{
				for (int i = 0; i < amount; ++i)
				{
					if (em.MercenaryCapCheck(rc.name))
					{
						em.DeliverFreeMercenary(rc.name);
						claimedMercenary = true;
					}
				}
			}
		}

		if (claimedMercenary)
		{
			Main.GetInstance().pm.InvalidateRetrainMercenaries();
			Main.GetInstance().SavePlayerModel();
			GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("item_spawn_mercenaries_message"));
		}
	}

	private static void ShowCannotClaimRearmTrapMessage()
	{
		GlobalMessage.Add(UIMarkup.errorColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("item_rearm_trap_error") + UIMarkup.endMarkup);
	}
	/// <summary>
	/// True as soon as any trap with this tag is spent.
	/// </summary>
	private static bool CanClaimRearmTrap(TagEnum trap)
	{
		foreach (EntityController t in Main.GetInstance().tagQuery.Get(trap))
		{
			if (t.IsTrapSpent())
			{
				return true;
			}
		}
		return false;
	}
	private static void ClaimRearmTrap(TagEnum trap, int amount)
	{
		int i = 0;
		foreach (EntityController t in Main.GetInstance().tagQuery.Get(trap))
		{
			// Rearms at most amount spent traps, in query order, and refreshes each one's display.
			if (t.IsTrapSpent() && i < amount)
			{
				t.FreeRearmTrap();
				t.UpdateDisplay(false);
				++i;
			}
		}

		// Recalc the rearm costs for all Traps
		foreach (EntityController t in Main.GetInstance().tagQuery.Get(TagEnum.trap))
		{
			t.RecalculateRearmCost();
		}

		GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("item_rearm_traps_message"));
	}

	/// <summary>
	/// Adds error text only when the building is missing or is already at or above the target
	/// level.
	/// </summary>
	private static void ShowCannotClaimUpgradeBuilding(TagEnum building, int level)
	{
		string errorString = UIMarkup.errorColor;
		EntityController b = Main.GetInstance().tagQuery.GetOne(building);
		if (b == null)
		{
			errorString += Main.GetInstance().miscMessagesMgr.GetWithLoc("inventory_missing_upgrade_building");
		}
		else if (b.GetLevel() >= level)
		{
			errorString += string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("inventory_upgrade_building_max_level"), b.GetDisplayName());
		}
		errorString += UIMarkup.endMarkup;
		GlobalMessage.Add(errorString);
	}
	/// <summary>
	/// level is the target level: the building must exist, report itself upgradable and sit below
	/// that level.
	/// </summary>
	private static bool CanClaimUpgradeBuilding(TagEnum building, int level)
	{
		EntityController b = Main.GetInstance().tagQuery.GetOne(building);
		if (b != null && b.IsUpgradable() && b.GetLevel() < level)
		{
			return true;
		}
		return false;
	}
	/// <summary>
	/// amount here holds the target level that ClaimItem passes in, not a count.
	/// </summary>
	private static void ClaimUpgradeBuilding(TagEnum building, int amount)
	{
		// Refuses while another token claim is pending, posting a please-wait message instead.
		if (InboxSlotController.isClaimingAnotherToken)
		{
			GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_please_wait"));
			return;
		}

		EntityController ec = Main.GetInstance().tagQuery.GetOne(building);
		if (ec != null)
		{
			WinMgr.GetInstance().HideAttackHistoryWin();
			CameraHelper.OrthographicSize = GlobalVars.CAMERA_DEFAULT_ZOOM;

			// The level changes run only once the camera has finished centring on the building.
			// Before that, the attack history window is hidden and the zoom reset.
			System.Action completeCallback = delegate ()
			{
				if (ec.IsUpgrading())
				{
					// An upgrade already in progress is completed through a free buy-through
					// before any levelling.
					ec.DoFreeBuyThrough(false);
				}
				// The target is clamped to the maximum level, then one LevelUp runs per missing
				// level. Example: level 3, target 6 and maximum 5 give two calls, 3 to 4 and 4 to
				// 5. A building already at or above the target gets none.
				amount = Math.Min(amount, ec.GetMaxUpgradeLevel());
				for (int i = ec.GetLevel(); i < amount; ++i)
				{
					ec.LevelUp(true, false, false, false, true);
				}
				ec.UpdateDisplay(false);
				Main.GetInstance().UpdateEntity(ec, null);
				Main.GetInstance().SavePlayerModel();
			};

			Util.CenterCameraOnIsoPosition(ec.isobody.position, completeCallback);
		}
	}

	private static void ShowCannotClaimRandomArtifactMessage()
	{
		// This storage check adds claims in flight but does not subtract the museum cap offset
		// used by CanClaimRandomArtifact. A refusal caused only by that offset therefore ends in
		// the please-wait message.
		int numArtifacts = Main.GetInstance().pm.sm.GetArtifactCount();
		int artifactsInFlight = Main.GetInstance().player.GetArtifactTokenClaimInFlight();
		if (!Util.HasActiveMuseum())
		{
			GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_needs_museum"));
		}
		else if (numArtifacts + artifactsInFlight >= Util.GetModifiedArtifactStorageCap())
		{
			GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_craft_not_enough_room"));
		}
		else
		{
			GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_please_wait")));
		}
	}

	/// <summary>
	/// Tests each refusal in turn: no active embassy, embassy upgrading, a device-owner request in
	/// flight, or coalition already active. It also refuses a defensive coalition during war, the
	/// grace period and a reached coalition limit.
	/// </summary>
	private static bool CanClaimCoalition(TagEnum coalition)
	{
		if (!Util.HasActiveEmbassy())
		{
			return false;
		}

		EntityController em = Main.GetInstance().tagQuery.GetOne(TagEnum.embassy);
		if (em.IsUpgrading())
		{
			return false;
		}

		bool deviceOwnerRequestInFlight = CoalitionData.deviceOwnerRequestInFlight;
		if (deviceOwnerRequestInFlight)
		{
			return false;
		}

		// hasCoalition is true when the coalition is not yet active.
		bool hasCoalition = !Main.GetInstance().pm.sm.GetActiveCoalitions().Contains(coalition);
		if (!hasCoalition)
		{
			return false;
		}

		// A planning day whose planning time is over counts as war, as does a battle day.
		bool isPreWar = false;
		if (Main.GetInstance().worldWarMgr.GetState() == WorldWarState.PLANNING_DAY &&
			Main.GetInstance().worldWarMgr.IsPlanDayOver())
		{
			isPreWar = true;
		}
		bool isWar = Main.GetInstance().worldWarMgr.GetState() == WorldWarState.BATTLE_DAY || isPreWar;
		bool isDefensiveCoalition = Util.IsDefensiveCoalition(coalition);
		if (isWar && isDefensiveCoalition)
		{
			return false;
		}

		// A battle day whose war time is over is treated like the grace period.
		bool isInGracePeriod = Main.GetInstance().worldWarMgr.InGracePeriod() ||
			(Main.GetInstance().worldWarMgr.GetState() == WorldWarState.BATTLE_DAY && Main.GetInstance().worldWarMgr.IsWarDayOver());
		if (isInGracePeriod)
		{
			return false;
		}

		// The limit comes from the embassy's COALITIONS max stat: 2 active with a limit of 3
		// passes, while 3 of 3 fails.
		int currentCoalitionCount = Main.GetInstance().pm.sm.GetActiveCoalitions().Count;
		int maxCoalitions = em.GetMaxStats().Get(TagEnum.COALITIONS);
		bool canClaimMoreCoalitions = currentCoalitionCount < maxCoalitions;
		if (!canClaimMoreCoalitions)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Needs an active museum and room for one more artifact: stored plus in-flight artifacts must
	/// stay below the modified cap minus the museum offset. Example: cap 20 and offset 2, with 15
	/// stored and 2 in flight, give 17 &lt; 18, so true.
	/// </summary>
	private static bool CanClaimRandomArtifact()
	{
		int artifactsInFlight = Main.GetInstance().player.GetArtifactTokenClaimInFlight();
		int museumCapOffset = Util.GetMuseumCapOffset();
		return (Util.HasActiveMuseum() &&
			 Main.GetInstance().pm.sm.GetArtifactCount() + artifactsInFlight < Util.GetModifiedArtifactStorageCap() - museumCapOffset);
	}
	/// <summary>
	/// Asks the server to craft one artifact with the effect's category, level, quality and wing.
	/// Nothing is added locally until the callback runs.
	/// </summary>
	private static void ClaimRandomArtifact(ItemHelperConfig.ItemEffect effect)
	{
		Main.GetInstance().GetServer().CraftArtifact(effect.artifactCategory, effect.artifactLevel, effect.artifactQuality, 1, effect.wing,
			(int[] artifactConfig) =>
			{
				WinMgr.GetInstance().HideSavingAnimation();

				// Rebuilds the artifact from the returned int array and adds it to the inventory.
				// Only then is the claim flag cleared, the analytics event logged and the craft
				// animation shown with an empty completion handler.
				Artifact a = new Artifact(); a.LoadData(artifactConfig);
				Main.GetInstance().pm.sm.AddArtifactToInventory(a);

				InboxSlotController.isClaimingAnotherToken = false;

				Analytics.GetEvent<MuseumActionEvent>().Create(a, false);

				WinMgr.GetInstance().ShowCraftArtifactAnimWin(a, delegate ()
				{
				});
			}
		);
	}
}
