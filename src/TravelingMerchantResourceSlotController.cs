/*
 * Holds the UI parts of one resource slot and fills its tooltip text into either the normal or the
 * flipped details window.
 */
using UnityEngine;

public class TravelingMerchantResourceSlotController : MonoBehaviour
{
	public UIPlayTween SelectTweener;
    public GameObject DetailsWin;
    public UILabel DetailsLabel;
    public GameObject DetailsWinFlip;
    public UILabel DetailsLabelFlip;
    public UILabel AmountLabel;
    public UISprite ResourceSprite;

    public void SetupTooltip(string text, bool flipped)
    {
        // Only the flipped case points the select tween at the flipped window; the normal case
        // leaves the tween target as it is.
        if (flipped)
        {
            SelectTweener.tweenTarget = DetailsWinFlip;
            DetailsLabelFlip.text = text;
        }
        else
        {
            DetailsLabel.text = text;
        }
    }
}
