using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs one battle, visit or replay away from home: who fights, the battle clock, what was
/// deployed, killed and destroyed, the stars, and the end. Every player action in an attack is
/// recorded with its fixed step into the replay data, and the battle random is seeded from that
/// data, so a replay runs the same commands at the same steps from the same seed and comes out the
/// same. Timed game effects go through WaitSecondsDeterministic, which counts fixed steps.
/// </summary>
public class BattleMgr
{
	public enum BattleStartReason
	{
		TroopDrop,
		SpellCast,
		DonatedTroopDrop,
		MercTroopDrop,
		Timeout
	}

	// Seconds of fighting a battle lasts once it starts, and of scouting before it starts by itself.
	private const float BATTLE_DURATION = 180f;
	private const float PREP_DURATION = 30f;

	private class DeterministicWait
	{
		public float secondsLeft;
		public Action action;
	}

	public BattleMatchmaker matchmaker = new BattleMatchmaker();

	private BattleConfig m_config;
	private Main.GamePlayState m_state = Main.GamePlayState.Home;
	private PlayerStatusModel m_defenderStatus;
	private int[] m_ratingDeltas = new int[0];
	private int m_lossRatingDelta;
	private bool m_isRevenge;
	private int m_baseLayout;
	private string m_name = string.Empty;
	private string m_ftue = string.Empty;
	private long m_uniqueId;

	private Replay m_replay;
	private ReplayData m_data;
	private bool m_isReplay;
	private int m_replayCommandIndex;
	private AttackHistoryData m_attackHistoryData;

	private bool m_entitiesCaptured;
	private bool m_battleRaging;
	private bool m_playerStartedAttack;
	private bool m_endMarked;
	private bool m_finishing;
	private bool m_finished;
	private int m_lastFixedFrame = -1;
	private int m_nextCommandId;
	private float m_elapsed;
	private float m_battleTimer;

	private int m_startingGold;
	private int m_startingFood;
	private int m_startingOil;
	private int m_goldCap;
	private int m_foodCap;
	private int m_oilCap;
	private int m_startingRating;
	private Dictionary<TagEnum, int> m_defenderResources = new Dictionary<TagEnum, int>();

	private List<EntityController> m_deployedTroops = new List<EntityController>();
	private Dictionary<EntityController, int> m_deployFrames = new Dictionary<EntityController, int>();
	private Dictionary<TagEnum, int> m_spentTroops = new Dictionary<TagEnum, int>();
	private Dictionary<TagEnum, int> m_spentMercenaries = new Dictionary<TagEnum, int>();
	private Dictionary<TagEnum, int> m_deadTroops = new Dictionary<TagEnum, int>();
	private List<TroopModel> m_spentDonated = new List<TroopModel>();
	private List<TroopModel> m_deadDonated = new List<TroopModel>();
	private Dictionary<TagEnum, int> m_spellsUsed = new Dictionary<TagEnum, int>();
	private Dictionary<TagEnum, int> m_lootedCollectibles = new Dictionary<TagEnum, int>();
	private List<TagEnum> m_availableTradeGoods = new List<TagEnum>();
	private KeyValuePair<TagEnum, int> m_bonusCollectible;
	private KeyValuePair<TagEnum, int> m_bonusCoalitionCollectible;
	private KeyValuePair<TagEnum, int> m_nationCollectible;
	private Dictionary<TagEnum, AirTroopBattleMgrHelper> m_airTroopHelpers = new Dictionary<TagEnum, AirTroopBattleMgrHelper>();
	private List<EntityController> m_buildings = new List<EntityController>();
	private HashSet<EntityController> m_destroyed = new HashSet<EntityController>();
	private List<TagEnum> m_victoryMessages = new List<TagEnum>();
	private List<DeterministicWait> m_waits = new List<DeterministicWait>();
	private int m_defendersKilled;
	private int m_defendersCreated;
	private int m_generalDefenseActivations;
	private int m_paratroopersDeployed;

	#region starting

	public void StartPlayerAttack(PlayerModel attacker, PlayerModel defender, PlayerStatusModel defenderStatus, int[] ratingDelta, int lossRatingDelta, bool isRevenge)
	{
		Begin(Main.GamePlayState.Attack_Multi_Player, attacker, defender, false, null);
		m_defenderStatus = defenderStatus;
		m_ratingDeltas = ratingDelta ?? new int[0];
		m_lossRatingDelta = lossRatingDelta;
		m_isRevenge = isRevenge;
	}

	public void StartFriendlyBattle(PlayerModel attacker, PlayerModel defender, int baseLayout, bool isWorldWar, ChallengeMessage challenge)
	{
		Begin(Main.GamePlayState.Attack_Friendly_Battle, attacker, defender, isWorldWar, challenge);
		m_baseLayout = baseLayout;
	}

	public void StartSinglePlayerAttack(PlayerModel attacker, PlayerModel defender, string mapFile, string ftue)
	{
		Begin(Main.GamePlayState.Attack_Single_Player, attacker, defender, false, null);
		m_name = mapFile ?? string.Empty;
		m_ftue = ftue ?? string.Empty;
	}

	/// <summary>
	/// A visit only looks: nothing is recorded and no battle starts.
	/// </summary>
	public void StartVisit(PlayerModel visitor, PlayerModel visited)
	{
		Begin(Main.GamePlayState.Visit, visitor, visited, false, null);
	}

	/// <summary>
	/// Plays a recorded battle back: both players are loaded as they were, the battle random gets
	/// the recorded seed, and the recorded commands run at their fixed steps.
	/// </summary>
	public void StartReplay(Replay replay, ReplayData data, PlayerModel attacker, PlayerModel defender, bool isWorldWar)
	{
		if (data.attackerData != null)
		{
			attacker.LoadData(data.attackerData);
		}
		attacker.id = data.attackerModel.id;
		if (data.defenderData != null)
		{
			defender.LoadData(data.defenderData);
		}
		defender.id = data.defenderModel.id;
		Begin(Main.GamePlayState.Replay, attacker, defender, isWorldWar, null);
		m_isReplay = true;
		m_replay = replay;
		m_data = data;
		m_config.replay = this;
		Util.SeedBattleRandom(data.seed);
	}

	/// <summary>
	/// The defender's base as it stood when the recorded battle began.
	/// </summary>
	public List<EntityController> CreateReplayEntities(PlayerModel defender)
	{
		List<EntityController> entities = new List<EntityController>();
		if (m_data == null)
		{
			return entities;
		}
		foreach (object obj in m_data.defenderEntities)
		{
			Dictionary<string, object> json = obj as Dictionary<string, object>;
			if (json == null || !json.ContainsKey("entityId"))
			{
				continue;
			}
			entities.Add(GameObjectFactory.CreateEntityByConfig(Tag.GetTagFromString((string)json["entityId"]), defender, json));
		}
		return entities;
	}

	private void Begin(Main.GamePlayState state, PlayerModel attacker, PlayerModel defender, bool isWorldWar, ChallengeMessage challenge)
	{
		ClearBattle();
		m_state = state;
		m_config = new BattleConfig();
		m_config.attackerModel = attacker;
		m_config.defenderModel = defender;
		m_config.isWorldWar = isWorldWar;
		m_config.challengeMessage = challenge;
		m_uniqueId = (long)(Main.getTime() * 1000.0);

		m_startingGold = attacker.GetTotalStat(TagEnum.GOLD);
		m_startingFood = attacker.GetTotalStat(TagEnum.FOOD);
		m_startingOil = attacker.GetTotalStat(TagEnum.OIL);
		m_goldCap = attacker.GetTotalMaxStat(TagEnum.GOLD);
		m_foodCap = attacker.GetTotalMaxStat(TagEnum.FOOD);
		m_oilCap = attacker.GetTotalMaxStat(TagEnum.OIL);
		m_startingRating = Main.GetInstance().psm != null ? (int)Main.GetInstance().psm.rating : 0;

		// A new battle gets a new seed, kept in its replay data.
		m_data = new ReplayData();
		m_data.attackerModel = attacker;
		m_data.defenderModel = defender;
		m_data.seed = new System.Random().Next();
		m_data.battleStartTime = Main.getTime();
		m_data.battleState = state;
		m_data.isWorldWar = isWorldWar;
		if (IsRecording())
		{
			m_data.attackerData = attacker.GetReplaySaveData();
			m_data.defenderData = defender.GetReplaySaveData();
		}
		m_replay = new Replay();
		m_replay.data = m_data;
		m_replay.attacker = attacker.id;
		m_replay.defender = defender.id;
		Util.SeedBattleRandom(m_data.seed);
	}

	private void ClearBattle()
	{
		m_defenderStatus = null;
		m_ratingDeltas = new int[0];
		m_lossRatingDelta = 0;
		m_isRevenge = false;
		m_baseLayout = 0;
		m_name = string.Empty;
		m_ftue = string.Empty;
		m_replay = null;
		m_data = null;
		m_isReplay = false;
		m_replayCommandIndex = 0;
		m_attackHistoryData = null;
		m_entitiesCaptured = false;
		m_battleRaging = false;
		m_playerStartedAttack = false;
		m_endMarked = false;
		m_finishing = false;
		m_finished = false;
		m_lastFixedFrame = -1;
		m_nextCommandId = 0;
		m_elapsed = 0f;
		m_battleTimer = 0f;
		m_defenderResources.Clear();
		m_deployedTroops.Clear();
		m_deployFrames.Clear();
		m_spentTroops.Clear();
		m_spentMercenaries.Clear();
		m_deadTroops.Clear();
		m_spentDonated.Clear();
		m_deadDonated.Clear();
		m_spellsUsed.Clear();
		m_lootedCollectibles.Clear();
		m_availableTradeGoods.Clear();
		m_bonusCollectible = new KeyValuePair<TagEnum, int>(TagEnum.NULL, 0);
		m_bonusCoalitionCollectible = m_bonusCollectible;
		m_nationCollectible = m_bonusCollectible;
		m_airTroopHelpers.Clear();
		m_buildings.Clear();
		m_destroyed.Clear();
		m_victoryMessages.Clear();
		m_waits.Clear();
		m_defendersKilled = 0;
		m_defendersCreated = 0;
		m_generalDefenseActivations = 0;
		m_paratroopersDeployed = 0;
		TroopSpreader.Reset();
	}

	/// <summary>
	/// The first troop drop, spell or tap on the drop markers starts the fight (or the scouting
	/// time runs out).
	/// </summary>
	public void SignalBattleStart(BattleStartReason reason)
	{
		if (m_battleRaging || !IsAttack())
		{
			return;
		}
		m_battleRaging = true;
		m_battleTimer = 0f;
		if (!m_isReplay && WinMgr.GetInstance() != null)
		{
			WinMgr.GetInstance().battleWin.SignalBattleStart();
		}
	}

	/// <summary>
	/// The player asked for a drop. The fight itself starts when the drop happens (at the next
	/// fixed step), as it does in the replay.
	/// </summary>
	public void SetPlayerStartAttack()
	{
		m_playerStartedAttack = true;
	}

	public bool DidPlayerStartAttack()
	{
		return m_playerStartedAttack;
	}

	#endregion

	#region ticking

	public void FixedUpdate()
	{
		int frame = Main.GetInstance().GetFixedUpdateCount();
		if (!m_entitiesCaptured)
		{
			CaptureDefenderBase();
		}
		if (m_isReplay)
		{
			RunReplayCommands(frame, true);
		}
		m_lastFixedFrame = frame;
		if (m_finished)
		{
			return;
		}

		float step = Time.fixedDeltaTime;
		m_elapsed += step;
		if (m_battleRaging)
		{
			m_battleTimer += step;
		}
		else if (IsAttack() && m_elapsed >= PREP_DURATION)
		{
			SignalBattleStart(BattleStartReason.Timeout);
		}

		// Waits run in the order they were asked for; a wait added by one that ends starts now.
		for (int i = 0; i < m_waits.Count; i++)
		{
			m_waits[i].secondsLeft -= step;
		}
		while (m_waits.Count > 0)
		{
			int index = m_waits.FindIndex(delegate(DeterministicWait w) { return w.secondsLeft <= 0f; });
			if (index < 0)
			{
				break;
			}
			Action action = m_waits[index].action;
			m_waits.RemoveAt(index);
			if (action != null)
			{
				action();
			}
		}

		if (m_battleRaging)
		{
			UpdateVictory();
			// A replay ends where the recording did, on its end command (or when the time is up,
			// for a recording that has none).
			if (m_isReplay)
			{
				if (m_battleTimer >= BATTLE_DURATION)
				{
					EndReplay();
				}
			}
			else if (!m_finishing && (GetDamagePercent() >= 100 || m_battleTimer >= BATTLE_DURATION || IsArmySpent()))
			{
				FinishBattle(false);
			}
		}
	}

	public void Update()
	{
		if (m_isReplay)
		{
			RunReplayCommands(m_lastFixedFrame, false);
		}
		if (m_battleRaging && !m_finishing && !m_isReplay && WinMgr.GetInstance() != null)
		{
			WinMgr.GetInstance().battleWin.SetTimeRemainingText(UIMarkup.GetTimeString(Math.Max(0.0, GetBattleDuration() - m_battleTimer), false));
		}
	}

	/// <summary>
	/// The attacker has nothing left to fight with: every deployed troop is dead, nothing is
	/// still in flight, and the tray is empty.
	/// </summary>
	private bool IsArmySpent()
	{
		if (!m_playerStartedAttack || m_waits.Count > 0)
		{
			return false;
		}
		int frame = Main.GetInstance().GetFixedUpdateCount();
		foreach (EntityController troop in m_deployedTroops)
		{
			// A troop dropped in this step joins the simulation in the next one.
			if (troop != null && (m_deployFrames[troop] >= frame - 1 || (troop.InSimulation && !troop.IsDead())))
			{
				return false;
			}
		}
		return !Main.GetInstance().troopMgr.HasTroops();
	}

	/// <summary>
	/// Runs an action after some seconds of battle time, counted in fixed steps, so it lands on
	/// the same step in a replay.
	/// </summary>
	public void WaitSecondsDeterministic(float seconds, Action action)
	{
		DeterministicWait wait = new DeterministicWait();
		wait.secondsLeft = seconds;
		wait.action = action;
		m_waits.Add(wait);
	}

	#endregion

	#region replay

	/// <summary>
	/// Records a player command at the current fixed step. One given inside a step (before this
	/// manager's step) replays in that step; one given between steps replays after that step.
	/// </summary>
	public void RecordReplayCommand(IReplayCommand command)
	{
		if (!IsRecording() || m_data == null)
		{
			return;
		}
		command.id = m_nextCommandId++;
		int frame = Main.GetInstance().GetFixedUpdateCount();
		m_data.AddCommand(frame, frame == m_lastFixedFrame, command);
	}

	private void RunReplayCommands(int frame, bool inFixedStep)
	{
		while (m_data != null && m_replayCommandIndex < m_data.commands.Count)
		{
			ReplayData.Entry entry = m_data.commands[m_replayCommandIndex];
			// Commands of a step run in the step; between-step ones once the step is over (or, if
			// no frame came between, at the start of the next step).
			bool due = entry.betweenSteps ? (inFixedStep ? entry.frame < frame : entry.frame <= frame) : entry.frame <= frame && inFixedStep;
			if (!due)
			{
				break;
			}
			m_replayCommandIndex++;
			entry.command.SetPlayerModel(GetAttackerModel());
			entry.command.Execute();
		}
	}

	/// <summary>
	/// The recorded battle is over: the replay's results are shown.
	/// </summary>
	public void EndReplay()
	{
		if (!m_isReplay || m_finished)
		{
			return;
		}
		UpdateVictory();
		DrawVictoryGoods(false);
		m_finishing = true;
		m_finished = true;
		m_battleRaging = false;
		GlobalVars.isInBattleCompletion = true;
		WinMgr.GetInstance().replayResultWin.Show(m_config);
	}

	/// <summary>
	/// The battle being recorded or played back.
	/// </summary>
	public Replay GetReplay()
	{
		return m_replay;
	}

	public AttackHistoryData Replay_Attack_History_Data
	{
		get { return m_attackHistoryData; }
	}

	/// <summary>
	/// How long the recorded fight lasted.
	/// </summary>
	public double GetReplayBattleDuration()
	{
		return m_data != null && m_data.battleLength > 0f ? m_data.battleLength : GetBattleDuration();
	}

	/// <summary>
	/// Notes the defender's base as the battle found it: the buildings that count for damage, its
	/// resources, and (when recording) the entities for the replay.
	/// </summary>
	private void CaptureDefenderBase()
	{
		m_entitiesCaptured = true;
		PlayerModel defender = GetDefenderModel();
		foreach (EntityController ec in Main.GetInstance().GetObjectsInSimulation())
		{
			if (ec.pm != defender)
			{
				continue;
			}
			if (ec.HasTag(TagEnum.building) && !ec.IsWall() && !ec.IsNonCritical())
			{
				m_buildings.Add(ec);
			}
			if (IsRecording())
			{
				m_data.defenderEntities.Add(ec.GetPersistenceData());
			}
			InitLootable(ec);
		}
		foreach (TagEnum good in GlobalVars.tradeGoodTypes)
		{
			if (defender.GetTotalStat(good) > 0 && !m_availableTradeGoods.Contains(good))
			{
				m_availableTradeGoods.Add(good);
			}
		}
	}

	/// <summary>
	/// A share of what the defender's storages and generators hold can be looted; the defender's
	/// resources are what can be looted.
	/// </summary>
	private void InitLootable(EntityController ec)
	{
		foreach (TagEnum resource in new TagEnum[] { TagEnum.GOLD, TagEnum.FOOD, TagEnum.OIL })
		{
			int amount;
			if (ec.IsResourceGenerator() && ec.GetHarvestResourceType() == resource)
			{
				amount = (resource == TagEnum.GOLD ? ec.GetGoldAvailableInGenerator() : resource == TagEnum.FOOD ? ec.GetFoodAvailableInGenerator() : ec.GetOilAvailableInGenerator()) * GlobalVars.LOOT_PERCENT_GENERATOR / 100;
				if (resource == TagEnum.GOLD) ec.InitLootableGeneratorGold(amount);
				else if (resource == TagEnum.FOOD) ec.InitLootableGeneratorFood(amount);
				else ec.InitLootableGeneratorOil(amount);
			}
			else if (!ec.IsResourceGenerator() && ec.IsResourceContainer() && ec.GetResourceAvailable(resource) > 0)
			{
				amount = ec.GetResourceAvailable(resource) * GlobalVars.LOOT_PERCENT_STORAGE / 100;
				if (resource == TagEnum.GOLD) ec.InitLootableContainerGold(amount);
				else if (resource == TagEnum.FOOD) ec.InitLootableContainerFood(amount);
				else ec.InitLootableContainerOil(amount);
			}
			else
			{
				continue;
			}
			m_defenderResources[resource] = GetResource(resource) + amount;
		}
	}

	#endregion

	#region ending

	/// <summary>
	/// The player chose to end the battle; the choice is kept before anything else happens.
	/// </summary>
	public void MarkBattleEnd()
	{
		m_endMarked = true;
	}

	public bool ShouldGoToBattleVictoryScreen()
	{
		return GetDamagePercent() > 0 || m_victoryMessages.Count > 0;
	}

	public bool IsFinishingBattle()
	{
		return m_finishing;
	}

	/// <summary>
	/// Ends the fight: the end is recorded for the replay, the results are sent (attacks on other
	/// players) and the results screen follows.
	/// </summary>
	public void FinishBattle(bool forced)
	{
		if (m_finishing || m_isReplay)
		{
			return;
		}
		m_finishing = true;
		UpdateVictory();
		DrawVictoryGoods(IsRecording());
		if (IsRecording())
		{
			m_data.battleLength = m_battleTimer;
			m_data.AddRandCheck(Util.RandomRangeForBattle(0, int.MaxValue), Util.RandomFloatBetweenForBattle(0f, 1f));
			RecordReplayCommand(new EndBattleCommand(false, Main.GetInstance().GetFixedUpdateCount()));
		}
		m_battleRaging = false;
		m_finished = true;
		GlobalVars.isInBattleCompletion = true;
		m_attackHistoryData = BuildAttackHistory();
		if (m_state == Main.GamePlayState.Attack_Multi_Player || m_state == Main.GamePlayState.Attack_Friendly_Battle)
		{
			SendResults();
			// The sending window waits for the results to reach the server, then opens the results.
			WinMgr.GetInstance().SetActiveAnimated(WinMgr.GetInstance().sendingBattleResultsWin.gameObject, true);
			WinMgr.GetInstance().sendingBattleResultsWin.Show();
		}
		else
		{
			// A campaign level keeps the stars won on it.
			Dictionary<TagEnum, int> earned = new Dictionary<TagEnum, int>(TagEnumComparer.Instance);
			earned[TagEnum.STARS] = GetVictoryCount();
			Main.GetInstance().campaignMgr.EndAttack(GetVictoryCount() > 0, earned);
			GoToResults();
		}
	}

	public void GoToResults()
	{
		GameObject win = WinMgr.GetInstance().battleResultWin;
		win.SetActive(true);
		win.GetComponent<BattleResultWinController>().Init(this);
	}

	/// <summary>
	/// Leaving the battle (going home): pending waits are dropped.
	/// </summary>
	public void EndBattle()
	{
		m_waits.Clear();
		m_battleRaging = false;
		m_finished = true;
		GlobalVars.isInBattleCompletion = false;
		TroopSpreader.Reset();
	}

	private void SendResults()
	{
		ServerNXMREST server = Main.GetInstance().GetServer();
		PlayerID attackerId = GetAttackerModel().id;
		AttackHistoryData ahd = m_attackHistoryData;
		server.SaveReplay(m_replay, delegate(string replayUrl)
		{
			if (replayUrl != null)
			{
				m_replay.m_replayUrl = replayUrl;
				ahd.replayUrl = replayUrl;
			}
			server.InsertAttackHistory(attackerId, ahd, m_replay, delegate(Dictionary<string, object> reply)
			{
				object replayId;
				if (reply != null && reply.TryGetValue("replayId", out replayId))
				{
					ahd.replayId = Convert.ToInt32(replayId);
				}
			});
		});
	}

	private AttackHistoryData BuildAttackHistory()
	{
		PlayerModel attacker = GetAttackerModel();
		PlayerModel defender = GetDefenderModel();
		AttackHistoryData ahd = new AttackHistoryData();
		ahd.attacker = attacker.id;
		ahd.attackee = defender.id;
		ahd.attackerLevel = attacker.GetAge();
		ahd.timestamp = Main.getUnwarpedTime();
		ahd.attackTime = m_data != null ? m_data.battleStartTime : Main.getTime();
		ahd.attackLength = m_battleTimer;
		ahd.damage = GetDamagePercent();
		ahd.starsWon = GetVictoryCount();
		ahd.starTypesEarned = new List<TagEnum>(m_victoryMessages);
		int stars = Mathf.Min(GetVictoryCount(), m_ratingDeltas.Length) - 1;
		ahd.ratingDelta = stars >= 0 ? m_ratingDeltas[stars] : -m_lossRatingDelta;
		ahd.attackerRatingDelta = ahd.ratingDelta;
		ahd.defenderRatingDelta = -ahd.ratingDelta;
		ahd.goldStolen = attacker.GetResourceLooted(TagEnum.GOLD);
		ahd.foodStolen = attacker.GetResourceLooted(TagEnum.FOOD);
		ahd.oilStolen = attacker.GetResourceLooted(TagEnum.OIL);
		ahd.troopsDestroyed = m_defendersKilled;
		foreach (KeyValuePair<TagEnum, int> kvp in m_spentTroops)
		{
			ahd.troopsUsed.Add(new TroopModel(kvp.Key, attacker.GetTroopLevel(kvp.Key), TagEnum.DEFAULT, kvp.Value));
		}
		ahd.tacticsUsed = new List<TagEnum>(m_spellsUsed.Keys);
		foreach (KeyValuePair<TagEnum, int> kvp in m_lootedCollectibles)
		{
			ahd.tradeGoodsStolen[kvp.Key] = kvp.Value;
		}
		ahd.awardedNatTradeGood = m_nationCollectible;
		ahd.bonusNatTradeGood = m_bonusCoalitionCollectible;
		ahd.isRevengeAttack = m_isRevenge;
		ahd.replayVer = GlobalVars.ReplayDataVersion;
		return ahd;
	}

	/// <summary>
	/// Stars: half the base destroyed, three quarters, all of it; the town hall; and a quick win.
	/// </summary>
	private void UpdateVictory()
	{
		int damage = GetDamagePercent();
		AddVictory(damage >= 50, TagEnum.victory_50);
		AddVictory(damage >= 75, TagEnum.victory_75);
		AddVictory(damage >= 100, TagEnum.victory_100);
		bool townHallDown = false;
		foreach (EntityController ec in m_destroyed)
		{
			if (ec.HasTag(TagEnum.town_hall))
			{
				townHallDown = true;
			}
		}
		AddVictory(townHallDown, TagEnum.victory_civic);
		int quickBonus = GetAttackerModel().GetTotalStat(TagEnum.QUICK_VICTORY_BONUS);
		AddVictory(damage >= 100 && m_battleTimer <= GlobalVars.QUICK_VICTORY_TIME + quickBonus, TagEnum.victory_clock);
	}

	private void AddVictory(bool earned, TagEnum message)
	{
		if (earned && !m_victoryMessages.Contains(message))
		{
			m_victoryMessages.Add(message);
		}
	}

	/// <summary>
	/// A victory wins a trade good, and against another player also an alliance good and the
	/// defender's nation's good. They are drawn from the battle random, so the replay shows the
	/// same ones; only the battle itself gives them.
	/// </summary>
	private void DrawVictoryGoods(bool give)
	{
		if (GetVictoryCount() == 0 || m_state == Main.GamePlayState.Visit)
		{
			return;
		}
		m_bonusCollectible = new KeyValuePair<TagEnum, int>(Collectible.GetRandomCollectibleForBattle(), 1);
		bool againstPlayer = m_state == Main.GamePlayState.Attack_Multi_Player || m_data.battleState == Main.GamePlayState.Attack_Multi_Player;
		if (againstPlayer)
		{
			m_bonusCoalitionCollectible = new KeyValuePair<TagEnum, int>(Collectible.GetRandomCoalitionCollectibleForBattle(), 1);
			m_nationCollectible = new KeyValuePair<TagEnum, int>(Collectible.GetCombatNationalTradeGoodType(GetDefenderModel().GetNation()), 1);
		}
		if (!give)
		{
			return;
		}
		foreach (KeyValuePair<TagEnum, int> good in new KeyValuePair<TagEnum, int>[] { m_bonusCollectible, m_bonusCoalitionCollectible, m_nationCollectible })
		{
			if (good.Key != TagEnum.NULL && good.Value > 0)
			{
				Collectible.GiveCollectible(good.Key, null, false, true, good.Value);
			}
		}
	}

	#endregion

	#region recording what happens

	public void OnTroopDeployed(EntityController ec, EntityController transport, int numOffset, int targetUniqueId, int masterBattleId)
	{
		if (ec == null)
		{
			return;
		}
		m_playerStartedAttack = true;
		m_deployedTroops.Add(ec);
		m_deployFrames[ec] = Main.GetInstance().GetFixedUpdateCount();
		ec.battleId = m_deployedTroops.Count;
		TagEnum type = ec.entityId;
		Dictionary<TagEnum, int> spent = TroopConfig.GetType(type) == TagEnum.mercenary ? m_spentMercenaries : m_spentTroops;
		Add(spent, type, 1);
		if (TroopConfig.IsAir(type))
		{
			GetAirTroopHelper(type).OnTroopDeployed(type, -1);
		}
		SignalBattleStart(BattleStartReason.TroopDrop);
	}

	public void OnDonatedTroopsDeployed()
	{
		SignalBattleStart(BattleStartReason.DonatedTroopDrop);
	}

	public void OnSpellDeployed(TagEnum spellName, int spellLevel)
	{
		Add(m_spellsUsed, spellName, 1);
		SignalBattleStart(BattleStartReason.SpellCast);
	}

	public void OnCollectibleLooted(TagEnum collectible)
	{
		Add(m_lootedCollectibles, collectible, 1);
	}

	public void DeployParatrooper()
	{
		m_paratroopersDeployed++;
	}

	/// <summary>
	/// A building of the defender was destroyed.
	/// </summary>
	public void RecordDeath(EntityController ec)
	{
		if (ec != null)
		{
			m_destroyed.Add(ec);
			// What was left to loot in it goes to the attacker.
			foreach (TagEnum resource in new TagEnum[] { TagEnum.GOLD, TagEnum.FOOD, TagEnum.OIL })
			{
				int amount = ec.GetAvailableBattleResources(resource);
				if (amount > 0)
				{
					ec.StealResource(resource, amount);
					GetAttackerModel().OnResourceLooted(resource, amount, !ec.IsResourceGenerator());
				}
			}
		}
	}

	public void RecordTroopDeath(EntityController ec)
	{
		if (ec.HasTag(TagEnum.donated_troop))
		{
			m_deadDonated.Add(new TroopModel(ec.entityId, ec.GetLevel(), TagEnum.DEFAULT, 1));
		}
		else
		{
			Add(m_deadTroops, ec.entityId, 1);
		}
	}

	public void RecordDefenderDeath(EntityController ec)
	{
		m_defendersKilled++;
	}

	public void RecordDefenderCreation()
	{
		m_defendersCreated++;
	}

	public void RecordGeneralDefenseActivation(EntityController defender)
	{
		m_generalDefenseActivations++;
	}

	/// <summary>
	/// An air unit came back to the tray: it counts as not spent.
	/// </summary>
	public void UpdateReturnedUnitHealth(EntityController ec)
	{
		if (TroopConfig.IsAir(ec.entityId))
		{
			GetAirTroopHelper(ec.entityId).OnUnitReturnsToTray(ec.entityId);
		}
	}

	public void UpdateThreatTrackers_Spell(TagEnum spellName)
	{
		foreach (AirTroopBattleMgrHelper helper in m_airTroopHelpers.Values)
		{
			helper.UpdateNumUniqueThreatCounted();
		}
	}

	public void SaveCampaignData()
	{
		Main.GetInstance().SavePlayerModel();
	}

	private static void Add(Dictionary<TagEnum, int> counts, TagEnum key, int amount)
	{
		int count;
		counts.TryGetValue(key, out count);
		counts[key] = count + amount;
	}

	#endregion

	#region state

	public BattleConfig GetBattleConfig()
	{
		return m_config;
	}

	public bool HasBattleConfig()
	{
		return m_config != null;
	}

	public bool ValidBattleData()
	{
		return m_config != null && m_config.attackerModel != null && m_config.defenderModel != null;
	}

	public Main.GamePlayState GetBattleState()
	{
		return m_state;
	}

	public Main.GamePlayState GetGameState()
	{
		return m_state;
	}

	public PlayerModel GetAttackerModel()
	{
		return m_config != null ? m_config.attackerModel : Main.GetInstance().pm;
	}

	public PlayerModel GetDefenderModel()
	{
		return m_config != null ? m_config.defenderModel : null;
	}

	public PlayerStatusModel GetPlayerBeingAttackedStatusModel()
	{
		return m_defenderStatus;
	}

	public bool IsWorldWar()
	{
		return m_config != null && m_config.isWorldWar;
	}

	public bool IsBattleRaging()
	{
		return m_battleRaging;
	}

	/// <summary>
	/// The map a single-player battle is fought on.
	/// </summary>
	public string GetName()
	{
		return m_name;
	}

	public long GetUniqueId()
	{
		return m_uniqueId;
	}

	public double GetBattleDuration()
	{
		return BATTLE_DURATION;
	}

	/// <summary>
	/// Seconds of fighting so far (battle time).
	/// </summary>
	public float GetBattleTimer()
	{
		return m_battleTimer;
	}

	public float GetTimeElapsedSinceBattleStarted()
	{
		return m_battleTimer;
	}

	public int[] GetRatingDeltas()
	{
		return m_ratingDeltas;
	}

	public int GetLossRatingDelta()
	{
		return m_lossRatingDelta;
	}

	public int GetRatingPointsWin()
	{
		int stars = Mathf.Min(GetVictoryCount(), m_ratingDeltas.Length) - 1;
		return stars >= 0 ? m_ratingDeltas[stars] : 0;
	}

	public int GetRatingPointsLose()
	{
		return m_lossRatingDelta;
	}

	public int GetStartingRating()
	{
		return m_startingRating;
	}

	public int GetStartingGold() { return m_startingGold; }
	public int GetStartingFood() { return m_startingFood; }
	public int GetStartingOil() { return m_startingOil; }
	public int GetGoldCap() { return m_goldCap; }
	public int GetFoodCap() { return m_foodCap; }
	public int GetOilCap() { return m_oilCap; }

	/// <summary>
	/// What the defender held of a resource when the battle began.
	/// </summary>
	public int GetResource(TagEnum resource)
	{
		int amount;
		return m_defenderResources.TryGetValue(resource, out amount) ? amount : 0;
	}

	/// <summary>
	/// The share of the defender's buildings (walls and minor objects left out) destroyed, in
	/// whole percent.
	/// </summary>
	public int GetDamagePercent()
	{
		if (m_buildings.Count == 0)
		{
			return 0;
		}
		int destroyed = 0;
		foreach (EntityController building in m_buildings)
		{
			if (m_destroyed.Contains(building))
			{
				destroyed++;
			}
		}
		return destroyed * 100 / m_buildings.Count;
	}

	public int GetVictoryCount()
	{
		return Mathf.Min(m_victoryMessages.Count, GlobalVars.MAX_VICTORY_STARS);
	}

	public List<TagEnum> GetVictoryMessages()
	{
		return m_victoryMessages;
	}

	/// <summary>
	/// A victory earns the victory loot of each resource.
	/// </summary>
	public bool GetGoldBonus() { return GetVictoryCount() > 0; }
	public bool GetFoodBonus() { return GetVictoryCount() > 0; }
	public bool GetOilBonus() { return GetVictoryCount() > 0; }

	/// <summary>
	/// Defending one's own base pays for the troops that survive.
	/// </summary>
	public bool GetDefensiveBonus()
	{
		return m_state == Main.GamePlayState.Home_Defense;
	}

	public int GetDefendersKilled()
	{
		return m_defendersKilled;
	}

	public Dictionary<TagEnum, int> GetSpentTroops() { return m_spentTroops; }
	public Dictionary<TagEnum, int> GetSpentMercenaries() { return m_spentMercenaries; }
	public List<TroopModel> GetSpentDonatedTroops() { return m_spentDonated; }
	public List<TroopModel> GetDeadDonatedTroops() { return m_deadDonated; }
	public Dictionary<TagEnum, int> GetSpellsUsed() { return m_spellsUsed; }
	public Dictionary<TagEnum, int> GetLootedCollectibles() { return m_lootedCollectibles; }

	/// <summary>
	/// The troops that died; with includeMercenaries the dead mercenaries too.
	/// </summary>
	public Dictionary<TagEnum, int> GetDeadTroops(bool includeMercenaries)
	{
		Dictionary<TagEnum, int> dead = new Dictionary<TagEnum, int>();
		foreach (KeyValuePair<TagEnum, int> kvp in m_deadTroops)
		{
			if (includeMercenaries || TroopConfig.GetType(kvp.Key) != TagEnum.mercenary)
			{
				dead[kvp.Key] = kvp.Value;
			}
		}
		return dead;
	}

	/// <summary>
	/// The trade goods the defender held when the battle began, which can be looted.
	/// </summary>
	public List<TagEnum> GetAvailableTradeGoods()
	{
		return m_availableTradeGoods;
	}

	public KeyValuePair<TagEnum, int> GetBonusCollectible()
	{
		return m_bonusCollectible;
	}

	public KeyValuePair<TagEnum, int> GetBonusCoalitionCollectible()
	{
		return m_bonusCoalitionCollectible;
	}

	public KeyValuePair<TagEnum, int> GetNationCollectibles()
	{
		return m_nationCollectible;
	}

	public int GetMysteriousFragments()
	{
		return m_attackHistoryData != null ? m_attackHistoryData.fragmentsAwarded : 0;
	}

	#endregion

	#region troops in the battle

	public List<EntityController> GetDeployedTroops()
	{
		return m_deployedTroops;
	}

	/// <summary>
	/// The troop deployed as the n-th (counting from zero), as selection commands name them.
	/// </summary>
	public EntityController GetDeployedTroopByCount(int count)
	{
		return count >= 0 && count < m_deployedTroops.Count ? m_deployedTroops[count] : null;
	}

	public List<EntityController> GetActiveTroopList()
	{
		List<EntityController> active = new List<EntityController>();
		foreach (EntityController troop in m_deployedTroops)
		{
			if (troop != null && !troop.IsDead() && troop.InSimulation)
			{
				active.Add(troop);
			}
		}
		return active;
	}

	public int GetActiveDonatedCount()
	{
		int count = 0;
		foreach (EntityController troop in GetActiveTroopList())
		{
			if (troop.HasTag(TagEnum.donated_troop))
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Live troops brought in by a summoning spell.
	/// </summary>
	public int GetActiveSummonedCount(TagEnum spellName)
	{
		int count = 0;
		foreach (EntityController troop in Main.GetInstance().tagQuery.Get(TagEnum.summon_troops))
		{
			if (!troop.IsDead() && troop.pm == GetAttackerModel())
			{
				count++;
			}
		}
		return count;
	}

	public AirTroopBattleMgrHelper GetAirTroopHelper(TagEnum troopType)
	{
		AirTroopBattleMgrHelper helper;
		if (!m_airTroopHelpers.TryGetValue(troopType, out helper))
		{
			helper = new AirTroopBattleMgrHelper(troopType);
			m_airTroopHelpers[troopType] = helper;
		}
		return helper;
	}

	public int GetNumTransportsAliveInCombat(TagEnum troopType)
	{
		int count = 0;
		foreach (EntityController troop in GetActiveTroopList())
		{
			if (troop.entityId == troopType)
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Transports go out again as soon as they are back, so none waits.
	/// </summary>
	public int GetNumTransportsInCooldown(TagEnum troopType)
	{
		return 0;
	}

	public int GetSmallestTransportCooldown(TagEnum troopType)
	{
		return 0;
	}

	public bool IsAnyTransportDeployable(TagEnum troopType)
	{
		return Main.GetInstance().troopMgr.GetNumTroopsInTray(troopType) > 0 ||
			GetNumTransportsAliveInCombat(troopType) - GetNumTransportsInCooldown(troopType) > 0;
	}

	public int GetHighestGarrisonDefenderLevel() { return Util.GetHighestGarrisonDefenderLevel(); }
	public int GetForestDefendersLevel() { return Util.GetHighestForestDefenderLevel(); }
	public int GetHighestHeavyTankDefenderLevel() { return Util.GetHighestHeavyTankDefenderLevel(); }
	public int GetHighestMercIndustrialHeavyTankDefenderLevel() { return Util.GetHighestMercIndustrialHeavyTankDefenderLevel(); }
	public int GetUniqueUnitDefenderLevel() { return Util.GetHighestUniqueUnitDefenderLevel(); }

	#endregion

	private bool IsAttack()
	{
		return m_state == Main.GamePlayState.Attack_Multi_Player || m_state == Main.GamePlayState.Attack_Single_Player ||
			m_state == Main.GamePlayState.Attack_Friendly_Battle || m_state == Main.GamePlayState.Replay || m_state == Main.GamePlayState.Home_Defense;
	}

	private bool IsRecording()
	{
		return !m_isReplay && m_state != Main.GamePlayState.Visit && m_state != Main.GamePlayState.Replay;
	}
}
