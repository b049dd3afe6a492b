/*
 * Draws one entry in an artifact selection list. Init fills it from an artifact, or draws an
 * unassign entry when the artifact is null, and hooks the info, finish-upgrade and whole-slot
 * clicks. While the artifact upgrades, FixedUpdate swaps the star row for a finish-upgrade panel
 * and rewrites the gem cost only when it changes. Clicking an upgrading slot offers to finish the
 * upgrade; clicking any other slot makes it the shared select window's selection. Finishing
 * charges the gem cost for the remaining time, saves, and completes the upgrade locally.
 */
using System;
using UnityEngine;

public class ArtifactSelectSlotController : MonoBehaviour
{
	/// <summary>
	/// Wing-specific group of frame and selection sprites. Init shows the peace or the war set's
	/// container depending on the artifact's wing.
	/// </summary>
	[Serializable]
	public class SpriteSet
	{
		public GameObject container;

		public GameObject selectedSprite;

		public GameObject legendarySelectedSprite;

		public GameObject legendaryUnselectedContainer;
	}

	public GameObject infoButton;

	public GameObject[] starsFilled;

	public GameObject starsContainer;

	public UISprite starsBackground;

	public UILabel levelValueLabel;

	public GameObject levelContainer;

	public UISprite iconSprite;

	public UITexture iconTexture;

	public UILabel nameLabel;

	public GameObject finishUpgradeContainer;

	public GameObject finishUpgradeButton;

	public UILabel finishUpgradeLabel;

	public UILabel upgradeTimeLabel;

	public UILabel upgradingLabel;

	/// <summary>
	/// Last cost written to finishUpgradeLabel. Init sets it to -1 so the first upgrading
	/// FixedUpdate always writes the label.
	/// </summary>
	private int m_cachedCost;

	/// <summary>
	/// Checked before TryFinishUpgrade is called. Init resets it to false.
	/// </summary>
	private bool m_requestInFlight;

	public GameObject emptySprite;

	[SerializeField]
	private SpriteSet peaceSpriteSet;

	[SerializeField]
	private SpriteSet wwSpriteSet;

	private Artifact m_artifact;

	private ArtifactSelectWinController m_winController;

	public void Init(Artifact artifact, ArtifactSelectWinController winController = null)
	{
		m_artifact = artifact;
		m_winController = winController;
		m_cachedCost = -1;
		m_requestInFlight = false;
		// The peace set is the default, and it is the one used by the null unassign entry.
		SpriteSet spriteSet = peaceSpriteSet;
		if (m_artifact != null)
		{
			peaceSpriteSet.container.SetActive(m_artifact.wing == MuseumWing.PEACE);
			wwSpriteSet.container.SetActive(m_artifact.wing == MuseumWing.WAR);
			spriteSet = ((m_artifact.wing == MuseumWing.PEACE) ? peaceSpriteSet : wwSpriteSet);
			starsBackground.SetUISpriteNameUsingXmlId((m_artifact.wing == MuseumWing.PEACE) ? "peace_star_ribbon" : "ww_star_ribbon", false);
			starsBackground.gameObject.SetActive(true);
			levelContainer.SetActive(true);
			infoButton.SetActive(true);
			starsContainer.SetActive(!m_artifact.IsUpgrading());
			string titleColor = m_artifact.GetTitleColor();
			nameLabel.text = titleColor + m_artifact.displayName + UIMarkup.endMarkup;
			// When shaders are enabled, non-legendary artifacts use the texture. Legendary ones
			// always use the sprite.
			if (GlobalVars.UseArtifactShaders && m_artifact.category != ArtifactCategory.LEGENDARY)
			{
				iconSprite.gameObject.SetActive(false);
				iconTexture.gameObject.SetActive(true);
				Util.SetArtifactTexture(iconTexture, m_artifact);
			}
			else
			{
				iconSprite.gameObject.SetActive(true);
				iconTexture.gameObject.SetActive(false);
				iconSprite.SetUISpriteNameUsingXmlId(m_artifact.spriteName, false);
				WinMgr.MakePixelPerfectTimesPercent(iconSprite);
			}
			emptySprite.SetActive(false);
			levelValueLabel.text = NumericFormatter.ToDelimitedString(m_artifact.level) + "/" + NumericFormatter.ToDelimitedString(m_artifact.maxLevel);
			// The selection highlight depends on category: legendary artifacts use their own
			// selected sprite and others use the plain one. Both compare against the window's
			// current selection by reference.
			spriteSet.selectedSprite.SetActive(m_artifact == WinMgr.GetInstance().artifactSelectWin.GetSelected() && m_artifact.category != ArtifactCategory.LEGENDARY);
			spriteSet.legendarySelectedSprite.SetActive(m_artifact == WinMgr.GetInstance().artifactSelectWin.GetSelected() && m_artifact.category == ArtifactCategory.LEGENDARY);
			spriteSet.legendaryUnselectedContainer.SetActive(m_artifact.category == ArtifactCategory.LEGENDARY);
			UpdateQuality();
		}
		else
		{
			peaceSpriteSet.container.SetActive(true);
			wwSpriteSet.container.SetActive(false);
			nameLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_unassign_button");
			nameLabel.gameObject.SetActive(true);
			iconSprite.gameObject.SetActive(false);
			iconTexture.gameObject.SetActive(false);
			infoButton.SetActive(false);
			starsContainer.SetActive(false);
			starsBackground.gameObject.SetActive(false);
			levelContainer.SetActive(false);
			finishUpgradeContainer.SetActive(false);
			emptySprite.SetActive(true);
			// For the null entry, selected is true exactly when the window's selection is null.
			spriteSet.selectedSprite.SetActive(m_artifact == WinMgr.GetInstance().artifactSelectWin.GetSelected());
			spriteSet.legendarySelectedSprite.SetActive(false);
			spriteSet.legendaryUnselectedContainer.SetActive(false);
		}
		upgradingLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_upgrading");
		// Shows the artifact's buff through the window controller, but only when one was passed to
		// Init.
		UIEventListener.Get(infoButton).onClick = delegate
		{
			DBG.AddEventHistory("artifact_select_" + m_artifact.GetLocId() + "_" + m_artifact.id + "_info_click");
			if (m_winController != null)
			{
				m_winController.ShowBuff(m_artifact);
			}
		};
		if (finishUpgradeButton != null)
		{
			UIEventListener.Get(finishUpgradeButton).onClick = delegate
			{
				DBG.AddEventHistory("artifact_select_" + m_artifact.GetLocId() + "_" + m_artifact.id + "_finish_click");
				if (!m_requestInFlight)
				{
					TryFinishUpgrade();
				}
			};
		}
		UIEventListener.Get(base.gameObject).onClick = delegate
		{
			SetSelected();
		};
	}

	public void FixedUpdate()
	{
		if (m_artifact == null)
		{
			return;
		}
		if (m_artifact.IsUpgrading())
		{
			// The panel swap runs once when the upgrade state begins, detected by the container
			// still being inactive.
			if (!finishUpgradeContainer.activeSelf)
			{
				nameLabel.gameObject.SetActive(false);
				finishUpgradeContainer.SetActive(true);
				starsContainer.SetActive(false);
			}
			// The label text is rebuilt only when the gem cost changes, while the timer label
			// below is rewritten every tick.
			int num = BuyoutCalculator.ConvertTimeToGems(m_artifact.GetRemainingUpgradeTimeSeconds(), true);
			if (num != m_cachedCost)
			{
				string text;
				// Cases are checked in order. The speed-up override with an active archive and a
				// positive cost wins. Otherwise zero or less shows free, an affordable cost shows
				// plain, and anything else is shown in the error color.
				if (GlobalVars.InstantToSpeedUpOverride && Util.HasActiveArchive() && num > 0)
				{
					text = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_speed_up");
				}
				else if (num <= 0)
				{
					text = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_free");
				}
				else if (num <= Main.GetInstance().pm.GetTotalStat(TagEnum.GEMS))
				{
					text = NumericFormatter.ToDelimitedString(num) + UIMarkup.GetResourceTextIcon(TagEnum.GEMS);
				}
				else
				{
					text = UIMarkup.errorColor + NumericFormatter.ToDelimitedString(num) + UIMarkup.GetResourceTextIcon(TagEnum.GEMS);
				}
				finishUpgradeLabel.text = text;
				m_cachedCost = num;
			}
			upgradeTimeLabel.text = UIMarkup.GetTimeString(m_artifact.GetRemainingUpgradeTimeSeconds(), false);
		}
		else if (finishUpgradeContainer.activeSelf)
		{
			// The upgrade is over, so the name and stars are restored once and the quality stars
			// are redrawn.
			nameLabel.gameObject.SetActive(true);
			finishUpgradeContainer.SetActive(false);
			starsContainer.SetActive(true);
			UpdateQuality();
		}
	}

	private void TryFinishUpgrade()
	{
		if (m_artifact.IsSpeedUpInFlight())
		{
			GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("speed_up_item_wait"));
			return;
		}
		// The cost is recomputed at click time rather than read from m_cachedCost.
		int num = BuyoutCalculator.ConvertTimeToGems(m_artifact.GetRemainingUpgradeTimeSeconds());
		bool flag = num <= Main.GetInstance().pm.GetTotalStat(TagEnum.GEMS);
		if (GlobalVars.InstantToSpeedUpOverride && Util.HasActiveArchive() && num > 0)
		{
			SpeedableTarget speedableTarget = new SpeedableTarget();
			speedableTarget.artifact = m_artifact;
			speedableTarget.Init();
			WinMgr.GetInstance().ShowSpeedUpUseWin(speedableTarget);
		}
		else if (flag)
		{
			string withLoc = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_finish_instant_title");
			string body = string.Empty;
			// A cost below 1 uses the free wording of the popup.
			if (num < 1)
			{
				body = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_finish_instant_body_free");
			}
			else
			{
				body = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_finish_instant_body"), NumericFormatter.ToDelimitedString(num), UIMarkup.GetResourceTextIcon(TagEnum.GEMS));
			}
			// A yes runs DoFinishUpgrade, which recomputes the cost at that moment.
			WinMgr.GetInstance().ShowYesNoPopup(withLoc, body, false, 0f, DoFinishUpgrade);
		}
		else
		{
			WinMgr.GetInstance().NotEnoughCrowns();
		}
	}

	private void DoFinishUpgrade()
	{
		Analytics.GetEvent<SpendEvent>().FinishArtifactUpgrade(m_artifact);
		// The cost is recalculated at confirm time to match the remaining time then. Gems are
		// subtracted and saved before FinishUpgrade.
		Main.GetInstance().pm.SimSubtract(TagEnum.GEMS, BuyoutCalculator.ConvertTimeToGems(m_artifact.GetRemainingUpgradeTimeSeconds()));
		Main.GetInstance().SavePlayerModelImmediate();
		m_artifact.FinishUpgrade(false);
		nameLabel.gameObject.SetActive(true);
		finishUpgradeContainer.SetActive(false);
		starsContainer.SetActive(true);
		UpdateQuality();
	}

	/// <summary>
	/// Turns on the first quality stars and hides the rest. For example, quality 3 with five star
	/// objects shows indexes 0 to 2 and hides 3 and 4.
	/// </summary>
	private void UpdateQuality()
	{
		for (int i = 0; i < starsFilled.Length; i++)
		{
			if (i < (int)m_artifact.quality)
			{
				starsFilled[i].SetActive(true);
			}
			else
			{
				starsFilled[i].SetActive(false);
			}
		}
	}

	private void SetSelected()
	{
		// An upgrading artifact is not selected; the click offers to finish the upgrade instead.
		// The null entry selects null.
		if (m_artifact != null && m_artifact.IsUpgrading())
		{
			if (!m_requestInFlight)
			{
				TryFinishUpgrade();
			}
		}
		else
		{
			WinMgr.GetInstance().artifactSelectWin.SetSelected(m_artifact);
		}
	}
}
