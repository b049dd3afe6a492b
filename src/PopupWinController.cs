using System;
using UnityEngine;

/// <summary>
/// The generic popup (ok/cancel, ok/close, yes/no, confirm, purchase, input, ban, afk...) and the
/// base of the simple windows that only show a title and some text. One prefab per layout; each
/// layout has the parts it needs and leaves the others unset. A button
/// closes the popup first and then runs its action, so the action may open another popup.
/// An update action, when set, runs every frame while the popup is open so its text can follow
/// the game (for example a buy-through cost that drops as time passes).
/// </summary>
public class PopupWinController : MonoBehaviour
{
	public UILabel titleLabel;
	public UILabel bodyLabel;
	public GameObject doButton;
	public UILabel doButtonLabel;
	public GameObject otherButton;
	public UILabel otherButtonLabel;
	public GameObject cancelButton;
	public UILabel cancelButtonLabel;
	public GameObject closeButton;
	public UILabel timeLabel;
	public UILabel bannerLabel;
	public UIInput input;

	private Action m_doAction;
	private Action m_otherAction;
	private Action m_cancelAction;
	private Action<string> m_inputAction;
	private Action<PopupWinController> m_updateAction;
	/// <summary>
	/// The do button's sprites while it is grayed out, to give them back.
	/// </summary>
	private string[] m_doSprites;
	/// <summary>
	/// Time at which an update-driven popup closes on its own; below zero it stays open.
	/// </summary>
	private double m_closeTime = -1d;

	protected virtual void Awake()
	{
		if (doButton != null)
		{
			UIEventListener.Get(doButton).onClick = delegate(GameObject go)
			{
				DBG.AddEventHistory("popup_do_click");
				string text = input != null ? input.value : string.Empty;
				Action doAction = m_doAction;
				Action<string> inputAction = m_inputAction;
				CloseAll();
				if (inputAction != null)
				{
					inputAction(text);
				}
				if (doAction != null)
				{
					doAction();
				}
			};
		}
		if (otherButton != null)
		{
			UIEventListener.Get(otherButton).onClick = delegate(GameObject go)
			{
				DBG.AddEventHistory("popup_other_click");
				Action otherAction = m_otherAction;
				CloseAll();
				if (otherAction != null)
				{
					otherAction();
				}
			};
		}
		if (cancelButton != null)
		{
			UIEventListener.Get(cancelButton).onClick = delegate(GameObject go)
			{
				DBG.AddEventHistory("popup_cancel_click");
				Cancel();
			};
		}
		if (closeButton != null)
		{
			UIEventListener.Get(closeButton).onClick = delegate(GameObject go)
			{
				DBG.AddEventHistory("popup_close_click");
				Cancel();
			};
		}
	}

	/// <summary>
	/// Fills the popup and opens it. A null or empty label hides that button; a null cancel label
	/// keeps the layout's own text.
	/// </summary>
	public void Show(string title, string body, Action doAction, string doLabel, Action cancelAction = null, string cancelLabel = null)
	{
		m_doAction = doAction;
		m_cancelAction = cancelAction;
		m_otherAction = null;
		m_inputAction = null;
		m_updateAction = null;
		m_closeTime = -1d;

		SetLabel(titleLabel, title);
		SetLabel(bodyLabel, body);
		SetButton(doButton, doButtonLabel, doLabel);
		GrayOutDoButton(false);
		DoButtonEnable(true);
		if (cancelLabel != null)
		{
			SetButton(cancelButton, cancelButtonLabel, cancelLabel);
		}
		if (otherButton != null)
		{
			otherButton.SetActive(false);
		}
		SetLabel(timeLabel, string.Empty);
		SetLabel(bannerLabel, string.Empty);

		WinMgr.GetInstance().SetActiveAnimated(gameObject, true);
	}

	/// <summary>
	/// Adds the third button (ok/other layouts).
	/// </summary>
	public void SetOtherButton(string label, Action otherAction)
	{
		m_otherAction = otherAction;
		SetButton(otherButton, otherButtonLabel, label);
	}

	/// <summary>
	/// Shows the do button grayed out, or back in the sprites it had before.
	/// </summary>
	public void GrayOutDoButton(bool grayOut)
	{
		UIButton button = doButton != null ? doButton.GetComponent<UIButton>() : null;
		if (button == null)
		{
			return;
		}
		if (grayOut)
		{
			if (m_doSprites == null)
			{
				m_doSprites = new string[] { button.normalSprite, button.hoverSprite, button.pressedSprite };
			}
			Util.GrayOutButton(button);
		}
		else if (m_doSprites != null)
		{
			button.normalSprite = m_doSprites[0];
			button.hoverSprite = m_doSprites[1];
			button.pressedSprite = m_doSprites[2];
			m_doSprites = null;
		}
	}

	/// <summary>
	/// A disabled do button takes no clicks.
	/// </summary>
	public void DoButtonEnable(bool enable)
	{
		if (doButton == null)
		{
			return;
		}
		UIButton button = doButton.GetComponent<UIButton>();
		Collider col = doButton.GetComponent<Collider>();
		if (button != null)
		{
			button.isEnabled = enable;
		}
		else if (col != null)
		{
			col.enabled = enable;
		}
	}

	/// <summary>
	/// The do button hands the typed text to inputAction.
	/// </summary>
	public void SetInputAction(Action<string> inputAction, string defaultText = "")
	{
		m_inputAction = inputAction;
		if (input != null)
		{
			input.value = defaultText;
		}
	}

	/// <summary>
	/// Runs updateAction now and then every frame while open. With a duration of zero or more the
	/// popup closes by itself, as a cancel, once that many seconds have passed.
	/// </summary>
	public void SetUpdateAction(Action<PopupWinController> updateAction, float duration = -1f)
	{
		m_updateAction = updateAction;
		m_closeTime = duration >= 0f ? Main.getTime() + duration : -1d;
		if (m_updateAction != null)
		{
			m_updateAction(this);
		}
	}

	public void SetTimeText(string text)
	{
		SetLabel(timeLabel, text);
	}

	public void SetBannerText(string text)
	{
		SetLabel(bannerLabel, text);
	}

	protected virtual void Update()
	{
		if (m_closeTime >= 0d && Main.getTime() >= m_closeTime)
		{
			Cancel();
			return;
		}
		if (m_updateAction != null)
		{
			m_updateAction(this);
		}
	}

	protected virtual void OnEnable()
	{
		Action closeAction = Cancel;
		WinMgr.GetInstance().AddOpenedWindowWithAction(gameObject, closeAction);
	}

	protected virtual void OnDisable()
	{
		WinMgr.GetInstance().RemoveOpenedWindow(gameObject);
	}

	private void Cancel()
	{
		Action cancelAction = m_cancelAction;
		CloseAll();
		if (cancelAction != null)
		{
			cancelAction();
		}
	}

	/// <summary>
	/// Closes the popup and forgets its actions.
	/// </summary>
	public void CloseAll()
	{
		m_doAction = null;
		m_otherAction = null;
		m_cancelAction = null;
		m_inputAction = null;
		m_updateAction = null;
		m_closeTime = -1d;
		WinMgr.GetInstance().SetActiveAnimated(gameObject, false);
	}

	private static void SetLabel(UILabel label, string text)
	{
		if (label != null)
		{
			label.text = text ?? string.Empty;
			label.gameObject.SetActive(!string.IsNullOrEmpty(text));
		}
	}

	private static void SetButton(GameObject button, UILabel label, string text)
	{
		if (button == null)
		{
			return;
		}
		button.SetActive(!string.IsNullOrEmpty(text));
		if (label != null)
		{
			label.text = text ?? string.Empty;
		}
	}
}
