/*
 * Inspector-filled references for a video speed-up slot's labels, icon and button.
 */
using UnityEngine;

public class SpeedUpVideoSlotController : MonoBehaviour {
    public UILabel titleLabel;
    public UILabel amountLabel;
    public UISprite itemSprite;
    public GameObject activeContainer;
    public GameObject watchVideoButton;
}
