using UnityEngine;

/// <summary>
/// Counselor speech box of the tutorial rails (plain, flipped, helmet and Genghis variants share
/// this controller). The continue button reports its click to the rails like any tutorial click.
/// </summary>
public class TalkingHeadsController : MonoBehaviour
{
	public UILabel textLabel;
	public GameObject continueButton;
	public UILabel continueLabel;

	void Awake()
	{
		if (continueButton != null)
		{
			UIEventListener.Get(continueButton).onClick = delegate(GameObject go)
			{
				RailsMgr.Instance.OnUIClick(go);
			};
		}
	}

	public void Show(string text, bool playClick)
	{
		gameObject.SetActive(true);
		textLabel.text = text;
		if (playClick)
		{
			AudioMgr.Play(TagEnum.ui_click);
		}
	}

	public void Hide()
	{
		HideContinueButton();
		gameObject.SetActive(false);
	}

	public void ShowContinueButton()
	{
		if (continueButton == null)
		{
			return;
		}
		if (continueLabel != null)
		{
			continueLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("ftue_continue");
		}
		continueButton.SetActive(true);
	}

	public void HideContinueButton()
	{
		if (continueButton != null)
		{
			continueButton.SetActive(false);
		}
	}
}
