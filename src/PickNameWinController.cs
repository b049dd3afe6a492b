/*
 * Asks the player for a name. The OK handler checks the length, runs a profanity check, then
 * writes the name to both pm and player, reports an analytics event, notifies RailsMgr and hides
 * the window. OnSubmit trims the submitted text into the field.
 */
using System;

using UnityEngine;

public class PickNameWinController : MonoBehaviour
{
	public UILabel title;
	public GameObject okButton;
	public UILabel buttonLabel;
	public UIInput nameInput;
	public UILabel errorLabel;
	public Animation popAnimation;

	public void Init()
	{
		title.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("pick_name_title");
		buttonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_ok");

		nameInput.defaultText = String.Empty;
		nameInput.value = String.Empty;
		nameInput.label.trueTypeFont = Resources.GetBuiltinResource<Font>("Arial.ttf");
		nameInput.label.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("pick_name_default_text");

		InputHandler ih = okButton.AddComponent<InputHandler>();
		ih.OnClickEventCallback += delegate() {
			DBG.AddEventHistory("pick name ok");

			// The trimmed name needs at least 3 characters, but the 20-character maximum is
			// checked on the untrimmed value, so surrounding spaces count toward it.
			if (nameInput.value.Trim().Length <= 2)
			{
				errorLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("pick_name_min_chars");
				return;
			}

			if (nameInput.value.Length > 20)
			{
				errorLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("pick_name_max_chars");
				return;
			}

			// A true result accepts the name; false shows the rejected message.
			if (Util.ProfanityCheck(nameInput.value, true))
			{
				// If any step throws, a warning is logged and an error message is shown, and the
				// window stays open.
				try
				{
					string name = nameInput.value;
					Main.GetInstance().pm.id.name = name;
					Main.GetInstance().player.id.name = name;
					Analytics.Platform.UserEvent(TagEnum.event_nameplayer);
					RailsMgr.Instance.OnPickNameWinClosed();
					nameInput.value = String.Empty;
					WinMgr.GetInstance().SetActiveAnimated(this.gameObject, false, null);
				}
				catch (Exception ex)
				{
					DBG.Log(ex.Message, DBG.LogSeverity.WARN);
					errorLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("pick_name_chars");
				}
			}
			else
			{
				errorLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("pick_name_rejected");
			}
		};
	}

	/// <summary>
	/// Empty or null input only clears the error; otherwise the field gets the trimmed text.
	/// </summary>
	public void OnSubmit(string inputString)
	{
		errorLabel.text = String.Empty;
		if (String.IsNullOrEmpty(inputString))
		{
			return;
		}

		inputString = inputString.Trim();

		nameInput.value = inputString;
	}

	public void Show()
	{
		WinMgr.GetInstance().SetActiveAnimated(this.gameObject, true, null);
	}

	public void Hide()
	{
		WinMgr.GetInstance().SetActiveAnimated(this.gameObject, false, null);
	}
}
