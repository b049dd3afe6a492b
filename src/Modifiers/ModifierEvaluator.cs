/*
 * Decides which modifier nodes apply in a given player, map and entity context, and sums their
 * amounts into a percent total and a flat total. Evaluate filters each non-meta node through
 * ownership, the current situation and its conditions, and sorts the survivors by math type into
 * two lists. GetPEMDASResult then folds each list, adding in the meta nodes that modify each node.
 * The lists and the PEMDAS helper are shared scratch objects taken from the modifiers manager
 * cache and cleared on each use, so one evaluation must finish before another starts.
 * FindNonContributors and CheckNonContributing reuse the same checks to find modifiers that would
 * apply but are not owned.
 */
using System.Collections.Generic;

namespace Modifiers {

	//---------------------------------------------------------------------------
	//---------------------------------------------------------------------------
	public class ModifierEvaluator {

		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		public ModifierEvaluator() {

		}

		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		public void Evaluate(ref ModifierResults results,     ModifierDataNode[] nodes,
							 IModifierContextPlayer contextPlayer, IModifierContextMap contextMap, 
							 IModifierContextEntity contextEntityUs, IModifierContextEntity contextEntityThem, 
							 ModifierForceFlags forceFlags) {
			// Any exception is caught and logged, so a failed evaluation leaves results as far as
			// it got rather than throwing to the caller.
			try {
				using(new ScopeProfiler("Modifier_Evaluate")) {
					// The scratch lists come from Main.gameConfig's manager cache, not from a
					// field here, so that manager's cache must be set up before evaluating.
					List<ModifierDataNode> contributingPercent	= Main.gameConfig.modifiersManager.Cache.ContributingListPercent;
					List<ModifierDataNode> contributingFlat		= Main.gameConfig.modifiersManager.Cache.ContributingListFlat;
					contributingPercent.Clear();
					contributingFlat.Clear();

					// A node is dropped at the first failing step; only nodes that pass ownership,
					// situation and every condition reach the math-type split.
					for(int i = 0; i < nodes.Length; ++i) {
						ModifierDataNode node = nodes[i];
						if(node.Item.Category == EModCategory.meta) {
							// these nodes are checked in with their respective modifiers 
							continue;
						}

						if(!this.CheckIfOwnsModifier(node.Item, contextPlayer, contextMap)) {
							continue;
						}

						if(!this.CheckIfCurrentSituationValid(node.Item, contextMap, contextEntityUs, forceFlags)) {
							continue;
						}

						if(CheckConditions(node, contextPlayer, contextMap, contextEntityUs, contextEntityThem)) {
							// percent_add and percent_multiply nodes share one list and one total,
							// and flat nodes get their own; any other math type is logged and left
							// out.
							if(node.Item.LinkedMathType == EModMathType.flat) {
								contributingFlat.Add(node);
							}
							else if(node.Item.LinkedMathType == EModMathType.percent_add || node.Item.LinkedMathType == EModMathType.percent_multiply){
								contributingPercent.Add(node);
							}
							else {
								DBG.Log("Modifier Missing MathType: " + node.Item.ToString(), DBG.LogSeverity.ERROR);
							}
						}
					}

					// Both totals append to results.contributing without clearing it, so callers
					// must clear the results beforehand; the two result fields are overwritten.
					results.resultPercent = GetPEMDASResult(contributingPercent, results.contributing, contextPlayer, contextMap, contextEntityUs, contextEntityThem);
					results.resultFlat = GetPEMDASResult(contributingFlat, results.contributing, contextPlayer, contextMap, contextEntityUs, contextEntityThem);
				}
			} catch(System.Exception e) {
				DBG.Log("Modifier Manager Evaluation Error: " + e.Message, DBG.LogSeverity.ERROR);
			}
		}

		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		private float GetPEMDASResult(List<ModifierDataNode> modifiers, 
									  List<ModifierDataNode> contributing,
							 		  IModifierContextPlayer contextPlayer, 
							 		  IModifierContextMap contextMap,
							 		  IModifierContextEntity contextEntityUs, 
							 		  IModifierContextEntity contextEntityThem) 
		{

			// Each node adds floor(base × metaPercent) + metaFlat to a running sum. For example,
			// base 50 with one passing percent_add meta of 20 and no multiply meta gives a
			// multiplier of max(1,0)=1, a metaPercent of 1 + 1×20/100 = 1.2, and floor(60) + 0 =
			// 60.
			using(new ScopeProfiler("Modifier_GetPEMDASResult")) {

				ModifierPEMDASHelper helper = Main.gameConfig.modifiersManager.Cache.PemdasHelper;
				// The shared helper carries its result across calls, so it must be cleared before
				// each list is folded.
				helper.Clear();

				foreach(ModifierDataNode node in Extensions._foreach(modifiers)) {

					// The per-node meta fields are reset here, including metaAmountFlat, so meta
					// bonuses apply only to the node they modify.
					helper.metaAmountFlat = 0.0f;
					helper.metaAmountPercentAdd = 0.0f;
					helper.metaAmountPercentMultiply = 0.0f;
					helper.metaAmountPercent = 0.0f;

					// Dynamic amounts are resolved from the player context and also written back
					// onto the item, so the item keeps the last value resolved.
					if(node.Item.HasDynamicAmount) {
						helper.baseAmount = ResolveDynamicAmount(node.Item, contextPlayer);
						node.Item.DynamicAmount = helper.baseAmount;
					}
					else {
						helper.baseAmount = node.Item.LinkedAmount;
					}
					// Every node in the list is recorded as contributing, even when its final
					// amount is zero.
					contributing.Add(node);

					foreach(ModifierDataNode modifyingNode in Extensions._foreach(node.NodesThatModifyMe))
					{
						// A meta node whose conditions fail, or whose amount is zero, adds nothing
						// and is not recorded.
						float metaAmount = 0.0f; 
						if(CheckConditions(modifyingNode, contextPlayer, contextMap, contextEntityUs, contextEntityThem)) {
							metaAmount = modifyingNode.Item.LinkedAmount;
						}

						if(metaAmount != 0.0f) {
							// Meta amounts of the same math type add up; a meta node with any
							// other math type is recorded but changes no bucket.
							switch(modifyingNode.Item.LinkedMathType) {
								case EModMathType.flat: 			helper.metaAmountFlat += metaAmount; break;
								case EModMathType.percent_add: 		helper.metaAmountPercentAdd += metaAmount; break;
								case EModMathType.percent_multiply: helper.metaAmountPercentMultiply += metaAmount; break;
							}
							contributing.Add(modifyingNode);
						}
					}

					// With no percent_multiply meta the multiplier becomes 1, so percent_add
					// applies as is; a multiply of 2 with an add of 20 gives 1 + 2×20/100 = 1.4.
					helper.metaAmountPercentMultiply = UnityEngine.Mathf.Max(1.0f, helper.metaAmountPercentMultiply);
					helper.metaAmountPercent = 1.0f + (helper.metaAmountPercentMultiply * helper.metaAmountPercentAdd / 100.0f);
					// Because of this floor at 1, a net negative percent meta, such as an add of
					// -30 giving 0.7, leaves the base amount unchanged.
					helper.metaAmountPercent = UnityEngine.Mathf.Max(1.0f, helper.metaAmountPercent);

					// Flooring happens per node before the flat meta is added, so a base of 7 at
					// 1.5 gives 10, not 10.5.
					helper.result += UnityEngine.Mathf.Floor(helper.baseAmount * helper.metaAmountPercent) + helper.metaAmountFlat;
				}

				return helper.result;
			}
		}

		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		private float ResolveDynamicAmount(ModifierDataItem item, IModifierContextPlayer contextPlayer) {
			// Only the toll and road health buff tags have a dynamic amount; any other tag
			// resolves to 0, which then becomes the node's base amount.
			float result = 0.0f;

			switch(item.BuffTag) {
				case TagEnum.TOWN_HALL_TOLL_BONUS: 
				case TagEnum.ROAD_HEALTH_BONUS: 
				result = contextPlayer.GetAmount(item.BuffTag);
				result = contextPlayer.GetAmount(item.BuffTag);
					break;
			}

			return result;
		}

	 	//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		public static float ResolveDynamicAmount(ModifierDataItem item, PlayerModel pm) {
			// Static counterpart that reads the same two tags from a PlayerModel's total stat and
			// needs no evaluator or context; other tags give 0.
			float result = 0.0f;

			switch(item.BuffTag) {
				case TagEnum.TOWN_HALL_TOLL_BONUS: 
				case TagEnum.ROAD_HEALTH_BONUS: 
				result = pm.GetTotalStat(item.BuffTag);
				result = pm.GetTotalStat(item.BuffTag);
					break;
			}

			return result;
		}

		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		private bool CheckConditions(ModifierDataNode node,
									 IModifierContextPlayer contextPlayer, 
							 		 IModifierContextMap contextMap, 
							 		 IModifierContextEntity contextEntityUs,
							 		 IModifierContextEntity contextEntityThem) {

			using(new ScopeProfiler("Modifier_CheckConditions")) {
				// Conditions are ANDed: the first one that resolves false stops the loop, and a
				// node with no conditions always passes.
				for(int i = 0; i < node.Item.Conditions.Length; ++i) {
					ModifierCondition condition = node.Item.Conditions[i];
					if(!ResolveCondition(condition, node.Item, contextPlayer, contextMap, contextEntityUs, contextEntityThem)) {
						return false;
					}
				}

				return true;
			}
		}

		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		private bool ResolveCondition(ModifierCondition condition,
									  ModifierDataItem item,
									  IModifierContextPlayer contextPlayer, 
							 		  IModifierContextMap contextMap, 
							 		  IModifierContextEntity contextEntityUs,
							 		  IModifierContextEntity contextEntityThem) {

			// Each case compares a context query to condition.Goal, so a Goal of false inverts the
			// test; a conditional type with no case here passes.
			bool result = true;

			switch(condition.ConditionalType) {
				case EModConditionalType.tagcheckplayerstate: {
					// Every tag must match Goal; an empty tag list passes.
					for(int i = 0; i < condition.Tags.Length; ++i) {
						if(contextPlayer.HasTag(condition.Tags[i]) != condition.Goal) {
							return false; 
						}
					}
					break;
				}

				case EModConditionalType.techcheck: {
					for(int i = 0; i < condition.Tags.Length; ++i) {
						if(contextPlayer.IsTechType(condition.Tags[i]) != condition.Goal) {
							return false;
						}
					}
					break;
				}

				case EModConditionalType.ismasterycosttype: {
					for(int i = 0; i < condition.Tags.Length; ++i) {
						if(contextPlayer.IsMasteryResourceType(condition.Tags[i]) != condition.Goal) {
							return false; 
						}
					}
					break;
				}

				case EModConditionalType.tagcheckus: 
				case EModConditionalType.spellcheck: {
					// In AND mode every tag must match Goal; in OR mode one match is enough and an
					// empty list fails; any other logic value passes.
					if(condition.Logic == EConditionalLogicType.and) {
						for(int i = 0; i < condition.Tags.Length; ++i) {
							if(contextEntityUs.HasTag(condition.Tags[i]) != condition.Goal) {
								return false;
							}
						}
					} else if (condition.Logic == EConditionalLogicType.or) {
						bool bOR = false;
						for(int i = 0; i < condition.Tags.Length; ++i) {
							if(contextEntityUs.HasTag(condition.Tags[i]) == condition.Goal) {
								bOR |= true;
							}
						}
						return bOR;
					}
					break;
				}

				case EModConditionalType.tagcheckthem: {
					for(int i = 0; i < condition.Tags.Length; ++i) {
						// Here the logic is checked per tag; in OR mode an empty list, or one with
						// no match, fails after the loop, as the us-tag check does.
						if(condition.Logic == EConditionalLogicType.and) {
							if(contextEntityThem.HasTag(condition.Tags[i]) != condition.Goal) {
								return false;
							}
						} else if (condition.Logic == EConditionalLogicType.or) {
							if(contextEntityThem.HasTag(condition.Tags[i]) == condition.Goal) {
								return true;
							}					
						}
					}
					if(condition.Logic == EConditionalLogicType.or) {
						return false;
					}
					break;
				}

				case EModConditionalType.isairunitus: {
					if(contextEntityUs.IsAirUnit() != condition.Goal) {
						return false;
					}
					break;
				}

				case EModConditionalType.isdecoyus: {
					if(contextEntityUs.IsDecoy() != condition.Goal) {
						return false;
					}
					break;
				}

				case EModConditionalType.issupplywagon: {
					if(contextEntityUs.IsSupplyWagon() != condition.Goal) {
						return false;
					}
					break;
				}

				case EModConditionalType.rangecheck: {
					// LiveRange is passed with each tag, and each tag's range test must equal
					// Goal.
					for(int i = 0; i < condition.Tags.Length; ++i) {
						if(contextEntityUs.RangeCheck(condition.LiveRange, condition.Tags[i]) != condition.Goal) {
							return false;
						}
					}
					break;
				}

				case EModConditionalType.isconnectedtotownhall: {
					// With a live entity, the entity answers; otherwise the map is asked about the
					// entity whose tag is parsed from the item's name.
					if(contextEntityUs.HasLiveEntity()) {
						if(contextEntityUs.IsConnectedToTownHall() != condition.Goal) {
							return false;
						}
					} else if (contextMap.IsConnectedToTownHall(Tag.GetTagFromString(item.Name)) != condition.Goal) {
						return false; 
					}
					break;
				}

				case EModConditionalType.isnation: {
					for(int i = 0; i < condition.Tags.Length; ++i) {
						if(contextEntityUs.IsNation(condition.Tags[i]) != condition.Goal) {
							return false; 
						}
					}
					break;
				}

				case EModConditionalType.checkresourcekey: {
					for(int i = 0; i < condition.Tags.Length; ++i) {
						if(contextEntityUs.HasResourceKey(condition.Tags[i]) != condition.Goal) {
							return false; 
						}
					}
					break;
				}

				case EModConditionalType.isonmap: {
					// Unlike the other checks, this one does not consult Goal: every listed tag
					// must exist on the map.
					for(int i = 0; i < condition.Tags.Length; ++i) {
						if(!contextMap.ExistsOnMap(condition.Tags[i])) {
							return false;
						}
					}
					break;
				}

				case EModConditionalType.ispeacefulathome: {
					if(contextMap.IsPeacefulAtHome() != condition.Goal) {
						return false;
					}
					break;
				}

				case EModConditionalType.isworldwar: {
					if(contextMap.IsInWar() != condition.Goal) {
						return false;
					}
					break;
				}
			}

			return result;
		}

		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		public List<ModifierDataNode> FindNonContributors(ModifierDataNode[] nodes,
								  				 IModifierContextPlayer contextPlayer, 
							 	  				 IModifierContextMap contextMap, 
							 	  				 IModifierContextEntity contextEntityUs,
							 	  				 IModifierContextEntity contextEntityThem) {

			// Collects, in input order, the nodes that would apply in this context but that the
			// player does not own.
			List<ModifierDataNode> nonContributors = new List<ModifierDataNode>();
			for(int i = 0; i < nodes.Length; ++i) {
				ModifierDataNode node = nodes[i];
				if(node.Item.Category == EModCategory.meta) {
					// these nodes are checked in with their respective modifiers 
					continue;
				}

				if(this.CheckNonContributing(node, contextPlayer, contextMap, contextEntityUs, contextEntityThem)) {
					nonContributors.Add(node);
				}

				// Meta nodes are reached only through the non-meta node they modify, and each is
				// tested on its own whether or not its parent was added; a meta node that modifies
				// several listed nodes can be added more than once.
				foreach(ModifierDataNode metaNode in Extensions._foreach(node.NodesThatModifyMe)) {
					if(this.CheckNonContributing(metaNode, contextPlayer, contextMap, contextEntityUs, contextEntityThem)) {
						nonContributors.Add(metaNode);
					}
				}
			}

			return nonContributors;
		}

		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		public bool CheckNonContributing(ModifierDataNode node, 
							 	  		 IModifierContextPlayer contextPlayer, 
							 	  		 IModifierContextMap contextMap, 
							 	  		 IModifierContextEntity contextEntityUs,
							 	  		 IModifierContextEntity contextEntityThem) {

			// A node is non-contributing only when its conditions pass and it is not owned; if its
			// conditions fail it is ruled out, since it would not apply anyway.
			if(!this.CheckConditions(node, contextPlayer, contextMap, contextEntityUs, contextEntityThem)) {
				return false;
			}

			// University and coalition nodes are listed only when the player context's max-level
			// check for the node's ID or name and its AgeLevel passes.
			if(node.Item.System == EModifierSystem.university) {
				if(!contextPlayer.IsTheMasterySkillAtMaxLevel(node.Item.LinkedNumericID, node.Item.AgeLevel)) {
					return false;
				}
			}

			if(node.Item.System == EModifierSystem.coalition) {
				if(!contextPlayer.IsCoalitionAtMaxLevel(Tag.GetTagFromString(node.Item.Name), node.Item.AgeLevel)) {
					return false;
				}
			}

			if(this.CheckIfOwnsModifier(node.Item, contextPlayer, contextMap)) {
				return false;
			}

			return true;

		}

		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		private bool CheckIfOwnsModifier(ModifierDataItem modifier, IModifierContextPlayer ctxPlayer, IModifierContextMap ctxMap) 
		{
			// Ownership is decided per system; misc is always owned, and any system without a case
			// is never owned.
			switch(modifier.System) {
				case EModifierSystem.allianceperk: 
				{
					using(new ScopeProfiler("Modifier_CheckIfOwnsModifier_allianceperk")) {
						return ctxPlayer.HasAllianceLevel(modifier.LinkedNumericID);
					}
				}
				case EModifierSystem.blessings: 
				{
					using(new ScopeProfiler("Modifier_CheckIfOwnsModifier_blessings")) {
						// Blessings count as owned when the player carries the buff tag or when
						// the entity named by the item exists on the map.
						if(ctxPlayer.HasTag(modifier.BuffTag)) return true;
						if(ctxMap.ExistsOnMap(Tag.GetTagFromString(modifier.Name))) return true;
						return false;
					}
				}

				case EModifierSystem.coalition:
				{
					using(new ScopeProfiler("Modifier_CheckIfOwnsModifier_coalition")) {
						return ctxPlayer.HasCoalition(Tag.GetTagFromString(modifier.Name), modifier.AgeLevel);
					}
				}

				case EModifierSystem.wonder: 
				{
					using(new ScopeProfiler("Modifier_CheckIfOwnsModifier_wonder")) {
						return ctxPlayer.HasTag(modifier.Source.MiscTag);
					}
				}

				case EModifierSystem.library: 
				{
					using(new ScopeProfiler("Modifier_CheckIfOwnsModifier_library")) {
						return ctxPlayer.HasResearchedTech(modifier.Name);
					}
				}

				case EModifierSystem.university: 
				{
					using(new ScopeProfiler("Modifier_CheckIfOwnsModifier_university")) {
						// University ownership needs the skill to be researched and at exactly the
						// node's AgeLevel, so each level's node applies on its own and a lower
						// level stops applying once the skill advances.
						if(ctxPlayer.HasResearchedMasterySkill(modifier.LinkedNumericID) == false) return false;
						if(ctxPlayer.GetMasterySkillLevel(modifier.LinkedNumericID) != modifier.AgeLevel) return false;

						return true;
					}
				}

				case EModifierSystem.nation: {
					return ctxPlayer.HasNation(Tag.GetTagFromString(modifier.Name));
				}

				case EModifierSystem.misc: {
					return true;
				}

				default: return false;
			}
		}

		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		private bool CheckIfCurrentSituationValid(ModifierDataItem modifier, IModifierContextMap contextMap, IModifierContextEntity contextEntityUs, ModifierForceFlags forceFlags) {
			// Enabled force flags override map state, but only for coalitions; without them,
			// coalitions need the map to allow them and the home not to be peaceful.
			using(new ScopeProfiler("Modifier_CheckIfCurrentSituationValid")) {
				switch(modifier.System) {
					case EModifierSystem.coalition: {
						if(forceFlags.enabled) {
							return forceFlags.shouldApplyCoalitions;
						}
						return contextMap.ShouldApplyCoalitions() && (contextMap.IsPeacefulAtHome() == false);
					}
					case EModifierSystem.library: {
						// Library nodes are dropped for entities that ignore library techs; every
						// other system is always valid here.
						return contextEntityUs.IsIgnoringLibraryTechs() == false;
					}
						
					
					default: {
						return true;
					}
				}
			}
		}
	}
}
