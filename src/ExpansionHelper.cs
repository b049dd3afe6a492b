/*
 * Runs the clearing of one expansion plot through idle, clearing and finished-clearing states.
 * Starting a clear charges a ramping resource cost. The job is then timed against a scaled clock.
 * On completion it spawns configured objects, grants rewards and removes the plot from the
 * simulation. Cost and duration are looked up from the EXPANSIONS_PURCHASED stat plus a count of
 * other expansions already being cleared that started no later than this one. InitOnceOnCreateNew
 * must run before the state machine ticks or the overlay is used, because it fetches the overlay
 * and registers every state callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ExpansionHelper
{
	private const int FAKE_RANDOM = 123456789;

	private const uint XOR1 = 3972969682u;

	private const uint XOR2 = 1285736053u;

	private EntityController ec;

	/// <summary>
	/// The methods below compare state names against these same literal strings rather than the
	/// constants, so a change here has to be repeated at every comparison.
	/// </summary>
	public const string STATE_IDLE = "state_idle";

	public const string STATE_CLEARING = "state_clearing";

	public const string STATE_FINISHED_CLEARING = "state_finished_clearing";

	private StateMachine m_stateMachine;

	private FuzzedLong fuzzedStartTime;

	private FuzzedInt fuzzedTimeScaleInteger;

	private FuzzedInt fuzzedTimeScaleFractional;

	private FuzzedInt fuzzedCitizenUsed;

	/// <summary>
	/// Set by ApplySpeedUp and cleared in each of its server-callback branches. While it is true,
	/// the finish, speed-up and cancel actions only post a wait message.
	/// </summary>
	private bool m_speedUpInFlight;

	/// <summary>
	/// m_paid is created and read only with this set. Every other fuzzed field in the class uses
	/// currentCoefficients, and a value must be read back with the set it was written with.
	/// </summary>
	private static FuzzingCoefficients paidCoefficients = new FuzzingCoefficients
	{
		random = 123456789,
		xor1 = 3972969682u,
		xor2 = 1285736053u
	};

	private FuzzedInt m_paid;

	private static FuzzingCoefficients currentCoefficients = new FuzzingCoefficients
	{
		random = 123456789,
		xor1 = 3972969682u,
		xor2 = 1285736053u
	};

	private FuzzedInt m_currentExpansions;

	private Overlay m_overlay;

	private GuitarPickController m_guitarPick;

	/// <summary>
	/// The setter casts to long, so fractional seconds are dropped; for example, 1000.7 is stored
	/// and read back as 1000. A value of 0 means no job is timed, and the cost and duration queries
	/// then compare against the current time instead.
	/// </summary>
	private double m_startTime
	{
		get
		{
			return fuzzedStartTime.Get(ref currentCoefficients);
		}
		set
		{
			fuzzedStartTime = FuzzedLong.Create(ref currentCoefficients, (long)value);
		}
	}

	/// <summary>
	/// Stored as an integer part plus thousandths. For example, 1.25 is split into 1 and 250 and
	/// reads back as 1.25. Digits past the third decimal are lost: 1.2345 gives 1234.5 % 1000 =
	/// 234, so it reads back as 1.234.
	/// </summary>
	private double m_timeScale
	{
		get
		{
			return (double)fuzzedTimeScaleInteger.Get(ref currentCoefficients) + (double)fuzzedTimeScaleFractional.Get(ref currentCoefficients) / 1000.0;
		}
		set
		{
			fuzzedTimeScaleInteger = FuzzedInt.Create(ref currentCoefficients, (int)value);
			fuzzedTimeScaleFractional = FuzzedInt.Create(ref currentCoefficients, (int)(value * 1000.0 % 1000.0));
		}
	}

	private int m_citizenUsed
	{
		get
		{
			return fuzzedCitizenUsed.Get(ref currentCoefficients);
		}
		set
		{
			fuzzedCitizenUsed = FuzzedInt.Create(ref currentCoefficients, value);
		}
	}

	/// <summary>
	/// The time scale starts at 1 (1 + 0/1000) and every other counter starts at zero. m_overlay
	/// stays null until InitOnceOnCreateNew runs.
	/// </summary>
	public ExpansionHelper(EntityController ec)
	{
		fuzzedStartTime = FuzzedLong.Create(ref currentCoefficients, 0L);
		fuzzedCitizenUsed = FuzzedInt.Create(ref currentCoefficients, 0);
		fuzzedTimeScaleInteger = FuzzedInt.Create(ref currentCoefficients, 1);
		fuzzedTimeScaleFractional = FuzzedInt.Create(ref currentCoefficients, 0);
		this.ec = ec;
		m_stateMachine = new StateMachine();
		m_stateMachine.profilerId = GetType().ToString();
		m_paid = FuzzedInt.Create(ref paidCoefficients, 0);
		m_currentExpansions = FuzzedInt.Create(ref currentCoefficients, 0);
	}

	public void OnAddedToSimulation()
	{
	}

	/// <summary>
	/// Completion is only detected while at peaceful home. Elapsed time is measured as
	/// Main.getTime() minus m_startTime, so time spent elsewhere still counts once ticking resumes.
	/// </summary>
	public void FixedUpdate()
	{
		if (Main.GetInstance().IsAtPeacefulHome())
		{
			m_stateMachine.Tick();
		}
	}

	public void Update()
	{
		if (m_stateMachine != null && m_stateMachine.currentState == "state_clearing")
		{
			UpdateProgressBar();
		}
	}

	/// <summary>
	/// With the time/citizen config on, the count stored by StartClear takes priority. When that
	/// count is 0 (idle, cancelled or finished), the configured override is used instead. Otherwise
	/// the flat citizenCost applies.
	/// </summary>
	public int NumCitizensConsumed()
	{
		if (GlobalVars.TimeCitizenConfigEnabled)
		{
			if (m_citizenUsed > 0)
			{
				return m_citizenUsed;
			}
			return Main.gameConfig.expansions.overrideNumCitizens;
		}
		return Main.gameConfig.expansions.citizenCost;
	}

	public int GetOriginalCitizenAmount()
	{
		return Main.gameConfig.expansions.citizenCost;
	}

	public Bounds GetJobSite()
	{
		return ec.isobody.GetBounds();
	}

	public bool IsJobComplete()
	{
		return m_stateMachine.currentState != "state_clearing";
	}

	public double GetJobStartTime()
	{
		return m_startTime;
	}

	/// <summary>
	/// Elapsed wall time is multiplied by the time scale. For example, 100 s at scale 1.5 counts as
	/// 150 s, so a 480 s job has 330 s left. The result goes negative once the job has run past its
	/// duration.
	/// </summary>
	public double GetJobTimeLeft()
	{
		double scaledElapsed = (Main.getTime() - m_startTime) * m_timeScale;
		double rampingTime = GetRampingTime();
		return rampingTime - scaledElapsed;
	}

	/// <summary>
	/// A scale of exactly 1 counts as no scale.
	/// </summary>
	public bool HasTimeScale()
	{
		return m_timeScale > 1.0;
	}

	/// <summary>
	/// The analytics event records the gem total from before the charge. Time scale and citizen
	/// count are reset before FinishClear, so the stored values cannot outlive the job.
	/// </summary>
	public void DoJobBuyThrough()
	{
		int totalStat = ec.pm.GetTotalStat(TagEnum.GEMS);
		Analytics.Platform.SpendEvent("finish", "expansion_item", string.Empty, TagEnum.GEMS, ec.GetJobBuyThroughCost(), Tag.GetStringFromTag(ec.entityId), ec.GetLevel(), 1, totalStat, 0);
		ec.pm.SimSubtract(TagEnum.GEMS, ec.GetJobBuyThroughCost());
		Main.GetInstance().citizenManager.StopCitizenJob(ec);
		m_timeScale = 1.0;
		m_citizenUsed = 0;
		FinishClear();
	}

	public void DoFreeBuyThrough()
	{
		Main.GetInstance().citizenManager.StopCitizenJob(ec);
		m_timeScale = 1.0;
		m_citizenUsed = 0;
		FinishClear();
	}

	/// <summary>
	/// Moving the start time forward by delta lengthens the remaining time by delta times the time
	/// scale. The result passes through the m_startTime setter, so it is truncated to whole units.
	/// </summary>
	public void UpdateJobTime(double delta)
	{
		m_startTime += delta;
	}

	public void StartInstantClear()
	{
		StartClear(true);
	}

	/// <summary>
	/// The cost is computed and charged, and the player state saved, before anything about the job
	/// changes. When instantOverride is true, the same cost is charged but m_paid, the timer and
	/// the citizen job are skipped and the plot finishes at once.
	/// </summary>
	public void StartClear(bool instantOverride = false)
	{
		int rampingCostAmount = GetRampingCostAmount();
		int totalStat = ec.pm.GetTotalStat(GetRampingCostType());
		int totalMaxStat = ec.pm.GetTotalMaxStat(GetRampingCostType());
		Analytics.Platform.SpendEvent("clear", "expansion_item", string.Empty, GetRampingCostType(), rampingCostAmount, Tag.GetStringFromTag(ec.entityId), ec.GetLevel(), 1, totalStat, totalMaxStat);
		ec.pm.SimSubtract(GetRampingCostType(), rampingCostAmount);
		Main.GetInstance().SavePlayerState();
		if (!instantOverride)
		{
			// Recording the amount paid is what lets GetRefund return part of it on cancel.
			m_paid = FuzzedInt.Create(ref paidCoefficients, rampingCostAmount);
			m_startTime = Main.getTime();
			// nextState is set before the counting loop below. As a result, this expansion already
			// reports IsBeingCleared if the query returns it, and its start time equals
			// m_startTime, so it is counted too.
			m_stateMachine.nextState = "state_clearing";
			ExpansionsConfig expansions = Main.gameConfig.expansions;
			if (GlobalVars.TimeCitizenConfigEnabled)
			{
				// Both values are stored with the job so that the time scale and citizen count in
				// use stay fixed for this clear, even if the config changes later.
				m_timeScale = expansions.timeScale;
				m_citizenUsed = expansions.overrideNumCitizens;
			}
			// Freezing the expansion index at start time keeps this job's duration stable when
			// other clears finish or start later.
			m_currentExpansions = FuzzedInt.Create(ref currentCoefficients, ec.pm.GetTotalStat(TagEnum.EXPANSIONS_PURCHASED));
			int earlierClears = 0;
			foreach (EntityController expansion in Main.GetInstance().tagQuery.Get(TagEnum.expansion))
			{
				// m_startTime was just set from Main.getTime(), so the fallback to the current
				// time only applies if that returned 0.
				if (expansion.IsBeingCleared() && expansion.GetJobStartTime() <= ((m_startTime == 0.0) ? Main.getTime() : m_startTime))
				{
					earlierClears++;
				}
			}
			m_currentExpansions = FuzzedInt.CreateAndAdd(ref currentCoefficients, m_currentExpansions, earlierClears);
			Main.GetInstance().citizenManager.StartCitizenJob(ec);
			Main.GetInstance().UpdateEntity(ec);
		}
		else
		{
			AudioMgr.Play(TagEnum.buy_through);
			FinishClear();
		}
	}

	/// <summary>
	/// The refund is read while m_paid and m_startTime still hold the job's values. Once they are
	/// zeroed further down, GetRefund would return 0. Analytics logs the refund as a negative spend
	/// with a count of -1.
	/// </summary>
	private void CancelClear()
	{
		int totalStat = ec.pm.GetTotalStat(GetRefund().Key);
		int totalMaxStat = ec.pm.GetTotalMaxStat(GetRefund().Key);
		Analytics.Platform.SpendEvent("clear", "expansion_item", string.Empty, GetRefund().Key, -GetRefund().Value, Tag.GetStringFromTag(ec.entityId), ec.GetLevel(), -1, totalStat, totalMaxStat);
		ec.pm.SimAdd(GetRefund().Key, GetRefund().Value);
		m_startTime = 0.0;
		m_paid = FuzzedInt.Create(ref paidCoefficients, 0);
		m_stateMachine.nextState = "state_idle";
		m_overlay.SetProgressBarActive(false);
		Main.GetInstance().citizenManager.StopCitizenJob(ec);
		m_timeScale = 1.0;
		m_citizenUsed = 0;
		ec.CancelCurrentSpeedUpRequest();
		ec.ResetTends();
		// Zeroing the frozen count makes later GetRampingTime calls recompute it from live stats.
		m_currentExpansions = FuzzedInt.Create(ref currentCoefficients, 0);
		Main.GetInstance().UpdateEntity(ec);
		Main.GetInstance().SavePlayerState();
	}

	/// <summary>
	/// Half of the amount paid is returned, using integer division, unless less scaled time than
	/// FREE_CANCEL_BUFFER has passed. For example, paying 1001 and cancelling after the buffer
	/// refunds 500. The resource type is looked up again from the current purchase count rather
	/// than stored.
	/// </summary>
	public KeyValuePair<TagEnum, int> GetRefund()
	{
		int divisor = 2;
		// Ramping time minus time left equals (now - start) * scale, which is the scaled elapsed
		// time.
		double scaledElapsed = GetRampingTime() - GetJobTimeLeft();
		if (scaledElapsed < GlobalVars.FREE_CANCEL_BUFFER)
		{
			divisor = 1;
		}
		return new KeyValuePair<TagEnum, int>(GetRampingCostType(), m_paid.Get(ref paidCoefficients) / divisor);
	}

	/// <summary>
	/// The tier, the spawn table and the discount refund are all worked out before
	/// EXPANSIONS_PURCHASED is incremented, so they use the count from before this clear.
	/// </summary>
	public void FinishClear()
	{
		AudioMgr.Play(TagEnum.forest_cleared);
		ParticleEffectsMgr.instance.Play(TagEnum.forest_clear, ec);
		m_overlay.SetProgressBarActive(false);
		SpawnObjects(ec.isobody.GetBaseBounds());
		ec.CancelCurrentSpeedUpRequest();
		int expansionCostDiscountBonus = Util.GetExpansionCostDiscountBonus(ec.pm);
		if (expansionCostDiscountBonus > 0)
		{
			// The refund is a percentage of the tier's cost. For example, a cost of 500 with a
			// bonus of 20 gives 500 * 20 / 100 = 100.
			int discountRefund = ExpansionsConfig.GetRampingCost(GetTier()).amount.Get(ref ExpansionCost.amountCoefficients) * expansionCostDiscountBonus / 100;
			GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("expansion_refund"), discountRefund, UIMarkup.GetResourceTextIcon(GetRampingCostType())));
			ec.pm.SimAdd(GetRampingCostType(), discountRefund);
		}
		ec.pm.SimAdd(TagEnum.EXPANSIONS_PURCHASED, 1);
		RailsMgr.Instance.OnFinishClear(1);
		if (ec.pm.GetTotalStat(TagEnum.STAT_FTUE_INITIAL_FINISHED) > 0)
		{
			QuestMgr.AddLifetimeStat(TagEnum.clear_forest, 1);
		}
		if (m_guitarPick != null)
		{
			Util.DisableGameObject(m_guitarPick.gameObject);
		}
		// The plot is deleted and removed from the simulation before saving, so the saved state no
		// longer contains it. The flush then sends the pending server batches.
		Main.GetInstance().DeleteGameObject(ec);
		Main.GetInstance().RemoveFromSimulation(ec);
		Main.GetInstance().SavePlayerState();
		Main.GetInstance().GetServer().FlushAllBatches();
		foreach (EntityController expansion in Main.GetInstance().tagQuery.Get(TagEnum.expansion))
		{
			expansion.HideOuterLayer();
		}
	}

	/// <summary>
	/// Checks only bounding-box overlap against objects already placed. With an empty list, any
	/// position is valid.
	/// </summary>
	private bool IsValidPosition(EntityController go, List<EntityController> positionedObjects)
	{
		foreach (EntityController positionedObject in positionedObjects)
		{
			if (positionedObject.GetBounds().Intersects(go.GetBounds()))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Creates one entity per configured object type for the current tier and places each inside
	/// spawnBounds without overlapping earlier placements where possible. Each entity is then added
	/// to the simulation and inserted, and the tier's rewards are granted.
	/// </summary>
	public void SpawnObjects(Bounds spawnBounds)
	{
		int tier = GetTier();
		List<EntityController> spawned = new List<EntityController>();
		List<EntityController> placed = new List<EntityController>();
		ExpansionClearConfig expansionClear = Main.gameConfig.expansions.GetExpansionClear(tier);
		foreach (TagEnum objectType in expansionClear.objectsSpawned)
		{
			spawned.Add(GameObjectFactory.CreateEntityByConfig(objectType, ec.pm));
		}
		// Non-hunters sort ahead of hunters. Within each group, the comparator puts the entity
		// with the larger footprint first, so big static objects claim space before small or
		// mobile ones.
		spawned.Sort((EntityController ec1, EntityController ec2) => (ec1.CanHunt() && !ec2.CanHunt()) ? 1 : ((!ec1.CanHunt() && ec2.CanHunt()) ? (-1) : ((ec1.GetFootprintSize() <= ec2.GetFootprintSize()) ? 1 : (-1))));
		foreach (EntityController spawnedObject in spawned)
		{
			bool fits = false;
			Vector3 position = default(Vector3);
			// The loop breaks once tries exceeds 10, so each entity gets at most 11 random
			// positions.
			int tries = 0;
			while (true)
			{
				position = Util.ClampV3(Util.GetRandomInBounds(spawnBounds));
				spawnedObject.ForcePosition(position);
				tries++;
				fits = IsValidPosition(spawnedObject, placed);
				if (fits)
				{
					placed.Add(spawnedObject);
				}
				if (fits || tries > 10)
				{
					break;
				}
			}
			// Only non-hunting entities fall back to scanning whole-number x,y cells across the
			// bounds, with z set to 0.
			if (!fits && !spawnedObject.CanHunt())
			{
				for (int i = (int)spawnBounds.min.x; i < (int)spawnBounds.max.x; i++)
				{
					for (int j = (int)spawnBounds.min.y; j < (int)spawnBounds.max.y; j++)
					{
						spawnedObject.ForcePosition(new Vector3(i, j, 0f));
						fits = IsValidPosition(spawnedObject, placed);
						if (fits)
						{
							placed.Add(spawnedObject);
							break;
						}
					}
				}
			}
			// An entity that still does not fit is placed at its last random position anyway, even
			// though it overlaps another.
			if (!fits)
			{
				spawnedObject.ForcePosition(position);
				placed.Add(spawnedObject);
			}
			spawnedObject.UpdateDisplay(false);
			Main.GetInstance().AddToSimulation(spawnedObject);
			spawnedObject.isobody.MarkPositionSafeForPersistence();
			Main.GetInstance().InsertEntity(spawnedObject);
		}
		foreach (DeltaConfig reward in expansionClear.rewards)
		{
			ec.pm.SimAdd(reward.tag, reward.GetAmount());
			// Only XP rewards show floating text; other rewards are added silently.
			if (reward.tag == TagEnum.XP)
			{
				string content = reward.GetAmount() + UIMarkup.xpIcon;
				BubbleText.Fire(content, ec);
			}
		}
	}

	/// <summary>
	/// Returns the purchase count capped at 42. For example, 0 gives 0, 7 gives 7 and 50 gives 42.
	/// </summary>
	private int GetTier()
	{
		int purchased = ec.pm.GetTotalStat(TagEnum.EXPANSIONS_PURCHASED);
		if (purchased == 0)
		{
			return 0;
		}
		if (purchased == 1)
		{
			return 1;
		}
		if (purchased >= 42)
		{
			return 42;
		}
		return purchased;
	}

	public string GetJobType()
	{
		return "CLEARING";
	}

	/// <summary>
	/// Three conditions must all hold: enough free citizens, enough of the ramping resource, and
	/// purchased plus in-progress clears below the age limit. For example, at age 2 with
	/// ageLimits[1] = 10, 8 purchased and 1 clearing gives 9 &lt; 10, so the clear is allowed.
	/// </summary>
	public bool CanClear()
	{
		if (Main.GetInstance().citizenManager.GetNumCitizensAvailable() >= NumCitizensConsumed() && ec.pm.GetTotalStat(GetRampingCostType()) >= GetRampingCostAmount())
		{
			return ec.pm.GetTotalStat(TagEnum.EXPANSIONS_PURCHASED) + GetNumExpansionsBeingCleared() < Main.gameConfig.expansions.ageLimits[ec.pm.GetAge() - 1].Get(ref ExpansionsConfig.ageLimitCoefficients);
		}
		return false;
	}

	/// <summary>
	/// age is 1-based, so age 1 reads ageLimits[0].
	/// </summary>
	public int GetAgeLimit(int age)
	{
		return Main.gameConfig.expansions.ageLimits[age - 1].Get(ref ExpansionsConfig.ageLimitCoefficients);
	}

	/// <summary>
	/// Checks currentState, so a job whose nextState is clearing but which has not yet ticked into
	/// that state reports false.
	/// </summary>
	public bool CanBuyThrough()
	{
		if (m_stateMachine.currentState == "state_clearing")
		{
			return ec.GetJobBuyThroughCost() <= ec.pm.GetTotalStat(TagEnum.GEMS);
		}
		return false;
	}

	/// <summary>
	/// The slider is clamped to 1 by Math.Min. The text shows the rounded seconds remaining. For
	/// example, 240 s into a 480 s job gives 0.5 and 240.
	/// </summary>
	private void UpdateProgressBar()
	{
		double scaledElapsed = (Main.getTime() - m_startTime) * m_timeScale;
		double rampingTime = GetRampingTime();
		m_overlay.UpdateProgressBarSlider((float)(Math.Min(scaledElapsed, rampingTime) / rampingTime));
		m_overlay.UpdateProgressBarText(UIMarkup.GetTimeString(Math.Round(rampingTime - scaledElapsed)));
	}

	/// <summary>
	/// Registers every state callback and caches the overlay. It must run exactly once before the
	/// first Tick, Update or cancel, because those dereference m_overlay.
	/// </summary>
	public void InitOnceOnCreateNew()
	{
		m_overlay = ec.GetOverlayComponent();
		m_stateMachine.register("state_idle");
		m_stateMachine.register("state_clearing", StateMachine.ON_ENTER, delegate
		{
			m_overlay.SetProgressBarActive(true);
			m_overlay.SetProgressBarWorkers(ec);
			m_overlay.SetProgressBarIcon("clear", "isSpriteSmall");
		});
		m_stateMachine.register("state_clearing", StateMachine.ON_TICK, delegate
		{
			// Expansions tagged ftue_forest skip the harvest step and finish on the spot. All
			// others wait in state_finished_clearing until they are harvested.
			if ((Main.getTime() - m_startTime) * m_timeScale >= GetRampingTime())
			{
				if (ec.GetTagComponent().HasTag(TagEnum.ftue_forest))
				{
					FinishClear();
					Main.GetInstance().citizenManager.StopCitizenJob(ec);
					m_timeScale = 1.0;
					m_citizenUsed = 0;
				}
				else
				{
					m_stateMachine.nextState = "state_finished_clearing";
					Main.GetInstance().citizenManager.StopCitizenJob(ec);
					m_timeScale = 1.0;
					m_citizenUsed = 0;
					Main.GetInstance().UpdateEntity(ec);
				}
			}
		});
		m_stateMachine.register("state_clearing", StateMachine.ON_EXIT, delegate
		{
			m_overlay.SetProgressBarActive(false);
		});
		// The guitar pick is only shown at peaceful home. It is created on first use and kept for
		// reuse afterwards.
		m_stateMachine.register("state_finished_clearing", StateMachine.ON_ENTER, delegate
		{
			if (Main.GetInstance().IsAtPeacefulHome())
			{
				EnsureGuitarPick();
				Util.EnableGameObject(m_guitarPick.gameObject);
			}
		});
	}

	private void EnsureGuitarPick()
	{
		if (m_guitarPick == null)
		{
			m_guitarPick = Util.AttachGuitarpickToGameObject(ec, GuitarPick.Icon.Expansion);
		}
	}

	/// <summary>
	/// Writes both current and next state directly and drops the guitar pick reference after
	/// disabling its object.
	/// </summary>
	public void Reset()
	{
		m_stateMachine.currentState = "state_idle";
		m_stateMachine.nextState = "state_idle";
		m_currentExpansions = FuzzedInt.Create(ref currentCoefficients, 0);
		if (m_guitarPick != null)
		{
			Util.DisableGameObject(m_guitarPick.gameObject);
			m_guitarPick = null;
		}
	}

	/// <summary>
	/// While a rails step is active without allow_expansion_actions, no actions are offered. Idle
	/// plots offer Clear. Plots being cleared offer either a consumable speed-up or a gem finish,
	/// plus Cancel when rails are off.
	/// </summary>
	public void FillActionIconDataList(List<ActionIconData> actionIconDataList)
	{
		if (RailsMgr.Instance.IsEnabled() && RailsMgr.Instance.CurrentStep() != null && !RailsMgr.Instance.CurrentStep().config.tags.Contains(TagEnum.allow_expansion_actions))
		{
			return;
		}
		if (m_stateMachine.currentState == "state_idle")
		{
			ActionIconData actionIconData = new ActionIconData();
			actionIconData.id = "action_clear";
			actionIconData.title = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_clear");
			actionIconData.cost = GetRampingCostAmount();
			actionIconData.costType = GetRampingCostType();
			actionIconData.showDiscount = GetRampingCostPercentDiscount() > 0;
			actionIconData.citizensConsumed = NumCitizensConsumed();
			actionIconData.icon = "clear";
			actionIconData.action = delegate
			{
				WinMgr.GetInstance().ShowClearExpansionWin(ec);
			};
			actionIconDataList.Add(actionIconData);
		}
		if (m_stateMachine.currentState == "state_clearing")
		{
			int jobBuyThroughCost = ec.GetJobBuyThroughCost();
			// The speed-up window replaces the gem finish only after the initial tutorial, when
			// the override is on, an archive is active and the buy-through cost is above 0.
			if (ec.pm.GetTotalStat(TagEnum.STAT_FTUE_INITIAL_FINISHED) > 0 && GlobalVars.InstantToSpeedUpOverride && Util.HasActiveArchive() && jobBuyThroughCost > 0)
			{
				ActionIconData speedUpAction = new ActionIconData();
				speedUpAction.id = "action_finish";
				speedUpAction.title = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_speed_up");
				speedUpAction.icon = "finish";
				speedUpAction.action = delegate
				{
					if (m_speedUpInFlight)
					{
						GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("speed_up_item_wait"));
					}
					else
					{
						SpeedableTarget speedableTarget = new SpeedableTarget();
						speedableTarget.ec = ec;
						speedableTarget.Init();
						WinMgr.GetInstance().ShowSpeedUpUseWin(speedableTarget);
					}
				};
				actionIconDataList.Add(speedUpAction);
			}
			else
			{
				ActionIconData finishAction = new ActionIconData();
				finishAction.id = "action_finish";
				finishAction.title = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_finish");
				finishAction.cost = jobBuyThroughCost;
				finishAction.costType = TagEnum.GEMS;
				finishAction.icon = "finish";
				finishAction.action = delegate
				{
					if (m_speedUpInFlight)
					{
						GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("speed_up_item_wait"));
					}
					else if (ec.CanBuyThrough())
					{
						ec.DoBuyThrough();
					}
					else
					{
						WinMgr.GetInstance().NotEnoughCrowns();
					}
				};
				actionIconDataList.Add(finishAction);
			}
			if (!RailsMgr.Instance.IsEnabled())
			{
				ActionIconData cancelAction = new ActionIconData();
				cancelAction.id = "action_cancel";
				cancelAction.title = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_cancel");
				cancelAction.icon = "cancel";
				cancelAction.action = delegate
				{
					if (m_speedUpInFlight)
					{
						GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("speed_up_item_wait"));
					}
					else
					{
						string key = "popup_expansion_refund_half";
						// This uses the same buffer test as GetRefund, so the popup text matches
						// the refund that will actually be paid.
						double scaledElapsed = GetRampingTime() - GetJobTimeLeft();
						if (scaledElapsed < GlobalVars.FREE_CANCEL_BUFFER)
						{
							key = "popup_expansion_refund_full";
						}
						string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_cancel");
						string body = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc(key), NumericFormatter.ToDelimitedString(GetRefund().Value), UIMarkup.GetResourceTextIcon(GetRefund().Key));
						// The popup times out one second before the job would finish. On confirm,
						// the state is checked again because the job may have completed while the
						// popup was open.
						WinMgr.GetInstance().ShowYesNoPopup(title, body, true, (float)ec.GetJobTimeLeft() - 1f, delegate
						{
							if (m_stateMachine.currentState == "state_clearing")
							{
								CancelClear();
							}
						});
					}
				};
				actionIconDataList.Add(cancelAction);
			}
		}
	}

	/// <summary>
	/// The type comes from entry purchased + 1, while GetRampingCostAmount indexes by purchased
	/// plus earlier clears. The two can therefore come from different config entries.
	/// </summary>
	public TagEnum GetRampingCostType()
	{
		int purchased = ec.pm.GetTotalStat(TagEnum.EXPANSIONS_PURCHASED);
		int index = purchased + 1;
		return ExpansionsConfig.GetRampingCost(index).resource;
	}

	/// <summary>
	/// The index is the purchase count plus the clears that started no later than this one. For
	/// example, 5 purchased and 2 earlier clears gives index 7. If the config has 7 or fewer
	/// entries, the max cost is used.
	/// </summary>
	public int GetRampingCostAmount()
	{
		int priceIndex = ec.pm.GetTotalStat(TagEnum.EXPANSIONS_PURCHASED);
		int earlierClears = 0;
		foreach (EntityController expansion in Main.GetInstance().tagQuery.Get(TagEnum.expansion))
		{
			if (expansion.IsBeingCleared() && expansion.GetJobStartTime() <= ((m_startTime == 0.0) ? Main.getTime() : m_startTime))
			{
				earlierClears++;
			}
		}
		priceIndex += earlierClears;
		if (ExpansionsConfig.GetNumRampingCosts() > priceIndex)
		{
			return ExpansionsConfig.GetRampingCost(priceIndex).amount.Get(ref ExpansionCost.amountCoefficients);
		}
		return GetRampingCostMaxAmount();
	}

	/// <summary>
	/// Same indexing as GetRampingCostAmount, but returns the undiscounted amount, so the two can
	/// be compared.
	/// </summary>
	public int GetOriginalRampingCostAmount()
	{
		int priceIndex = ec.pm.GetTotalStat(TagEnum.EXPANSIONS_PURCHASED);
		int earlierClears = 0;
		foreach (EntityController expansion in Main.GetInstance().tagQuery.Get(TagEnum.expansion))
		{
			if (expansion.IsBeingCleared() && expansion.GetJobStartTime() <= ((m_startTime == 0.0) ? Main.getTime() : m_startTime))
			{
				earlierClears++;
			}
		}
		priceIndex += earlierClears;
		if (ExpansionsConfig.GetNumRampingCosts() > priceIndex)
		{
			return ExpansionsConfig.GetRampingCost(priceIndex).originalAmount;
		}
		return GetOriginalRampingCostMaxAmount();
	}

	/// <summary>
	/// Example: a cost of 75 against an original of 100 gives 100 - 75 = 25. The float product is
	/// truncated, so 2 against 3 gives 66 and a result of 34.
	/// </summary>
	public int GetRampingCostPercentDiscount()
	{
		if (GlobalVars.TimeCitizenConfigEnabled)
		{
			int rampingCostAmount = GetRampingCostAmount();
			int originalRampingCostAmount = GetOriginalRampingCostAmount();
			if (rampingCostAmount < originalRampingCostAmount)
			{
				return 100 - (int)((float)rampingCostAmount / (float)originalRampingCostAmount * 100f);
			}
		}
		return 0;
	}

	/// <summary>
	/// Uses nextState, so a job counts as soon as StartClear requests it. A finished but
	/// unharvested plot also counts.
	/// </summary>
	public bool IsBeingCleared()
	{
		if (m_stateMachine != null && (m_stateMachine.nextState == "state_clearing" || m_stateMachine.nextState == "state_finished_clearing"))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// If a frozen count was stored at StartClear it is used; otherwise the count is recomputed the
	/// way the cost is. rampingOffset shifts the index before lookup.
	/// </summary>
	public double GetRampingTime(int rampingOffset = 0)
	{
		int expansionCount = 0;
		if (m_currentExpansions.Get(ref currentCoefficients) == 0)
		{
			expansionCount = ec.pm.GetTotalStat(TagEnum.EXPANSIONS_PURCHASED);
			int earlierClears = 0;
			foreach (EntityController expansion in Main.GetInstance().tagQuery.Get(TagEnum.expansion))
			{
				if (expansion.IsBeingCleared() && expansion.GetJobStartTime() <= ((m_startTime == 0.0) ? Main.getTime() : m_startTime))
				{
					earlierClears++;
				}
			}
			expansionCount += earlierClears;
		}
		else
		{
			expansionCount = m_currentExpansions.Get(ref currentCoefficients);
		}
		expansionCount += rampingOffset;
		double minutes;
		if (ExpansionsConfig.GetNumRampingCosts() >= expansionCount)
		{
			// Durations are indexed at expansionCount - 1 and are configured in minutes. The final * 60
			// converts to seconds. For example, 10 minutes with a 20% tech bonus gives 8 * 60 =
			// 480 seconds.
			minutes = ExpansionsConfig.GetRampingCost(expansionCount - 1).time;
		}
		else
		{
			minutes = GetRampingTimeMax();
		}
		int timeBonus = ec.pm.GetTotalStat(TagEnum.TECH_EXPANSION_CLEARING_TIME_BONUS);
		if (timeBonus > 0)
		{
			minutes *= (100 - timeBonus) / 100.0;
		}
		return minutes * 60.0;
	}

	/// <summary>
	/// Counts every expansion the query returns whose nextState is clearing or finished-clearing,
	/// with no start-time filter.
	/// </summary>
	public int GetNumExpansionsBeingCleared()
	{
		int count = 0;
		foreach (EntityController expansion in Main.GetInstance().tagQuery.Get(TagEnum.expansion))
		{
			if (expansion.IsBeingCleared())
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// The duration a clear started now would get. For example, 3 purchased plus 1 clearing plus 1
	/// gives 5, which reads entry 4.
	/// </summary>
	public double GetNextClearTime()
	{
		int expansionCount = ec.pm.GetTotalStat(TagEnum.EXPANSIONS_PURCHASED);
		expansionCount += GetNumExpansionsBeingCleared();
		expansionCount++;
		double minutes;
		if (ExpansionsConfig.GetNumRampingCosts() >= expansionCount)
		{
			minutes = ExpansionsConfig.GetRampingCost(expansionCount - 1).time;
		}
		else
		{
			minutes = GetRampingTimeMax();
		}
		int timeBonus = ec.pm.GetTotalStat(TagEnum.TECH_EXPANSION_CLEARING_TIME_BONUS);
		if (timeBonus > 0)
		{
			minutes *= (100 - timeBonus) / 100.0;
		}
		return minutes * 60.0;
	}

	private TagEnum GetRampingCostMaxType()
	{
		return ExpansionsConfig.GetMaxRampingCost().resource;
	}

	private int GetRampingCostMaxAmount()
	{
		return ExpansionsConfig.GetMaxRampingCost().amount.Get(ref ExpansionCost.amountCoefficients);
	}

	private int GetOriginalRampingCostMaxAmount()
	{
		return ExpansionsConfig.GetMaxRampingCost().originalAmount;
	}

	private double GetRampingTimeMax()
	{
		return ExpansionsConfig.GetMaxRampingCost().time;
	}

	/// <summary>
	/// Values are saved as strings. The time scale and citizen count are only written while the
	/// time/citizen config is on, and LoadObject only reads them back under the same condition.
	/// </summary>
	public object GetSaveObject()
	{
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary["nextState"] = m_stateMachine.nextState;
		// double.ToString uses the current culture, which can produce a decimal comma. LoadObject
		// turns commas into dots before parsing invariantly.
		dictionary["m_startTime"] = m_startTime.ToString();
		dictionary["m_paid"] = m_paid.Get(ref paidCoefficients).ToString();
		dictionary["m_currentExpansions"] = m_currentExpansions.Get(ref currentCoefficients).ToString();
		if (GlobalVars.TimeCitizenConfigEnabled)
		{
			dictionary["m_timeScale"] = m_timeScale.ToString();
			dictionary["m_citizenUsed"] = m_citizenUsed.ToString();
		}
		return dictionary;
	}

	public bool CanHarvest()
	{
		if (!Main.GetInstance().IsAtPeacefulHome())
		{
			return false;
		}
		if (m_stateMachine.currentState == "state_finished_clearing")
		{
			return true;
		}
		return false;
	}

	public bool ShouldHarvestOnTap()
	{
		if (!Main.GetInstance().IsAtPeacefulHome())
		{
			return false;
		}
		if (m_stateMachine.currentState == "state_finished_clearing")
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Reads the tutorial stat from Main's pm rather than ec.pm, and checks nextState so a
	/// just-started job already qualifies.
	/// </summary>
	public bool HasLocalNotification()
	{
		if (Main.GetInstance().pm.GetTotalStat(TagEnum.STAT_FTUE_INITIAL_FINISHED) < 1)
		{
			return false;
		}
		return m_stateMachine.nextState == "state_clearing";
	}

	public LocalNotif GetLocalNotification()
	{
		return LocalNotificationFactory.Instance.CreateNotification(Main.GetInstance().miscMessagesMgr.GetWithLoc("notification_expansion_title"), string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("notification_expansion_body"), ec.GetDisplayName()), GetJobTimeLeft());
	}

	/// <summary>
	/// The "empty" state name is mapped to idle. A save without m_paid loads as 0, so cancelling
	/// that job refunds nothing. A save without m_currentExpansions leaves the current value
	/// untouched. Convert.ToInt32 accepts either a numeric or a string value.
	/// </summary>
	public void LoadObject(object obj)
	{
		Dictionary<string, object> dictionary = obj as Dictionary<string, object>;
		m_stateMachine.nextState = (string)dictionary["nextState"];
		if (m_stateMachine.nextState == "empty")
		{
			m_stateMachine.nextState = "state_idle";
		}
		m_stateMachine.ReenterCurrentState();
		m_startTime = double.Parse(((string)dictionary["m_startTime"]).Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
		if (dictionary.ContainsKey("m_paid"))
		{
			m_paid = FuzzedInt.Create(ref paidCoefficients, int.Parse((string)dictionary["m_paid"]));
		}
		else
		{
			m_paid = FuzzedInt.Create(ref paidCoefficients, 0);
		}
		if (dictionary.ContainsKey("m_currentExpansions"))
		{
			m_currentExpansions = FuzzedInt.Create(ref currentCoefficients, Convert.ToInt32(dictionary["m_currentExpansions"]));
		}
		if (GlobalVars.TimeCitizenConfigEnabled)
		{
			if (dictionary.ContainsKey("m_timeScale"))
			{
				m_timeScale = double.Parse(((string)dictionary["m_timeScale"]).Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
			}
			if (dictionary.ContainsKey("m_citizenUsed"))
			{
				m_citizenUsed = int.Parse((string)dictionary["m_citizenUsed"]);
			}
		}
	}

	/// <summary>
	/// Only an unfinished job has its citizen job resumed. A job that ran out is completed by the
	/// next clearing tick.
	/// </summary>
	public void OnNewWorldWakeup()
	{
		if (Main.GetInstance().IsAtPeacefulHome() && m_stateMachine.nextState == "state_clearing")
		{
			bool finished = (Main.getTime() - m_startTime) * m_timeScale >= GetRampingTime();
			if (!finished)
			{
				Main.GetInstance().citizenManager.ContinueCitizenJob(ec);
			}
		}
	}

	/// <summary>
	/// The dictionary is copied before the server call, so FinishConsumableClaim in the callback
	/// receives the same entries that were claimed here. The callback treats a start time greater
	/// than -1 as success.
	/// </summary>
	public void ApplySpeedUp(Dictionary<Consumable, int> consumablesUsed, Action onComplete)
	{
		ec.GetOverlayComponent().ShowBuildingSpinner();
		m_speedUpInFlight = true;
		Main.GetInstance().player.ClaimConsumables(consumablesUsed);
		Dictionary<Consumable, int> consumables = new Dictionary<Consumable, int>(consumablesUsed);
		Main.GetInstance().GetServer().ApplySpeedUp(ec.pm.GetPlayerID(), "expansion", ec.uniqueId.ToString(), consumablesUsed, delegate(double startTime)
		{
			ec.GetOverlayComponent().HideBuildingSpinner();
			Main.GetInstance().player.FinishConsumableClaim(consumables);
			if (startTime > -1.0)
			{
				m_startTime = startTime;
				// A new start time that leaves no time remaining finishes the clear after the
				// camera has centred on the plot. Until then the in-flight flag stays set, so
				// repeated taps are refused.
				if (GetJobTimeLeft() < 0.0)
				{
					if (WinMgr.GetInstance().IsShowMeActive())
					{
						WinMgr.GetInstance().showMeWin.UpdateSpeedUp(true, true);
					}
					m_overlay.SetProgressBarActive(false);
					Main.GetInstance().GameInput.DoUnselect();
					Util.CenterCameraOnIsoPosition(ec.isobody.position, delegate
					{
						FinishClear();
						Main.GetInstance().citizenManager.StopCitizenJob(ec);
						m_timeScale = 1.0;
						m_citizenUsed = 0;
						m_speedUpInFlight = false;
						GlobalVars.SpeedUpInFlight--;
					});
				}
				else if (onComplete != null)
				{
					onComplete();
					m_speedUpInFlight = false;
					GlobalVars.SpeedUpInFlight--;
				}
				else
				{
					m_speedUpInFlight = false;
					GlobalVars.SpeedUpInFlight--;
				}
			}
			else
			{
				GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("speed_up_item_apply_failed"), ec.GetDisplayName()));
				m_speedUpInFlight = false;
				GlobalVars.SpeedUpInFlight--;
			}
		});
	}

	public bool IsSpeedUpInFlight()
	{
		return m_speedUpInFlight;
	}

	/// <summary>
	/// Groups a resource type, an amount and a duration.
	/// </summary>
	private struct Costs
	{
		public TagEnum type;

		public int amount;

		public double time;

		public Costs(TagEnum type, int amount, double time)
		{
			this.type = type;
			this.amount = amount;
			this.time = time;
		}
	}
}
