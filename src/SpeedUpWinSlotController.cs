/*
 * Inspector-filled references for one speed-up row's labels, icons, tech container and button;
 * holds no logic.
 */
using UnityEngine;

public class SpeedUpWinSlotController : MonoBehaviour {
    public UILabel titleLabel;
    public UILabel levelLabel;
    public UILabel timeLabel;
    public UISprite iconSprite;
    public tkUISprite iconSpriteTK;
    public GameObject techContainer;
    public UISprite techIconSprite;
    public GameObject speedUpButton;
    public UILabel speedUpButtonLabel;
}
