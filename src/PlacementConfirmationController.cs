/*
 * Exposes the confirm and cancel buttons of a placement prompt as event listeners for callers to
 * attach handlers, and lets them hide the cancel button.
 */
using UnityEngine;

public class PlacementConfirmationController : MonoBehaviour
{
	public UIEventListener ConfirmationButton {
		get {
			return UIEventListener.Get(m_confirmationButton);
		}
	}

	public UIEventListener CancelButton {
		get {
			return UIEventListener.Get(m_cancelButton);
		}
	}

	[SerializeField] private GameObject m_confirmationButton;
	[SerializeField] private GameObject m_cancelButton;

	public void SetCancelVisibility(bool onoff)
	{
		m_cancelButton.SetActive(onoff);
	}
}
