/*
 * Fills the video loading window with localized text and switches it between the loading and
 * reward-processing messages. Init also wires the close button to WinMgr.HideVideoLoading.
 */
using UnityEngine;

public class LoadingVideoController : MonoBehaviour {
    public UILabel titleLabel;
    public UILabel subtitleLabel;
    public GameObject closeButton;
    
    public void Init() {
        titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("video_loading");
        subtitleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("video_loading_subtitle");
        
        UIEventListener.Get(closeButton).onClick = delegate {
            WinMgr.GetInstance().HideVideoLoading();
        };
    }
    
    /// <summary>
    /// Sets the same text as Init, without wiring the close button again.
    /// </summary>
    public void SetLoadingStatus() {
        titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("video_loading");
        subtitleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("video_loading_subtitle");
    }
    
    /// <summary>
    /// Replaces the loading text with the reward-processing title and subtitle.
    /// </summary>
    public void SetProcessingStatus() {
        titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("video_processing_rewards");
        subtitleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("video_reward_processing_subtitle");
    }
}
