using UnityEngine;

public class NotificationSettingsSlotController : MonoBehaviour
{
	public UILabel categoryTitle;
	public GameObject notifButton;
	public GameObject checkMark;
	public UITable notifTable;
	public GameObject notifSlot;

	public void Init(NotificationCategoryConfig category)
	{
		Util.Parent(notifSlot, this.gameObject);
		NGUITools.SetActive(notifSlot, false);

		categoryTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc(Tag.GetStringFromTag(category.id));

		checkMark.SetActive(Main.GetInstance().pm.HasNotificationSetting(category.id) && NativeServices.AllowedLocalNotifications());

		foreach(TagEnum tag in category.notifications)
		{
			GameObject obj = GameObject.Instantiate(notifSlot) as GameObject;
			NGUITools.AddExistingChild(notifTable.gameObject, obj);
			obj.transform.Find("InfoLabel").GetComponent<UILabel>().text = Main.GetInstance().miscMessagesMgr.GetWithLoc(Tag.GetStringFromTag(tag));
			obj.SetActive(true);
		}

		notifTable.Reposition(true);
		UIEventListener.Get(notifButton).onClick = delegate(GameObject go) {
			if (!NativeServices.AllowedLocalNotifications())
			{
				GoToHelpshift();
			}
			else
			{
				if (Main.GetInstance().pm.HasNotificationSetting(category.id))
				{
					Main.GetInstance().pm.RemoveNotificationSetting(category.id);
					foreach (TagEnum tag in category.notifications)
					{
						Main.GetInstance().pm.RemoveNotificationSetting(tag);
					}
					checkMark.SetActive(false);
				}
				else
				{
					Main.GetInstance().pm.AddNotificationSetting(category.id);
					foreach (TagEnum tag in category.notifications)
					{
						Main.GetInstance().pm.AddNotificationSetting(tag);
					}
					checkMark.SetActive(true);
				}
				Main.GetInstance().SavePlayerModel();
			}
		};
	}

	private void GoToHelpshift()
	{
		string url = string.Empty;
#if UNITY_IOS
		url = GlobalVars.HelpShift_Notification_Help_iOS;
#elif UNITY_ANDROID
		url = GlobalVars.HelpShift_Notification_Help_ANDROID;
#endif
		if (!string.IsNullOrEmpty(url))
		{
			string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("notif_helpshift_title");
			string desc = Main.GetInstance().miscMessagesMgr.GetWithLoc("notif_helpshift_body");
			string ok = Main.GetInstance().miscMessagesMgr.GetWithLoc("notif_helpshift_ok");
			string cancel = Main.GetInstance().miscMessagesMgr.GetWithLoc("notif_helpshift_cancel");

			WinMgr.GetInstance().ShowGenericPopup(title, desc, delegate() {
				WinMgr.GetInstance().HideSettingsWin();
				Application.OpenURL(url);
			}
			, ok, delegate() { }
			, cancel);
		}
	}
}
