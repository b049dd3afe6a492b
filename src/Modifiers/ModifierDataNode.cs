using System.Collections.Generic;

namespace Modifiers {

	//---------------------------------------------------------------------------
	// Node Data
	//---------------------------------------------------------------------------
	public class ModifierDataNode {
		/// <summary>
		/// Holds one modifier item plus the meta nodes that adjust it; meta nodes are never
		/// evaluated on their own.
		/// </summary>
		private ModifierDataItem	mItem;
		private List<ModifierDataNode>	mNodesThatModifyMe;

		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		public ModifierDataNode(ModifierDataItem item) {
			mItem = item;
			mNodesThatModifyMe = new List<ModifierDataNode>();
		}

		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		public ModifierDataItem Item 
		{get {return mItem;}}

		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		public List<ModifierDataNode> NodesThatModifyMe 
		{get {return mNodesThatModifyMe;}}

		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		public void AddModifier(ModifierDataNode node) {

			using(new ScopeProfiler("ModifierDataNode_AddModifier"))
			{
				// A node may not modify itself; this is logged and the call does nothing.
				if(node.Item == mItem) {
					UnityEngine.Debug.LogError("Attempted to Modify Node By Itself");
					return;
				}

				// Tracks the highest-age existing modifier of the same source so a same-source
				// replacement can evict it.
				ModifierDataNode nodeFarthestAge = null;
				int largestAge = System.Int32.MinValue;

				bool bFoundSameSource = false;
				foreach(ModifierDataNode currentNode in Extensions._foreach(mNodesThatModifyMe)) {
					if(currentNode.Item.HasSource(node.Item.Source, true)) {
						bFoundSameSource = true;

						if(currentNode.Item.AgeLevel > largestAge) {
							largestAge = currentNode.Item.AgeLevel;
							nodeFarthestAge = currentNode;
						}
					}
				}

				// With a matching source already present, the new node only goes in if its age is
				// higher than the highest age of that source present, and it replaces that node, so
				// each source keeps at most one entry; an equal or lower age is dropped silently.
				if(bFoundSameSource) {
					if(node.Item.AgeLevel > nodeFarthestAge.Item.AgeLevel) {
						// remove what ever is there and attempt to add again
						mNodesThatModifyMe.Remove(nodeFarthestAge);
						mNodesThatModifyMe.Add(node);
					}
				} else {
					mNodesThatModifyMe.Add(node);
				}

			}
		}

		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		public override string ToString() {
			// Nodes with meta targets are indented in dumps so they read as children of the node
			// they modify.
			if(Item.MetaTargets.Length > 0) {
				return "\t...meta: " + Item.ToString();
			} else {
				return "Node: " + Item.ToString();
			}
		}
	}
}
