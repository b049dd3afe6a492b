/*
 * Shows a yes/no popup in one of two modes: a plain mode, or a mode with a checkbox whose state is
 * handed to the callbacks. Init must run once to hook the three buttons to the click handlers,
 * whitelist their colliders in InputFilter and set the localized yes/no labels. Setup or
 * SetupWithCheckbox then configures each showing. Each of these stores one pair of callbacks and
 * nulls the other pair, so a callback left over from an earlier showing cannot fire.
 */
using UnityEngine;

public class DownloadBundleWinController : MonoBehaviour
{
    public UILabel titleLabel;
    public GameObject checkboxButton;
    public GameObject checkmarkSprite;
    public UILabel alwaysDownloadLabel;
    public GameObject cancelButton;
    public UILabel cancelButtonLabel;
    public GameObject confirmButton;
    public UILabel confirmButtonLabel;
    public UIAnchor anchor;

    private System.Action onConfirm;
    private System.Action<bool> onConfirmCheck;
    private System.Action onCancel;
    private System.Action<bool> onCancelCheck;
	public Main.DownloadGate DownloadGate;

    public void Init()
    {
        // Hook up button events
        UIEventListener.Get(checkboxButton).onClick = OnCheckbox;
        UIEventListener.Get(cancelButton).onClick = OnCancel;
        UIEventListener.Get(confirmButton).onClick = OnConfirm;

        InputFilter.Whitelist(checkboxButton.GetComponent<Collider>());
        InputFilter.Whitelist(cancelButton.GetComponent<Collider>());
        InputFilter.Whitelist(confirmButton.GetComponent<Collider>());

        // Localize
        cancelButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_no");
        confirmButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_yes");
    }

	/// <summary>
	/// Checkbox mode opens already checked, with the cancel button grayed out. The title moves up
	/// to y 95 (plain mode uses 20) to leave room for the checkbox label.
	/// </summary>
	public void SetupWithCheckbox(string title, string checkmarkText, System.Action<bool> onConfirm, System.Action<bool> onCancel, Main.DownloadGate downloadGate)
	{
		// Configure for checkmark buttons
		checkboxButton.gameObject.SetActive(true);
		checkmarkSprite.gameObject.SetActive(true);
		Util.GrayOutButton(cancelButton.GetComponent<UIButton>());
		alwaysDownloadLabel.gameObject.SetActive(true);
		titleLabel.transform.localPosition = new Vector3(-249, 95, 0);

		titleLabel.text = title;
		alwaysDownloadLabel.text = checkmarkText;

		// The bool callbacks get the checkbox state at the moment of the click.
		this.onConfirm = null;
		this.onConfirmCheck = onConfirm;

		this.onCancel = null;
		this.onCancelCheck = onCancel;

		this.DownloadGate = downloadGate;

		Anchor();
    }

    /// <summary>
    /// Plain mode hides the checkbox, its checkmark and its label, and places the title lower at y
    /// 20.
    /// </summary>
    public void Setup(string title, System.Action onConfirm, System.Action onCancel, Main.DownloadGate downloadGate)
    {
        // Configure for non-checkmark buttons
        checkboxButton.gameObject.SetActive(false);
        checkmarkSprite.gameObject.SetActive(false);
        alwaysDownloadLabel.gameObject.SetActive(false);
        titleLabel.transform.localPosition = new Vector3(-249, 20, 0);

        titleLabel.text = title;

        this.onConfirm = onConfirm;
        this.onConfirmCheck = null;

        this.onCancel = onCancel;
        this.onCancelCheck = null;

        this.DownloadGate = downloadGate;

		Anchor();
    }

    /// <summary>
    /// The popup sits at y offset 420 only when the HUD window is active and its market button is
    /// shown; otherwise it sits at 115. The x offset is -315 in both cases.
    /// </summary>
    public void Anchor()
    {
		if (WinMgr.GetInstance().IsHudWinActive() && WinMgr.GetInstance().hudWin.marketButton.gameObject.activeSelf)
		{
			anchor.pixelOffset = new Vector2(-315, 420);
		}
		else
		{
			anchor.pixelOffset = new Vector2(-315, 115);
		}
	}

    /// <summary>
    /// Keeps the cancel button's look in step with the checkbox: checked grays it out and unchecked
    /// turns it red. OnCancel ignores clicks while the box is checked.
    /// </summary>
    void OnCheckbox(GameObject go)
    {
        DBG.AddEventHistory("download_bundle_win_on_checkbox");
        
        bool active = !checkmarkSprite.gameObject.activeSelf;
        checkmarkSprite.gameObject.SetActive(active);
        if (active)
        {
            Util.GrayOutButton(cancelButton.GetComponent<UIButton>());
        }
        else
        {
            Util.RedOutButton(cancelButton.GetComponent<UIButton>());
        }
    }

    void OnCancel(GameObject go)
    {
        DBG.AddEventHistory("download_bundle_win_on_cancel");
        
        // Can't cancel when checkbox is active
        if (checkmarkSprite.gameObject.activeSelf == true)
        {
            return;
        }

        if (onCancel != null)
        {
            onCancel();
        }

        if (onCancelCheck != null)
        {
            // Because of the early return above, this call always receives false.
            onCancelCheck(checkmarkSprite.gameObject.activeSelf);
        }
    }

    /// <summary>
    /// Confirm is accepted whether or not the box is checked and passes the current checkbox state.
    /// </summary>
    void OnConfirm(GameObject gameObject)
    {
        DBG.AddEventHistory("download_bundle_win_on_confirm");

        if (onConfirm != null)
        {
            onConfirm();
        }

        if (onConfirmCheck != null)
        {
            onConfirmCheck(checkmarkSprite.gameObject.activeSelf);
        }
	}
}
