/*
 * Fills one row of the research-complete list. Setup writes the icon, title and amount, ShowNormal
 * or ShowGift toggles the gift marker, and ShowLoader swaps the content for a loading indicator.
 */
using UnityEngine;

public class ResearchCompleteSlotController : MonoBehaviour
{

    public UILabel AmountLabel;
    public UILabel TitleLabel;
    public UILabel AmountPlusLabel;
    public UILabel GiftLabel;

    public UISprite BackSprite;
    public UISprite FrontSprite;
    public UISprite SlotSprite;
    public GameObject LoadingSprite;

    /// <summary>
    /// Hides every content element and leaves only the loading object visible; the window uses this
    /// when it has no reward data to show.
    /// </summary>
    public void ShowLoader()
    {
        LoadingSprite.gameObject.SetActive(true);
        FrontSprite.gameObject.SetActive(false);
        AmountLabel.gameObject.SetActive(false);
        SlotSprite.gameObject.SetActive(false);
        TitleLabel.gameObject.SetActive(false);
        AmountPlusLabel.gameObject.SetActive(false);
        GiftLabel.gameObject.SetActive(false);
    }

    public void Setup(string spriteName, string displayName, string amount)
    {
        FrontSprite.SetUISpriteNameUsingXmlId(spriteName, false);
        // Scales the icon to 75% of its pixel-perfect size, after the new sprite is set.
        WinMgr.MakePixelPerfectTimesPercent(FrontSprite, 0.75f);
        TitleLabel.text = displayName;
        AmountLabel.text = amount;
    }

    public void ShowNormal()
    {
        GiftLabel.gameObject.SetActive(false);
    }

    public void ShowGift()
    {
        GiftLabel.gameObject.SetActive(true);
    }
}
