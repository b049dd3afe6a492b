using UnityEngine;

/// <summary>
/// The generals' train window, opened from the train navigation; slides in and out beside the
/// other train windows.
/// </summary>
public class TrainGeneralWinController : TrainSlideWinController
{
	public UILabel titleLabel;
	public GameObject closeButton;

	void Awake()
	{
		InitSlides();
		UIEventListener.Get(closeButton).onClick = delegate(GameObject go)
		{
			DBG.AddEventHistory("train_general_close");
			WinMgr.GetInstance().SetActiveAnimated(gameObject, false);
		};
	}

	void OnEnable()
	{
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("train_general_title");
	}
}
