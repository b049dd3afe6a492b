/*
 * Drives one modifier row of an artifact's detail view. Init stores the artifact, the modifier
 * index and the flags, draws the row through UpdateUI, then wires the reroll, disabled-reroll and
 * level-up buttons. UpdateUI compares the artifact's quality (plus one when previewing the next
 * quality) with the row index to draw the row as unlocked or locked. A reroll charges gems
 * locally, saves, then asks the server for a new modifier id. The static m_artifactBeingRerolled
 * is shared by every row and blocks another reroll until the server callback or OnSoftReset clears
 * it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class ArtifactModifierSlotController : MonoBehaviour
{
	public UILabel titleLabel;

	public UILabel currentLevelLabel;

	public UILabel curStatLabel;

	public GameObject starSprite;

	public GameObject emptyStarSprite;

	public GameObject lockSprite;

	public UIProgressBar levelProgressBar;

	public GameObject levelButton;

	public UISprite plusButtonSprite;

	public UISprite progressBackingSprite;

	public UISprite progressFrontSprite;

	public GameObject activeModBacking;

	public GameObject rerollButton;

	public UILabel oldModifierLabel;

	public UILabel oldStatLabel;

	public Animation rerollAnim;

	public GameObject rerollButtonDead;

	private Artifact m_artifact;
	private bool m_showNextQuality;
	private int m_order;
	private bool m_canLevelUp;
	/// <summary>
	/// Static, so only one reroll can be pending across all slots. It is set just before the server
	/// request and cleared at the end of its callback.
	/// </summary>
	private static Artifact m_artifactBeingRerolled;

	/// <summary>
	/// Allowed only when the global switch is on, the artifact is not legendary and the artifact
	/// permits rerolling this index. For a war-wing artifact on battle day, outside the grace
	/// period and for a non-observer, the artifact also must not be active.
	/// </summary>
	private bool CanReroll()
	{
		bool flag = true;
		if (m_artifact.wing == MuseumWing.WAR && !Main.GetInstance().worldWarMgr.IsObserver() && Main.GetInstance().worldWarMgr.GetState() == WorldWarState.BATTLE_DAY && !Main.GetInstance().worldWarMgr.InGracePeriod())
		{
			flag = !Main.GetInstance().pm.sm.IsArtifactActive(m_artifact);
		}
		return GlobalVars.EnableArtifactReroll && m_artifact.category != ArtifactCategory.LEGENDARY && m_artifact.CanReroll(m_order) && flag;
	}

	/// <summary>
	/// order indexes m_artifact.modifiers for every handler below. UpdateUI runs before the
	/// handlers are attached, so which reroll button is visible reflects CanReroll at Init time.
	/// </summary>
	public void Init(Artifact artifact, int order, bool showNextQuality = false, bool canLevelUp = true, Action onReroll = null)
	{
		m_artifact = artifact;
		m_order = order;
		m_showNextQuality = showNextQuality;
		m_canLevelUp = canLevelUp;
		UpdateUI();
		if (rerollButtonDead != null)
		{
			// The dead button is shown whenever CanReroll is false, and only explains why. The
			// war-day message depends on wing, state and observer status, not on the grace period
			// or the active check.
			UIEventListener.Get(rerollButtonDead).onClick = delegate
			{
				if (m_artifact.wing == MuseumWing.WAR && Main.GetInstance().worldWarMgr.GetState() == WorldWarState.BATTLE_DAY && !Main.GetInstance().worldWarMgr.IsObserver())
				{
					GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_reroll_disabled_war_day"));
				}
				else
				{
					GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_reroll_disabled"));
				}
			};
		}
		if (rerollButton != null)
		{
			// The index goes into the object name, so each row's button is named differently, e.g.
			// RerollButton_2 for order 2.
			rerollButton.name = string.Format("RerollButton_{0}", m_order);
			UIEventListener.Get(rerollButton).onClick = delegate
			{
				if (m_artifactBeingRerolled != null)
				{
					GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_please_wait"));
				}
				else
				{
					// This is the first reroll: no rail is running, the artifact is not legendary
					// and it is not battle day. It starts the Museum_Re_Roll rail instead of
					// charging gems, and records the tutorial stat so this branch is taken only
					// once.
					if (RailsMgr.Instance.RailId == null && m_artifact.category != ArtifactCategory.LEGENDARY && Main.GetInstance().worldWarMgr.GetState() != WorldWarState.BATTLE_DAY && Main.GetInstance().pm.GetTotalStat(TagEnum.STAT_FTUE_ARTIFACT_MOD_REROLL) < 1)
					{
						RailsMgr.Instance.Go("Museum_Re_Roll");
						Main.GetInstance().pm.SimAdd(TagEnum.STAT_FTUE_ARTIFACT_MOD_REROLL, 1);
						Main.GetInstance().SavePlayerModelImmediate();
					}
					else
					{
						int artifactModRerollCost = Main.gameConfig.artifactCraftingConfig.rerollCost;
						string withLoc = Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_reroll_title");
						string body = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_reroll_body"), artifactModRerollCost, UIMarkup.GetResourceTextIcon(TagEnum.GEMS));
						WinMgr.GetInstance().ShowYesNoPopup(withLoc, body, new List<TagEnum> { TagEnum.GEMS }, delegate
						{
							// Gems are checked again when the player confirms, because the balance
							// can change while the popup is open.
							if (artifactModRerollCost <= Main.GetInstance().pm.GetTotalStat(TagEnum.GEMS))
							{
								int totalStat = Main.GetInstance().pm.GetTotalStat(TagEnum.GEMS);
								// The balance is read before SimSubtract, so the spend event
								// receives the pre-spend total.
								Analytics.Platform.SpendEvent("buy", "artifact_reroll", m_artifact.modifiers[order].modifierId.ToString(), TagEnum.GEMS, artifactModRerollCost, "museum", 0, 1, totalStat, 1);
								Main.GetInstance().pm.SimSubtract(TagEnum.GEMS, artifactModRerollCost);
								Main.GetInstance().SavePlayerModelImmediate();
								if (WinMgr.GetInstance().IsArtifactInventoryWinActive())
								{
									WinMgr.GetInstance().artifactInventoryWin.UpdateUI();
								}
								ArtifactModifier artifactModifier = m_artifact.modifiers[m_order];
								ArtifactModifierConfig artifactModifierConfig = Main.gameConfig.artifactModifierConfigs[artifactModifier.modifierId];
								// The replaced modifier's name and stat go into the old labels
								// before the request, so the reroll animation can show what
								// changed.
								oldStatLabel.text = artifactModifierConfig.GetPrefix() + NumericFormatter.ToDelimitedString(artifactModifier.GetAmount()) + artifactModifierConfig.GetSuffix();
								oldModifierLabel.text = artifactModifierConfig.GetDisplayName();
								// Set before the server call. Until the callback finishes, a click
								// on any slot's reroll button shows the please-wait message.
								m_artifactBeingRerolled = m_artifact;
								Main.GetInstance().GetServer().RerollArtifactMod(m_artifactBeingRerolled.id, m_order, delegate(int newModId)
								{
									// The artifact leaves the active set before ChangeModifier and
									// is re-added only if it was active, so the active set picks
									// up the new modifier.
									bool flag = Main.GetInstance().pm.sm.IsArtifactActive(m_artifactBeingRerolled);
									Main.GetInstance().pm.sm.RemoveArtifactFromActive(m_artifactBeingRerolled);
									m_artifactBeingRerolled.ChangeModifier(m_order, newModId);
									if (flag)
									{
										Main.GetInstance().pm.sm.AddArtifactToActive(m_artifactBeingRerolled);
									}
									if (onReroll != null)
									{
										onReroll();
									}
									artifactModifier = m_artifactBeingRerolled.modifiers[m_order];
									artifactModifierConfig = Main.gameConfig.artifactModifierConfigs[artifactModifier.modifierId];
									// The callback can arrive after this slot was re-inited with
									// another artifact. Labels and animation change only while the
									// slot still shows the rerolled artifact.
									if (m_artifact.id == m_artifactBeingRerolled.id)
									{
										curStatLabel.text = artifactModifierConfig.GetPrefix() + NumericFormatter.ToDelimitedString(artifactModifier.GetAmount()) + artifactModifierConfig.GetSuffix();
										titleLabel.text = artifactModifierConfig.GetDisplayName();
										rerollAnim.Play();
									}
									Analytics.GetEvent<MuseumActionEvent>().Reroll(m_artifactBeingRerolled);
									if (flag)
									{
										Analytics.GetEvent<MuseumEquipEvent>().Equip(m_artifactBeingRerolled);
									}
									if (WinMgr.GetInstance().IsArtifactInventoryWinActive())
									{
										WinMgr.GetInstance().artifactInventoryWin.UpdateArtifacts();
									}
									m_artifactBeingRerolled = null;
								});
							}
							else
							{
								WinMgr.GetInstance().NotEnoughCrowns();
							}
						});
					}
				}
			};
		}
		if (levelButton != null)
		{
			// The row's own collider is enabled only when levelling up is allowed.
			GetComponent<BoxCollider>().enabled = m_canLevelUp;
			UIEventListener.Get(levelButton).onClick = delegate
			{
				if (!m_artifact.ShowArtifactIsUpgradeLockedMessage())
				{
					if (ArtifactModifierLevelUpWinController.requestInFlight)
					{
						return;
					}
					if (!m_artifact.modifiers[m_order].IsAtMaxLevel())
					{
						DBG.AddEventHistory("artifact_modifier_" + m_order + "_level_up_click");
						// Quality counts unlocked rows: quality 2 unlocks orders 0 and 1, so
						// clicking order 2 shows the locked message.
						int num = (int)m_artifact.quality;
						if (num > m_order)
						{
							WinMgr.GetInstance().ShowArtifactModLevelUpWin(m_artifact, m_order, this);
						}
						else
						{
							GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_modifier_level_up_locked"));
						}
					}
					else
					{
						GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_modifier_max_level"));
					}
				}
			};
		}
	}

	/// <summary>
	/// Redraws the row from m_artifact and m_order, so Init must have set both first.
	/// </summary>
	public void UpdateUI()
	{
		if (rerollAnim != null)
		{
			// Samples the reroll clip at its last frame and stops it, so the row rests in the
			// animation's final pose instead of a partly played one.
			rerollAnim.clip.SampleAnimation(rerollAnim.gameObject, rerollAnim.clip.length);
			rerollAnim.Stop();
		}
		if (rerollButton != null)
		{
			rerollButton.SetActive(CanReroll());
		}
		if (rerollButtonDead != null)
		{
			rerollButtonDead.SetActive(!CanReroll());
		}
		ArtifactModifier artifactModifier = m_artifact.modifiers[m_order];
		ArtifactModifierConfig artifactModifierConfig = Main.gameConfig.artifactModifierConfigs[artifactModifier.modifierId];
		string prefix = artifactModifierConfig.GetPrefix();
		string suffix = artifactModifierConfig.GetSuffix();
		curStatLabel.text = prefix + NumericFormatter.ToDelimitedString(artifactModifier.GetAmount()) + suffix;
		if (currentLevelLabel != null)
		{
			currentLevelLabel.text = NumericFormatter.ToDelimitedString(artifactModifier.level) + "/" + NumericFormatter.ToDelimitedString(artifactModifier.maxLevel);
		}
		titleLabel.text = artifactModifierConfig.GetDisplayName();
		// With m_showNextQuality the count is one higher, which previews the row the next quality
		// would unlock. For example, quality 1 shows orders 0 and 1 as unlocked.
		int num = (int)m_artifact.quality;
		if (m_showNextQuality)
		{
			num++;
		}
		if (num > m_order)
		{
			starSprite.SetActive(true);
			if (lockSprite != null)
			{
				lockSprite.SetActive(false);
			}
			if (emptyStarSprite != null)
			{
				emptyStarSprite.SetActive(false);
			}
			if (progressFrontSprite != null)
			{
				progressFrontSprite.gameObject.SetActive(true);
			}
			if (plusButtonSprite != null)
			{
				plusButtonSprite.gameObject.SetActive(!artifactModifier.IsAtMaxLevel() && m_canLevelUp);
			}
			if (progressBackingSprite != null)
			{
				progressBackingSprite.color = Color.white;
			}
			titleLabel.color = new Color(1f, 0.99f, 0.84f, 1f);
			if (currentLevelLabel != null)
			{
				currentLevelLabel.color = Color.white;
			}
			curStatLabel.color = new Color(0.36f, 0.96f, 0.36f, 1f);
			if (levelProgressBar != null)
			{
				// Fill is level divided by maxLevel, e.g. level 3 of 10 gives 0.3.
				levelProgressBar.value = (float)artifactModifier.level / (float)artifactModifier.maxLevel;
			}
			if (activeModBacking != null)
			{
				// The highest unlocked row (num - 1 == m_order) swaps its star for the active
				// backing, when that object is assigned.
				if (num - 1 == m_order)
				{
					activeModBacking.SetActive(true);
					starSprite.SetActive(false);
				}
				else
				{
					activeModBacking.SetActive(false);
					starSprite.SetActive(true);
				}
			}
		}
		else
		{
			starSprite.SetActive(false);
			if (activeModBacking != null)
			{
				activeModBacking.SetActive(false);
			}
			if (lockSprite != null)
			{
				lockSprite.SetActive(true);
			}
			if (emptyStarSprite != null)
			{
				emptyStarSprite.SetActive(true);
			}
			if (progressFrontSprite != null)
			{
				progressFrontSprite.gameObject.SetActive(false);
			}
			if (plusButtonSprite != null)
			{
				plusButtonSprite.gameObject.SetActive(false);
			}
			if (progressBackingSprite != null)
			{
				progressBackingSprite.color = new Color(0.37f, 0.37f, 0.37f, 1f);
			}
			titleLabel.color = new Color(0.45f, 0.45f, 0.35f, 1f);
			if (currentLevelLabel != null)
			{
				currentLevelLabel.color = new Color(0.49f, 0.49f, 0.49f, 0.49f);
			}
			curStatLabel.color = new Color(0.17f, 0.34f, 0.17f, 1f);
			if (levelProgressBar != null)
			{
				levelProgressBar.value = 0f;
			}
		}
	}

	/// <summary>
	/// Clears the shared pending reroll. After this, a click on any slot can start a reroll again.
	/// </summary>
	public static void OnSoftReset()
	{
		m_artifactBeingRerolled = null;
	}
}
