/*
 * Fills a grid with one slot per troop entry, each showing the troop icon and an "x" count, then
 * pads it with grey, empty slots up to NUM_TROOP_SLOTS. Init keeps the template inactive under
 * this object so it only serves as a clone source.
 */
using System.Collections.Generic;
using UnityEngine;

public class TroopListController : MonoBehaviour {
	
	//grids
	public GameObject troopGrid;
	public GameObject troopSlot; 

	/// <summary>
	/// Minimum number of slots shown; with more than eight entries, all of them are shown and no
	/// padding is added.
	/// </summary>
	private int NUM_TROOP_SLOTS = 8;
	
	private List<TroopData> m_troopDataList;
	
	// Use this for initialization
	public void Init() {
		Util.Parent(troopSlot.gameObject , gameObject);
		troopSlot.gameObject.SetActive(false);
	}
	
	public void SetData(List<TroopData> troopDataList) {
		m_troopDataList = troopDataList;
		
		Util.DestroyChildren(troopGrid.gameObject);

		int numDataSlots = 0;
		foreach (TroopData td in m_troopDataList) {
			GameObject tempSlot = NGUITools.AddChild(troopGrid, troopSlot);
			
		    UISprite itemSprite = tempSlot.transform.Find("ItemSprite").GetComponent<UISprite>();
        	itemSprite.SetUISpriteNameUsingXmlId(Tag.GetStringFromTag(td.Type)); 

    	    UILabel amountLabel = tempSlot.transform.Find("AmountLabel").GetComponent<UILabel>();
    	    amountLabel.text = "x" + td.Count;

			numDataSlots += 1;
			
			tempSlot.SetActive(true);
		}
		// Pads the grid with grey slots that have no icon; for example, 3 entries give 5 empty
		// slots.
		for(int i = numDataSlots; i < NUM_TROOP_SLOTS; i ++) {
			GameObject tempSlot = NGUITools.AddChild(troopGrid, troopSlot);
			GameObject itemSpriteObj = tempSlot.transform.Find("ItemSprite").gameObject;
			UISprite backSprite = tempSlot.transform.Find("BackSprite").GetComponent<UISprite>();
			
			backSprite.color = Color.gray;
			itemSpriteObj.SetActive(false);
			tempSlot.SetActive(true);
		}
		
		// The flag is set rather than calling Reposition, so the grid lays out the new children on
		// its own next update.
		troopGrid.GetComponent<UIGrid>().repositionNow = true;
	}
}
