using System.Collections.Generic;

namespace Modifiers
{
    /// <summary>
    /// Data container class for client side resource modification
    /// </summary>
    public class ModifierData
    {
        /// <summary>
        /// Null until InitData runs, so CategoryNodes and FindNode must not be used before it.
        /// </summary>
        private Dictionary<EModCategory, ModifierDataNode[]> mCategoryNodes;

        public ModifierData()
        {
        }

        public Dictionary<EModCategory, ModifierDataNode[]> CategoryNodes {
            get {
                return mCategoryNodes;
            }
        }

        /// <summary>
        /// Call this method to populate the modifier data
        /// </summary>
        public void InitData(List<ModifierDataItem> dataItems)
        {
            // Connect and categorize items into mCategoryNodes
            mCategoryNodes = ConnectAndCategorizeItems(dataItems);
        }

        /// <summary>
        /// Appends every node whose source matches to results without clearing it; the caller
        /// clears between searches.
        /// </summary>
        private void FindNodes(List<ModifierDataNode> allModifiers, ModifierSource source, bool ignoreAgeLevel, List<ModifierDataNode> results)
        {
            using (new ScopeProfiler("ModofierData_FindNodes", ProfileCategory.GamePlay, true,
                ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                foreach (ModifierDataNode node in allModifiers._foreach()) {
                    if (node.Item.HasSource(source, ignoreAgeLevel)) {
                        results.Add(node);
                    }
                }
            }
        }

        //Returns a ModifierDataNode if it found the defined ModifierSource, if not it will return null
        public ModifierDataNode FindNode(ModifierSource source)
        {
            foreach( KeyValuePair<EModCategory, ModifierDataNode[]> item in mCategoryNodes._foreach())
            {
                for (int nodeI = 0; nodeI < item.Value.Length; nodeI++)
                {
                    ModifierDataNode node = item.Value[nodeI];
                    if (node.Item.HasSource(source, false))
                    {
                        return node;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Builds one node per item, links meta modifiers to their targets and returns nodes
        /// grouped by category. Items are linked to config values live, so the game config must
        /// already be loaded.
        /// </summary>
        private Dictionary<EModCategory, ModifierDataNode[]> ConnectAndCategorizeItems(List<ModifierDataItem> allModifiers)
        {
            using (new ScopeProfiler("ModofierData_ConnectAndCategorizeItems", ProfileCategory.GamePlay, true,
                ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
            {
                // To handle unknown num of final ModifierLines, use Lists with initial capacity
                Dictionary<EModCategory, List<ModifierDataNode>> allCategories  = new Dictionary<EModCategory, List<ModifierDataNode>>(500);
                List<ModifierDataNode>                            allSkills     = new List<ModifierDataNode>(25);
                List<ModifierDataNode>                            allItems      = new List<ModifierDataNode>(500);
                List<ModifierDataNode>                            metaModifiers = new List<ModifierDataNode>(500);

                // Take all modifier data items, connect them to their root config value
                // separate referenced skills and store all in dictionaries by category.
                foreach (ModifierDataItem item in allModifiers._foreach()) {
                    // Must run before the node is built and before any meta linking, since linking
                    // reads the item's source and conditions.
                    ModifierDataItem.ConnectItemValuesLive(item);
                    ModifierDataNode dataNode = new ModifierDataNode(item);

                    // Store the modifier line by category

                    List<ModifierDataNode> categoryList;
                    if (allCategories.TryGetValue(item.Category, out categoryList)) {
                        categoryList.Add(dataNode);
                    } else {
                        categoryList = new List<ModifierDataNode>();
                        categoryList.Add(dataNode);
                        allCategories[item.Category] = categoryList;
                    }

                    // Sort the item into its appropriate unconnected list: references skills, meta, or all

                    if (dataNode.Item.AllMetaSystem != EModifierSystem.none) {
                        allSkills.Add(dataNode);
                    } else if (dataNode.Item.MetaTargets.Length > 0)
                        metaModifiers.Add(dataNode);
                    allItems.Add(dataNode);
                }

                // Process all meta modifiers (skills referenced in other skills)
                {
                    List<ModifierDataNode> matchingNodes = new List<ModifierDataNode>();
                    foreach (ModifierDataNode metaNode in metaModifiers._foreach()) {
                        for (int byI = 0; byI < metaNode.Item.MetaTargets.Length; byI++) {
                            ModifierSource search = metaNode.Item.MetaTargets[byI];
                            matchingNodes.Clear();
                            // Age level is ignored, so one meta modifier attaches to a target at
                            // every age level it is defined for.
                            FindNodes(allItems, search, true, matchingNodes);
                            foreach (ModifierDataNode targetNode in matchingNodes._foreach()) {
                                targetNode.AddModifier(metaNode);
                            }
                        }
                    }
                }

                // Process all Allmeta modifiers (skills that effect all other skills)
                {
                    // Quadratic in item count, which is fine for config-sized lists. An all-meta
                    // skill never modifies itself, but it does modify other all-meta skills of the
                    // matching system.
                    foreach (ModifierDataNode baseSkill in allItems._foreach()) {
                        foreach (ModifierDataNode metaSkill in allSkills._foreach()) {
                            if (metaSkill != baseSkill && metaSkill.Item.AllMetaSystem == baseSkill.Item.System) {
                                baseSkill.AddModifier(metaSkill);
                            }
                        }
                    }
                }

                // Convert lists to final dictionary of arrays
                var results = new Dictionary<EModCategory, ModifierDataNode[]>();
                // Arrays share the node objects with the lists, so modifiers added above are
                // already visible through the result.
                foreach (KeyValuePair<EModCategory, List<ModifierDataNode>> data in allCategories._foreach()) {
                    ModifierDataNode[] array = new ModifierDataNode[data.Value.Count];
                    data.Value.CopyTo(array);
                    results[data.Key] = array;
                }

                return results;
            }
        }
    }
}
