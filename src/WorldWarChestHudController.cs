/*
 * Shows which of two warring sides leads by moving a progress bar and playing chest animations.
 * Init sets visibility and wires the button. SetNewTarget turns stars, then destruction, then
 * battle time into a bar position and plays a start clip. UpdateUI, called each frame, eases the
 * bar there over animDurationSeconds, then plays an end clip picked by the bar's half. OnDisable
 * jumps straight to that end state.
 */
using System;
using UnityEngine;

/// <summary>
/// UI that shows the world war chest moving between the two warring sides.
/// </summary>
[Serializable]
public class WorldWarChestHudController
{
    #region Inspector Fields
    [SerializeField] private UIProgressBar warChestProgress;
    [SerializeField] private GameObject    warChestVisibility;
    [SerializeField] private GameObject    warChestButton;
    [SerializeField] private Animation     chestAnim;
    [SerializeField][Range(0.0f, 30.0f)] private float animDurationSeconds = 2.0f;
    #endregion

    private float m_curDurationSeconds = 0.0f;
    /// <summary>
    /// Positions below 0.5 select the Ally end clip and positions above it the Enemy clip.
    /// </summary>
    private float m_targetPosition = 0.5f; // CENTER OF PROGRESS
    private bool  m_isPlaying      = false;

    public void Init()
    {
        bool inClan = (Main.GetInstance().pm.GetClanId2() != -1);
        bool isWindowOpen = (WinMgr.GetInstance().IsWorldWarReportScreenActive() || WinMgr.GetInstance().IsWorldWarPostScreenActive());
        // The chest shows only if the feature is on, neither report nor post screen is open, and
        // the clan id is not -1.
        warChestVisibility.SetActive(GlobalVars.worldWarChestEnabled && !isWindowOpen && inClan);

        UIEventListener.Get(warChestButton).onClick = onClick =>
        {
            if (!RailsMgr.Instance.ShouldAllowWorldWarAction())
            { return; }

            // A tutorial that CheckAndGo reports as started takes the click, so the encyclopedia
            // opens only once it is not needed.
            if (RailsMgr.Instance.CheckAndGo(TagEnum.STAT_FTUE_WORLD_WAR_CHEST_INTRO, "world_war_chest_intro", true))
            { return; }

            WinMgr.GetInstance().HideChatWin();
            WinMgr.GetInstance().HideWorldWarChooseParticipants(); // don't allow world war programming to show over this
            WinMgr.GetInstance().ShowEncyclopediaWin(EncyclopediaConfig.Topic.WORLD_WAR, "encyclopedia_entry_worldwar_war_chests");
        };
    }

    public void SetNewTarget(int starsA, int starsB, float destructionPercentA, float destructionPercentB,
                             double battleTimeA, double battleTimeB, WorldWarConfig config)
    {
        float target = 0.0f;

        // Stars decide first; destruction breaks star ties, then battle time, where the smaller
        // time favours side A. With 1 star per tick and a tick amount of 0.1, starsA 5 versus
        // starsB 3 gives 0.5 - 2 * 0.1 = 0.3.
        if (starsA != starsB)
        {
            target = (starsA - starsB) / config.warChestStarsPerMoveTick;
        }
        else if (destructionPercentA != destructionPercentB)
        {
            target = (destructionPercentA - destructionPercentB) / config.warChestDestructPerMoveTick;
        }
        else
        {
            target = (float)(battleTimeB - battleTimeA) / config.warChestBattleTimePerMoveTick;
        }

        target = 0.5f - (target * config.warChestMoveTickAmount);
        target = Mathf.Clamp(target, 0.0f, 1.0f);

        // An unchanged target leaves any running animation alone instead of restarting it.
        if (target == m_targetPosition)
        { return; }

        m_targetPosition = target;

        string start = string.Empty;
        // The start clip is chosen from the current bar value, so a bar already at the new target
        // plays the shake clip.
        if (m_targetPosition < warChestProgress.value)
        { start = ANIMATION_START_LEFT; }
        else if (m_targetPosition > warChestProgress.value)
        { start = ANIMATION_START_RIGHT; }
        else
        { start = ANIMATION_START_TIED; }

        chestAnim.Play(start, PlayMode.StopAll);
        m_isPlaying        = true;
        m_curDurationSeconds = 0.0f;
    }

    public void OnDisable()
    {
        m_curDurationSeconds = animDurationSeconds;
        // The value is set first because the end clip is chosen from it.
        warChestProgress.value = m_targetPosition;
        m_isPlaying = false;
        var clip = chestAnim.GetClip(GetEndAnimationClipName());
        // Sampling the clip's last frame applies its final pose at once.
        clip.SampleAnimation(chestAnim.gameObject, clip.length);
        chestAnim.Stop();
    }

    public void UpdateUI()
    {
        if (!m_isPlaying)
        { return; }

        // A duration of zero or less skips straight to the end, so t is never divided by zero.
        if (m_curDurationSeconds >= animDurationSeconds || animDurationSeconds <= 0.0f)
        {
            warChestProgress.value = m_targetPosition;
            m_isPlaying = false;

            chestAnim.Play(GetEndAnimationClipName(), PlayMode.StopAll);
        }
        else
        {
            float t = m_curDurationSeconds / animDurationSeconds;

            // Each frame covers fraction t of the remaining gap from the current value, so motion
            // is eased rather than linear.
            warChestProgress.value = Mathf.Lerp(warChestProgress.value, m_targetPosition, t);
            m_curDurationSeconds += Time.deltaTime;
        }
    }

    private string GetEndAnimationClipName()
    {
        string endName = string.Empty;
        // A bar exactly at 0.5 counts as tied.
        if (warChestProgress.value < 0.5f)
        { endName = ANIMATION_END_ALLY; }
        else if (warChestProgress.value > 0.5f)
        { endName = ANIMATION_END_ENEMY; }
        else
        { endName = ANIMATION_END_TIED; }
        return endName;
    }

    #region Constants
    private const string ANIMATION_END_ALLY   = "WarChestAlly";
    private const string ANIMATION_END_ENEMY  = "WarChestEnemy";
    private const string ANIMATION_END_TIED   = "WarChestTied";
    private const string ANIMATION_START_LEFT = "WarChestMoveLeft";
    private const string ANIMATION_START_RIGHT = "WarChestMoveRight";
    private const string ANIMATION_START_TIED  = "WarChestShake";
    #endregion
}
