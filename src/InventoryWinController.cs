/*
 * Shows the player's collectible inventory as a grid of cells, with labels for total capacity and
 * for how to raise it. Init hides the cell template once. Show clears the grid and rebuilds the
 * cells through InitItems, and UpdateUI refreshes every cell and the labels. While enabled, the
 * window is registered with the window manager together with an action that deactivates it.
 */
using System;
using UnityEngine;

public class InventoryWinController : MonoBehaviour
{
	public UIGrid itemBucket;

	public GameObject itemCell;

	public UILabel titleLabel;

	public UILabel maxLabel;

	public UILabel increaseLabel;

	System.Collections.Generic.List<CollectionCellController> m_cellControllers;

	public void Init()
	{
		Util.Parent(itemCell.gameObject, gameObject);
		itemCell.gameObject.SetActive(false);
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("hud_inventory_title_label");
	}

	public void InitItems()
	{
		m_cellControllers = new System.Collections.Generic.List<CollectionCellController>();
		maxLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("hud_inventory_max_label"), NumericFormatter.ToDelimitedString(Main.GetInstance().pm.GetTotalMaxStat(TagEnum.COLLECTIBLES)));
		EntityController one = Main.GetInstance().tagQuery.GetOne(TagEnum.embassy);
		// Without an embassy at level 1 or above, only the first five collectibles are shown. With
		// one, every configured collectible gets a cell.
		int num = 5;
		if (one != null && one.GetLevel() > 0) {
			num = Main.gameConfig.collectibles.Count;
		}
		for (int i = 0; i < num; i++) {
			CollectibleConfig collectibleConfig = Main.gameConfig.collectibles[i];
			var type = collectibleConfig.tag;
			GameObject gameObject = NGUITools.AddChild(itemBucket.gameObject, itemCell.gameObject);
			CollectionCellController component = gameObject.GetComponent<CollectionCellController>();
			m_cellControllers.Add(component);
			component.Init(type);
		}
		itemBucket.repositionNow = true;
		UpdateUI();
	}

	public void OnEnable()
	{
		// The window manager uses this action to close the window. Deactivating the window runs
		// OnDisable, which removes the registration.
		WinMgr.GetInstance().AddOpenedWindowWithAction(gameObject, delegate ()
		{
			gameObject.SetActive(false);
		});
	}

	public void OnDisable()
	{
		WinMgr.GetInstance().RemoveOpenedWindow(gameObject);
	}

	public void UpdateUI()
	{
		foreach (CollectionCellController current in m_cellControllers) {
			current.UpdateUI();
		}
		maxLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("hud_inventory_max_label"), NumericFormatter.ToDelimitedString(Main.GetInstance().pm.GetTotalMaxStat(TagEnum.COLLECTIBLES)));
		int age = Main.GetInstance().pm.GetAge();
		if (GlobalVars.STOREHOUSE_ENABLED) {
			increaseLabel.gameObject.SetActive(true);
			// Below age 3 the storehouse is shown as locked. From age 3 on, the label prompts
			// building a storehouse if none exists and upgrading it otherwise.
			if (age < 3) {
				increaseLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("hud_inventory_status_label_locked");
			} else if (Main.GetInstance().tagQuery.Get(TagEnum.trade_good_storage).Count < 1) {
				increaseLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("hud_inventory_status_label_open");
			} else {
				increaseLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("hud_inventory_status_label_upgrade");
			}
		} else {
			increaseLabel.gameObject.SetActive(false);
		}

	}

	public void Show()
	{
		Util.DestroyChildren(itemBucket.gameObject, true, 0);
		InitItems();
	}
}
