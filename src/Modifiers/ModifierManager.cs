/*
 * Front end for modifier evaluation. Initialize builds the modifier data from a list of items,
 * plus a fresh evaluator and cache. Each GetFinalBonus overload wraps its inputs in player, map
 * and entity context objects before handing the category's nodes to the evaluator. The overloads
 * differ only in which contexts they build: live entity controllers, an entity config ID, a tech
 * ID or a mastery skill ID. FindBySource and ToString defer to the data.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Modifiers {

	//---------------------------------------------------------------------------
	// Modifier manager
	//---------------------------------------------------------------------------
	public class ModifierManager {
		/// <summary>
		/// Built by Initialize and null until then, so any GetFinalBonus or FindBySource call made
		/// earlier fails.
		/// </summary>
		private ModifierData mData;
		private ModifierEvaluator mEvaluator;
		/// <summary>
		/// Evaluate reads the cache through Main.gameConfig.modifiersManager, so this field matters
		/// to evaluation when this manager is that instance.
		/// </summary>
		private ModifierManagerCache mCache;

		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		public ModifierManager() {
				
		}

		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		public ModifierManagerCache Cache
		{
			get {return mCache;}
			// Setting the cache swaps the shared scratch lists and PEMDAS helper used by later
			// evaluations; Initialize overwrites it with a new cache.
			set {mCache = value;}
		}


		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		public void Initialize(List<ModifierDataItem> dataItems) {
			// A new ModifierData is built on each call, so calling Initialize again discards the
			// previously loaded items.
			mData = new ModifierData();
			mData.InitData(dataItems);

			mEvaluator = new ModifierEvaluator();
			mCache = new ModifierManagerCache();
		}
		
		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		public ReadOnlyCollection<ModifierDataNode> GetAllContributors(EModCategory category, 
										IModifierContextEntity contextEntityUs,
								 		IModifierContextEntity contextEntityThem,
								 		IModifierContextPlayer contextPlayer, 
								 		IModifierContextMap contextMap) {

			ReadOnlyCollection<ModifierDataNode> result = null;


			return result;
		}
				
		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		public void GetFinalBonusLiveEC(ref ModifierResults results, EModCategory category, EntityController entityUs, EntityController entityThem, PlayerModel playerModel, ModifierForceFlags forceFlags) 
		{
			// Both entities go through the live-controller factory, and the map context always
			// wraps the Main instance.
			ModifierContextEntityLiveEC contextEntityUs 	= ModifierContextEntityLiveEC.Factory(entityUs);
			ModifierContextEntityLiveEC contextEntityThem 	= ModifierContextEntityLiveEC.Factory(entityThem);
			ModifierContextPlayerLive contextPlayer 		= ModifierContextPlayerLive.Factory(playerModel);
			ModifierContextMapLive contextMap 				= ModifierContextMapLive.Factory(Main.GetInstance());

			// Results are not cleared here; Evaluate overwrites the two totals and appends to
			// results.contributing.
			mEvaluator.Evaluate(ref results, mData.CategoryNodes[category], contextPlayer, contextMap, contextEntityUs, contextEntityThem, forceFlags);
		}

		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		public void GetFinalBonusLiveConfig(ref ModifierResults results, EModCategory category, TagEnum entityID, PlayerModel pm, ModifierForceFlags forceFlags) {

			ModifierContextEntityLiveConfig contextEntityUs = ModifierContextEntityLiveConfig.Factory(entityID, pm);
			// Only the us entity is real here; them is a config context for TagEnum.none with no
			// player model.
			ModifierContextEntityLiveConfig contextEntityThem = ModifierContextEntityLiveConfig.Factory(TagEnum.none, null);
			ModifierContextPlayerLive contextPlayer = ModifierContextPlayerLive.Factory(pm);
			ModifierContextMapLive contextMap = ModifierContextMapLive.Factory(Main.GetInstance());

			mEvaluator.Evaluate(ref results, mData.CategoryNodes[category], contextPlayer, contextMap, contextEntityUs, contextEntityThem, forceFlags);
		}

		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		public void GetFinalBonusLiveConfig(ref ModifierResults results, EModCategory category, string techID, PlayerModel pm, ModifierForceFlags forceFlags) {

			// Here neither entity is set; the tech ID goes into the player context instead, so
			// entity-based conditions see TagEnum.none contexts.
			ModifierContextEntityLiveConfig contextEntityUs 	= ModifierContextEntityLiveConfig.Factory(TagEnum.none, null);
			ModifierContextEntityLiveConfig contextEntityThem 	= ModifierContextEntityLiveConfig.Factory(TagEnum.none, null);
			ModifierContextPlayerLive contextPlayer 			= ModifierContextPlayerLive.Factory(pm, techID);
			ModifierContextMapLive contextMap 					= ModifierContextMapLive.Factory(Main.GetInstance());

			mEvaluator.Evaluate(ref results, mData.CategoryNodes[category], contextPlayer, contextMap, contextEntityUs, contextEntityThem, forceFlags);
		}

		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		public void GetFinalBonusLiveConfig(ref ModifierResults results, EModCategory category, int masterySkillID, PlayerModel pm, ModifierForceFlags forceFlags) {

			// As in the tech overload, the mastery skill ID is carried by the player context, and
			// both entity contexts are for TagEnum.none.
			ModifierContextEntityLiveConfig contextEntityUs = ModifierContextEntityLiveConfig.Factory(TagEnum.none, null);
			ModifierContextEntityLiveConfig contextEntityThem = ModifierContextEntityLiveConfig.Factory(TagEnum.none, null);
			ModifierContextPlayerLive contextPlayer = ModifierContextPlayerLive.Factory(pm, masterySkillID);
			ModifierContextMapLive contextMap = ModifierContextMapLive.Factory(Main.GetInstance());

			mEvaluator.Evaluate(ref results, mData.CategoryNodes[category], contextPlayer, contextMap, contextEntityUs, contextEntityThem, forceFlags);
		}

		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		public ModifierDataNode FindBySource(ModifierSource source) {
			// The lookup is delegated to the data built by Initialize.
			return mData.FindNode(source);
		}

		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		public override string ToString() {
			return mData.ToString();
		}
	}
}
