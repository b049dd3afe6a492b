/*
 * Runs one explorable map object through timed collection rounds, driven by a string-keyed state
 * machine with idle, collecting, cooldown, cleaning up and decoration states.
 * FillActionIconDataList builds the player's buttons. Choosing open or explore calls StartCollect,
 * which assigns citizens and stamps m_startTime, and the collecting tick registered in
 * InitOnceOnCreateNew calls FinishCollect once the current reward's time has passed. FinishCollect
 * grants the reward, advances m_numExplorations, and picks idle for another round, or cleaning up
 * or decoration at the end. m_numExplorations indexes Config().rampingRewards, so reward type,
 * amount and time all follow it, and InitOnceOnCreateNew must run before anything touches
 * m_overlay.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GoodyHutHelper
{
	/// <summary>
	/// Holds one exploration's reward: type, amount and duration. The config lists read in this
	/// class are of the top-level RampingReward, which FinishCollectSpecial reaches through
	/// global:: because this nested name would otherwise hide it.
	/// </summary>
	public struct RampingReward
	{
		public string exploration;

		public TagEnum type;

		public int amount;

		public float time;

		public RampingReward(string exploration, TagEnum type, int amount, float time)
		{
			this.exploration = exploration;
			this.type = type;
			this.amount = amount;
			this.time = time;
		}
	}

	/// <summary>
	/// Current hit points, set to Config().maxHealth by Reset and changed by UpdateHealth; it can
	/// go below zero.
	/// </summary>
	private int m_health;

	/// <summary>
	/// Count of finished rounds and also the index of the current round in Config().rampingRewards,
	/// so GetRewardType, GetRewardAmount and IsFixedAmount need it to be below that list's count.
	/// </summary>
	private int m_numExplorations;

	public const string STATE_IDLE = "state_idle";

	public const string STATE_COLLECTING = "state_collecting";

	public const string STATE_COOLDOWN = "state_cooldown";

	public const string STATE_CLEANING_UP = "cleaning_up";

	public const string STATE_DECORATION = "decoration";

	/// <summary>
	/// Code asks for a state change by writing nextState. currentState is tested for what the
	/// object is doing now, while the action icons and the save read nextState, so a change
	/// requested this frame already shows.
	/// </summary>
	private StateMachine m_stateMachine;

	/// <summary>
	/// Time from Main.getTime when the current collection started or was cancelled; collect and
	/// cooldown remaining times are both measured from it.
	/// </summary>
	private double m_startTime;

	/// <summary>
	/// Set by Select and Unselect; Update shows the cooldown progress bar only while this is true.
	/// </summary>
	private bool m_selected;

	/// <summary>
	/// Guards KilledInCombat so it runs once even if health keeps falling.
	/// </summary>
	private bool m_dead;

	private EntityController ec;

	private StatsHelper2 m_stats;

	/// <summary>
	/// Assigned in InitOnceOnCreateNew, not in the constructor.
	/// </summary>
	private Overlay m_overlay;

	/// <summary>
	/// Starts idle with both states equal; the overlay and the state callbacks are attached later
	/// by InitOnceOnCreateNew.
	/// </summary>
	public GoodyHutHelper(EntityController ec)
	{
		this.ec = ec;
		m_stats = ec.m_stats;
		m_stateMachine = new StateMachine();
		m_stateMachine.currentState = (m_stateMachine.nextState = "state_idle");
	}

	public string GetJobType()
	{
		return "GATHERING";
	}

	public GoodyHutHelperConfig Config()
	{
		return ec.c.goodyHutHelperConfig;
	}

	public int NumCitizensConsumed()
	{
		return Config().numCitizens;
	}

	public Bounds GetJobSite()
	{
		return ec.isobody.GetBounds();
	}

	/// <summary>
	/// Any state except collecting counts as complete, idle included.
	/// </summary>
	public bool IsJobComplete()
	{
		return m_stateMachine.currentState != "state_collecting";
	}

	/// <summary>
	/// Only a collection in progress can be bought through, and the gem cost from
	/// ec.GetJobBuyThroughCost(0) must not exceed the player's gem total.
	/// </summary>
	public bool CanBuyThrough()
	{
		if (m_stateMachine.currentState == "state_collecting")
		{
			return ec.GetJobBuyThroughCost(0) <= ec.pm.GetTotalStat(TagEnum.GEMS);
		}
		return false;
	}

	/// <summary>
	/// Does not check CanBuyThrough itself; the finish icon's action calls ec.CanBuyThrough before
	/// ec.DoBuyThrough. The gem total is read before the subtraction, so analytics logs the balance
	/// before spending, and then FinishCollect hands out the reward at once.
	/// </summary>
	public void DoJobBuyThrough()
	{
		int num = ec.pm.GetTotalStat(TagEnum.GEMS);
		Analytics.Platform.SpendEvent("finish", "expansion_item", string.Empty, TagEnum.GEMS, ec.GetJobBuyThroughCost(0), Tag.GetStringFromTag(ec.entityId), ec.GetLevel(), 1, num);
		ec.pm.SimSubtract(TagEnum.GEMS, ec.GetJobBuyThroughCost(0));
		FinishCollect();
	}

	public void DoFreeBuyThrough()
	{
		FinishCollect();
	}

	public bool CanBeAttacked()
	{
		return ec.HasTag(TagEnum.attackable);
	}

	/// <summary>
	/// Builds the buttons for the requested state. The idle, cooldown and finish branches share one
	/// data object but exclude each other, so at most one of them adds it; cancel and sell use
	/// their own objects. Example: collecting with 30 left on a non-shipment gives finish and
	/// cancel, with 8 left only cancel, and a shipment never gets cancel.
	/// </summary>
	public void FillActionIconDataList(List<ActionIconData> actionIconDataList)
	{
		string icon = "collectcoin";
		if (m_stateMachine.nextState == "state_idle" || m_stateMachine.nextState == "state_cooldown")
		{
			icon = GetIcon(GetRewardType(), true);
		}
		ActionIconData actionIconData = new ActionIconData();
		if (m_stateMachine.nextState == "state_idle")
		{
			actionIconData.id = ((!ec.GetTagComponent().HasTag(TagEnum.ruins)) ? "action_open" : "action_explore");
			actionIconData.title = Main.GetInstance().miscMessagesMgr.GetWithLoc(actionIconData.id);
			actionIconData.citizensConsumed = NumCitizensConsumed();
			actionIconData.icon = icon;
			// When CanCollect fails, the player is told the first failing reason in this order:
			// age, then free citizens, then storage room for food, gold or oil. With a cap of
			// 1000, a total of 995 and SHIPMENT_RANDOMNESS at 10, the test is 1000 < 1005, so the
			// warning shows.
			actionIconData.action = delegate
			{
				if (CanCollect())
				{
					StartCollect();
				}
				else if (ec.GetAge() < Config().ageRequirement)
				{
					GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("global_requires_age"), Age.GetAgeName(Config().ageRequirement)));
				}
				else if (Main.GetInstance().citizenManager.GetNumCitizensAvailable() < NumCitizensConsumed())
				{
					Analytics.GetEvent<DialogEvent>(null).View("worker_finish_popup", ec.name, ec.GetLevel());
					WinMgr.GetInstance().ShowWorkerFinishPopup(Main.GetInstance().citizenManager.GetNumCitizensAvailable(), NumCitizensConsumed(), null);
				}
				else if (GetRewardType() == TagEnum.FOOD || GetRewardType() == TagEnum.GOLD || GetRewardType() == TagEnum.OIL)
				{
					int totalMaxStat = ec.pm.GetTotalMaxStat(GetRewardType());
					int totalStat = ec.pm.GetTotalStat(GetRewardType());
					if ((float)totalMaxStat < (float)totalStat + GlobalVars.SHIPMENT_RANDOMNESS)
					{
						GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("global_cant_open_shipment"), UIMarkup.GetResourceTextIcon(GetRewardType())));
					}
				}
			};
			actionIconDataList.Add(actionIconData);
		}
		if (m_stateMachine.nextState == "state_cooldown")
		{
			actionIconData.id = ((!ec.GetTagComponent().HasTag(TagEnum.ruins)) ? "action_open" : "action_explore");
			actionIconData.title = Main.GetInstance().miscMessagesMgr.GetWithLoc(actionIconData.id);
			actionIconData.icon = icon;
			// Cooldown still shows the open or explore button, but its action only posts a refusal
			// message.
			actionIconData.action = delegate
			{
				GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("global_cant_do_that"));
			};
			actionIconDataList.Add(actionIconData);
		}
		if (m_stateMachine.nextState == "state_collecting" && GetJobTimeLeft() > 10.0)
		{
			actionIconData.id = "action_finish";
			actionIconData.title = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_finish");
			actionIconData.cost = ec.GetJobBuyThroughCost(0);
			actionIconData.costType = TagEnum.GEMS;
			actionIconData.icon = "finish";
			actionIconData.action = delegate
			{
				if (ec.CanBuyThrough())
				{
					ec.DoBuyThrough();
					Main.GetInstance().GameInput.DoUnselect();
				}
				else
				{
					WinMgr.GetInstance().NotEnoughCrowns();
				}
			};
			actionIconDataList.Add(actionIconData);
		}
		if (m_stateMachine.nextState == "state_collecting" && !ec.HasTag(TagEnum.shipment))
		{
			ActionIconData cancelAction = new ActionIconData();
			cancelAction.id = "action_cancel";
			cancelAction.title = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_cancel");
			cancelAction.icon = "cancel";
			cancelAction.action = delegate
			{
				string header;
				string body;
				if (ec.GetTagComponent().HasTag(TagEnum.ruins))
				{
					header = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_cancel");
					body = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_explore_cancel_body");
				}
				else
				{
					header = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_cancel");
					body = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_open_cancel_ship");
				}
				// The popup gets the remaining job time less one as a float, with CancelExplore
				// passed as its callback.
				WinMgr.GetInstance().ShowYesNoPopup(header, body, true, (float)ec.GetJobTimeLeft() - 1f, CancelExplore);
			};
			actionIconDataList.Add(cancelAction);
		}
		// Decoration is the end state kept on the map; its only action is selling through
		// SellRuins after a confirmation popup.
		if (m_stateMachine.nextState == "decoration")
		{
			ActionIconData sellAction = new ActionIconData();
			sellAction.id = "action_sell";
			sellAction.title = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sell");
			sellAction.icon = GetIcon(Config().sellResource, false);
			sellAction.action = delegate
			{
				string header = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_ruins_sell"), ec.GetDisplayName());
				string body = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_ruins_sell_body"), NumericFormatter.ToDelimitedString(Config().sellPrice), UIMarkup.GetResourceTextIcon(Config().sellResource));
				WinMgr.GetInstance().ShowYesNoPopup(header, body, SellRuins);
			};
			actionIconDataList.Add(sellAction);
		}
	}

	/// <summary>
	/// The state machine advances only at the peaceful home. Timers compare Main.getTime with
	/// m_startTime, so time spent away still counts toward a collection.
	/// </summary>
	public void FixedUpdate()
	{
		if (Main.GetInstance().IsAtPeacefulHome())
		{
			m_stateMachine.Tick();
		}
	}

	/// <summary>
	/// Collecting always refreshes the bar; cooldown refreshes it only while selected, matching
	/// Select turning the cooldown bar on.
	/// </summary>
	public void Update()
	{
		if (Main.GetInstance().IsAtPeacefulHome() && m_stateMachine != null)
		{
			if (m_stateMachine.currentState == "state_collecting")
			{
				UpdateProgressBar();
			}
			else if (m_selected && m_stateMachine.currentState == "state_cooldown")
			{
				UpdateProgressBar();
			}
		}
	}

	/// <summary>
	/// Needs enough free citizens and a high enough age. Non-mystery food, gold or oil rewards also
	/// need storage room, judged by adding SHIPMENT_RANDOMNESS to the current total and comparing
	/// the result with the cap.
	/// </summary>
	public bool CanCollect()
	{
		TagEnum rewardType = GetRewardType();
		bool hasRoom = true;
		if (!Config().isMystery && (rewardType == TagEnum.FOOD || rewardType == TagEnum.GOLD || rewardType == TagEnum.OIL))
		{
			int totalMaxStat = ec.pm.GetTotalMaxStat(GetRewardType());
			int totalStat = ec.pm.GetTotalStat(GetRewardType());
			if ((float)totalMaxStat < (float)totalStat + GlobalVars.SHIPMENT_RANDOMNESS)
			{
				hasRoom = false;
			}
		}
		return Main.GetInstance().citizenManager.GetNumCitizensAvailable() >= NumCitizensConsumed() && ec.GetAge() >= Config().ageRequirement && hasRoom;
	}

	/// <summary>
	/// Citizens are assigned first, then the start time is stamped and collecting requested. The
	/// collecting enter callback turns on the progress bar, and UpdateEntity records the change.
	/// </summary>
	public void StartCollect()
	{
		Main.GetInstance().citizenManager.StartCitizenJob(ec);
		m_startTime = Main.getTime();
		m_stateMachine.nextState = "state_collecting";
		Main.GetInstance().UpdateEntity(ec);
	}

	/// <summary>
	/// Mystery objects take FinishCollectSpecial instead of the normal reward, but both paths share
	/// the tail that counts the round and picks the next state.
	/// </summary>
	public void FinishCollect()
	{
		if (Config().isMystery)
		{
			FinishCollectSpecial();
		}
		else
		{
			TagEnum rewardType = GetRewardType();
			int rewardAmount = GetRewardAmount();
			if (rewardType == TagEnum.FOOD || rewardType == TagEnum.GOLD || rewardType == TagEnum.OIL)
			{
				if (!IsFixedAmount())
				{
					// Non-fixed food, gold or oil amounts are spread by SHIPMENT_RANDOMNESS
					// percent each way, truncating toward zero: 1000 with a value of 10 gives
					// RandomRange(900, 1100).
					rewardAmount = Util.RandomRange((int)((float)rewardAmount * (100f - GlobalVars.SHIPMENT_RANDOMNESS) / 100f), (int)((float)rewardAmount * (100f + GlobalVars.SHIPMENT_RANDOMNESS) / 100f));
				}
				if (rewardType == TagEnum.FOOD || rewardType == TagEnum.GOLD)
				{
					// Counted before the oil spill bonus is added, unlike the later stats.
					QuestMgr.AddLifetimeStat(TagEnum.event_foodGold_stolen, rewardAmount);
				}
			}
			// Oil spill objects add the player's OIL_SPILL_BONUS stat to any reward type,
			// collectible counts included.
			int oilSpillBonus = 0;
			if (ec.HasTag(TagEnum.OilSpill))
			{
				oilSpillBonus += ec.pm.GetTotalStat(TagEnum.OIL_SPILL_BONUS);
			}
			rewardAmount += oilSpillBonus;
			// For collectibles and coalition goods the amount is a count of separate random gifts,
			// each counted for quests.
			if (rewardType == TagEnum.COLLECTIBLE)
			{
				for (int i = 0; i < rewardAmount; i++)
				{
					Collectible.GiveRandomCollectible(true, ec);
					QuestMgr.AddLifetimeStat(TagEnum.trade_good_collected, 1);
				}
			}
			else if (rewardType == TagEnum.COALITION)
			{
				for (int j = 0; j < rewardAmount; j++)
				{
					Collectible.GiveRandomCollectible(true, ec, true);
					QuestMgr.AddLifetimeStat(TagEnum.trade_good_collected, 1);
					QuestMgr.AddLifetimeStat(TagEnum.event_collect_national_trade_goods, 1);
				}
			}
			else if (GlobalVars.tradeGoodTypes.Contains(rewardType))
			{
				Collectible.GiveCollectible(rewardType, ec, true, true, rewardAmount);
			}
			else
			{
				FireParticles(rewardType, rewardAmount);
				string floatieText = NumericFormatter.ToDelimitedString(rewardAmount) + UIMarkup.GetResourceTextIcon(rewardType);
				ec.AddBubbleText(floatieText);
				// Totals are read before SimAdd, so analytics logs the balance before this reward.
				int totalStat2 = ec.pm.GetTotalStat(rewardType);
				int totalMaxStat = ec.pm.GetTotalMaxStat(rewardType);
				Analytics.Platform.EarnEvent("gather", "expansion_item", string.Empty, rewardType, rewardAmount, rewardAmount, 0, 0, 0, Tag.GetStringFromTag(ec.entityId), 0, 0, 1, totalStat2, totalMaxStat);
				if (rewardType == TagEnum.FOOD || rewardType == TagEnum.GOLD || rewardType == TagEnum.OIL)
				{
					PlayerModel pm = ec.pm;
					// Example: a total of 950, a reward of 80 and a cap of 1000 give 1030 ≥ 1000,
					// so the capacity message shows; SimAdd below is still called with the full
					// amount.
					int totalAfterReward = pm.GetTotalStat(rewardType) + rewardAmount;
					int totalMaxStat2 = pm.GetTotalMaxStat(rewardType);
					if (totalAfterReward >= totalMaxStat2)
					{
						Util.ResourceCapacityErrorMessage(rewardType);
					}
				}
				ec.pm.SimAdd(rewardType, rewardAmount);
			}
			if (Config().bonusCollectible != 0)
			{
				for (int k = 0; k < Config().bonusAmount; k++)
				{
					Collectible.GiveCollectible(Config().bonusCollectible, ec, false, true, 1);
				}
			}
			// Citizens are released only after the reward is granted.
			Main.GetInstance().citizenManager.StopCitizenJob(ec);
			if (rewardType == TagEnum.GOLD)
			{
				QuestMgr.AddLifetimeStat(TagEnum.event_collect_gold, rewardAmount);
				QuestMgr.AddLifetimeStat(TagEnum.event_collect_food_gold_oil, rewardAmount);
				if (!ec.HasTag(TagEnum.shipment))
				{
					QuestMgr.AddLifetimeStat(TagEnum.explore_gold, rewardAmount);
				}
			}
			else if (rewardType == TagEnum.FOOD)
			{
				QuestMgr.AddLifetimeStat(TagEnum.event_collect_food, rewardAmount);
				QuestMgr.AddLifetimeStat(TagEnum.event_collect_food_gold_oil, rewardAmount);
			}
			else if (rewardType == TagEnum.OIL)
			{
				// Oil counts toward the shared stat multiplied by EVENT_OIL_COLLECT_MULTIPLIER.
				QuestMgr.AddLifetimeStat(TagEnum.event_collect_food_gold_oil, rewardAmount * GlobalVars.EVENT_OIL_COLLECT_MULTIPLIER);
			}
		}
		AudioMgr.Play(TagEnum.item_explored);
		// The progress bar is hidden here because none of the callbacks registered in this class
		// hide it on leaving collecting.
		m_overlay.SetProgressBarActive(false);
		// The increment moves GetRewardType, GetRewardAmount and GetCollectTime to the next entry
		// of rampingRewards.
		m_numExplorations++;
		if (ec.GetTagComponent().HasTag(TagEnum.ruins))
		{
			QuestMgr.AddLifetimeStat(TagEnum.explore_ruins, 1);
		}
		// Example with three explorations: after the first and second rounds the object returns to
		// idle, and after the third it ends. Only multi-round objects report a clear.
		if (m_numExplorations < GetExplorations())
		{
			m_stateMachine.nextState = "state_idle";
		}
		else
		{
			if (GetExplorations() > 1)
			{
				RailsMgr.Instance.OnFinishClear(1);
				QuestMgr.AddLifetimeStat(TagEnum.clear_ruins, 1);
			}
			// Cleaning up removes the entity through its enter callback; decoration keeps it on
			// the map for selling.
			if (Config().cleanUp)
			{
				m_stateMachine.nextState = "cleaning_up";
			}
			else
			{
				m_stateMachine.nextState = "decoration";
			}
		}
		// UpdateEntity and SavePlayerState persist the new count and state right away.
		Main.GetInstance().UpdateEntity(ec);
		Main.GetInstance().SavePlayerState();
	}

	/// <summary>
	/// Works on a copy of the configured list. Up to Count random picks are tried, and the same
	/// index can come up more than once. The first pick that CheckMysterySelection accepts gets
	/// particles and ends the search; if none is accepted, no particles play. Citizens are released
	/// either way.
	/// </summary>
	public void FinishCollectSpecial()
	{
		List<global::RampingReward> rampingRewards = new List<global::RampingReward>(Config().rampingRewards);
		int attempts = 0;
		// The weight total is summed once and passed to every weighted pick.
		if (Config().hasWeights)
		{
			int totalWeight = 0;
			foreach (global::RampingReward reward in rampingRewards)
			{
				totalWeight += reward.weight;
			}
			while (attempts < rampingRewards.Count)
			{
				int index = Util.PickRandomWeightedIndex(rampingRewards, totalWeight);
				attempts++;
				TagEnum type = rampingRewards[index].type;
				int amount = rampingRewards[index].amount;
				if (Util.CheckMysterySelection(ec, type, amount, rampingRewards, index, true))
				{
					FireParticles(type, amount);
					break;
				}
			}
		}
		else
		{
			while (attempts < rampingRewards.Count)
			{
				int index = Util.RandomRange(0, rampingRewards.Count);
				attempts++;
				TagEnum type = rampingRewards[index].type;
				int amount = rampingRewards[index].amount;
				if (Util.CheckMysterySelection(ec, type, amount, rampingRewards, index, true))
				{
					FireParticles(type, amount);
					break;
				}
			}
		}
		// The loop stops with attempts equal to Count, so this condition cannot hold when every attempt
		// fails.
		if (attempts > rampingRewards.Count)
		{
			DBG.Log("Hit max attempts in giving appropriate mystery reward.", DBG.LogSeverity.WARN);
		}
		Main.GetInstance().citizenManager.StopCitizenJob(ec);
	}

	/// <summary>
	/// An event shipment tag overrides the resource and plays the crate effect. Gold, food, oil and
	/// gems have their own effects, and other types play none.
	/// </summary>
	private void FireParticles(TagEnum resourceKey, int amount)
	{
		if (ec.HasTag(TagEnum.event_shipment))
		{
			ParticleEffectsMgr.instance.Play(TagEnum.cratepop, IsoTransform.iso2Screen(ec.isobody.position));
			Util.PlayParticleResourceAudio(TagEnum.crown_burst);
		}
		else if (resourceKey == TagEnum.GOLD)
		{
			Util.fireGoldParticles(ec, amount);
		}
		else if (resourceKey == TagEnum.FOOD)
		{
			Util.fireFruitParticles(ec, amount);
		}
		else if (resourceKey == TagEnum.OIL)
		{
			Util.fireOilParticles(ec, amount);
		}
		else if (resourceKey == TagEnum.GEMS)
		{
			ParticleEffectsMgr.instance.Play(TagEnum.crown_burst, ec);
			Util.PlayParticleResourceAudio(TagEnum.crown_burst);
		}
	}

	/// <summary>
	/// Acts only while collecting is requested. Both states are set to idle directly, the start
	/// time is restamped, citizens are released and the bar is hidden. The reward entry stays the
	/// same, so the next open restarts the same round.
	/// </summary>
	public void CancelExplore()
	{
		if (!(m_stateMachine.nextState != "state_collecting"))
		{
			m_stateMachine.currentState = (m_stateMachine.nextState = "state_idle");
			m_startTime = Main.getTime();
			Main.GetInstance().citizenManager.StopCitizenJob(ec);
			m_overlay.SetProgressBarActive(false);
			Main.GetInstance().UpdateEntity(ec);
		}
	}

	/// <summary>
	/// Quest stats count gold and food only, and analytics totals are read before SimAdd. When
	/// ShouldSaveInBattle holds, the object is deleted and the save written at once; removal from
	/// the simulation waits for the fade-out callback.
	/// </summary>
	public void SellRuins()
	{
		AudioMgr.Play(TagEnum.goody_sold);
		TagEnum sellResource = Config().sellResource;
		if (sellResource == TagEnum.GOLD)
		{
			QuestMgr.AddLifetimeStat(TagEnum.event_collect_gold, Config().sellPrice);
			QuestMgr.AddLifetimeStat(TagEnum.event_collect_food_gold_oil, Config().sellPrice);
		}
		else if (sellResource == TagEnum.FOOD)
		{
			QuestMgr.AddLifetimeStat(TagEnum.event_collect_food, Config().sellPrice);
			QuestMgr.AddLifetimeStat(TagEnum.event_collect_food_gold_oil, Config().sellPrice);
		}
		int totalStat = ec.pm.GetTotalStat(sellResource);
		int totalMaxStat = ec.pm.GetTotalMaxStat(sellResource);
		Analytics.Platform.EarnEvent("sell", "expansion_item", string.Empty, sellResource, Config().sellPrice, Config().sellPrice, 0, 0, 0, Tag.GetStringFromTag(ec.entityId), 0, 0, 1, totalStat, totalMaxStat);
		ec.pm.SimAdd(sellResource, Config().sellPrice);
		ec.AddBubbleText(NumericFormatter.ToDelimitedString(Config().sellPrice) + UIMarkup.GetResourceTextIcon(sellResource));
		if (Main.GetInstance().ShouldSaveInBattle())
		{
			Main.GetInstance().DeleteGameObject(ec);
			Main.GetInstance().SavePlayerState();
		}
		ec.display.FadeOut(delegate
		{
			Main.GetInstance().RemoveFromSimulation(ec);
		});
		ParticleEffectsMgr.instance.PlayResourceStolen(sellResource, Config().sellPrice, ec);
		Main.GetInstance().GameInput.DoUnselect();
	}

	/// <summary>
	/// Away from the peaceful home the object is hidden.
	/// </summary>
	public void OnAddedToSimulation()
	{
		if (!Main.GetInstance().IsAtPeacefulHome())
		{
			ec.display.Hide();
		}
		else
		{
			ec.display.changeState("default");
		}
	}

	/// <summary>
	/// Citizens working on this object pause while it is moved and rush to the new spot in
	/// OnMoveComplete.
	/// </summary>
	public void OnMoveStart()
	{
		List<EntityController> citizensOnJob = Main.GetInstance().citizenManager.GetCitizensOnJob(ec);
		if (citizensOnJob.Count > 0)
		{
			foreach (EntityController citizen in citizensOnJob)
			{
				citizen.WaitWhileJobTargetMoving();
			}
		}
	}

	public void OnMoveComplete(bool saveEntity)
	{
		// The entity is saved only when it is moveable and the caller asks for it.
		if (Tag.HasTag(ec, TagEnum.moveable) && saveEntity)
		{
			Main.GetInstance().UpdateEntity(ec);
		}
		List<EntityController> citizensOnJob = Main.GetInstance().citizenManager.GetCitizensOnJob(ec);
		if (citizensOnJob.Count > 0)
		{
			foreach (EntityController citizen in citizensOnJob)
			{
				citizen.RushToMovedJobTarget();
			}
		}
	}

	/// <summary>
	/// m_numExplorations is zeroed before m_stats.Set, so the stats take entry 0's reward type and
	/// amount.
	/// </summary>
	public void Reset()
	{
		m_stateMachine.currentState = (m_stateMachine.nextState = "state_idle");
		m_numExplorations = 0;
		m_stats.Set(GetRewardType(), GetRewardAmount());
		m_health = Config().maxHealth;
		m_dead = false;
	}

	/// <summary>
	/// Example: a collect time of 120 with a start 30 earlier gives 90; the value goes negative
	/// once overdue.
	/// </summary>
	public double GetJobTimeLeft()
	{
		return GetCollectTime() - (Main.getTime() - m_startTime);
	}

	/// <summary>
	/// The duration follows nextState, using the cooldown when not collecting. A duration of zero
	/// or less is skipped so it is never divided by, and Min caps the slider at 1. Example: 45
	/// elapsed of 60 shows 15 and a slider of 0.75.
	/// </summary>
	private void UpdateProgressBar()
	{
		double elapsed = Main.getTime() - m_startTime;
		double duration = (m_stateMachine.nextState == "state_collecting") ? GetCollectTime() : GetCooldownTime();
		if (!(duration <= 0.0))
		{
			m_overlay.UpdateProgressBarText(UIMarkup.GetTimeString(Math.Round(duration - elapsed), false));
			m_overlay.UpdateProgressBarSlider((float)(Math.Min(elapsed, duration) / duration));
		}
	}

	/// <summary>
	/// The same fixed cooldown of 60 applies to every object.
	/// </summary>
	public float GetCooldownTime()
	{
		return 60f;
	}

	public double GetCooldownTimeLeft()
	{
		return GetCooldownTime() - (Main.getTime() - m_startTime);
	}

	/// <summary>
	/// Returns 0 once the count passes the list instead of indexing past it.
	/// </summary>
	public float GetCollectTime()
	{
		if (m_numExplorations < Config().rampingRewards.Count)
		{
			return Config().rampingRewards[m_numExplorations].time;
		}
		return 0f;
	}

	public int GetExplorations()
	{
		return Config().maxExplorations;
	}

	/// <summary>
	/// Indexes without a bound check; KilledInCombat and the info bars guard with m_numExplorations
	/// below the list count where rounds can run out.
	/// </summary>
	public TagEnum GetRewardType()
	{
		return Config().rampingRewards[m_numExplorations].type;
	}

	public int GetRewardAmount()
	{
		return Config().rampingRewards[m_numExplorations].amount;
	}

	public bool IsFixedAmount()
	{
		return Config().rampingRewards[m_numExplorations].fixedAmount;
	}

	public int GetHealth()
	{
		return m_health;
	}

	public int GetMaxHealth()
	{
		return Config().maxHealth;
	}

	/// <summary>
	/// Delta is truncated toward zero before it is added, so -2.7 takes 2 hit points. Death
	/// handling runs the first time health reaches zero or less.
	/// </summary>
	public void UpdateHealth(float delta)
	{
		m_health += (int)delta;
		DebugTextDisplay.FireBubbleText(NumericFormatter.ToDelimitedString(delta), ec);
		if (m_health <= 0 && !m_dead)
		{
			KilledInCombat();
			m_dead = true;
		}
	}

	public bool IsDead()
	{
		return m_dead;
	}

	/// <summary>
	/// Requests cleaning up, which removes the object. Loot comes only from collectible and
	/// coalition rewards: one random battle collectible per unit of amount, credited to the
	/// attacker. Once all rounds are done, the guard leaves rewardType NULL, so no loot is given.
	/// </summary>
	private void KilledInCombat()
	{
		Main.GetInstance().battleMgr.RecordDeath(ec);
		m_stateMachine.nextState = "cleaning_up";
		ec.display.changeState("destroyed");
		if (Main.GetInstance().ShouldSaveInBattle())
		{
			Main.GetInstance().UpdateEntity(ec);
		}
		TagEnum rewardType = (m_numExplorations < Config().rampingRewards.Count) ? GetRewardType() : TagEnum.NULL;
		if (rewardType == TagEnum.COLLECTIBLE)
		{
			int rewardAmount = GetRewardAmount();
			TagEnum lootedCollectible = TagEnum.NULL;
			for (int i = 0; i < rewardAmount; i++)
			{
				lootedCollectible = Collectible.GetRandomCollectibleForBattle();
				Main.GetInstance().battleMgr.GetAttackerModel().OnResourceLooted(lootedCollectible, 1);
				Main.GetInstance().battleMgr.OnCollectibleLooted(lootedCollectible);
				string resourceTextIcon = UIMarkup.GetResourceTextIcon(lootedCollectible);
				ec.AddBubbleText(resourceTextIcon);
			}
		}
		else if (rewardType == TagEnum.COALITION)
		{
			int rewardAmount = GetRewardAmount();
			TagEnum lootedCollectible = TagEnum.NULL;
			for (int j = 0; j < rewardAmount; j++)
			{
				lootedCollectible = Collectible.GetRandomCoalitionCollectibleForBattle();
				Main.GetInstance().battleMgr.GetAttackerModel().OnResourceLooted(lootedCollectible, 1);
				Main.GetInstance().battleMgr.OnCollectibleLooted(lootedCollectible);
				string resourceTextIcon = UIMarkup.GetResourceTextIcon(lootedCollectible);
				ec.AddBubbleText(resourceTextIcon);
			}
		}
	}

	/// <summary>
	/// Mystery objects ignore the resource: actionIcon picks between two action variants, and
	/// otherwise one fixed icon is returned. Unknown resources fall back to the coin icon.
	/// </summary>
	public string GetIcon(TagEnum resource, bool actionIcon = false)
	{
		if (Config().isMystery)
		{
			if (actionIcon)
			{
				if (ec.HasTag(TagEnum.event_mystery_present))
				{
					return "event_mystery_present";
				}
				return "event_warshipment_action_icon";
			}
			return "Event_warrelief_guitarpick";
		}
		if (resource == TagEnum.FOOD)
		{
			return "gather";
		}
		if (resource == TagEnum.GOLD)
		{
			return "collectcoin";
		}
		if (resource == TagEnum.OIL)
		{
			return "collectoil";
		}
		if (resource == TagEnum.GEMS)
		{
			return "gathercrowns";
		}
		if (resource == TagEnum.COLLECTIBLE)
		{
			return "gathercollectible";
		}
		if (resource == TagEnum.COALITION)
		{
			return "gathercollectible";
		}
		return "collectcoin";
	}

	/// <summary>
	/// Attaches the overlay and registers the enter and tick callbacks. It must run before the
	/// callbacks, FinishCollect, CancelExplore or UpdateProgressBar use m_overlay.
	/// </summary>
	public void InitOnceOnCreateNew()
	{
		m_overlay = ec.GetOverlayComponent();
		m_stateMachine.register("state_idle", StateMachine.ON_ENTER, delegate
		{
			ec.display.changeState("default");
		});
		m_stateMachine.register("state_collecting", StateMachine.ON_ENTER, delegate
		{
			m_overlay.SetProgressBarActive(true);
			m_overlay.SetProgressBarWorkers(ec);
			m_overlay.SetProgressBarIcon(GetIcon(GetRewardType()), "isSpriteSmall");
		});
		m_stateMachine.register("state_collecting", StateMachine.ON_TICK, delegate
		{
			// Finishes once elapsed time reaches the current reward's time; a time of 0 finishes
			// on the first tick.
			if (Main.getTime() - m_startTime >= (double)GetCollectTime())
			{
				FinishCollect();
			}
		});
		m_stateMachine.register("state_cooldown", StateMachine.ON_ENTER, delegate
		{
			ec.display.changeState("cooldown");
		});
		m_stateMachine.register("state_cooldown", StateMachine.ON_TICK, delegate
		{
			// After the fixed cooldown the bar is hidden and idle is requested.
			if (Main.getTime() - m_startTime >= (double)GetCooldownTime())
			{
				m_overlay.SetProgressBarActive(false);
				m_stateMachine.nextState = "state_idle";
			}
		});
		m_stateMachine.register("cleaning_up", StateMachine.ON_ENTER, delegate
		{
			// The object is deleted from saved state only when ShouldSaveInBattle holds; removal
			// from the simulation happens regardless.
			if (Main.GetInstance().ShouldSaveInBattle())
			{
				Main.GetInstance().DeleteGameObject(ec);
			}
			Main.GetInstance().RemoveFromSimulation(ec);
		});
		m_stateMachine.register("decoration", StateMachine.ON_ENTER, delegate
		{
			// Decoration reuses the cooldown display state.
			ec.display.changeState("cooldown");
		});
	}

	/// <summary>
	/// Multi-round objects get a progress bar such as 2 / 3, with the next reward's icon while
	/// rounds remain. While rounds remain, reward and time bars follow; after the last round, a
	/// sell bar appears only when the sell price is positive.
	/// </summary>
	public void FillInfoBarDataList(List<InfoBarData> infoBarDataList)
	{
		if (GetExplorations() > 1)
		{
			if (m_numExplorations < GetExplorations())
			{
				InfoBarData explorationsBar = new InfoBarData
				{
					current = m_numExplorations,
					max = GetExplorations(),
					subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_explorations"),
					title = m_numExplorations + " / " + GetExplorations(),
					spriteId = "icon_action_" + GetRewardType().ToString()
				};
				infoBarDataList.Add(explorationsBar);
			}
			else
			{
				InfoBarData explorationsBar = new InfoBarData
				{
					current = m_numExplorations,
					max = GetExplorations(),
					subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_exploration_finished") + "!",
					title = m_numExplorations + " / " + GetExplorations()
				};
				infoBarDataList.Add(explorationsBar);
			}
		}
		if (m_numExplorations < GetExplorations())
		{
			TagEnum rewardType = GetRewardType();
			int rewardAmount = GetRewardAmount();
			float collectTime = GetCollectTime();
			string subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("goody_hut_reward_label");
			string rewardText = rewardAmount.ToString();
			if (rewardType == TagEnum.COLLECTIBLE || rewardType == TagEnum.COALITION)
			{
				rewardText = rewardText + " " + Main.GetInstance().miscMessagesMgr.GetWithLoc("hud_inventory_title_label");
			}
			else
			{
				rewardText += UIMarkup.GetResourceTextIcon(rewardType);
			}
			InfoBarData rewardBar = new InfoBarData
			{
				subtitle = subtitle,
				title = rewardText
			};
			// Oil gets no sprite here unless the object has the event shipment tag.
			if (rewardType == TagEnum.GOLD)
			{
				rewardBar.spriteId = "icon_action_reward_coin";
			}
			else if (rewardType == TagEnum.FOOD)
			{
				rewardBar.spriteId = "icon_action_reward_food";
			}
			else if (rewardType == TagEnum.GEMS)
			{
				rewardBar.spriteId = "icon_action_reward_gems";
			}
			else if (rewardType == TagEnum.COLLECTIBLE)
			{
				rewardBar.spriteId = "icon_action_chest";
			}
			else if (rewardType == TagEnum.COALITION)
			{
				rewardBar.spriteId = "icon_action_coalition_trade_good";
			}
			else if (ec.HasTag(TagEnum.event_shipment))
			{
				rewardBar.spriteId = "icon_action_chest";
			}
			infoBarDataList.Add(rewardBar);
			string timeSubtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("goody_hut_time_label");
			InfoBarData timeBar = new InfoBarData
			{
				subtitle = timeSubtitle,
				title = UIMarkup.GetTimeString(collectTime, false),
				spriteId = "icon_action_time_bonus"
			};
			infoBarDataList.Add(timeBar);
		}
		else if (Config().sellPrice > 0)
		{
			string sellSubtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("goody_hut_sell_label");
			InfoBarData sellBar = new InfoBarData
			{
				subtitle = sellSubtitle,
				title = NumericFormatter.ToDelimitedString(Config().sellPrice),
				spriteId = "icon_action_" + Config().sellResource.ToString()
			};
			infoBarDataList.Add(sellBar);
		}
		// Shipments also get an extra reward summary, shown only while a ramping reward remains
		// for the current exploration.
		if (!ec.HasTag(TagEnum.shipment) || m_numExplorations >= Config().rampingRewards.Count)
		{
			return;
		}
		TagEnum shipmentRewardType = GetRewardType();
		int shipmentRewardAmount = GetRewardAmount();
		string shipmentSubtitle = string.Empty;
		string shipmentRewardText = shipmentRewardAmount.ToString();
		if (shipmentRewardType == TagEnum.COLLECTIBLE)
		{
			shipmentSubtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("hud_inventory_title_label");
		}
		else if (shipmentRewardType == TagEnum.COALITION)
		{
			shipmentSubtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("national_trade_goods");
		}
		else if (ec.HasTag(TagEnum.event_shipment))
		{
			shipmentSubtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("campaign_rewards");
		}
		else
		{
			shipmentSubtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("inventory_resources");
		}
		InfoBarData shipmentRewardBar = new InfoBarData
		{
			subtitle = shipmentSubtitle,
			title = shipmentRewardText
		};
		if (shipmentRewardType == TagEnum.GOLD)
		{
			shipmentRewardBar.spriteId = "icon_action_reward_coin";
		}
		else if (shipmentRewardType == TagEnum.FOOD)
		{
			shipmentRewardBar.spriteId = "icon_action_reward_food";
		}
		else if (shipmentRewardType == TagEnum.GEMS)
		{
			shipmentRewardBar.spriteId = "icon_action_reward_gems";
		}
		else if (shipmentRewardType == TagEnum.OIL)
		{
			shipmentRewardBar.spriteId = "icon_action_oil";
		}
		else if (shipmentRewardType == TagEnum.COLLECTIBLE || ec.HasTag(TagEnum.event_shipment))
		{
			shipmentRewardBar.spriteId = "icon_action_chest";
		}
		else if (shipmentRewardType == TagEnum.COALITION)
		{
			shipmentRewardBar.spriteId = "icon_action_coalition_trade_good";
		}
		infoBarDataList.Add(shipmentRewardBar);
	}

	public bool CanBeSelected()
	{
		return true;
	}

	/// <summary>
	/// Only cooldown changes the overlay on selection; other states only set the flag.
	/// </summary>
	public void Select()
	{
		switch (m_stateMachine.currentState)
		{
		case "state_cooldown":
			m_overlay.SetProgressBarActive(true, TagEnum.progress_bar_cooldown);
			break;
		}
		m_selected = true;
	}

	public void Unselect()
	{
		switch (m_stateMachine.currentState)
		{
		case "state_cooldown":
			m_overlay.SetProgressBarActive(false);
			break;
		}
		m_selected = false;
	}

	/// <summary>
	/// Values are saved as strings, and only the requested state is stored, not the current one.
	/// </summary>
	public object GetSaveObject()
	{
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary["nextState"] = m_stateMachine.nextState;
		// double.ToString uses the current culture, which LoadObject allows for by accepting a
		// comma.
		dictionary["m_startTime"] = m_startTime.ToString();
		dictionary["m_numExplorations"] = m_numExplorations.ToString();
		return dictionary;
	}

	public void LoadObject(object obj)
	{
		Dictionary<string, object> dictionary = obj as Dictionary<string, object>;
		m_stateMachine.nextState = (string)dictionary["nextState"];
		// Commas are turned into points before invariant parsing, so "123,5" written under a
		// comma-decimal culture loads as 123.5.
		m_startTime = double.Parse(((string)dictionary["m_startTime"]).Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
		m_numExplorations = int.Parse((string)dictionary["m_numExplorations"]);
		// A saved "empty" state is mapped to idle before ReenterCurrentState is called.
		if (m_stateMachine.nextState == "empty")
		{
			m_stateMachine.nextState = "state_idle";
		}
		m_stateMachine.ReenterCurrentState();
	}

	/// <summary>
	/// After a world loads, a collection saved in progress at the peaceful home resumes its citizen
	/// job.
	/// </summary>
	public void OnNewWorldWakeup()
	{
		if (Main.GetInstance().IsAtPeacefulHome() && m_stateMachine.nextState == "state_collecting")
		{
			Main.GetInstance().citizenManager.ContinueCitizenJob(ec);
		}
	}
}
