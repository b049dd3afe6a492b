/*
 * Shows the result of an artifact modifier level-up. Show fills in the artifact name, the
 * modifier's old and new amounts, the level reached, the star count and an icon, then plays the
 * clip from frame 0. Init must run first because it wires both click handlers. Tapping the input
 * area skips the playback; with a callback set, that tap or the close button rewinds the clip,
 * stops it and runs the callback that Show stored. The close button also opens the
 * upgraded-artifact window when any upgraded artifacts are recorded.
 */
using System.Collections.Generic;
using UnityEngine;

public class ArtifactLevelUpAnimWinController : MonoBehaviour
{
	public GameObject closeButton;

	public UILabel closeButtonLabel;

	public UILabel continueLabel;

	public GameObject inputCollider;

	public UILabel titleLabel;

	public UILabel artifactLabel;

	public UITexture iconTexture;

	public UISprite iconSprite;

	public GameObject[] activeStars;

	public UILabel levelUnlockedLabel;

	public UILabel modifierLabel;

	public UILabel modifierOldAmountLabel;

	public UILabel modifierNewAmountLabel;

	public Animation levelUpAnim;

	private const string LEVEL_UP_ANIM = "ArtifactLevelUpAnim";

	private System.Action m_onComplete;

	private Artifact m_artifact;

	private int m_index;

	/// <summary>
	/// Same value as the 1.25 literal that the input handler uses to cap icon scale.
	/// </summary>
	private const float FINAL_SCALE = 1.25f;

	public void Init()
	{
		closeButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_ok");
		continueLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("tap_to_continue");
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("level_up_message");
		UIEventListener.Get(closeButton).onClick = delegate
		{
			if (m_onComplete != null)
			{
				// Sampling frame 0 before stopping puts the animated objects back in their
				// starting pose instead of leaving them where playback stopped.
				levelUpAnim.clip.SampleAnimation(levelUpAnim.gameObject, 0f);
				levelUpAnim.Sample();
				levelUpAnim.Stop();
				m_onComplete();
			}
			if (Main.GetInstance().pm.sm.GetUpgradedArtifacts().Count > 0)
			{
				// Gathers stored and active artifacts and keeps those whose id is in the upgraded
				// set, so the next window gets Artifact objects and not ids.
				List<Artifact> list = Main.GetInstance().pm.sm.GetArtifactInventory(ArtifactCategory.ALL, ArtifactRegion.ALL, MuseumWing.ALL);
				list.AddRange(Main.GetInstance().pm.sm.GetActiveArtifacts(MuseumWing.ALL, ArtifactCategory.ALL, ArtifactRegion.ALL));
				List<Artifact> list2 = new List<Artifact>();
				foreach (Artifact item in Extensions._foreach(list))
				{
					if (Main.GetInstance().pm.sm.GetUpgradedArtifacts().Contains(item.id))
					{
						list2.Add(item);
					}
				}
				WinMgr.GetInstance().ShowUpgradeArtifactAnimWin(list2, true);
			}
		};
		UIEventListener.Get(inputCollider).onClick = delegate
		{
			if (levelUpAnim.isPlaying)
			{
				foreach (AnimationState item in levelUpAnim)
				{
					// A normalizedTime of 1 moves each state to its last frame, which ends the
					// animation at once.
					item.normalizedTime = 1f;
				}
				// 4.6875 is the squared length of (1.25, 1.25, 1.25), so an icon left larger than
				// FINAL_SCALE is set back to exactly 1.25.
				if (iconSprite.transform.localScale.sqrMagnitude > 4.6875f)
				{
					iconSprite.transform.localScale = 1.25f * Vector3.one;
				}
				if (iconTexture.transform.localScale.sqrMagnitude > 4.6875f)
				{
					iconTexture.transform.localScale = 1.25f * Vector3.one;
				}
			}
			if (m_onComplete != null)
			{
				levelUpAnim.clip.SampleAnimation(levelUpAnim.gameObject, 0f);
				levelUpAnim.Sample();
				levelUpAnim.Stop();
				m_onComplete();
			}
			else
			{
				// With no callback the tap cannot close the window, so the close button is shown
				// instead.
				closeButton.SetActive(true);
			}
		};
	}

	public void Show(Artifact artifact, int index, System.Action onComplete)
	{
		m_artifact = artifact;
		m_index = index;
		m_onComplete = onComplete;
		artifactLabel.text = m_artifact.displayName;
		ArtifactModifier artifactModifier = m_artifact.modifiers[m_index];
		ArtifactModifierConfig artifactModifierConfig = Main.gameConfig.artifactModifierConfigs[artifactModifier.modifierId];
		string prefix = artifactModifierConfig.GetPrefix();
		string suffix = artifactModifierConfig.GetSuffix();
		modifierNewAmountLabel.text = prefix + NumericFormatter.ToDelimitedString(artifactModifier.GetAmount()) + suffix;
		modifierOldAmountLabel.text = prefix + NumericFormatter.ToDelimitedString(artifactModifier.GetPreviousLevelAmount()) + suffix;
		modifierLabel.text = artifactModifierConfig.GetDisplayName();
		levelUnlockedLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_modifier_next_level_reached"), NumericFormatter.ToDelimitedString(m_artifact.level));
		for (int i = 0; i < activeStars.Length; i++)
		{
			// Stars with an index below the quality are lit: for quality 3 and five stars, indices
			// 0-2 show and 3-4 hide.
			if (i < (int)m_artifact.quality)
			{
				activeStars[i].SetActive(true);
			}
			else
			{
				activeStars[i].SetActive(false);
			}
		}
		// Non-legendary artifacts use the texture when artifact shaders are on; otherwise the
		// sprite is used at pixel-perfect size times 1.
		if ((bool)GlobalVars.UseArtifactShaders && m_artifact.category != ArtifactCategory.LEGENDARY)
		{
			iconSprite.gameObject.SetActive(false);
			iconTexture.gameObject.SetActive(true);
			Util.SetArtifactTexture(iconTexture, m_artifact);
		}
		else
		{
			iconSprite.gameObject.SetActive(true);
			iconTexture.gameObject.SetActive(false);
			iconSprite.SetUISpriteNameUsingXmlId(m_artifact.spriteName);
			WinMgr.MakePixelPerfectTimesPercent(iconSprite, 1f);
		}
		levelUpAnim.clip.SampleAnimation(levelUpAnim.gameObject, 0f);
		levelUpAnim.Sample();
		levelUpAnim.Play();
	}
}
