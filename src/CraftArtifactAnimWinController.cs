/*
 * Runs the window that reveals newly crafted artifacts. Init sets up the animation-finished
 * callback and the tap, close and break handlers. Show or ShowMultiple then fills in the labels,
 * icon and wing visuals for an artifact and starts its clips. A single craft first plays the base
 * clip, whose end starts a clip chosen by the artifact's quality; ShowMultiple goes through a list
 * one artifact at a time, linking each artifact's completion to the next call. Breaking an
 * artifact passes through confirmation popups and a breakdown request guarded by requestInFlight,
 * then ends on the same close path that runs the completion callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CraftArtifactAnimWinController : MonoBehaviour
{
	public GameObject closeButton;

	public UILabel closeButtonLabel;

	public GameObject sellButton;

	public UILabel sellButtonLabel;

	/// <summary>
	/// Set by BreakDown until the breakdown callback returns; while it is set, break clicks only
	/// show a please-wait message.
	/// </summary>
	public bool requestInFlight;

	public GameObject inputCollider;

	public UILabel titleLabel;

	public UILabel categoryLabel;

	public UISprite categorySprite;

	public UITexture iconTexture;

	public UILabel modifierTitleLabel;

	public UILabel[] modifiers;

	public Animation craftAnim;

	public UILabel continueLabel;

	public GameObject wwIcon;

	public GameObject peaceIcon;

	public GameObject wwContainer;

	public GameObject peaceContainer;

	public GameObject wwBackground;

	private const string BASE_ANIM = "MuseumCraftBaseAnim";

	private const string ANIM_ZERO_STARS = "MuseumCraftAnim_0Stars";

	private const string ANIM_ONE_STAR = "MuseumCraftAnim_1Star";

	private const string ANIM_TWO_STARS = "MuseumCraftAnim_2Stars";

	private const string ANIM_THREE_STARS = "MuseumCraftAnim_3Stars";

	private const string ANIM_FOUR_STARS = "MuseumCraftAnim_4Stars";

	private const string ANIM_FIVE_STARS = "MuseumCraftAnim_5Stars";

	private const float FINAL_TEXTURE_SCALE = 1.35f;

	/// <summary>
	/// Runs when the current artifact is done with; inside ShowMultiple it is a closure that shows
	/// the next artifact in the list.
	/// </summary>
	private Action m_onComplete;

	/// <summary>
	/// Set by ShowMultiple, after its inner Show call, for every artifact except the last, so a tap
	/// after the clip ends moves on instead of waiting for a button.
	/// </summary>
	private bool m_allowClickAnywhere;

	private Artifact m_curArtifact;

	private int m_numAnimToPlay;

	/// <summary>
	/// Counts clips started since the last reset; a value of 1 means only the base clip has
	/// started, so Show leaves the quality clip to the animation-finished callback.
	/// </summary>
	private int m_curNumPlayed;

	public void Init()
	{
		requestInFlight = false;
		// Init sets the static labels and all handlers that Show depends on, so it has to run
		// before the window is used.
		closeButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("world_map_continue");
		modifierTitleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_modifier_title");
		continueLabel.text = string.Empty;
		continueLabel.gameObject.SetActive(false);
		// This runs when the current clip finishes. After the base clip it starts the quality
		// clip. After a quality clip it shows the close and break buttons.
		craftAnim.GetComponent<UIAnimationController>().Init(delegate
		{
			if (m_curArtifact != null)
			{
				if (craftAnim.clip != null && craftAnim.clip.name == BASE_ANIM)
				{
					PlayQualityAnim(m_curArtifact);
				}
				else
				{
					continueLabel.text = string.Empty;
					closeButton.SetActive(true);
					ShowSellButton(m_curArtifact);
				}
			}
		});
		UIEventListener.Get(closeButton).onClick = delegate
		{
			OnClickCloseButton();
		};
		UIEventListener.Get(inputCollider).onClick = delegate
		{
			// A tap while a clip is playing skips it by moving every state to its end.
			if (craftAnim.isPlaying)
			{
				foreach (AnimationState state in craftAnim)
				{
					state.normalizedTime = 1f;
				}
				// 5.4675 is the squared length of the final uniform scale, 3 × 1.35², so if a
				// quality clip is skipped before the icon reaches 1.35 on each axis, the icon is
				// snapped to that size.
				if (craftAnim.clip.name != BASE_ANIM && iconTexture.transform.localScale.sqrMagnitude < 5.4675f)
				{
					iconTexture.transform.localScale = FINAL_TEXTURE_SCALE * Vector3.one;
				}
			}
			else
			{
				continueLabel.text = string.Empty;
				if (m_allowClickAnywhere && m_onComplete != null)
				{
					// Rewinding the clip to frame 0 and stopping it resets the window's pose
					// before the callback shows the next artifact.
					craftAnim.clip.SampleAnimation(craftAnim.gameObject, 0f);
					craftAnim.Sample();
					craftAnim.Stop();
					m_onComplete();
				}
				else
				{
					// Outside the multi-artifact chain, a tap after the clip ends shows the
					// buttons rather than closing the window.
					closeButton.SetActive(true);
					ShowSellButton(m_curArtifact);
				}
			}
		};
		UIEventListener.Get(sellButton).onClick = delegate
		{
			DBG.AddEventHistory("artifact_info_win_break_click");
			// A pending request in either this window or the level-up window blocks another break.
			if (requestInFlight || ArtifactModifierLevelUpWinController.requestInFlight)
			{
				GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_please_wait"));
			}
			else if (RailsMgr.Instance.RailId == null && Main.GetInstance().pm.GetTotalStat(TagEnum.STAT_FTUE_ARTIFACT_BREAK_SINGLE) < 1)
			{
				// On the first break with no rail active, the tutorial rail takes over and no
				// popup is shown; both tutorial stats are raised and saved at once, so later
				// clicks skip this branch.
				RailsMgr.Instance.Go("Artifact_BreakSingle", startNextStep: true);
				Main.GetInstance().pm.SimAdd(TagEnum.STAT_FTUE_ARTIFACT_BREAK_SINGLE, 1);
				Main.GetInstance().pm.SimAdd(TagEnum.STAT_FTUE_ARTIFACT_BREAK, 1);
				Main.GetInstance().SavePlayerModelImmediate();
			}
			else
			{
				List<TagEnum> payoutTags;
				string payoutText = string.Empty;
				// Legendary artifacts list their own payout; all others pay renown as fragments
				// and the modified worth as blueprints, the same amounts ShowSellButton shows.
				if (m_curArtifact.category == ArtifactCategory.LEGENDARY)
				{
					payoutText = m_curArtifact.PrintLegendaryPayout(string.Empty, ", ");
					payoutTags = new List<TagEnum>(m_curArtifact.LegendaryBreakdownPayout().Keys);
				}
				else
				{
					payoutText = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_break_value"), NumericFormatter.ToDelimitedString(m_curArtifact.renown), UIMarkup.GetResourceTextIcon(TagEnum.MYSTERIOUS_FRAGMENT), NumericFormatter.ToDelimitedString(Util.GetModifiedArtifactBlueprintWorth(m_curArtifact.worth)), UIMarkup.GetResourceTextIcon(TagEnum.ARTIFACT_LEVELUP1));
					payoutTags = new List<TagEnum>
					{
						TagEnum.MYSTERIOUS_FRAGMENT,
						TagEnum.ARTIFACT_LEVELUP1
					};
				}
				// Renown of 2000 or more selects the high-quality warning text; both branches
				// confirm into TryBreakArtifact.
				if (m_curArtifact.renown >= 2000)
				{
					string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_breakdown_artifact_title");
					string bodyText = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_breakdown_hq_artifact_body"), m_curArtifact.displayName, payoutText);
					WinMgr.GetInstance().ShowYesNoPopup(title, bodyText, payoutTags, TryBreakArtifact);
				}
				else
				{
					string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_breakdown_artifact_title");
					string bodyText = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_breakdown_artifact_body"), m_curArtifact.displayName, payoutText);
					WinMgr.GetInstance().ShowYesNoPopup(title, bodyText, payoutTags, TryBreakArtifact);
				}
			}
		};
	}

	/// <summary>
	/// Fills the window for one artifact and starts its clips. With singleCraft it resets the
	/// counter and plays the base clip first. Otherwise it plays the quality clip unless the
	/// counter is 1, which ShowMultiple leaves after starting the base clip itself. The buttons
	/// stay hidden until the clip ends or the player taps.
	/// </summary>
	public void Show(Artifact artifact, Action onComplete, bool lastOne, bool singleCraft = false)
	{
		m_onComplete = onComplete;
		m_curArtifact = artifact;
		titleLabel.text = artifact.GetTitleColor() + artifact.displayName + UIMarkup.endMarkup;
		if (m_curArtifact.wing == MuseumWing.WAR)
		{
			// Only the WAR and PEACE wings set the category text; any other wing keeps the text
			// from before.
			categoryLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_artifact_category_ww"), Main.gameConfig.artifactDisplayConfig.GetCategoryDisplayName(artifact.category));
		}
		else if (m_curArtifact.wing == MuseumWing.PEACE)
		{
			categoryLabel.text = Main.gameConfig.artifactDisplayConfig.GetCategoryDisplayName(artifact.category);
		}
		categorySprite.SetUISpriteNameUsingXmlId(Main.gameConfig.artifactDisplayConfig.GetCategorySpriteName(artifact.category), false);
		WinMgr.MakePixelPerfectTimesPercent(categorySprite, 0.6f);
		wwIcon.SetActive(m_curArtifact.wing == MuseumWing.WAR);
		peaceIcon.SetActive(m_curArtifact.wing == MuseumWing.PEACE);
		wwContainer.SetActive(m_curArtifact.wing == MuseumWing.WAR);
		peaceContainer.SetActive(m_curArtifact.wing == MuseumWing.PEACE);
		wwBackground.SetActive(m_curArtifact.wing == MuseumWing.WAR);
		modifierTitleLabel.color = ((m_curArtifact.wing == MuseumWing.PEACE) ? new Color(0.973f, 0.965f, 0.808f, 1f) : new Color(0.765f, 0.796f, 0.906f, 1f));
		modifierTitleLabel.effectColor = ((m_curArtifact.wing == MuseumWing.PEACE) ? new Color(68f / 255f, 0f, 0f, 1f) : new Color(2f / 255f, 33f / 255f, 0.294f, 1f));
		// Each modifier writes to the label at the same index, so the modifiers array must hold at
		// least as many labels as the artifact has modifiers; a null config leaves that label's
		// earlier text in place.
		for (int i = 0; i < artifact.modifiers.Count; i++)
		{
			ArtifactModifier artifactModifier = artifact.modifiers[i];
			ArtifactModifierConfig artifactModifierConfig = Main.gameConfig.artifactModifierConfigs[artifactModifier.modifierId];
			if (artifactModifierConfig != null)
			{
				string prefix = artifactModifierConfig.GetPrefix();
				string suffix = artifactModifierConfig.GetSuffix();
				string modifierColor = artifact.GetModifierColor(i);
				modifiers[i].text = modifierColor + artifactModifierConfig.GetDisplayName() + " " + prefix + NumericFormatter.ToDelimitedString(artifactModifier.GetAmount()) + suffix;
			}
		}
		Util.SetArtifactTexture(iconTexture, artifact, 0);
		if (singleCraft)
		{
			m_curNumPlayed = 0;
			m_numAnimToPlay = 2;
			craftAnim.clip = craftAnim.GetClip("MuseumCraftBaseAnim");
			craftAnim.clip.SampleAnimation(craftAnim.gameObject, 0f);
			craftAnim.Sample();
			craftAnim.Play("MuseumCraftBaseAnim", PlayMode.StopAll);
			m_curNumPlayed++;
		}
		else if (m_curNumPlayed != 1)
		{
			PlayQualityAnim(m_curArtifact);
		}
		m_allowClickAnywhere = false;
		continueLabel.text = string.Empty;
		closeButton.SetActive(false);
		sellButton.SetActive(false);
	}

	/// <summary>
	/// Uses up the caller's list from the front. Example with three artifacts and firstOne: the
	/// base clip starts (counter 1) and the first Show waits for it before the first quality clip.
	/// The second and third Shows each start their quality clip at once. The last artifact goes
	/// through Show with click-anywhere off, so its buttons wait for a close or break click.
	/// </summary>
	public void ShowMultiple(List<Artifact> artifacts, Action onComplete, bool firstOne = false)
	{
		if (artifacts.Count == 1)
		{
			Show(artifacts[0], onComplete, lastOne: true, firstOne);
			return;
		}
		if (firstOne)
		{
			m_curNumPlayed = 0;
			m_numAnimToPlay = 1 + artifacts.Count;
			craftAnim.clip = craftAnim.GetClip("MuseumCraftBaseAnim");
			craftAnim.clip.SampleAnimation(craftAnim.gameObject, 0f);
			craftAnim.Sample();
			craftAnim.Play("MuseumCraftBaseAnim");
			m_curNumPlayed++;
		}
		Artifact artifact = artifacts[0];
		artifacts.RemoveAt(0);
		Show(artifact, delegate
		{
			ShowMultiple(artifacts, onComplete);
		}, lastOne: false);
		// Set after Show, because Show clears it.
		m_allowClickAnywhere = true;
	}

	/// <summary>
	/// Any quality not named in the switch falls back to the zero-star clip. Sampling frame 0
	/// before Play applies the clip's starting pose right away. The counter increment takes it past
	/// 1, so later Show calls start quality clips directly.
	/// </summary>
	private void PlayQualityAnim(Artifact artifact)
	{
		if (craftAnim.isPlaying)
		{
			craftAnim.Stop();
		}
		string text = "MuseumCraftAnim_0Stars";
		switch (artifact.quality)
		{
		case ArtifactQuality.STANDARD:
			text = "MuseumCraftAnim_1Star";
			break;
		case ArtifactQuality.REMARKABLE:
			text = "MuseumCraftAnim_2Stars";
			break;
		case ArtifactQuality.EXCEPTIONAL:
			text = "MuseumCraftAnim_3Stars";
			break;
		case ArtifactQuality.IMMACULATE:
			text = "MuseumCraftAnim_4Stars";
			break;
		case ArtifactQuality.PRISTINE:
			text = "MuseumCraftAnim_5Stars";
			break;
		}
		craftAnim.clip = craftAnim.GetClip(text);
		craftAnim.clip.SampleAnimation(craftAnim.gameObject, 0f);
		craftAnim.Play(text, PlayMode.StopAll);
		m_curNumPlayed++;
		continueLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("tap_to_continue");
		closeButton.SetActive(false);
		sellButton.SetActive(false);
	}

	private void TryBreakArtifact()
	{
		// Checks each currency against the overflow limit. If either is at or above it, a warning
		// names both currencies or just the full one, and Yes still breaks; otherwise the break
		// happens at once.
		bool fragmentsFull = Main.GetInstance().pm.sm.GetCurrency(TagEnum.MYSTERIOUS_FRAGMENT) >= GlobalVars.CurrencyOverflowLimit;
		bool blueprintsFull = Main.GetInstance().pm.sm.GetCurrency(TagEnum.ARTIFACT_LEVELUP1) >= GlobalVars.CurrencyOverflowLimit;
		if (fragmentsFull || blueprintsFull)
		{
			string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_breakdown_artifact_title");
			string text = string.Empty;
			if (fragmentsFull && blueprintsFull)
			{
				text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_breakdown_max_fragment_blueprint_body"), m_curArtifact.displayName);
			}
			else
			{
				string resourceText = string.Empty;
				resourceText = ((!fragmentsFull) ? (UIMarkup.GetResourceTextName(TagEnum.ARTIFACT_LEVELUP1) + " " + UIMarkup.GetResourceTextIcon(TagEnum.ARTIFACT_LEVELUP1)) : (UIMarkup.GetResourceTextName(TagEnum.MYSTERIOUS_FRAGMENT) + " " + UIMarkup.GetResourceTextIcon(TagEnum.MYSTERIOUS_FRAGMENT)));
				text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_breakdown_max_fragment_body"), resourceText, m_curArtifact.displayName);
			}
			WinMgr.GetInstance().ShowYesNoPopup(title, text, BreakDown);
		}
		else
		{
			BreakDown();
		}
	}

	/// <summary>
	/// Hides the level-up and upgrade windows, shows the saving animation and sends this one
	/// artifact for breakdown. The callback clears requestInFlight and closes through
	/// OnClickCloseButton, which in a multi-artifact chain moves on to the next artifact.
	/// </summary>
	private void BreakDown()
	{
		WinMgr.GetInstance().HideArtifactModLevelUpWin();
		WinMgr.GetInstance().HideUpgradeArtifactWin();
		WinMgr.GetInstance().ShowSavingAnimation();
		requestInFlight = true;
		List<Artifact> artifacts = new List<Artifact>
		{
			m_curArtifact
		};
		Main.GetInstance().pm.sm.BreakdownArtifact(artifacts, delegate
		{
			requestInFlight = false;
			WinMgr.GetInstance().HideSavingAnimation();
			OnClickCloseButton();
		});
	}

	/// <summary>
	/// Resets the base clip to its first frame and stops it, so the next Show starts from the base
	/// pose; with no completion callback the window only hides its buttons.
	/// </summary>
	private void OnClickCloseButton()
	{
		closeButton.SetActive(false);
		sellButton.SetActive(false);
		continueLabel.text = string.Empty;
		DBG.AddEventHistory("craft_artifact_anim_win_close_click");
		if (m_onComplete != null)
		{
			craftAnim.clip = craftAnim.GetClip("MuseumCraftBaseAnim");
			craftAnim.clip.SampleAnimation(craftAnim.gameObject, 0f);
			craftAnim.Sample();
			craftAnim.Stop();
			m_onComplete();
		}
	}

	private void ShowSellButton(Artifact artifact)
	{
		string text = string.Empty;
		// Non-legendary artifacts show the renown followed by the fragment icon, then the modified
		// blueprint worth with its icon; legendary artifacts print their own payout with plus
		// prefixes and space separators.
		text = ((artifact.category != ArtifactCategory.LEGENDARY) ? string.Format("+{0}{1} +{2}{3}", NumericFormatter.ToDelimitedString(artifact.renown), UIMarkup.GetResourceTextIcon(TagEnum.MYSTERIOUS_FRAGMENT), NumericFormatter.ToDelimitedString(Util.GetModifiedArtifactBlueprintWorth(artifact.worth)), UIMarkup.GetResourceTextIcon(TagEnum.ARTIFACT_LEVELUP1)) : artifact.PrintLegendaryPayout("+", " "));
		sellButtonLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_break_button_label"), text);
		sellButton.SetActive(true);
	}
}
