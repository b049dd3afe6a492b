/*
 * Holds the result struct filled by evaluation and the reusable scratch state that evaluation
 * borrows: the percent and flat contributor lists, the PEMDAS helper and the force flags. It also
 * keeps a per-player cache of world war data, which answers coalition-level queries without
 * refetching.
 */
using System.Collections.Generic;

namespace Modifiers {

	//---------------------------------------------------------------------------
	// Modifier results
	//---------------------------------------------------------------------------
	public struct ModifierResults {
		public float resultPercent;
		public float resultFlat;
		public List<ModifierDataNode> contributing;

		/// <summary>
		/// ModifierResults is a struct, so Init must run before Clear or contributing is used; a
		/// default value has a null list.
		/// </summary>
		public void Init() {
			this.resultPercent = 0.0f;
			this.resultFlat = 0.0f;
			this.contributing = new List<ModifierDataNode>(ModifierDefaults.DEFAULT_CONTAINER_SIZE);
		}

		public void Clear() {
			this.resultPercent = 0.0f;
			this.resultFlat = 0.0f;
			this.contributing.Clear();
		}

		/// <summary>
		/// Percent is stored as points added to 100: flat 5, percent 20 and base 100 give 5 + 100 ×
		/// 1.2 = 125.
		/// </summary>
		public float ApplyToBaseValue(float baseValue) {
			return this.resultFlat + (baseValue * ((this.resultPercent + 100f) / 100f));
		}
	}

	//---------------------------------------------------------------------------
	// Modifier Cache
	//---------------------------------------------------------------------------
	public class ModifierManagerCache {
		//---------------------------------------------------------------------------
		// Variables
		//---------------------------------------------------------------------------
		Dictionary<int, WorldWarDotData> m_cachedActiveWarCoalitions;
		public ModifierResults Results;

		//---------------------------------------------------------------------------
		// Class
		//---------------------------------------------------------------------------
		public ModifierManagerCache() {
			// These lists and the helper are cleared and refilled by every evaluation, so their
			// contents are valid only until the next one.
			this.ContributingListPercent 	= new List<ModifierDataNode>(ModifierDefaults.DEFAULT_CONTAINER_SIZE);
			this.ContributingListFlat 		= new List<ModifierDataNode>(ModifierDefaults.DEFAULT_CONTAINER_SIZE);
			this.PemdasHelper 				= new ModifierPEMDASHelper();

			m_cachedActiveWarCoalitions = new Dictionary<int, WorldWarDotData>();

			ForceFlags = new ModifierForceFlags();
			Results = new ModifierResults();
			Results.Init();
		}

		//---------------------------------------------------------------------------
		// Member Methods
		//---------------------------------------------------------------------------
		public List<ModifierDataNode> ContributingListPercent {get;set;}
		public List<ModifierDataNode> ContributingListFlat {get;set;}
		public ModifierPEMDASHelper PemdasHelper {get;set;}
		public ModifierForceFlags ForceFlags {get;set;}

		public void ClearCache() {
			m_cachedActiveWarCoalitions.Clear();
		}

		/// <summary>
		/// Only successful lookups are stored. A player with no war data is fetched again on every
		/// call until data exists, while stored entries stay until ClearCache.
		/// </summary>
		private bool TryCacheWarCoalitions(int playerID) {
			if (!m_cachedActiveWarCoalitions.ContainsKey(playerID)) {
				var warData = Main.GetInstance().worldWarMgr.GetDot(playerID);
				if (warData != null) {
					m_cachedActiveWarCoalitions[playerID] = warData;
					return true;
				}
				return false;
			}
			return true;
		}

		public bool HasCachedCoalitionAtLevel(int playerID, TagEnum coalition, int level) {
			if (!TryCacheWarCoalitions(playerID)) {
				return false;
			}
			var currentActiveCoalitions = m_cachedActiveWarCoalitions[playerID].GetActiveCoalitionLevels();
			int currentLevel = 0;

			// The coalition must be active at exactly the given level; a higher or lower active
			// level returns false.
			if( currentActiveCoalitions.TryGetValue(coalition, out currentLevel)) {
				return currentLevel == level;
			} else {
				return false;
			}

		}

	}
}
