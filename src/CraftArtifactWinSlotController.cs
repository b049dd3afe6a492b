/*
 * Controls one slot in the crafting grid, which Init configures as a video, single or multi craft
 * option. Init binds the slot's button to the owner's callback, and UpdateUI shows the matching
 * containers along with either a price or the video label. For video slots, Update runs every
 * frame to show a countdown while the daily allowance is used up, then performs one full UpdateUI
 * when the allowance returns.
 */
using System;
using UnityEngine;

public class CraftArtifactWinSlotController : MonoBehaviour {

    public UILabel titleLabel;
    public UnityEngine.GameObject defaultSlotContainer;

    public UnityEngine.GameObject craftButton;
    public UILabel craftButtonLabel;
    public UnityEngine.GameObject singleCraftContainer;
    public UnityEngine.GameObject multiCraftContainer;

    public UnityEngine.GameObject videoSlotContainer;
    public UnityEngine.GameObject videoButton;
    public UILabel videoButtonLabel;
    public UILabel freeLabel;

    /// <summary>
    /// Set by Init; UpdateUI and UpdateTimeUI branch on it.
    /// </summary>
    private CraftArtifactSlotType m_slotType;
    private ArtifactCraftableCategory m_craftableCategory;
    /// <summary>
    /// Set while the countdown is shown, so UpdateTimeUI can restore the normal video label once
    /// the allowance returns.
    /// </summary>
    private bool hasVideoRefreshElapsed = false;

    /// <summary>
    /// Video slots listen on videoButton and the others on craftButton. The callback is
    /// null-checked at click time, and the button is renamed by slot type before the UI is filled
    /// in.
    /// </summary>
    public void Init(CraftArtifactSlotType slotType, ArtifactCraftableCategory craftableCategory, System.Action callback)
    {
        m_slotType = slotType;
        m_craftableCategory = craftableCategory;
        UnityEngine.GameObject button = slotType == CraftArtifactSlotType.Video ? videoButton : craftButton;
        
        UIEventListener.Get(button).onClick = delegate (UnityEngine.GameObject go)
        {
            if (callback != null) callback();
        };

        switch (slotType)
        {
            case CraftArtifactSlotType.Multi:
                button.name = "MultiCraftButton";
                break;
            case CraftArtifactSlotType.Single:
                button.name = "SingleCraftButton";
                break;
            case CraftArtifactSlotType.Video:
                button.name = "VideoCraftButton";
                break;
        }

        UpdateUI();
    }

    public void UpdateUI()
    {
        switch (m_slotType)
        {
            case CraftArtifactSlotType.Video:
                titleLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("craft_artifact_label"), 1);
                singleCraftContainer.SetActive(true);
                multiCraftContainer.SetActive(false);
                defaultSlotContainer.SetActive(false);
                videoSlotContainer.SetActive(true);

                // With views left, the free label shows the daily amount and the button is
                // highlighted; otherwise the label is hidden and the button grayed out.
                if (Main.GetInstance().pm.CanWatchArtifactVideo())
                {
                    freeLabel.gameObject.SetActive(true);
                    freeLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("video_ad_x_per_day"), GlobalVars.VideoRewardArtifactWatchAmount);
                    Util.BlueOutOtherButton(videoButton.GetComponent<UIButton>());
                }
                else
                {
                    freeLabel.gameObject.SetActive(false);
                    Util.GrayOutOtherButton(videoButton.GetComponent<UIButton>());
                }

                break;
            case CraftArtifactSlotType.Single:
                titleLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("craft_artifact_label"), 1);
                singleCraftContainer.SetActive(true);
                multiCraftContainer.SetActive(false);
                defaultSlotContainer.SetActive(true);
                videoSlotContainer.SetActive(false);
                break;
            case CraftArtifactSlotType.Multi:
                titleLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("craft_artifact_multi_label"), Main.gameConfig.artifactCraftingConfig.craftMultipleAmount);
                singleCraftContainer.SetActive(false);
                multiCraftContainer.SetActive(true);
                defaultSlotContainer.SetActive(true);
                videoSlotContainer.SetActive(false);
                break;
            // Other slot types get only the single-craft title; their containers are left as they
            // are.
            default:
                titleLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("craft_artifact_label"), 1);
                break;
        }

        // Video slots show the video title instead of a price. Other slots show their cost, in the
        // error color when the player holds less than it.
        if (m_slotType == CraftArtifactSlotType.Video)
        {
            videoButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("video_ad_title");
        }
        else if (CostCheck(m_craftableCategory))
        {
            craftButtonLabel.text = NumericFormatter.ToDelimitedString(m_craftableCategory.cost) + UIMarkup.GetResourceTextIcon(m_craftableCategory.costKey);
        } 
        else
        {
            craftButtonLabel.text = UIMarkup.errorColor + NumericFormatter.ToDelimitedString(m_craftableCategory.cost) + UIMarkup.endMarkup + UIMarkup.GetResourceTextIcon(m_craftableCategory.costKey);
        }
    }

    private bool CostCheck(ArtifactCraftableCategory acc)
    {
        return Main.GetInstance().pm.GetTotalStat(acc.costKey) >= acc.cost;
    }

    private void Update()
    {
        UpdateTimeUI();
    }

    /// <summary>
    /// Rewrites the countdown every frame while the allowance is used up. On the first frame after
    /// it becomes available, the flag is cleared and UpdateUI runs once, restoring the title and
    /// the highlighted button.
    /// </summary>
    private void UpdateTimeUI()
    {
        if (m_slotType == CraftArtifactSlotType.Video)
        {
            if (GlobalVars.EnableVideoRewardsMuseum && !Main.GetInstance().pm.CanWatchArtifactVideo())
            {
                double artTime = Main.GetInstance().pm.GetArtifactVideoResetTime() - Main.getUnwarpedTime();
                string artValue = UIMarkup.GetTimeString(artTime, false);
                videoButtonLabel.text = artValue;
                hasVideoRefreshElapsed = true;
            }
            else if (hasVideoRefreshElapsed)
            {
                hasVideoRefreshElapsed = false;
                UpdateUI();
            }
        }
    }
}
