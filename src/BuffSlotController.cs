/*
 * Shows or hides one buff's info panel on click; Init resets it hidden, and infoShown tracks the
 * panel so each click flips it.
 */
using UnityEngine;

public class BuffSlotController : MonoBehaviour
{
	public GameObject infoPanel;
	private bool infoShown;

	public void Init() {
		this.infoShown = false;
		this.infoPanel.SetActive(false);
	}

	public void OnClick() {
		this.ToggleInfoWindow();
	}

	public void ToggleInfoWindow() {
		if(this.infoShown) {
			this.infoPanel.SetActive(false);
			this.infoShown = false;
		}
		else {
			this.infoPanel.SetActive(true);
			this.infoShown = true;
		}
	}
}
