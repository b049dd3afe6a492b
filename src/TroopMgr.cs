/*
 * Tracks the player's troops by type for an attack. At home, GatherTroops rebuilds counts from
 * every troop camp into m_troops, copies them into m_broughtTroops, builds a list of TroopModel
 * entries, then checks ground and air queue costs against capacity. During battle,
 * RequestActiveTroop, RequestMercenary and ReturnUnitToActiveStatus move single units between the
 * current counts, the models and m_spentTroops, and mark the manager dirty. Init must run first,
 * since these calls index dictionaries whose keys it creates from the troop config. Static helpers
 * handle coalition army spells and troops, and the file also defines TroopModel, TroopRequest and
 * a fulfillment record.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System;
using System.IO;
using Core.Enums;
public class TroopMgr
{
		/// <summary>
		/// Every collection starts empty, and each dictionary compares keys with
		/// TagEnumComparer.Instance; Init then fills them with one entry per configured troop type.
		/// </summary>
		public TroopMgr ()
		{
				m_troopModels = new List<TroopModel> ();
				m_troops = new Dictionary<TagEnum, FuzzedInt> (TagEnumComparer.Instance);
				m_spentTroops = new Dictionary<TagEnum, int> (TagEnumComparer.Instance);
				m_broughtTroops = new Dictionary<TagEnum, FuzzedInt> (TagEnumComparer.Instance);
				m_generals = new List<TagEnum> ();
		}

		/// <summary>
		/// Clears all per-instance collections, then gives each troop type in
		/// Main.gameConfig.troops a zero current count, a zero spent count and a zero brought
		/// count. Later indexer reads on those keys therefore do not throw.
		/// </summary>
		public void Init ()
		{
				m_troopModels.Clear ();
				m_troops.Clear ();
				m_spentTroops.Clear ();
				m_broughtTroops.Clear ();
				m_generals.Clear ();

				foreach (var troopConfig in Main.gameConfig.troops.Values) 
				{
						m_troops.Add (troopConfig.entityId, FuzzedInt.Create (ref troopCountCoefficients, 0));
						m_spentTroops.Add (troopConfig.entityId, 0);
						m_broughtTroops.Add (troopConfig.entityId, FuzzedInt.Create(ref troopCountCoefficients, 0));
						
						// Every troop type whose type is general is recorded. m_generals is
						// cleared above, so calling Init again does not append duplicates.
						if (TroopConfig.GetType (troopConfig.entityId) == TagEnum.general) 
						{
								m_generals.Add (troopConfig.entityId);
						}
				}
		}

		/// <summary>
		/// Reset just reinitialises. It does not clear m_preloadedTroops or m_activeTroopType.
		/// </summary>
		public void Reset ()
		{
				Init ();
		}

		/// <summary>
		/// Only sets the flag; GatherTroops clears it again when it finishes a full gather at home.
		/// </summary>
		public void SetDirty ()
		{
				isDirty = true;
		}

		/// <summary>
		/// Refreshes through GatherTroops first, so at home the answer reflects the camps.
		/// Elsewhere GatherTroops returns at once, and the counts checked are those from the last
		/// gather plus any battle requests since.
		/// </summary>
		public bool HasTroops ()
		{
				GatherTroops ();
				foreach (FuzzedInt t in m_troops.Values) 
				{
						if (t.Get(ref troopCountCoefficients) > 0)
								return true;
				}
				return false;
		}

		/// <summary>
		/// Sums the type over every troop camp on each call without touching m_troops, so the
		/// result can differ from GetTroopCount until GatherTroops runs.
		/// </summary>
		public int GetUpdatedTroopCount (TagEnum troopType)
		{

				IList<EntityController> camps = Main.GetInstance ().tagQuery.Get (TagEnum.troop_camp);
				int count = 0;
				foreach (EntityController camp in camps) {
						count += camp.GetTroopCount (troopType);
				}
				return count;
		}

		/// <summary>
		/// Builds the cache two levels deep, by troop type and then by level, creating each missing
		/// level before appending. The cache is static, so entities added here are shared by every
		/// TroopMgr instance and are not cleared by Init.
		/// </summary>
		public void AddPreloadedTroopEntity (TagEnum troopType, int level, PlayerModel pm)
		{
			Dictionary<int, List<EntityController>> dict;
			if(!m_preloadedTroops.ContainsKey(troopType))
			{
				dict = new Dictionary<int, List<EntityController>>();
				m_preloadedTroops[troopType] = dict;
			}
			dict = m_preloadedTroops[troopType];
			if(!dict.ContainsKey(level))
			{
				dict[level] = new List<EntityController>();
			}

			dict[level].Add(CreateNewTroopEntity(troopType, level, pm));
		}

		/// <summary>
		/// Creates the entity from config for player pm, then sets its level before returning it.
		/// </summary>
		private EntityController CreateNewTroopEntity (TagEnum troopType, int level, PlayerModel pm)
		{
				EntityController controller = GameObjectFactory.CreateEntityByConfig (troopType, pm);
				controller.SetLevel (level);
				return controller;
		}

		/// <summary>
		/// For each known troop type, resets the spent count, totals the camp counts, stores that
		/// total as both the current and the brought count, and adds a TroopModel with the player's
		/// level and nation. Away from the peaceful home it returns without changing anything,
		/// including isDirty.
		/// </summary>
		public void GatherTroops ()
		{
				if (!Main.GetInstance ().IsAtPeacefulHome ()) {
						return;
				}

				m_troopModels.Clear ();
				ReadOnlyCollection<EntityController> camps = Main.GetInstance ().tagQuery.Get (TagEnum.troop_camp);

				// Keys are copied into a list so that m_troops can be written inside the loop
				// without enumerating the dictionary itself.
				List<TagEnum> tTags = new List<TagEnum> (m_troops.Keys);
				int troopQueueCost = 0;
				int airTroopQueueCost = 0;
				foreach (TagEnum troopType in tTags._foreach()) 
				{
						m_spentTroops [troopType] = 0;
						int count = 0;

						foreach (EntityController camp in camps._foreach()) 
						{
								count += camp.GetTroopCount (troopType);
						}
					
						// Example: camps holding 2 of one general type give count 2, which is
						// logged and reduced to 1 before it is stored.
						if (Util.IsGeneral (troopType) && count > 1) 
						{
								DBG.Log ("Tried to add too many " + troopType + " for combat! Resetting total to 1", DBG.LogSeverity.ERROR);
								count = 1;
						}

						m_troops [troopType] = FuzzedInt.Create (ref troopCountCoefficients, count);
						m_broughtTroops [troopType] = FuzzedInt.Create (ref troopCountCoefficients, count);

						var troopLevel = Main.GetInstance ().pm.GetTroopLevel (troopType);
						m_troopModels.Add (new TroopModel (troopType, troopLevel, Main.GetInstance ().pm.GetNation (), m_troops [troopType].Get(ref troopCountCoefficients)));

						// Queue cost is count times per-unit queue cost times 3, split into ground
						// and air totals. Cavalry is priced at level 1 whatever its current level;
						// every other type uses troopLevel.
						if (!TroopConfig.IsAir (troopType)) 
						{
								if (troopType == TagEnum.cavalry) 
								{
										troopQueueCost += (count * TroopConfig.GetQueueCost (troopType, 1)) * 3; 
								} 
								else
								{
										troopQueueCost += (count * TroopConfig.GetQueueCost (troopType, troopLevel)) * 3; 
								}
						} 
						else 
						{
								airTroopQueueCost += (count * TroopConfig.GetQueueCost (troopType, troopLevel)) * 3; 
						}
				}

				// When generals need no training and the fort has no active general, this gather
				// grants one general: the unlocked, off-cooldown type with the highest level. Ties
				// keep the first type found because the test is strictly greater. pickedLevel
				// starts at 0, so a type at level 0 or below is never picked.
				if (!GlobalVars.GeneralsRequireTraining) 
				{
					EntityController fort = Main.GetInstance ().tagQuery.GetOne (TagEnum.fort);
					if (fort != null && fort.GetActiveGenerals().Count < 1) 
					{
						TagEnum pickedGeneral = TagEnum.NULL;
						int pickedLevel = 0;
						foreach (TagEnum generalType in fort.GetTroopTypes()._foreach()) 
						{
							if (Main.GetInstance ().pm.IsTroopUnlocked (generalType) && !fort.IsGeneralOnCooldown (generalType)) 
							{
								int level = Main.GetInstance().pm.GetTroopLevel(generalType);
								if (level > pickedLevel)
								{
									pickedGeneral = generalType;
									pickedLevel = level;
								}
							}
						}
				
						// The picked general is written straight to count 1 in all three
						// dictionaries and is given its own model with count 1.
						if (pickedGeneral != TagEnum.NULL) 
						{
							m_spentTroops [pickedGeneral] = 0;
							m_troops [pickedGeneral] = FuzzedInt.Create (ref troopCountCoefficients, 1);
							m_broughtTroops [pickedGeneral] = FuzzedInt.Create (ref troopCountCoefficients, 1);
							m_troopModels.Add (new TroopModel (pickedGeneral, pickedLevel, Main.GetInstance ().pm.GetNation (), 1));
						}
					}
				}

				// The ground limit is (int)((TROOPS stat + overflow) * 1.2) * 3, and both sides
				// carry the factor 3. Example: TROOPS 100 and overflow 0 give a limit of 360, so
				// count times queue cost may total 120 across ground types before this branch
				// runs.
				if (troopQueueCost > (int)((Main.GetInstance ().pm.GetTotalStat (TagEnum.TROOPS) + GlobalVars.GetTroopQueueOverflowAmount()) * 1.2f) * 3) 
				{
						// With TroopPersistenceError on, every camp is emptied and updated, and a
						// localized popup offers SoftReset. The analytics error is sent either
						// way.
						if(GlobalVars.TroopPersistenceError)
						{
								foreach (EntityController camp in camps._foreach())
								{
										camp.RemoveAllTroops ();
										Main.GetInstance ().UpdateEntity (camp);
								}

								WinMgr.GetInstance ().ShowConfirmPopup (
									Main.GetInstance ().miscMessagesMgr.GetWithLoc("error_connection_title"), 
									Main.GetInstance ().miscMessagesMgr.GetWithLoc("error_connection_body") + "\n" + Main.GetInstance ().miscMessagesMgr.GetWithLoc ("settings_win_player_id") + Main.GetInstance ().pid, 
									new System.Action (Main.GetInstance ().SoftReset), 
									Main.GetInstance ().miscMessagesMgr.GetWithLoc("action_try_again"), 
									null);
						}

						Analytics.GetEvent<ErrorEvent>().Error ("troop_cap_error", "GatherTroops", "ground troop cap error");
				}

				// The air limit is (AIR_TROOPS stat + overflow) * 3, with no 1.2 margin. Example:
				// AIR_TROOPS 20 and overflow 0 give a limit of 60, so count times queue cost may
				// total 20 across air types.
				if (airTroopQueueCost > ((Main.GetInstance ().pm.GetTotalStat (TagEnum.AIR_TROOPS) + GlobalVars.GetTroopQueueOverflowAmount()) * 3)) 
				{
						if(GlobalVars.TroopPersistenceError)
						{
								foreach (EntityController camp in camps._foreach())
								{
									camp.RemoveAllTroops ();
									Main.GetInstance ().UpdateEntity (camp);
								}

								WinMgr.GetInstance ().ShowConfirmPopup (
									Main.GetInstance ().miscMessagesMgr.GetWithLoc("error_connection_title"), 
									Main.GetInstance ().miscMessagesMgr.GetWithLoc("error_connection_body") + "\n" + Main.GetInstance ().miscMessagesMgr.GetWithLoc ("settings_win_player_id") + Main.GetInstance ().pid, 
									new System.Action (Main.GetInstance ().SoftReset), 
									Main.GetInstance ().miscMessagesMgr.GetWithLoc("action_try_again"), 
									null);
						}

						Analytics.GetEvent<ErrorEvent>().Error ("troop_cap_error", "GatherTroops", "air troop cap error");
				}

				// Reached only after a full gather at home.
				isDirty = false;
		}

		/// <summary>
		/// Sets up a fixed army instead of reading the camps. Every known type is zeroed first.
		/// Then each type from troopsToGrant that Init already created gets its count as both
		/// current and brought count, and unknown keys are ignored. Example: {a:5, x:3} with x not
		/// configured gives a 5 and drops x.
		/// </summary>
		public void GatherTroopsPredefined (Dictionary<TagEnum, int> troopsToGrant, Dictionary<TagEnum, int> troopLevel, bool isCombatTest) 
		{
				if (isCombatTest) 
				{
						// The flag is only ever set true here; a false argument leaves it as it
						// was.
						Main.GetInstance().InCombatTest = true;
				}
				m_troopModels.Clear ();
				m_spentTroops.Clear();

				List<TagEnum> tTags = new List<TagEnum> (m_troops.Keys);
				foreach (TagEnum troopType in tTags) 
				{
						m_troops[troopType] = FuzzedInt.Create (ref troopCountCoefficients, 0);
						m_spentTroops [troopType] = 0;
						m_broughtTroops[troopType] = FuzzedInt.Create (ref troopCountCoefficients, 0);
				}

				foreach (TagEnum troopType in troopsToGrant.Keys) 
				{
						if (m_troops.ContainsKey (troopType)) 
						{
								m_troops [troopType] = FuzzedInt.Create (ref troopCountCoefficients, troopsToGrant [troopType]);
								m_broughtTroops[troopType] = FuzzedInt.Create (ref troopCountCoefficients, troopsToGrant [troopType]);
						}
				}

				// A model is made for every known type, including types with zero count. Its level
				// comes from troopLevel, or is 1 when absent, and one pooled entity is allocated
				// per type.
				foreach (TagEnum troopType in tTags) 
				{
						int level = (troopLevel.ContainsKey(troopType) ? troopLevel[troopType] : 1);
						TroopModel model = new TroopModel (troopType, level, Main.GetInstance ().pm.GetNation (), m_troops [troopType].Get(ref troopCountCoefficients));
						m_troopModels.Add (model);

						GameObjectFactory.AllocateEntityPool (model.troopType, 1);
				}
		}

		public void SetActiveTroopType (TagEnum activeTroopType)
		{
				m_activeTroopType = activeTroopType;
		}

		public TagEnum GetActiveTroopType ()
		{
				return m_activeTroopType;
		}

		public bool HasActiveTroop ()
		{
				// Checking NULL first skips GetActiveTroopCount, so no error is logged when no
				// type is active.
				return (m_activeTroopType != TagEnum.NULL && GetActiveTroopCount () > 0);
		}

		/// <summary>
		/// Returns 0 with an error log when the active type has no entry, for example before Init
		/// has filled m_troops.
		/// </summary>
		public int GetActiveTroopCount ()
		{
				if (!m_troops.ContainsKey (m_activeTroopType)) 
				{
						DBG.Log ("Troops array does not contain active troop type of " + m_activeTroopType.ToString (), DBG.LogSeverity.ERROR);
						return 0;
				}

				return m_troops [m_activeTroopType].Get(ref troopCountCoefficients);
		}

		public int GetTroopCount (TagEnum type)
		{
				if (m_troops.ContainsKey (type)) 
				{
						return m_troops [type].Get(ref troopCountCoefficients);
				}

				return 0;
		}

		/// <summary>
		/// Returns the live dictionary, not a copy, so callers that write to it change this
		/// manager's counts. Its values must be read with troopCountCoefficients.
		/// </summary>
		public Dictionary<TagEnum, FuzzedInt> GetCurrentTroops ()
		{
				return m_troops;
		}

		/// <summary>
		/// Returns a fresh dictionary of plain ints read through troopCountCoefficients. Unlike
		/// GetCurrentTroops, changes to it do not affect the manager.
		/// </summary>
		public Dictionary<TagEnum, int> GetBroughtTroops ()
		{
				Dictionary<TagEnum, int> ret = new Dictionary<TagEnum, int>(TagEnumComparer.Instance);
				foreach (var kvp in m_broughtTroops)
				{
						ret.Add(kvp.Key, kvp.Value.Get(ref troopCountCoefficients));
				}
				return ret;
		}

		/// <summary>
		/// The brought count is the total set at the last gather and is not reduced by requests, so
		/// it serves as the tray maximum. An unknown tag throws KeyNotFoundException from the
		/// indexer.
		/// </summary>
		public int GetMaxNumTroopsInTray (TagEnum tag)
		{
				return m_broughtTroops [tag].Get(ref troopCountCoefficients);
		}
		
		/// <summary>
		/// Returns the current count, so it falls as troops are requested, and it returns 0 for
		/// unknown tags.
		/// </summary>
		public int GetNumTroopsInTray (TagEnum tag)
		{
				return GetTroopCount (tag);
		}

		/// <summary>
		/// Reverses one RequestActiveTroop. The first matching model gains a unit, or a new
		/// one-unit model is added using the attacker's level and nation. The current count then
		/// rises by one and the spent count falls by one. troopType must already be a key in both
		/// dictionaries, or the indexer throws.
		/// </summary>
		public void ReturnUnitToActiveStatus (TagEnum troopType)
		{
				bool found = false;
				foreach (TroopModel tmodel in m_troopModels) 
				{
						if (tmodel.troopType == troopType) 
						{
								tmodel.numTroops++;
								found = true;
								break;
						}
				}

				if (found == false)
				{
						m_troopModels.Add (new TroopModel (troopType, Main.GetInstance ().battleMgr.GetAttackerModel ().GetTroopLevel (troopType), Main.GetInstance ().battleMgr.GetAttackerModel().GetNation(), 1));
				}

				m_troops[troopType] = FuzzedInt.CreateAndAdd (ref troopCountCoefficients, m_troops [troopType], 1);
				m_spentTroops [troopType]--;

				SetDirty ();
		}

		/// <summary>
		/// Returns the first model of the active type without changing any count, or null if no
		/// model has that type.
		/// </summary>
		public TroopModel PeekActiveTroop ()
		{
				foreach (TroopModel tmodel in m_troopModels)
				{
						if (tmodel.troopType == m_activeTroopType)
						{
								return tmodel;
						}
				}
				return null;
		}

		/// <summary>
		/// A non-NULL force takes the place of the active type. The first matching model loses a
		/// unit and is returned, the current count drops by one, and the spent count rises by one.
		/// </summary>
		public TroopModel RequestActiveTroop (TagEnum force = TagEnum.NULL)
		{
				TagEnum typeRequested = (force != TagEnum.NULL ? force : m_activeTroopType);
				TroopModel tModel = null;
				foreach (TroopModel t in m_troopModels) 
				{
						if (t.troopType == typeRequested)
						{
								t.numTroops--;
								tModel = t;
								break;
						}
				}
				m_troops[typeRequested] = FuzzedInt.CreateAndRemove (ref troopCountCoefficients, m_troops [typeRequested], 1);
				m_spentTroops [typeRequested]++;

				SetDirty ();

				return tModel;
		}

		/// <summary>
		/// Works like RequestActiveTroop but for a named mercenary, and it leaves m_spentTroops
		/// alone; SpendMercs adds mercenary spending separately.
		/// </summary>
		public TroopModel RequestMercenary (TagEnum merc)
		{
				TroopModel tModel = null;
				foreach (TroopModel t in m_troopModels)
				{
						if (t.troopType == merc)
						{
								t.numTroops--;
								tModel = t;
								break;
						}
				}
				m_troops [merc] = FuzzedInt.CreateAndRemove (ref troopCountCoefficients, m_troops [merc], 1);

				SetDirty ();

				return tModel;
		}

		/// <summary>
		/// Adds each mercenary model's current numTroops to its spent entry. Example: a model left
		/// at 2 adds 2 to that type's spent count, and calling the method twice adds it twice.
		/// </summary>
		public void SpendMercs ()
		{
				foreach (TroopModel t in GetMercenaries()) 
				{
						m_spentTroops [t.troopType] += t.numTroops;
				}
		}

		/// <summary>
		/// Returns the live dictionary, so writes by callers change the counts kept here.
		/// </summary>
		public Dictionary<TagEnum, int> GetSpentTroops ()
		{
				return m_spentTroops;
		}

		public int GetSpentTroop (TagEnum key)
		{
				if (m_spentTroops.ContainsKey (key)) 
				{
						return m_spentTroops [key];
				}
				return 0;
		}

		/// <summary>
		/// Adds the key if it is absent, otherwise overwrites the value.
		/// </summary>
		public void SetSpentTroop (TagEnum key, int amount)
		{
				m_spentTroops [key] = amount;
		}

		/// <summary>
		/// Sums every entry in m_spentTroops; types never requested add 0.
		/// </summary>
		public int GetNumberOfSpentTroops ()
		{
				Dictionary<TagEnum, int> spentTroops = GetSpentTroops ();
				int totalSpent = 0;
				foreach (var pair in spentTroops) 
				{
						totalSpent += pair.Value;
				}

				return totalSpent;
		}

		/// <summary>
		/// Returns the live list, holding the same TroopModel objects that RequestActiveTroop
		/// changes.
		/// </summary>
		public IEnumerable<TroopModel> GetTroops ()
		{
				return m_troopModels;
		}
		
		/// <summary>
		/// Lists the general types found in config at the last Init, whether or not any of them are
		/// present.
		/// </summary>
		public IEnumerable<TagEnum> GetGenerals ()
		{
				return m_generals;
		}

		/// <summary>
		/// Filters by config type on each call and returns a new list. The list holds the same
		/// model objects, so changes to them show in m_troopModels.
		/// </summary>
		public List<TroopModel> GetMercenaries ()
		{
				List<TroopModel> ret = new List<TroopModel> ();
				foreach (TroopModel m in m_troopModels) 
				{
						if (TroopConfig.GetType (m.troopType) == TagEnum.mercenary)
						{
								ret.Add (m);
						}
				}
				return ret;
		}

		/// <summary>
		/// TROOPS selects ground troop camps, and any other stat selects air troop camps. The
		/// result is camp population, not unit count, summed over all matching camps.
		/// </summary>
		public int GetTotalTroopPopulation (TagEnum capStat)
		{
				TagEnum campType = (capStat == TagEnum.TROOPS ? TagEnum.troop_camp : TagEnum.air_troop_camp);

				int troopCount = 0;
				foreach (EntityController camp in Main.GetInstance().tagQuery.Get(campType))
				{
					troopCount += camp.GetTroopPopulation ();
				}

				return troopCount;
		}
		
		/// <summary>
		/// Re-gathers, then for every troop type adds its mercenary cost at its upgrade level times
		/// its current count. It then adds the queued mercenaries from every mercenary camp.
		/// Example: a type with cost 2 and count 3 adds 6.
		/// </summary>
		public int GetTotalMercenaryPopulation ()
		{
				using (new ScopeProfiler ("GetTotalMercenaryPopulation", ProfileCategory.General, true)) 
				{
						GatherTroops ();

						int troopCount = 0;
						foreach (TagEnum type in m_troops.Keys._foreach()) 
						{
								troopCount += TroopConfig.GetMercenaryCost (type, TroopConfig.GetUpgradeLevel (type)) * m_troops[type].Get(ref troopCountCoefficients);
						}

						ReadOnlyCollection<EntityController> mercCamps = Main.GetInstance ().tagQuery.Get (TagEnum.mercenary_camp);
						foreach (EntityController merc in mercCamps._foreach())
						{
								troopCount += merc.GetQueuedMercenaryCount ();
						}

						return troopCount;
				}
		}

		/// <summary>
		/// Re-gathers, then returns a new dictionary holding only mercenary types whose current
		/// count is above zero.
		/// </summary>
		public Dictionary<TagEnum, int> GetActiveMercenaries ()
		{
				using (new ScopeProfiler ("GetActiveMercenaries", ProfileCategory.General, true)) 
				{
						GatherTroops ();

						Dictionary<TagEnum, int> mercsForBattle = new Dictionary<TagEnum, int> (TagEnumComparer.Instance);
						foreach (TagEnum type in m_troops.Keys) 
						{
								if (TroopConfig.GetType (type) == TagEnum.mercenary && m_troops[type].Get(ref troopCountCoefficients) > 0) 
								{
										mercsForBattle [type] = m_troops [type].Get(ref troopCountCoefficients);
								}
						}
						return mercsForBattle;
				}
		}
		
		/// <summary>
		/// Uses GetTroopCapacity, which logs a warning when capacity is at or below zero; the
		/// NoWarning variant makes the same comparison silently.
		/// </summary>
		public bool IsAtTroopCapacity (TagEnum capStat)
		{
				return GetTotalTroopPopulation (capStat) >= GetTroopCapacity (capStat);
		}

		public bool IsAtTroopCapacityNoWarning (TagEnum capStat)
		{
				return GetTotalTroopPopulation (capStat) >= GetTroopCapacityNoWarning (capStat);
		}

		/// <summary>
		/// True when population plus the bucket fits within capacity, or when the bucket's type is
		/// a general, which fits regardless of population.
		/// </summary>
		public bool HasRoomFor (TroopBucket troopBucket, TagEnum capStat)
		{
				return GetTroopCapacity (capStat) >= GetTotalTroopPopulation (capStat) + troopBucket.Population || TroopConfig.GetType(troopBucket.Type) == TagEnum.general;
		}

		/// <summary>
		/// Adds the bonus percent to ground capacity only, truncating to int. Example: a max of 200
		/// with bonus 25 gives (int)(200 * 1.25) = 250, while for AIR_TROOPS it stays 200. A bonus
		/// of 0 or less leaves capacity unchanged.
		/// </summary>
		public int GetTroopCapacityNoWarning (TagEnum capStat)
		{
				int capacity = Main.GetInstance ().pm.GetTotalMaxStat(capStat);
				
				int bonusTroopPercent = Main.GetInstance().pm.GetTotalStat(TagEnum.BONUS_TROOP_PERCENT);
				if(bonusTroopPercent > 0 && capStat != TagEnum.AIR_TROOPS)
				{
						capacity = (int)(capacity * ((100f + bonusTroopPercent)/100f));
				}

				return capacity;
		}

		public int GetTroopCapacity (TagEnum capStat)
		{
				var capacity = GetTroopCapacityNoWarning (capStat);

				if (capacity <= 0) 
				{
						DBG.Log ("TROOP CAPACITY IS " + capacity, DBG.LogSeverity.WARN);
				}

				return capacity;
		}

		/// <summary>
		/// Re-gathers first, then lists types with a current count above zero whose config type is
		/// general. At home this includes any general granted by GatherTroops.
		/// </summary>
		public List<TagEnum> GetActiveGenerals ()
		{
				List<TagEnum> ret = new List<TagEnum> ();
				GatherTroops ();
				List<TagEnum> tKeys = new List<TagEnum> (m_troops.Keys);
				foreach (TagEnum g in tKeys) 
				{
						if (m_troops[g].Get(ref troopCountCoefficients) > 0 && TroopConfig.GetType (g) == TagEnum.general) 
						{
							ret.Add (g);
						}
				}
				return ret;
		}

		/// <summary>
		/// Adds one summon spell to the attacker when coalitions apply, at least one offensive
		/// coalition army is active, and the attacker holds none. Repeated calls therefore leave at
		/// most one spell from this method.
		/// </summary>
		public static void GiveOutWorldWarOffensiveCoalitionArmySpells()
		{
			if(Main.GetInstance().ShouldApplyCoalitions())
			{
				PlayerModel pm = Main.GetInstance().battleMgr.GetAttackerModel();

				TagEnum summonSpell = GlobalVars.COALITION_SUMMON_ARMY_SPELL;

				List<TagEnum> battleActiveCoalitions = GetBattleActiveOffensiveCoalitionArmies();

				if(battleActiveCoalitions.Count > 0 && pm.GetSpellCount(summonSpell) < 1)
				{
					pm.AddToSpellInventory(summonSpell);
				}
			}
		}
		
		public static void CleanupWorldWarOffensiveCoalitionArmySpells(PlayerModel pm)
		{
			// The loop condition reads pm's spell count and the removal acts on pm.
			// It only ends once that count drops.
			while( pm.GetSpellCount(GlobalVars.COALITION_SUMMON_ARMY_SPELL) > 0 )
			{
				pm.RemoveSpell(GlobalVars.COALITION_SUMMON_ARMY_SPELL);
			}
		}
		
		/// <summary>
		/// True when the attacker has a positive total stat for any key in
		/// coalitionsWithOffensiveTroopArmies.
		/// </summary>
		public static bool HasOffensiveCoalitionTroopArmy()
		{
			foreach(TagEnum key in GlobalVars.coalitionsWithOffensiveTroopArmies)
			{
				if(Main.GetInstance().battleMgr.GetAttackerModel().GetTotalStat(key) > 0)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// When the coalition key is active, appends one entry to each of the four lists, which
		/// stay parallel by index. In replay the levels come from the attacker's cm, otherwise from
		/// the attacker's world war dot. Only the first troop config for the coalition's level is
		/// used, with nation DEFAULT. Nothing is added when coalitions do not apply, the dot or key
		/// is missing, or the level has no troops.
		/// </summary>
		public static void AppendOffensiveCoalitionTroopInfoInWarCombat(TagEnum coalitionKey, ref List<TagEnum> troops, ref List<FuzzedInt> amount, ref List<FuzzedInt> levels, ref List<TagEnum> nations)
		{
				if (Main.GetInstance().ShouldApplyCoalitions())
				{
					PlayerModel pm = Main.GetInstance().battleMgr.GetAttackerModel();
					Dictionary<TagEnum, int> coalitionDic = null;
					if (Main.GetInstance().IsInReplay())
					{
							coalitionDic = pm.cm.GetOffensiveCoalitionTypeAndLevels();
					}
					else
					{
						WorldWarDotData dot = Main.GetInstance().worldWarMgr.GetDot(pm.id.id);
						if (dot != null)
						{
							coalitionDic = dot.GetOffensiveCoalitionsAndLevels();
						}
					}

					if (coalitionDic != null && coalitionDic.ContainsKey(coalitionKey))
					{
						CoalitionHelperConfig coalitionConfig = EntityConfig.Get(coalitionKey).coalitionHelperConfig;
						int coalitionLevel = coalitionDic[coalitionKey];

						List<CoalitionTroopConfig> coalitionTroops =  coalitionConfig.GetCoalitionTroops(coalitionLevel);

						if (coalitionTroops.Count > 0)
						{
							CoalitionTroopConfig coalitionTroopConfig = coalitionTroops[0];

							troops.Add(coalitionTroopConfig.type);
							amount.Add(coalitionTroopConfig.GetFuzzedAmount());
							levels.Add(coalitionTroopConfig.GetFuzzedLevel());
							nations.Add(TagEnum.DEFAULT);
						}
					}
				}
		}
		

		/// <summary>
		/// Returns a new list of coalition keys only, taken from the same replay or world war
		/// source as AppendOffensiveCoalitionTroopInfoInWarCombat. The list is empty when
		/// coalitions do not apply or no dot is found.
		/// </summary>
		public static List<TagEnum> GetBattleActiveOffensiveCoalitionArmies()
		{
			List<TagEnum> coalitionArmies = new List<TagEnum>();
			if (Main.GetInstance().ShouldApplyCoalitions())
			{
				if( Main.GetInstance().IsInReplay() )
				{
					foreach(KeyValuePair<TagEnum, int> pair in Main.GetInstance().battleMgr.GetAttackerModel().cm.GetOffensiveCoalitionTypeAndLevels())
					{
						coalitionArmies.Add(pair.Key);
					}
				}
				else
				{
					WorldWarDotData dot = Main.GetInstance().worldWarMgr.GetDot (Main.GetInstance().battleMgr.GetAttackerModel().id.id);
					if (dot != null)
					{
						foreach (var pair in dot.GetOffensiveCoalitionsAndLevels()) 
						{
							coalitionArmies.Add(pair.Key);
						}
					}
				}
			}
			return coalitionArmies;
		}

		/// <summary>
		/// Static and shared: every FuzzedInt count in TroopMgr is created and read with this one
		/// set, so a value written with it must also be read with it.
		/// </summary>
		public static FuzzingCoefficients troopCountCoefficients = new FuzzingCoefficients()
		{
				random = 123456789,
				xor1 = 2758231884,
				xor2 = 963774960,
		};


		/// <summary>
		/// Set by SetDirty on each request or return, and cleared at the end of a completed
		/// GatherTroops.
		/// </summary>
		public bool isDirty = false;
		/// <summary>
		/// Type used by RequestActiveTroop and PeekActiveTroop when no type is forced; Init does
		/// not reset it.
		/// </summary>
		private TagEnum m_activeTroopType;

		/// <summary>
		/// Units taken per type during battle; each gather resets every type to 0.
		/// </summary>
		private Dictionary<TagEnum, int> m_spentTroops;
		private List<TroopModel> m_troopModels;
		/// <summary>
		/// Current units per type, lowered and raised as units are requested and returned.
		/// </summary>
		private Dictionary<TagEnum, FuzzedInt> m_troops;

		/// <summary>
		/// Units per type at the last gather; requests leave these unchanged.
		/// </summary>
		private Dictionary<TagEnum, FuzzedInt> m_broughtTroops;
		private List<TagEnum> m_generals;

		private const int FAKE_RANDOM = 123456789;
		private const uint COUNT_XOR1 = 2758231884u;
		private const uint COUNT_XOR2 = 963774960u;
		
		private static Dictionary<TagEnum, Dictionary<int, List<EntityController>>> m_preloadedTroops = new Dictionary<TagEnum, Dictionary<int, List<EntityController>>>(TagEnumComparer.Instance);

}

/// <summary>
/// One entry per troop type in an army. level, numTroops, numOffset and targetUniqueId are held as
/// FuzzedInt and are read or written only through amountCoefficients in their properties.
/// </summary>
public class TroopModel
{
		/// <summary>
		/// Overloads all forward to the full constructor, with no summoner and not a minion by
		/// default.
		/// </summary>
		// One troop (a summoned or self-cast troop).
		public TroopModel (TagEnum type, int level, TagEnum nation) : this(type, level, nation, 1)
		{
		}

		public TroopModel (TagEnum type, int level, TagEnum nation, int numTroops, int numOffset = 0, int targetUniqueId = -1) : this(type, level, nation, numTroops, Core.Enums.TagEnum.NULL, false, numOffset, targetUniqueId)
		{
		}

		/// <summary>
		/// The only overload that passes masterBattleId on; the others leave it at -1.
		/// </summary>
		public TroopModel (TagEnum type, int level, TagEnum nation, int numTroops, bool isMinionInReplay, int numOffset = 0, int targetUniqueId = -1, int masterBattleId = -1) : this(type, level, nation, numTroops, Core.Enums.TagEnum.NULL, isMinionInReplay, numOffset, targetUniqueId, masterBattleId)
		{
		}

		public TroopModel (TagEnum type, int level, TagEnum nation, int numTroops, TagEnum summoningEntity, int numOffset = 0, int targetUniqueId = -1) : this(type, level, nation, numTroops, summoningEntity, false, numOffset, targetUniqueId)
		{
		}

		private TroopSource source;

		private const int FAKE_RANDOM = 123456789;
		private const uint DELTA_XOR1 = 786093794u;
		private const uint DELTA_XOR2 = 704255166u;

		public TagEnum nation = TagEnum.DEFAULT;

		/// <summary>
		/// Full constructor; source always starts as UNKNOWN here and changes only through
		/// SetTroopSource.
		/// </summary>
		public TroopModel (TagEnum type, int level, TagEnum nation, int numTroops, TagEnum summoningEntity, bool isMinionInReplay, int numOffset = 0, int targetUniqueId = -1, int masterBattleId = -1)
		{
				this.troopType = type;
				this.level = level;
				this.nation = nation;
				this.numTroops = numTroops;
				this.summoningEntity = summoningEntity;
				this.isMinionInReplay = isMinionInReplay;
				this.numOffset = numOffset;
				this.targetUniqueId = targetUniqueId;
				this.masterBattleId = masterBattleId;
				source = TroopSource.UNKNOWN;
		}

		/// <summary>
		/// Counts, level and numOffset start at 0 from the field initializers, and nation starts at
		/// DEFAULT. source keeps the enum default, DONATED, because this constructor does not set
		/// it.
		/// </summary>
		public TroopModel (){
			summoningEntity = TagEnum.NULL;
			isMinionInReplay = false;
			targetUniqueId = -1;
			masterBattleId = -1;
		}

		/// <summary>
		/// amountCoefficients is static, so it is initialised before any instance field initializer
		/// runs, even though it is declared further down.
		/// </summary>
		private FuzzedInt fuzzedLevel = FuzzedInt.Create(ref amountCoefficients, 0);
		public int level
		{
			get { return fuzzedLevel.Get(ref amountCoefficients); }
			set { fuzzedLevel = FuzzedInt.Create(ref amountCoefficients, value); }
		}

		public TagEnum troopType;

		private FuzzedInt fuzzedNumTroops = FuzzedInt.Create(ref amountCoefficients, 0);
		public int numTroops
		{
			get { return fuzzedNumTroops.Get(ref amountCoefficients); }
			set { fuzzedNumTroops = FuzzedInt.Create(ref amountCoefficients, value); }
		}

		private FuzzedInt fuzzedNumOffset = FuzzedInt.Create(ref amountCoefficients, 0);
		public int numOffset
		{
			get { return fuzzedNumOffset.Get(ref amountCoefficients); }
			set { fuzzedNumOffset = FuzzedInt.Create(ref amountCoefficients, value); }
		}

		private FuzzedInt fuzzedTargetUniqueId = FuzzedInt.Create(ref amountCoefficients, 0);
		// Used to match up specified uniqueIds for troops during replays
		public int targetUniqueId
		{
			get { return fuzzedTargetUniqueId.Get(ref amountCoefficients); }
			set { fuzzedTargetUniqueId = FuzzedInt.Create(ref amountCoefficients, value); }
		}

		public TagEnum summoningEntity;
		public bool isMinionInReplay;
		public int donorId;

		public int masterBattleId;//master's battle ID


		public void SetTroopSource(TroopSource s) {
				source = s;
		}

		/// <summary>
		/// Writes every value as a string. numOffset goes under the key numDiff, which LoadObject
		/// reads back, and masterBattleId is written only when it is not -1.
		/// </summary>
		public Dictionary<string, object> GetSaveObject ()
		{
				Dictionary<string, object> tObj = new Dictionary<string, object> ();
				tObj ["nation"] = Tag.GetStringFromTag (nation);
				tObj ["level"] = level.ToString ();
				tObj ["troopType"] = Tag.GetStringFromTag(troopType);
				tObj ["numTroops"] = numTroops.ToString ();
				tObj ["numDiff"] = numOffset.ToString ();
				tObj ["targetUniqueId"] = targetUniqueId.ToString ();
				tObj ["summoningEntity"] = Tag.GetStringFromTag (summoningEntity);
				tObj ["isMinionInReplay"] = isMinionInReplay.ToString();
				if (masterBattleId != -1) {
						tObj ["masterBattleId"] = masterBattleId.ToString();
				}
				tObj ["troopSource"] = source.ToString();
				return tObj;
		}

		/// <summary>
		/// nation, level, troopType and numTroops must be present, or the indexer throws
		/// KeyNotFoundException. Every other key is optional and leaves the current value when
		/// missing. Convert parses the strings GetSaveObject writes, such as True for
		/// isMinionInReplay.
		/// </summary>
		public void LoadObject (Dictionary<string, object> data)
		{
				nation = Tag.GetTagFromString (data ["nation"] as string);
				level = Convert.ToInt32 (data ["level"]);
				troopType = Tag.GetTagFromString (data ["troopType"] as string);
				numTroops = Convert.ToInt32 (data ["numTroops"]);
				if (data.ContainsKey("donorId"))
					donorId = Convert.ToInt32 (data ["donorId"]);
				if (data.ContainsKey("targetUniqueId")) {
					targetUniqueId = Convert.ToInt32 (data ["targetUniqueId"]);
				}
				if (data.ContainsKey("numDiff")) {
					numOffset = Convert.ToInt32 (data ["numDiff"]);
				}
				if (data.ContainsKey("summoningEntity")) {
						summoningEntity = Tag.GetTagFromString (data ["summoningEntity"] as string);
				}
				if ( data.ContainsKey("isMinionInReplay"))
				{
						isMinionInReplay = System.Convert.ToBoolean(data ["isMinionInReplay"]);
				}
				if ( data.ContainsKey("masterBattleId"))
				{
					masterBattleId = System.Convert.ToInt32(data ["masterBattleId"]);
				}
		}

		/// <summary>
		/// A separate static set from TroopMgr.troopCountCoefficients; every FuzzedInt inside
		/// TroopModel uses this one.
		/// </summary>
		public static FuzzingCoefficients amountCoefficients = new FuzzingCoefficients()
		{
			random = 123456789,
			xor1 = 786093794,
			xor2 = 704255166,
		};

		/// <summary>
		/// Stored only through SetTroopSource and written by name in GetSaveObject.
		/// </summary>
		public enum TroopSource 
		{
				DONATED, 
				TROOP_TACTIC,
				[System.ComponentModel.Description("Trained includes barracks, air units, mercenary, etc")]
				TRAINED,
				[System.ComponentModel.Description("Default assignment, in case the source is different than above 3")]
				UNKNOWN
		}
}

/// <summary>
/// Pairs a model with a spawn position and an optional summoner and master.
/// </summary>
public class TroopRequest
{
		public TroopModel model;
		public Vector3 position;
		public bool isDonated;
		public TagEnum summoningEntity;
		public EntityController master;

		/// <summary>
		/// Also writes summoningEntity onto the model itself, so model must not be null. The
		/// caller's TroopModel object is changed, not a copy.
		/// </summary>
		public TroopRequest(TroopModel model, Vector3 position, bool isDonated = false, TagEnum summoningEntity = TagEnum.NULL, EntityController master = null) {
			this.model = model;
			this.position = position;
			this.isDonated = isDonated;
			this.summoningEntity = summoningEntity;
			this.model.summoningEntity = summoningEntity; 
			this.master = master;
		}
		/// <summary>
		/// Leaves model null and position at Vector3's zero default.
		/// </summary>
		public TroopRequest(){
			isDonated = false;
			summoningEntity = TagEnum.NULL;
			master = null;
		}
}

/// <summary>
/// Plain record of one donation against a troop request; the constructor sets nothing, so numbers
/// start at 0 and references at null.
/// </summary>
public class TroopRequestFulfillmentModel
{
	public TroopModel troopModel;
	public string troopRequestId;
	public int requesterId;
	public double requesterTime;
	public int donaterId;
	public double time;
	public string donaterName;
	public double processed;
	public TroopRequestFulfillmentModel()
	{
	}
}
