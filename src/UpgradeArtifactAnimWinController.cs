/*
 * Plays the museum's post-upgrade animation once per artifact, in queue order. ShowMultiple adds
 * artifacts to a queue. RecursiveShow takes one at a time and hands Show a callback: for every
 * artifact but the last, that callback shows the next one; the last gets the caller's callback.
 * PlayQualityAnim picks a star clip from the artifact's quality and, when the clip ends, shows
 * either the close button or the "tap to continue" label. Taps on the close button or on the
 * full-screen collider reset the animation and advance. The collider can also skip a running clip
 * to its end and start the first-time museum tutorial.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
///     Animation to show the player after upgrading artifacts in
///     the museum.
/// </summary>
public class UpgradeArtifactAnimWinController : MonoBehaviour
{
    public GameObject closeButton;
    public UILabel closeButtonLabel;

    public GameObject inputCollider;

    public UILabel titleLabel;
    public UILabel artifactLabel;
    public UILabel[] modifiers;
    public UITexture iconTexture;
    public UITexture newIconTexture;

    public Animation upgradeAnim;
    public UILabel continueLabel;
    public UILabel modifiersTitleLabel;

    private const string ANIM_ONE_STAR = "ArtifactUpgrade1StarAnim";
    private const string ANIM_TWO_STARS = "ArtifactUpgrade2StarAnim";
    private const string ANIM_THREE_STARS = "ArtifactUpgrade3StarAnim";
    private const string ANIM_FOUR_STARS = "ArtifactUpgrade4StarAnim";
    private const string ANIM_FIVE_STARS = "ArtifactUpgrade5StarAnim";

    private Action m_onComplete;

    private bool m_allowClickAnywhere;

    private Queue<Artifact> m_artifactQueue;
    /// <summary>
    /// True while a sequence is running; ShowMultiple then only adds to the queue.
    /// </summary>
    private bool m_isRecursivelyPlaying;

    public void Init()
    {
        m_artifactQueue = new Queue<Artifact>();
        m_isRecursivelyPlaying = false;

        closeButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_ok");
        continueLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("tap_to_continue");
        titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_upgrade_finish_title");
        modifiersTitleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_upgrade_modifier_title");

        UIEventListener.Get(closeButton).onClick = delegate(GameObject go)
        {
            if (m_onComplete != null)
            {
                // Returns the animated objects to the clip's first frame and stops it, so the next
                // artifact starts from a clean pose.
                upgradeAnim.clip.SampleAnimation(upgradeAnim.gameObject, 0f);
                upgradeAnim.Sample();
                upgradeAnim.Stop();

                // With artifacts still queued, the next one is shown through RecursiveShow with
                // the current callback; otherwise the callback runs.
                m_isRecursivelyPlaying = m_artifactQueue.Count > 0;
                if (m_isRecursivelyPlaying)
                {
                    RecursiveShow(m_onComplete);
                }
                else
                {
                    m_onComplete();
                }
            }
        };

        UIEventListener.Get(inputCollider).onClick = delegate
        {
            if (upgradeAnim.isPlaying)
            {
                // A tap during playback sets every state to its end, which skips the rest of the
                // animation.
                foreach (AnimationState animState in upgradeAnim)
                {
                    animState.normalizedTime = 1f;
                }
            }

            if (m_allowClickAnywhere && m_onComplete != null)
            {
                upgradeAnim.clip.SampleAnimation(upgradeAnim.gameObject, 0f);
                upgradeAnim.Sample();
                upgradeAnim.Stop();

                m_isRecursivelyPlaying = m_artifactQueue.Count > 0;
                if (m_isRecursivelyPlaying)
                {
                    RecursiveShow(m_onComplete);
                }
                else
                {
                    m_onComplete();
                }
            }
            else
            {
                // Runs only when no tutorial rail is active and the upgrade stat is below 1. It
                // starts the tutorial, raises the stat and saves, so this branch runs at most once
                // per saved player.
                if (RailsMgr.Instance.RailId == null &&
                    Main.GetInstance().pm.GetTotalStat(TagEnum.STAT_FTUE_MUSEUM_ARTIFACT_UPGRADE) < 1)
                {
                    RailsMgr.Instance.Go("Museum_ArtifactUpgrade", true);
                    Main.GetInstance().pm.SimAdd(TagEnum.STAT_FTUE_MUSEUM_ARTIFACT_UPGRADE, 1);
                    Main.GetInstance().SavePlayerModel();
                }
                closeButton.SetActive(true);
            }
        };
    }

    /// <summary>
    ///     Initalizes and shows the animation window for upgrading artifacts.
    /// </summary>
    private void Show(Artifact artifact, Action onComplete, bool lastOne)
    {
        PlayQualityAnim(artifact);
        
        // The last artifact turns off click-anywhere. Earlier ones hide the close button, which
        // PlayQualityAnim also hides and shows again when the clip ends.
        if (lastOne)
        {
            m_allowClickAnywhere = false;
        }
        else
        {
            closeButton.SetActive(false);
        }

        m_onComplete = onComplete;

        artifactLabel.text = artifact.displayName;
        // Label i shows modifier i, so the modifiers array needs at least as many labels as the
        // artifact has modifiers. A modifier with no config leaves its label as it was.
        for (int i = 0; i < artifact.modifiers.Count; i++)
        {
            var modifier = artifact.modifiers[i];
            var config = Main.gameConfig.artifactModifierConfigs[modifier.modifierId];
            if (config != null)
            {
                var prefix = config.GetPrefix();
                var suffix = config.GetSuffix();

                modifiers[i].text = string.Format("{0} {1}{2}{3}", config.GetDisplayName(), prefix,
                    NumericFormatter.ToDelimitedString(modifier.GetAmount()), suffix);
                // Modifiers whose index is below the quality's integer value are white and the
                // rest grey, e.g. a value of 2 makes modifiers 0 and 1 white and modifier 2 grey.
                if (i < (int)artifact.quality) {
                    modifiers[i].color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
                }
                else {
                    modifiers[i].color = new Color(0.6f, 0.6f, 0.6f, 1.0f);
                }
            }
        }

        Util.SetArtifactTexture(iconTexture, artifact, -1);
        Util.SetArtifactTexture(newIconTexture, artifact, 0);
    }

    public void ShowMultiple(List<Artifact> artifacts, Action onComplete)
    {
        for (int i = 0; i < artifacts.Count; i++)
        {
            m_artifactQueue.Enqueue(artifacts[i]);
        }

        // When a sequence is already running, the new artifacts join its queue and this call's
        // onComplete is not used.
        if (!m_isRecursivelyPlaying)
        {
            m_isRecursivelyPlaying = true;
            RecursiveShow(onComplete);
        }
    }

    private void RecursiveShow(Action onComplete)
    {
        if (m_artifactQueue.Count > 0)
        {
            var artifact = m_artifactQueue.Dequeue();

            // With 3 queued, the first two Shows get a callback that recurses and lastOne false;
            // the third gets onComplete and lastOne true.
            bool last = m_artifactQueue.Count <= 0;
            Action onCompleteFunc = last ? onComplete : () => { RecursiveShow(onComplete); };
            Show(artifact, onCompleteFunc, last);
        }
        else
        {
            // An empty queue ends the sequence and calls the callback right away.
            m_isRecursivelyPlaying = false;
            onComplete();
        }
    }

    /// <summary>
    /// Puts the window in click-anywhere mode and replaces the pending callback, so the next
    /// collider tap calls onContinue.
    /// </summary>
    public void ChangeOnContinue(Action onContinue)
    {
        m_allowClickAnywhere = true;

        closeButton.SetActive(false);

        m_onComplete = onContinue;
    }

    private void PlayQualityAnim(Artifact artifact)
    {
        continueLabel.gameObject.SetActive(false);
        closeButton.SetActive(false);
        // Any quality without a case below uses the one-star clip.
        string newAnim = ANIM_ONE_STAR;
        switch (artifact.quality)
        {
            case ArtifactQuality.REMARKABLE:
                newAnim = ANIM_TWO_STARS;
                break;
            case ArtifactQuality.EXCEPTIONAL:
                newAnim = ANIM_THREE_STARS;
                break;
            case ArtifactQuality.IMMACULATE:
                newAnim = ANIM_FOUR_STARS;
                break;
            case ArtifactQuality.PRISTINE:
                newAnim = ANIM_FIVE_STARS;
                break;
        }

        upgradeAnim.clip = upgradeAnim.GetClip(newAnim);
        // Puts the objects into the clip's first frame before playing, so no pose is left over
        // from an earlier clip.
        upgradeAnim.clip.SampleAnimation(upgradeAnim.gameObject, 0f);
        upgradeAnim.Play(newAnim, PlayMode.StopAll);

        Util.WaitSeconds(upgradeAnim.clip.length, () =>
        {
            // The flag is read when the clip ends, not when it starts, so a ChangeOnContinue or
            // Show made during playback decides which control appears.
            if (m_allowClickAnywhere)
            {
                continueLabel.gameObject.SetActive(true);
                closeButton.SetActive(false);
            }
            else
            {
                continueLabel.gameObject.SetActive(false);
                closeButton.SetActive(true);
            }
        });
    }
}
