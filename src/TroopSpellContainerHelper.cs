/*
 * Tracks the troop spells and stronghold air mercs held by one stronghold entity, in two lists of
 * type-and-count buckets: spells available from the player's inventory and spells currently active
 * in the stronghold. Activate and Deactivate change both lists locally, mark the type dirty, and
 * send a server request with a completion chain that updates the player model, the entity and any
 * open windows. Inventory sync through AssignTroopSpellToStronghold skips one update per dirty
 * type, so a pending local change is not overwritten. Other methods run a randomized reminder
 * timer, reconcile counts with server values, sort the available list and fill UI data.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[System.Serializable]
public class TroopSpellContainerHelper {
	/// <summary>
	/// Static, so one flag is shared by every instance; Reset clears it.
	/// </summary>
	public static bool requestInFlight = false;
	private EntityController ec;
	private double m_reminderStartTime = 0.0;
	private double m_reminderInterval = 0.0;
	private bool m_force = false;
	[SerializeField]
	private List<SpellBucket> m_spellBuckets;
	private List<SpellBucket> m_activeSpells;
	/// <summary>
	/// Types changed locally since the last inventory sync; each entry makes the next
	/// AssignTroopSpellToStronghold call for that type drop its incoming amount once.
	/// </summary>
	private List<TagEnum> m_dirtyBuckets;
	/// <summary>
	/// One once-only guard covers both error reports and desync warnings, so after the first report
	/// later ones are suppressed until Reset clears it.
	/// </summary>
	private bool m_loggedToSplunk = false;
	public static FuzzingCoefficients spellFactoryCoefficients = new FuzzingCoefficients() { random = 123456789, xor1 = 681747368u, xor2 = 499485885u };
	private const Int32 FAKE_RANDOM = 123456789;
	private const UInt32 XOR1 = 681747368u;
	private const UInt32 XOR2 = 499485885u;

	/// <summary>
	/// Only this constructor creates m_dirtyBuckets; InitOnceOnCreateNew replaces the other two
	/// lists and Reset clears them, but neither touches the dirty list.
	/// </summary>
	public TroopSpellContainerHelper(EntityController containerController) {
		ec = containerController;
		m_spellBuckets = new List<SpellBucket>();
		m_activeSpells = new List<SpellBucket>();
		m_dirtyBuckets = new List<TagEnum>();
	}

	public void Reset() {
		if (m_spellBuckets != null)
			m_spellBuckets.Clear();
		if (m_activeSpells != null)
			m_activeSpells.Clear();

		requestInFlight = false;
		m_loggedToSplunk = false;
	}

	public void OnAddedToSimulation() { 
		// At peaceful home, tactics the player model recorded as used are marked dirty before the
		// sync below, so the sync keeps their locally adjusted counts; the record is then cleared
		// so each is marked only once.
		if(Main.GetInstance().IsAtPeacefulHome())
		{
			foreach(TagEnum key in ec.pm.GetTroopTacticsUsed())
			{
				if(!m_dirtyBuckets.Contains(key))
				{
					m_dirtyBuckets.Add(key);
				}
			}
			ec.pm.ClearTroopTacticsUsed();
		}
		UpdateTroopSpellsInStronghold();
		ec.UpdateDisplay(false);
	}

	public void InitOnceOnCreateNew() {
		m_spellBuckets = new List<SpellBucket>();
		m_activeSpells = new List<SpellBucket>();
		m_reminderInterval = GlobalVars.ReminderTime;
		// The first reminder falls due a random 0 to 15 time units past now plus one ReminderTime.
		m_reminderStartTime = Main.getTime() + Util.RandomFloatBetween(0f, 15f);
	}

	public void OnNewWorldWakeUp() {
		Main.GetInstance().player.ForceSpellInventoryUpdate();
		// No callback is passed, so the local sync below runs on whatever inventory the player
		// holds now, not on the server's reply.
		Main.GetInstance().GetServer().GetActiveTroopSpellsInStronghold(ec.pm.GetPlayerID(), null);
		UpdateTroopSpellsInStronghold();
	}

	/// <summary>
	/// Increments the matching active bucket, or appends a new bucket with count 1 when none
	/// matches; count stays 0 only when no match was found.
	/// </summary>
	public void AddActiveAirMercToStronghold(TagEnum troop) {
		int count = 0;
		foreach (SpellBucket bucket in m_activeSpells) {
			if (bucket.spellType == troop) {
				bucket.count++;
				count = bucket.count;
				break;
			}
		}
		if (count < 1) {
			m_activeSpells.Add(new SpellBucket(troop, 1));
			count = 1;
		}
	}

	public void FixedUpdate() {
		if (Main.GetInstance().IsAtPeacefulHome() == false) {
			return;
		}

		if (ec.GetLevel() > 0 && !ec.IsUpgrading()) { //only remind if stronghold is built but not upgrading
			// The interval grows by ReminderTime after each due check, so with ReminderTime R the
			// waits run R, 2R, 3R past each newly randomized start.
			if (Main.getTime() - m_reminderStartTime > m_reminderInterval) {
				if (CanActivateTroopSpells()) { // but not if we're at max troop spell capacity
					int rand = Util.RandomRange(0, 100);
					// Shows the bubble with a 60 percent chance. A skipped roll sets m_force, so
					// the next due check with room for spells always shows it; two such checks in
					// a row never both stay silent.
					if (m_force || rand < 60) {
						BubbleText.Fire(Main.GetInstance().miscMessagesMgr.GetWithLoc("reminder_tactics"), ec, Color.cyan);
						m_force = false;
					} else {
						m_force = true;
					}
				}
				m_reminderInterval += GlobalVars.ReminderTime;
				m_reminderStartTime = Main.getTime() + Util.RandomFloatBetween(0f, 15f);
			}
		}
	}

	public void OnLevelUp() {
		//force an inventory refresh on upgrade from level 0 to 1
		if (ec.GetLevel() == 1) {
			Main.GetInstance().player.ForceSpellInventoryUpdate(true);
		}
		// Sends the new level and the active war base layout to the server after every level-up,
		// not only the first.
		Main.GetInstance().GetServer().UpdateStrongholdObject(ec.pm.GetPlayerID(), ec.GetLevel(), ec.pm.GetActiveWarBaseLayout());
	}

	public void UpdateSecondaryDisplay() {
		if (ec.IsUpgrading()) {
			return;
		}

		// For example, a level 2 stronghold with active spells asks for level_2_filled; if the
		// display has no state by the requested name, the current secondary state is removed
		// instead.
		string displayState = string.Empty;

		if (GetActiveTroopSpellCount() > 0) {
			int level = ec.GetLevel();
			displayState = "level_" + level + "_filled";
		}

		if (ec.display.HasSecondaryState(displayState)) {
			ec.display.ChangeSecondaryState(displayState);
		} else {
			ec.display.RemoveCurrentState("secondary");
		}
	}

	public bool CanActivateTroopSpells() {
		// Capacity is the player's total max TROOP_SPELLS stat; for example, 4 active spells
		// against a capacity of 4 returns false.
		if (GetActiveTroopSpellCount() >= GetTroopSpellCapacity()) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// Sets the available count for key to amount, adding a bucket if needed, unless key is dirty.
	/// In that case the amount is ignored and one dirty mark is consumed, so a locally changed type
	/// keeps its adjusted count through exactly one sync.
	/// </summary>
	public void AssignTroopSpellToStronghold(TagEnum key, int amount) {
		bool found = false;
		for (int i = 0; i < m_spellBuckets.Count; i++) {
			if (m_spellBuckets[i].spellType == key) {
				if (m_dirtyBuckets.Contains(key)) {
					m_dirtyBuckets.Remove(key);
				} else {
					m_spellBuckets[i].count = amount;
				}
				found = true;
				break;
			}
		}

		if (!found) {
			if (m_dirtyBuckets.Contains(key)) {
				m_dirtyBuckets.Remove(key);
			} else {
				m_spellBuckets.Add(new SpellBucket(key, amount));
			}
		}
	}

	/// <summary>
	/// sortType 0 sorts by display name, 1 by inventory time, 2 by count and 3 by level; any other
	/// value leaves the list unchanged.
	/// </summary>
	public void SortSpellBuckets(int sortType, bool ascending) {
		switch (sortType) {
			case 0: //NAME
			{
				m_spellBuckets.Sort(delegate (SpellBucket left, SpellBucket right) {
					string leftVal = string.Empty;
					// Types that are neither troop spells nor stronghold air mercs get an empty
					// name and so sort ahead of named ones when ascending.
					if (Util.IsTroopSpell(left.spellType)) {
						leftVal = SpellConfig.Get(left.spellType).GetDisplayName();
					} else if (Util.IsStrongholdAirMerc(left.spellType)) {
						leftVal = TroopConfig.GetDisplayName(left.spellType);
					}

					string rightVal = string.Empty;
					if (Util.IsTroopSpell(right.spellType)) {
						rightVal = SpellConfig.Get(right.spellType).GetDisplayName();
					} else if (Util.IsStrongholdAirMerc(right.spellType)) {
						rightVal = TroopConfig.GetDisplayName(right.spellType);
					}

					//sort by name asc/desc, if equal sort by level
					if (ascending) {
						int ret = leftVal.CompareTo(rightVal);
						// Name ties fall back to ascending level in both directions, because
						// SortLevel is called with its default.
						if (ret == 0) {
							return SortLevel(left, right);
						}
						return ret;
					} else {
						int ret = rightVal.CompareTo(leftVal);
						if (ret == 0) {
							return SortLevel(left, right);
						}
						return ret;
					}
				});
				break;
			}
			case 3: //LEVEL
			{
				m_spellBuckets.Sort(delegate (SpellBucket left, SpellBucket right) {
					//sort by level asc/desc
					return SortLevel(left, right, ascending);
				});
				break;
			}
			case 2: //QUANTITY
			{
				m_spellBuckets.Sort(delegate (SpellBucket left, SpellBucket right) {
					//sort by quantity asc/desc
					if (ascending) {
						return left.count.CompareTo(right.count);
					} else {
						return right.count.CompareTo(left.count);
					}
				});
				break;
			}
			case 1: //TIME
			{
				m_spellBuckets.Sort(delegate (SpellBucket left, SpellBucket right) {
					//sort by time in inventory asc/desc
					Player pm = Main.GetInstance().player;
					if (ascending) {
						return pm.GetInventoryTimeByTroopSpellType(left.spellType).CompareTo(pm.GetInventoryTimeByTroopSpellType(right.spellType));
					} else {
						return pm.GetInventoryTimeByTroopSpellType(right.spellType).CompareTo(pm.GetInventoryTimeByTroopSpellType(left.spellType));
					}
				});
				break;
			}
		}
	}

	//performs asc sort, if desc sorting is desired, switch order of left/right when calling this method
	private int SortLevel(SpellBucket left, SpellBucket right, bool ascending = true) {
		// Types that are neither troop spells nor air mercs count as level 0. Air mercs take the
		// player's troop level, and troop spells take the level Util derives from the type.
		int leftLevel = 0;
		if (Util.IsTroopSpell(left.spellType)) {
			leftLevel = Util.GetTroopSpellLevel(left.spellType);
		} else if (Util.IsStrongholdAirMerc(left.spellType)) {
			leftLevel = ec.pm.GetTroopLevel(left.spellType);
		}

		int rightLevel = 0;
		if (Util.IsTroopSpell(right.spellType)) {
			rightLevel = Util.GetTroopSpellLevel(right.spellType);
		} else if (Util.IsStrongholdAirMerc(right.spellType)) {
			rightLevel = ec.pm.GetTroopLevel(right.spellType);
		}

		if (ascending) {
			return leftLevel.CompareTo(rightLevel);
		} else {
			return rightLevel.CompareTo(leftLevel);
		}
	}

	public void UpdateTroopSpellsInStronghold() {
		// A null player is reported once, then the method returns without touching the buckets.
		if (Main.GetInstance().player == null) {
			if (!m_loggedToSplunk) {
				Util.ForceSplunkLog("ERROR: trying to update troop spells in stronghold due to null player", true);
				m_loggedToSplunk = true;
			}
			return;
		}
		try {
			Dictionary<TagEnum, int> spells = Main.GetInstance().player.GetTroopSpellInventory();
			if (spells != null && m_spellBuckets != null) {
				// Computed before the assignments, which may add buckets; for example, 5 inventory
				// types against 4 buckets resets the open window's scroller after the sync.
				bool shouldRefreshInfScroller = spells.Count != m_spellBuckets.Count;

				foreach (KeyValuePair<TagEnum, int> entry in spells) {
					AssignTroopSpellToStronghold(entry.Key, entry.Value);
				}

				if (shouldRefreshInfScroller && WinMgr.GetInstance().IsTrainTroopSpellWinActive()) {
					WinMgr.GetInstance().trainTroopSpellsWin.ResetInfScroller();

					// A full UI rebuild is requested only when the bucket list is shorter than the
					// scroller's buffer size.
					if (m_spellBuckets.Count < WinMgr.GetInstance().trainTroopSpellsWin.bufferSize) {
						WinMgr.GetInstance().trainTroopSpellsWin.UpdateUI(true);
					}
				}
			}
		} catch (Exception e) {
			// Any exception during the sync is swallowed after at most one report.
			if (!m_loggedToSplunk) {
				Util.ForceSplunkLog("ERROR: trying to update troop spells in stronghold due to " + e, true);
				m_loggedToSplunk = true;
			}
		}
	}

	public void DonateTroopSpell(TagEnum spellType) {
		// Removes one unit of the type and drops its bucket at 0; a type that is not present
		// leaves the list unchanged.
		for (int i = 0; i < m_spellBuckets.Count; i++) {
			if (m_spellBuckets[i].spellType == spellType) {
				m_spellBuckets[i].count--;

				if (m_spellBuckets[i].count < 1) {
					m_spellBuckets.RemoveAt(i);
				}
				break;
			}
		}
	}

	public void ActivateTroopSpell(TagEnum spellType, Action OnComplete, bool fromServer = false) {
		bool wasRemoved = false;
		// Local bookkeeping happens only for client-started calls. The type is marked dirty so the
		// next inventory sync does not overwrite the decremented count.
		if (!fromServer) {
			if (!m_dirtyBuckets.Contains(spellType)) {
				m_dirtyBuckets.Add(spellType);
			}
			//remove one from filterted spells
			for (int i = 0; i < m_spellBuckets.Count; i++) {
				SpellBucket bucket = m_spellBuckets[i];
				if (bucket.spellType == spellType) {
					bucket.count--;

					// Removal is deferred into OnComplete so the bucket stays until the server
					// call returns; the captured bucket is removed by reference, not by index.
					if (bucket.count <= 0) {
						Action myAction = () => { 
							m_spellBuckets.Remove(bucket);
							if (WinMgr.GetInstance().IsTrainTroopSpellWinActive()) {
								WinMgr.GetInstance().trainTroopSpellsWin.ResetInfScroller();
								wasRemoved = true;
							}
						};
						OnComplete += myAction;
						break;
					}
				}
			}

			// Air mercs are not added to the active list here.
			if (!Util.IsStrongholdAirMerc(spellType)) {
				//add one to active spells
				bool added = false;
				foreach (SpellBucket bucket in m_activeSpells) {
					if (bucket.spellType == spellType) {
						bucket.count++;
						added = true;
						break;
					}
				}
				if (!added) {
					SpellBucket newBucket = new SpellBucket(spellType, 1);
					m_activeSpells.Add(newBucket);
				}
			}
		}

		// isTroop is true for any type that is not a troop spell, which sends air mercs into the
		// branch that adds a troop to the simulation.
		bool isTroop = !Util.IsTroopSpell(spellType);
		if (!fromServer) {
			// This action is appended after any removal action above, so when OnComplete runs the
			// removal goes first and sets the captured wasRemoved before UpdateUI reads it.
			Action action = () => {
				if (!isTroop) {
					ec.pm.AddToSpellInventory(spellType);
					Main.GetInstance().SavePlayerModelImmediate();
				} else {
					//air merc -- add directly to stronghold
					Util.AddTroopToSimulation(ec, spellType, TroopCampHelper.MethodToFormation.SNAP, true, null);
					if (Main.GetInstance().IsAtPeacefulHome()) {
						Main.GetInstance().UpdateEntity(ec);
					}
				}
				ec.UpdateSecondaryDisplay();
				if (WinMgr.GetInstance().IsTrainTroopSpellWinActive()) {
					WinMgr.GetInstance().trainTroopSpellsWin.UpdateUI(wasRemoved);
				}
				UpdateOtherUIs();
			};
			OnComplete += action;
			// ProcessTroopTacticsRequest is evaluated while the request is being built, and the
			// whole OnComplete chain is handed to the server call.
			Main.GetInstance().GetServer().AddTroopSpellToTroopTray(ec.pm.GetPlayerID(), ec.GetLevel(), spellType, ec.pm.sm.ProcessTroopTacticsRequest(spellType, true), isTroop, OnComplete);
		}
	}

	public void DeactivateTroopSpell(TagEnum spellType, Action OnComplete, bool fromServer = false) {
		bool added = false;
		// As in ActivateTroopSpell, only client-started calls mark the type dirty and adjust
		// counts locally.
		if (!fromServer) {
			if (!m_dirtyBuckets.Contains(spellType)) {
				m_dirtyBuckets.Add(spellType);
			}
			//add one to filtered list
			foreach (SpellBucket bucket in m_spellBuckets) {
				if (bucket.spellType == spellType) {
					bucket.count++;
					added = true;
					break;
				}
			}

			// A type with no available bucket gets its new bucket only when OnComplete runs, and
			// UpdateUI is then told through !added that the list changed.
			if (!added) {
				Action myAction = () => {
					m_spellBuckets.Add(new SpellBucket(spellType, 1));
					if (WinMgr.GetInstance().IsTrainTroopSpellWinActive()) {
						WinMgr.GetInstance().trainTroopSpellsWin.ResetInfScroller();
					}
				};
				OnComplete += myAction;
			}

			//remove one from active spells
			for (int i = 0; i < m_activeSpells.Count; i++) {
				SpellBucket bucket = m_activeSpells[i];
				if (bucket.spellType == spellType) {
					bucket.count--;

					if (bucket.count <= 0) {
						m_activeSpells.RemoveAt(i);
						break;
					}
				}
			}
		}

		bool isTroop = !Util.IsTroopSpell(spellType);
		if (!fromServer) {
			// Mirrors the Activate completion: a troop spell leaves the player's spell inventory,
			// while any other type is removed from the entity as a troop.
			Action action = () => {
				if (!isTroop) {
					ec.pm.RemoveSpell(spellType);
					Main.GetInstance().SavePlayerModelImmediate();
				} else {
					//remove and refund air merc
					ec.RemoveTroop(spellType);
					if (Main.GetInstance().IsAtPeacefulHome()) {
						Main.GetInstance().UpdateEntity(ec);
					}
				}
				ec.UpdateSecondaryDisplay();
				if (WinMgr.GetInstance().IsTrainTroopSpellWinActive()) {
					WinMgr.GetInstance().trainTroopSpellsWin.UpdateUI(!added);
				}
				UpdateOtherUIs();
			};
			OnComplete += action;
			Main.GetInstance().GetServer().RemoveTroopSpellFromTroopTray(ec.pm.GetPlayerID(), ec.GetLevel(), spellType, ec.pm.sm.ProcessTroopTacticsRequest(spellType, false), isTroop, OnComplete);
		}
	}

	public void UpdateOtherUIs() {
		if (WinMgr.GetInstance().IsTrainTroopsWinActive()) {
			WinMgr.GetInstance().trainTroopsWin.UpdateUI();
		}

		if (WinMgr.GetInstance().IsBattlePrepWinActive()) {
			WinMgr.GetInstance().battlePrep.isDirty = true;
		}
	}

	public void ClearActiveTroopSpellCounts() {
		m_activeSpells.Clear();
		// TrimExcess also releases the list's spare capacity.
		m_activeSpells.TrimExcess();
	}

	//a check that runs when you open your own stronghold to see if there are any troop spells in stronghold sim that don't exist in troop requests
	//due to desync between client and server
	public void CheckTroopSpellDesyncs() {

		//gather which requests are missing so we don't mess with the actual stronghold sim objects during a foreach
		Dictionary<TagEnum, int> spellsMissingRequests = new Dictionary<TagEnum, int>();
		// Inventory entries count only when they are stronghold spells; their fuzzed counts are
		// read with the shared spell-count coefficients.
		foreach (KeyValuePair<TagEnum, FuzzedInt> kv in ec.pm.GetSpellInventory()._foreach()) {
			bool hasRequests = false;
			foreach (SpellBucket bucket in m_activeSpells._foreach()) {
				if (bucket.spellType == kv.Key) {
					hasRequests = true;
					break;
				}
			}
			if (Util.IsStrongholdSpell(kv.Key) && !hasRequests) {
				spellsMissingRequests.Add(kv.Key, kv.Value.Get(ref ClientModel.spellCountCoefficients));
			}
		}

		// Every troop type on the entity that has no active bucket is added with its troop count.
		foreach (TagEnum key in ec.GetTroopsByTagEnum()._foreach()) {
			bool hasRequests = false;
			foreach (SpellBucket bucket in m_activeSpells._foreach()) {
				if (bucket.spellType == key) {
					hasRequests = true;
					break;
				}
			}
			if (!hasRequests) {
				spellsMissingRequests.Add(key, ec.GetTroopCount(key));
			}
		}

		//remove all missing ones (requests were never made to remove these)
		foreach (KeyValuePair<TagEnum, int> kv in spellsMissingRequests) {
			// Issues one deactivation, flagged as from the server, per missing unit; for example,
			// 3 units of a type lead to three calls.
			for (int i = 0; i < kv.Value; i++) {
				DeactivateTroopSpell(kv.Key, delegate () { }, true);
			}
		}
	}

	/// <summary>
	/// Sets client to the server count minus the local count. For example, server 5 and local 3
	/// gives 2 activations, while server 2 and local 3 gives one deactivation. A type not found
	/// locally uses the full server count. The server count is then appended as a new active bucket
	/// even if one for the type exists.
	/// </summary>
	public void CheckActiveTroopSpellCount(TagEnum spellType, int count) {
		int client = 0;
		bool foundSpellTypeInStrongholdSim = false;
		if(Util.IsStrongholdSpell(spellType))
		{
			foreach (KeyValuePair<TagEnum, FuzzedInt> kv in ec.pm.GetSpellInventory()._foreach()) {
				int spellCount = kv.Value.Get(ref ClientModel.spellCountCoefficients);
				if (kv.Key == spellType) {
					// The warning is skipped when the local count is 0 and is written at most once
					// until Reset.
					if (spellCount != 0 && !m_loggedToSplunk) {
						if (spellCount != count) {
							DBG.Log("Stronghold desync for " + spellType + "! Client: " + spellCount + ", Server: " + count, DBG.LogSeverity.WARN);
							m_loggedToSplunk = true;
						}
					}
					client = count - spellCount;
					foundSpellTypeInStrongholdSim = true;
					break;
				}
			}
		}
		else
		{
			foreach (TagEnum tag in ec.GetTroopsByTagEnum())
			{
				if (tag == spellType)
				{
					int spellCount = ec.GetTroopCount(spellType);
					if (spellCount != 0 && !m_loggedToSplunk) {
						if (spellCount != count) {
							DBG.Log("Stronghold desync for " + spellType + "! Client: " + spellCount + ", Server: " + count, DBG.LogSeverity.WARN);
							m_loggedToSplunk = true;
						}
					}
					client = count - spellCount;
					foundSpellTypeInStrongholdSim = true;
					break;
				}
			}
		}

		if (!foundSpellTypeInStrongholdSim) {
			client = count;
		}

		m_activeSpells.Add(new SpellBucket(spellType, count));

		if (client != 0) {
			if (client > 0) {
				for (int i = 0; i < client; i++) {
					ActivateTroopSpell(spellType, delegate () { }, true);
				}
			} else {
				// Counts down from 0 to client, running one deactivation per unit of the negative
				// difference.
				for (int i = 0; i > client; i--) {
					DeactivateTroopSpell(spellType, delegate () { }, true);
				}
			}
		}
	}

	public int GetActiveTroopSpellCount() {
		int count = 0;
		// Sums counts over every active bucket, including separate buckets of the same type.
		foreach (SpellBucket bucket in m_activeSpells._foreach()) {
			count += bucket.count;
		}
		return count;
	}

	public int GetTroopSpellCapacity() {
		return ec.pm.GetTotalMaxStat(TagEnum.TROOP_SPELLS);
	}

	public bool IsAtTroopSpellCapacity() {
		return GetActiveTroopSpellCount() >= GetTroopSpellCapacity();
	}

	public List<SpellBucket> GetStrongholdBuckets() {
		// Returns the internal list itself, not a copy, so a caller's changes affect this helper's
		// state.
		return m_spellBuckets;
	}

	public List<SpellBucket> GetActiveTroopSpells() {
		return m_activeSpells;
	}

	public int GetAvailableCountByTroopSpell(TagEnum spellType) {
		int count = 0;
		// Returns the first matching bucket's count, or 0 when the type has no available bucket.
		foreach (SpellBucket bucket in m_spellBuckets) {
			if (bucket.spellType == spellType) {
				count = bucket.count;
				break;
			}
		}
		return count;
	}

	public void FillActionIconDataList(List<ActionIconData> actionIconDataList) {
		if (ec.IsUpgrading()) {
			return;
		}

		// Opening the tactics window from this action restarts the reminder timer at one interval,
		// as DoDoubleTapAction does.
		ActionIconData action = new ActionIconData {
			title = Main.GetInstance().miscMessagesMgr.GetWithLoc("troop_tactics_button"),
			icon = "stronghold_action",
			id = "troop_tactics",
			action = delegate () {
				WinMgr.GetInstance().ShowTrainTroopSpells(ec);
				m_reminderInterval = GlobalVars.ReminderTime;
				m_reminderStartTime = Main.getTime() + Util.RandomFloatBetween(0f, 15f);
			}
		};

		actionIconDataList.Add(action);
	}

	public void DoDoubleTapAction() {
		if (ec.IsUpgrading()) {
			return;
		}

		WinMgr.GetInstance().ShowTrainTroopSpells(ec);
		m_reminderInterval = GlobalVars.ReminderTime;
		m_reminderStartTime = Main.getTime() + Util.RandomFloatBetween(0f, 15f);
	}

	public void FillInfoBarDataList(List<InfoBarData> infoBarDataList) {
		int val = GetTroopSpellCapacity();

		InfoBarData infoBarData = new InfoBarData() {
			current = GetActiveTroopSpellCount(),
			max = val,
			subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_troop_spell_capacity"),
			title = NumericFormatter.ToDelimitedString(GetActiveTroopSpellCount()) + " / " + NumericFormatter.ToDelimitedString(val),
			spriteId = "icon_action_spell_capacity"
		};
		infoBarDataList.Add(infoBarData);

		if (ec.pm.IsInAlliance()) {
			// Donated spells are counted only on a world war planning or battle day, and only when
			// a dot exists for the player; otherwise the bar shows 0.
			int donatedSpells = 0;
			int maxDonatedSpells = ec.pm.GetTotalMaxStat(TagEnum.DONATED_TROOP_SPELLS);

			InfoBarData infoBarDataDonated = new InfoBarData();
			WorldWarMgr wwm = Main.GetInstance().worldWarMgr;
			if (wwm.GetState() == WorldWarState.PLANNING_DAY || wwm.GetState() == WorldWarState.BATTLE_DAY) {
				WorldWarDotData dot = wwm.GetDot(ec.pm.GetPlayerID().id);
				if (dot != null) {
					donatedSpells = dot.currentDonatedTroopSpells.Count;
				}
			}
			infoBarDataDonated.current = donatedSpells;
			infoBarDataDonated.max = maxDonatedSpells;
			infoBarDataDonated.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_donated_troop_spell_capacity");
			infoBarDataDonated.title = NumericFormatter.ToDelimitedString(donatedSpells) + " / " + NumericFormatter.ToDelimitedString(maxDonatedSpells);
			infoBarDataDonated.spriteId = "icon_action_spell_capacity";
			infoBarDataList.Add(infoBarDataDonated);
		}
	}

	public void FillNextLevelDataList(List<InfoBarData> infoBarDataList) {
		int currentSpellCapacity = GetTroopSpellCapacity();
		InfoBarData infoBarData = new InfoBarData {
			current = currentSpellCapacity,
			max = ec.GetMaxLevelAmount(TagEnum.TROOP_SPELLS),
			subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_troop_spell_capacity"),
			spriteId = "icon_action_spell_capacity",
			title = NumericFormatter.ToDelimitedString(currentSpellCapacity)
		};
		int incSpellCapacity = ec.GetNextLevelAmount(TagEnum.TROOP_SPELLS);
		// changedAmount is set only for a positive next-level increase, so a zero increase shows
		// no change.
		if (incSpellCapacity > 0) {
			infoBarData.changedAmount = incSpellCapacity.ToString();
		}
		infoBarDataList.Add(infoBarData);

		if (ec.pm.IsInAlliance()) {
			int currentDonatedSpellCapacity = ec.pm.GetTotalMaxStat(TagEnum.DONATED_TROOP_SPELLS);

			InfoBarData infoBarDataDonated = new InfoBarData {
				current = currentDonatedSpellCapacity,
				max = ec.GetMaxLevelAmount(TagEnum.DONATED_TROOP_SPELLS),
				subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_donated_troop_spell_capacity"),
				title = NumericFormatter.ToDelimitedString(currentDonatedSpellCapacity),
				spriteId = "icon_action_spell_capacity"
			};
			int donatedSpells = ec.GetNextLevelAmount(TagEnum.DONATED_TROOP_SPELLS);
			if (donatedSpells > 0) {
				infoBarDataDonated.changedAmount = donatedSpells.ToString();
			}
			infoBarDataList.Add(infoBarDataDonated);
		}
	}
}
