/*
 * Builds the notification settings window. Init copies the hidden template slot once for each
 * configured category into notifTable, then initialises that copy's slot controller with its
 * category. Table repositioning is deferred one frame, after each slot has filled its own inner
 * table, and the close button hides the window.
 */
using UnityEngine;

public class NotificationSettingsWinController : MonoBehaviour
{
	public GameObject closeButton;
	public UILabel titleLabel;
	public GameObject notifSlot;
	public UITable notifTable;

	public void Init()
	{
		Util.Parent(notifSlot, this.gameObject);
		NGUITools.SetActive(notifSlot, false);

		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("notif_title");

		foreach(NotificationCategoryConfig categoryConfig in Main.gameConfig.notifConfig.categories)
		{
			GameObject obj = GameObject.Instantiate(notifSlot) as GameObject;
			NGUITools.AddExistingChild(notifTable.gameObject, obj);
			NotificationSettingsSlotController controller = obj.GetComponent<NotificationSettingsSlotController>();

			obj.SetActive(true);
			
			controller.Init(categoryConfig);
		}

		Util.WaitForNextFrame(delegate {
			notifTable.Reposition(true);
		});

		UIEventListener.Get(closeButton).onClick = delegate(GameObject go) {
			DBG.AddEventHistory("notification_setting_close");
			WinMgr.GetInstance().HideNotificationsSettingsWin();
		};
	}
}
