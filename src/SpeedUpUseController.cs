/*
 * Runs a window for speeding up one timed target with consumable items or by paying to finish it.
 * Init must run first, because it creates the selection tally and the slot pool and wires the
 * three buttons. SetTarget then binds a SpeedableTarget and fills a pooled grid with slots for
 * qualifying archive consumables, plus an optional video slot. It also sets the title, image and
 * description. Slots report picks through AddSpeedUp and RemoveSpeedUp into m_consumablesUsed, and
 * GetTimeAdded sums that tally. FixedUpdate redraws the cost, time label and bars on every physics
 * step. The speed-up button sends the tally through ApplySpeedUp, and the finish button pays to
 * finish through DoBuyThrough.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SpeedUpUseController : MonoBehaviour
{
	public GameObject closeButton;

	public UILabel titleLabel;

	public UILabel noSpeedupsLabel;

	public UISprite itemSprite;

	public tkUISprite itemSpriteTK;

	public UITexture itemTexture;

	/// <summary>
	/// Created once in Init. It is handed to Util.SetUISprite together with itemParent when a
	/// non-wonder entity is drawn.
	/// </summary>
	private List<tkUISprite> itemSprites;

	/// <summary>
	/// A clone of itemSpriteTK made once in Init at the same local position, with its atlas cleared
	/// and unlinked. It is passed as the parent to Util.SetUISprite for entity images.
	/// </summary>
	private GameObject itemParent;

	public GameObject universityContainer;

	public UISprite universityTechSprite;

	public GameObject libraryContainer;

	public UISprite libraryTechSprite;

	public UILabel descriptionLabel;

	public DetailsWinController detailsWin;

	public GameObject artifactStarsContainer;

	public GameObject[] artifactStars;

	public GameObject finishButton;

	public UILabel finishButtonLabel;

	public GameObject speedUpButton;

	public UILabel speedUpButtonLabel;

	public UIProgressBar timeSpentProgressBar;

	public UIProgressBar timeAddedProgressBar;

	public UILabel timeRemainingLabel;

	public UIScrollView scrollview;

	public UIGrid grid;

	public GameObject slot;

	public GameObject loadingWin;

	/// <summary>
	/// The pool of slot controllers, kept across SetTarget calls and reused by index. When a video
	/// is available, index 0 holds the video slot.
	/// </summary>
	private List<SpeedUpUseSlotController> m_slotControllers;

	private SpeedableTarget m_target;

	/// <summary>
	/// Reset to -1 by every SetTarget call. It is set only for expedition targets when a port is
	/// found, and is then passed to the port's expedition calls.
	/// </summary>
	private int m_expeditionIndex;

	/// <summary>
	/// The selection tally, mapping each consumable to how many are picked. Entries are removed
	/// when their count reaches zero, so Count &lt; 1 means nothing is picked, and ApplySpeedUp
	/// relies on that.
	/// </summary>
	private Dictionary<Consumable, int> m_consumablesUsed;

	/// <summary>
	/// Invoked by ApplySpeedUp itself right after the request is sent. m_onSpeedUpSuccess is not
	/// invoked here; it is handed to whichever object applies the speed-up.
	/// </summary>
	private Action m_onSpeedUpApplied;

	private Action m_onSpeedUpSuccess;

	/// <summary>
	/// The number of slots filled by the last SetTarget call, counting the video slot when it sits
	/// first.
	/// </summary>
	private int slotCount;

	private SpeedUpUseSlotController m_videoRewardsSlot;

	public void Init()
	{
		m_consumablesUsed = new Dictionary<Consumable, int>();
		// The template is hidden, so clones made from it by NGUITools.AddChild start inactive, and
		// each reused or new slot has to be activated explicitly.
		slot.SetActive(false);
		m_slotControllers = new List<SpeedUpUseSlotController>();
		noSpeedupsLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("speed_up_item_none");
		if (itemSprites == null)
		{
			itemSprites = new List<tkUISprite>();
		}
		if (itemParent == null)
		{
			itemParent = NGUITools.AddChild(((Component)itemSpriteTK).transform.parent.gameObject, ((Component)itemSpriteTK).gameObject);
			itemParent.transform.localPosition = ((Component)itemSpriteTK).transform.localPosition;
			tkUISprite component = itemParent.GetComponent<tkUISprite>();
			component.atlas = null;
			component.UnlinkAtlas();
		}
		if (itemParent != null)
		{
			// The clone stays hidden until SetTarget picks an image path for the target.
			itemParent.SetActive(false);
		}
		UIEventListener.Get(closeButton).onClick = delegate
		{
			DBG.AddEventHistory("speed_up_use_win_close_click");
			Analytics.GetEvent<PopupEvent>(gameObject).Close();
			WinMgr.GetInstance().HideSpeedUpUseWin();
		};
		UIEventListener.Get(finishButton).onClick = delegate
		{
			DBG.AddEventHistory("speed_up_use_win_finish_click");
			DoBuyThrough();
		};
		UIEventListener.Get(speedUpButton).onClick = delegate
		{
			DBG.AddEventHistory("speed_up_use_win_speedup_click");
			ApplySpeedUp();
		};
	}

	/// <summary>
	/// Called with 0 when a video can be watched, which puts the slot first, or with slotCount when
	/// it can't, which puts it after the consumables. For example, with three consumable slots and
	/// no video left, index 3 reuses pool slot 3 if it exists, else appends a new one.
	/// </summary>
	private void CreateVideoSlot(int index)
	{
		// Reuses the pooled slot at the given index, else adds one; a negative index leaves the
		// video slot unchanged and shown as it was.
		if (index < m_slotControllers.Count)
		{
			if (index >= m_slotControllers.Count || index < 0)
			{
				return;
			}
			m_videoRewardsSlot = m_slotControllers[index];
			m_videoRewardsSlot.InitForVideoRewards(this);
		}
		else
		{
			GameObject gameObject = NGUITools.AddChild(((Component)grid).gameObject, slot);
			m_videoRewardsSlot = gameObject.GetComponent<SpeedUpUseSlotController>();
			m_videoRewardsSlot.InitForVideoRewards(this);
			m_slotControllers.Add(m_videoRewardsSlot);
		}
		((Component)m_videoRewardsSlot).gameObject.SetActive(true);
	}

	/// <summary>
	/// Rebinds the window to a new target. It resets the callbacks, the expedition index and the
	/// tally, then hides every slot, rebuilds the list, sets the title, description and image, and
	/// finally refreshes the bars and button.
	/// </summary>
	public void SetTarget(SpeedableTarget target, Action onSpeedUpApplied, Action onSpeedUpSuccess)
	{
		m_target = target;
		m_onSpeedUpApplied = onSpeedUpApplied;
		m_onSpeedUpSuccess = onSpeedUpSuccess;
		m_expeditionIndex = -1;
		m_consumablesUsed.Clear();
		// Every slot under the grid is hidden first, so slots left over from a previous target
		// stay invisible unless they are refilled below.
		SpeedUpUseSlotController[] componentsInChildren = ((Component)grid.transform).GetComponentsInChildren<SpeedUpUseSlotController>();
		foreach (SpeedUpUseSlotController speedUpUseSlotController in componentsInChildren)
		{
			((Component)speedUpUseSlotController).gameObject.SetActive(false);
			m_slotControllers[Array.IndexOf(componentsInChildren, speedUpUseSlotController)] = speedUpUseSlotController;
		}
		EntityController one = Main.GetInstance().tagQuery.GetOne(TagEnum.archive);
		// Sorting this new list leaves the player's inventory order untouched.
		List<KeyValuePair<Consumable, int>> list = new List<KeyValuePair<Consumable, int>>(Main.GetInstance().player.GetArchiveInventory());
		// Higher displayWeight comes first, and ties are broken by ascending level. For example,
		// weights 5 and 3 put the weight-5 item first, and two weight-5 items of levels 2 and 1
		// put level 1 first.
		list.Sort(delegate(KeyValuePair<Consumable, int> c1, KeyValuePair<Consumable, int> c2)
		{
			if (c1.Key.GetConfig().displayWeight == c2.Key.GetConfig().displayWeight)
			{
				return c1.Key.level.CompareTo(c2.Key.level);
			}
			return c2.Key.GetConfig().displayWeight.CompareTo(c1.Key.GetConfig().displayWeight);
		});
		// Without an archive no slots are refilled, so the grid stays empty and the no-speedups
		// label is shown.
		if (one != null)
		{
			slotCount = 0;
			bool enableVideoRewardsSpeedUp = GlobalVars.EnableVideoRewardsSpeedUp;
			bool flag = Main.GetInstance().pm.CanWatchSpeedupVideo() && Main.GetInstance().pm.GetSpeedupVideosRemaining() > 0;
			if (enableVideoRewardsSpeedUp)
			{
				if (flag)
				{
					slotCount = 1;
					CreateVideoSlot(slotCount - 1);
				}
			}
			else if ((bool)(UnityEngine.Object)m_videoRewardsSlot)
			{
				m_slotControllers.Remove(m_videoRewardsSlot);
				UnityEngine.Object.Destroy(((Component)m_videoRewardsSlot).gameObject);
				m_videoRewardsSlot = null;
			}
			foreach (KeyValuePair<Consumable, int> item in list)
			{
				// A consumable qualifies only if it is a speed_up item, the archive allows its id
				// and level, and the target accepts its config. Its owned quantity goes to the
				// slot.
				if (item.Key.GetCategory() == TagEnum.speed_up && one.CanUseConsumable(item.Key.id, item.Key.level) && target.IsConsumableValid(item.Key.GetConfig()))
				{
					GameObject gameObject = null;
					SpeedUpUseSlotController speedUpUseSlotController2 = null;
					// Reuse the pool entry at slotCount if one exists, otherwise clone the
					// template and append it to the pool.
					if (slotCount < m_slotControllers.Count)
					{
						gameObject = ((Component)m_slotControllers[slotCount]).gameObject;
						speedUpUseSlotController2 = m_slotControllers[slotCount];
					}
					else
					{
						gameObject = NGUITools.AddChild(((Component)grid).gameObject, slot);
						speedUpUseSlotController2 = gameObject.GetComponent<SpeedUpUseSlotController>();
						m_slotControllers.Add(speedUpUseSlotController2);
					}
					gameObject.SetActive(true);
					speedUpUseSlotController2.Init(item.Key, item.Value, this);
					slotCount++;
				}
			}
			if (enableVideoRewardsSpeedUp && !flag)
			{
				CreateVideoSlot(slotCount);
			}
			// The grid is relaid after the activation changes so that only active slots take
			// places, and the scroll view is reset to its start.
			grid.Reposition();
			scrollview.ResetPosition();
		}
		((Component)noSpeedupsLabel).gameObject.SetActive(one == null || slotCount < 1);
		// A tech gets a library level suffix, and other targets get a branch-level suffix.
		// Expeditions and artifacts keep the bare name.
		string text = m_target.GetDisplayName();
		if (m_target.IsTech())
		{
			text = text + " " + string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("library_info_bar_title"), m_target.GetLevel());
		}
		else if (!m_target.IsExpedition() && !m_target.IsArtifact())
		{
			text = text + " " + string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("mastery_node_branch_level_label"), m_target.GetLevel());
		}
		titleLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("speed_up_item_title"), text);
		descriptionLabel.text = GetDescription();
		((Component)itemSpriteTK).gameObject.SetActive(false);
		((Component)itemTexture).gameObject.SetActive(false);
		((Component)itemSprite).gameObject.SetActive(false);
		itemParent.gameObject.SetActive(false);
		libraryContainer.SetActive(false);
		universityContainer.SetActive(false);
		// Checked in order: entity, artifact, tech, mastery, then a generic sprite. A wonder
		// entity uses the plain sprite scaled by the entity's UI scale instead of
		// Util.SetUISprite.
		if (m_target.IsEntity())
		{
			if (!m_target.ec.IsWonder())
			{
				UIImageConfig uIImageConfig = UIImageConfig.Get(m_target.ec.entityId);
				Util.SetUISprite(m_target.ec, itemSpriteTK, itemParent, itemSprites, uIImageConfig, 0, m_target.ec.GetUIScaleInfo());
			}
			else
			{
				((Component)itemSprite).gameObject.SetActive(true);
				itemSprite.SetUISpriteNameUsingXmlId(m_target.GetSpriteId());
				WinMgr.MakePixelPerfectTimesPercent(itemSprite, m_target.ec.GetUIScaleInfo());
			}
		}
		else if (m_target.IsArtifact())
		{
			// A non-legendary artifact uses the shader texture when shaders are on. A legendary
			// one, or any artifact when shaders are off, takes the sprite branch.
			if (GlobalVars.UseArtifactShaders && m_target.artifact.category != ArtifactCategory.LEGENDARY)
			{
				((Component)itemTexture).gameObject.SetActive(true);
				Util.SetArtifactTexture(itemTexture, m_target.artifact);
			}
			else
			{
				((Component)itemSprite).gameObject.SetActive(true);
				// This branch activates itemSprite and sets its name and size.
				itemSprite.SetUISpriteNameUsingXmlId(m_target.artifact.spriteName);
				WinMgr.MakePixelPerfectTimesPercent(itemSprite, 1.5f);
			}
		}
		else if (m_target.IsTech())
		{
			libraryContainer.SetActive(true);
			libraryTechSprite.SetUISpriteNameUsingXmlId(m_target.GetSpriteId());
			WinMgr.MakePixelPerfectTimesPercent(libraryTechSprite, 1.7f);
		}
		else if (m_target.IsMastery())
		{
			universityContainer.SetActive(true);
			universityTechSprite.SetUISpriteNameUsingXmlId(m_target.GetSpriteId());
			WinMgr.MakePixelPerfectTimesPercent(universityTechSprite, 1.3f);
		}
		else
		{
			((Component)itemSprite).gameObject.SetActive(true);
			itemSprite.SetUISpriteNameUsingXmlId(m_target.GetSpriteId());
			WinMgr.MakePixelPerfectTimesPercent(itemSprite, 1.5f);
		}
		artifactStarsContainer.SetActive(m_target.IsArtifact());
		if (m_target.IsArtifact())
		{
			// Star j is shown when j is below the quality value. For example, quality 3 with five
			// stars shows stars 0, 1 and 2.
			for (int j = 0; j < artifactStars.Length; j++)
			{
				artifactStars[j].SetActive(j < (int)m_target.artifact.quality);
			}
		}
		if (m_target.IsExpedition())
		{
			EntityController one2 = Main.GetInstance().tagQuery.GetOne(TagEnum.port);
			if (one2 != null)
			{
				// If there is no port, the index stays -1.
				m_expeditionIndex = one2.pm.sm.GetExpeditionIdxById(m_target.expedition);
			}
		}
		// UpdateSpeedUpButton also refreshes every slot, so the slots see the cleared tally.
		UpdateUI();
		UpdateSpeedUpButton();
	}

	/// <summary>
	/// Called from FixedUpdate, so it runs on every physics step. The loading overlay is toggled
	/// only when its state has to change.
	/// </summary>
	public void UpdateUI()
	{
		if (m_target.IsSpeedUpInFlight())
		{
			if (!loadingWin.activeSelf)
			{
				loadingWin.SetActive(true);
			}
		}
		else if (loadingWin.activeSelf)
		{
			loadingWin.SetActive(false);
		}
		string text = string.Empty;
		// The price text gets the error color when the gem cost exceeds the player's total gems. A
		// zero cost shows the free label instead of a price.
		if (m_target.GetGemsCost() > Main.GetInstance().pm.GetTotalStat(TagEnum.GEMS))
		{
			text = UIMarkup.errorColor;
		}
		text = text + NumericFormatter.ToDelimitedString(m_target.GetGemsCost()) + UIMarkup.GetResourceTextIcon(TagEnum.GEMS);
		if (m_target.GetGemsCost() > 0)
		{
			finishButtonLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("speed_up_item_finish_label"), text);
		}
		else
		{
			finishButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_free");
		}
		// The target's time is refreshed before any time value is read below.
		m_target.SetTime();
		int timeAdded = GetTimeAdded();
		// Shows the time left after the picked items, clamped at 0. For example, with 600 left of
		// 1000 and 300 added, the label shows 300, the spent bar 0.4 and the added bar 0.7.
		double num = Math.Max(0.0, m_target.GetTimeLeft() - (double)timeAdded);
		double totalTime = GetTotalTime();
		timeRemainingLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("chat_challenge_time_remaining"), UIMarkup.timeIcon + UIMarkup.GetTimeString(num));
		timeSpentProgressBar.value = (float)((totalTime - m_target.GetTimeLeft()) / totalTime);
		timeAddedProgressBar.value = (float)((totalTime - m_target.GetTimeLeft() + (double)timeAdded) / totalTime);
		// Because this runs every physics step, the window closes itself once less than one time
		// unit remains.
		if (m_target.GetTimeLeft() < 1.0)
		{
			WinMgr.GetInstance().HideSpeedUpUseWin();
		}
	}

	public void CloseDetailsWin()
	{
		((Component)detailsWin).gameObject.SetActive(false);
	}

	public double GetTimeLeft()
	{
		return m_target.GetTimeLeft();
	}

	/// <summary>
	/// Sums amount times count over the tally. For example, two items of 300 and one of 60 give
	/// 660.
	/// </summary>
	public int GetTimeAdded()
	{
		int num = 0;
		foreach (KeyValuePair<Consumable, int> item in m_consumablesUsed)
		{
			num += item.Key.GetAmount() * item.Value;
		}
		return num;
	}

	/// <summary>
	/// Each call adds one to the tally, then the button, bar and slots are refreshed.
	/// </summary>
	public void AddSpeedUp(Consumable consumable)
	{
		if (m_consumablesUsed.ContainsKey(consumable))
		{
			m_consumablesUsed[consumable]++;
		}
		else
		{
			m_consumablesUsed.Add(consumable, 1);
		}
		UpdateSpeedUpButton();
	}

	/// <summary>
	/// An unknown consumable or one at zero leaves the tally unchanged, but the UI is still
	/// refreshed.
	/// </summary>
	public void RemoveSpeedUp(Consumable consumable)
	{
		if (m_consumablesUsed.ContainsKey(consumable) && m_consumablesUsed[consumable] > 0)
		{
			m_consumablesUsed[consumable]--;
			if (m_consumablesUsed[consumable] < 1)
			{
				m_consumablesUsed.Remove(consumable);
			}
		}
		UpdateSpeedUpButton();
	}

	private void UpdateSpeedUpButton()
	{
		int timeAdded = GetTimeAdded();
		// The added bar is redrawn here so a pick shows at once, without waiting for the next
		// UpdateUI.
		timeAddedProgressBar.value = (float)((GetTotalTime() - m_target.GetTimeLeft() + (double)timeAdded) / GetTotalTime());
		// Any added time turns the button green and shows the amount. Zero added time turns it
		// gray with the default label.
		if (timeAdded > 0)
		{
			Util.GreenOutButton(speedUpButton.GetComponent<UIButton>());
			speedUpButtonLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("speed_up_item_apply_label"), UIMarkup.timeIcon + UIMarkup.GetTimeString(timeAdded));
		}
		else
		{
			Util.GrayOutButton(speedUpButton.GetComponent<UIButton>());
			speedUpButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("misc_info_win_speed_up_button");
		}
		UpdateSlots();
	}

	private void UpdateSlots()
	{
		foreach (SpeedUpUseSlotController slotController in m_slotControllers)
		{
			slotController.UpdateUI();
		}
	}

	/// <summary>
	/// Ties the redraw to the fixed timestep rather than the frame rate.
	/// </summary>
	private void FixedUpdate()
	{
		UpdateUI();
	}

	/// <summary>
	/// Picks the description by target kind. A research target that is not a troop, spell or
	/// coalition falls through to an empty string.
	/// </summary>
	private string GetDescription()
	{
		if (m_target.IsEntity())
		{
			return m_target.ec.GetDescription();
		}
		if (m_target.IsTech())
		{
			TechConfig techConfig = TechConfig.Get(m_target.tech.id);
			return techConfig.GetFormattedDescriptionText();
		}
		if (m_target.IsMastery())
		{
			return m_target.mastery.GetDescription();
		}
		if (m_target.IsResearch())
		{
			if (Util.IsTroop(m_target.research))
			{
				// A locked troop gets its base description. An unlocked one gets the description
				// for the next level, its current level + 1, for the player's nation.
				if (!Main.GetInstance().pm.IsTroopUnlocked(m_target.research))
				{
					return TroopConfig.GetDescription(m_target.research);
				}
				return TroopConfig.GetDescription(m_target.research, Main.GetInstance().pm.GetNation(), Main.GetInstance().pm.GetTroopLevel(m_target.research) + 1);
			}
			if (Util.IsSpell(m_target.research))
			{
				return SpellConfig.Get(m_target.research).GetDescription();
			}
			if (Util.IsCoalition(m_target.research))
			{
				return EntityConfig.Get(m_target.research).GetDescription();
			}
		}
		else
		{
			if (m_target.IsExpedition())
			{
				return Main.GetInstance().miscMessagesMgr.GetWithLoc("speed_up_expedition_description");
			}
			if (m_target.IsArtifact())
			{
				return Main.GetInstance().miscMessagesMgr.GetWithLoc("speed_up_artifact_description");
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// Returns the full duration used as the denominator of both bars. When nothing matches, such
	/// as a tech in neither library queue or a missing building, it falls back to the time left, so
	/// the spent bar reads 0. For example, 600 left gives (600 − 600) / 600.
	/// </summary>
	private double GetTotalTime()
	{
		PlayerModel pm = Main.GetInstance().pm;
		if (m_target.IsEntity())
		{
			return m_target.ec.GetJobTimeTotal();
		}
		if (m_target.IsTech())
		{
			EntityController one = Main.GetInstance().tagQuery.GetOne(TagEnum.library);
			if (one != null)
			{
				LibraryTech techBeingResearched = one.GetTechBeingResearched(true);
				// The true queue is checked first and the false queue second, and the research
				// time of whichever one holds this tech is used.
				if (techBeingResearched != null && techBeingResearched.id == m_target.tech.id)
				{
					return one.GetResearchTime(true);
				}
				techBeingResearched = one.GetTechBeingResearched(false);
				if (techBeingResearched != null && techBeingResearched.id == m_target.tech.id)
				{
					return one.GetResearchTime(false);
				}
			}
		}
		else
		{
			if (m_target.IsMastery())
			{
				// Uses the time for the next mastery level, the current skill level + 1, with
				// bonuses applied.
				return m_target.mastery.GetLevelResearchTimeWithBonus(pm, pm.sm.GetMasterySkillLevel(m_target.mastery.id) + 1);
			}
			if (m_target.IsResearch())
			{
				EntityController one2 = Main.GetInstance().tagQuery.GetOne(TagEnum.armory);
				if (one2 != null)
				{
					return one2.GetResearchTime(m_target.research);
				}
			}
			else
			{
				if (m_target.IsExpedition())
				{
					return ExpeditionConfig.Get(m_target.expedition).GetTimeInSecWithBonus(pm);
				}
				if (m_target.IsArtifact())
				{
					return m_target.artifact.GetUpgradeTimeSeconds();
				}
			}
		}
		return m_target.GetTimeLeft();
	}

	/// <summary>
	/// Hides the window first, then tries to finish the target by its kind. If it can't be
	/// afforded, the NotEnoughCrowns prompt is shown.
	/// </summary>
	private void DoBuyThrough()
	{
		WinMgr.GetInstance().HideSpeedUpUseWin();
		if (m_target.IsEntity())
		{
			if (m_target.ec.CanBuyThrough())
			{
				m_target.ec.DoBuyThrough();
				Util.CenterCameraOnIsoPosition(m_target.ec.isobody.position, delegate
				{
				});
			}
			else
			{
				WinMgr.GetInstance().NotEnoughCrowns();
			}
		}
		else if (m_target.IsTech())
		{
			EntityController one = Main.GetInstance().tagQuery.GetOne(TagEnum.library);
			if (one != null)
			{
				// Each of the two queue flags is checked separately, and a match in either one
				// triggers its own buy-through or its own prompt.
				LibraryTech techBeingResearched = one.GetTechBeingResearched(true);
				if (techBeingResearched != null && techBeingResearched.id == m_target.tech.id)
				{
					if (one.CanBuyThroughLibrary(true))
					{
						one.DoBuyThroughLibrary(true);
					}
					else
					{
						WinMgr.GetInstance().NotEnoughCrowns();
					}
				}
				techBeingResearched = one.GetTechBeingResearched(false);
				if (techBeingResearched != null && techBeingResearched.id == m_target.tech.id)
				{
					if (one.CanBuyThroughLibrary(false))
					{
						one.DoBuyThroughLibrary(false);
					}
					else
					{
						WinMgr.GetInstance().NotEnoughCrowns();
					}
				}
			}
		}
		else if (m_target.IsMastery())
		{
			EntityController one2 = Main.GetInstance().tagQuery.GetOne(TagEnum.university);
			if (one2 != null)
			{
				// While a mastery request is in flight nothing is bought, and a wait message is
				// shown instead.
				if (!MasteryData.requestInFlight)
				{
					if (one2.CanBuyThroughByMaster(m_target.mastery.masterId))
					{
						one2.DoBuyThroughByMaster(m_target.mastery.masterId, true);
					}
					else
					{
						WinMgr.GetInstance().NotEnoughCrowns();
					}
				}
				else
				{
					GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("university_instant_wait"));
				}
			}
		}
		else if (m_target.IsResearch())
		{
			EntityController one3 = Main.GetInstance().tagQuery.GetOne(TagEnum.armory);
			if (one3 != null)
			{
				TagEnum itemBeingResearched = one3.GetItemBeingResearched(true);
				if (itemBeingResearched == m_target.research)
				{
					if (one3.CanBuyThroughArmory(true))
					{
						one3.DoBuyThroughArmory(true);
					}
					else
					{
						WinMgr.GetInstance().NotEnoughCrowns();
					}
				}
				itemBeingResearched = one3.GetItemBeingResearched(false);
				if (itemBeingResearched == m_target.research)
				{
					if (one3.CanBuyThroughArmory(false))
					{
						one3.DoBuyThroughArmory(false);
					}
					else
					{
						WinMgr.GetInstance().NotEnoughCrowns();
					}
				}
			}
		}
		else if (m_target.IsExpedition())
		{
			EntityController one4 = Main.GetInstance().tagQuery.GetOne(TagEnum.port);
			if (one4 != null)
			{
				ExpeditionInfo expeditionInfo = one4.pm.sm.GetExpeditionInfo(m_expeditionIndex);
				if (expeditionInfo != null)
				{
					// An expedition with a general can be finished only once generalRewards is
					// non-empty. Without a general it can always be finished.
					if (expeditionInfo.general == 0 || (expeditionInfo.general != 0 && expeditionInfo.generalRewards.Count > 0))
					{
						if (one4.CanBuyThroughExpedition(m_expeditionIndex))
						{
							double expeditionRemainingTime = one4.pm.sm.GetExpeditionRemainingTime(m_expeditionIndex);
							string yesLabel = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_finish_now");
							string message = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_finish_task"), BuyoutCalculator.ConvertTimeToGems(expeditionRemainingTime, false), UIMarkup.gemsIcon);
							// The confirm popup shows the gem price for the remaining time and
							// gets that time minus 1 as a float. The buy-through happens only in
							// the confirm delegate.
							WinMgr.GetInstance().ShowYesNoPopup(yesLabel, message, true, (float)expeditionRemainingTime - 1f, delegate
							{
								one4.DoBuyThroughExpedition(m_expeditionIndex);
							});
						}
						else
						{
							WinMgr.GetInstance().NotEnoughCrowns();
						}
					}
					else
					{
						GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_instant_wait_with_general"));
					}
				}
			}
		}
		else
		{
			// Any other kind ends here with no action, and the window is already hidden.
			if (!m_target.IsArtifact())
			{
				return;
			}
			// The gem price is checked against total gems before the popup opens. A price under 1
			// uses the free body text.
			int gems = BuyoutCalculator.ConvertTimeToGems(m_target.artifact.GetRemainingUpgradeTimeSeconds(), true);
			bool flag = gems <= Main.GetInstance().pm.GetTotalStat(TagEnum.GEMS);
			if (flag)
			{
				string yesLabel2 = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_finish_instant_title");
				string text = string.Empty;
				text = ((gems >= 1) ? string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_finish_instant_body"), NumericFormatter.ToDelimitedString(gems), UIMarkup.GetResourceTextIcon(TagEnum.GEMS)) : Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_finish_instant_body_free"));
				WinMgr.GetInstance().ShowYesNoPopup(yesLabel2, text, true, (float)m_target.artifact.GetRemainingUpgradeTimeSeconds() - 1f, delegate
				{
					Analytics.GetEvent<SpendEvent>().FinishArtifactUpgrade(m_target.artifact);
					// The price is worked out again at confirm time from the remaining time at
					// that moment, and the player model is then saved immediately, before the
					// upgrade is finished.
					Main.GetInstance().pm.SimSubtract(TagEnum.GEMS, BuyoutCalculator.ConvertTimeToGems(m_target.artifact.GetRemainingUpgradeTimeSeconds(), true));
					Main.GetInstance().SavePlayerModelImmediate();
					m_target.artifact.FinishUpgrade(true);
					if (WinMgr.GetInstance().IsShowMeActive() && WinMgr.GetInstance().showMeWin.speedUpActive.activeSelf)
					{
						WinMgr.GetInstance().showMeWin.UpdateSpeedUp(true, true);
					}
				});
			}
			else
			{
				WinMgr.GetInstance().NotEnoughCrowns();
			}
		}
	}

	/// <summary>
	/// Goes through the same empty-tally check and routing as the speed-up button.
	/// </summary>
	public void ApplyVideoSpeedUp()
	{
		ApplySpeedUp();
	}

	private void ApplySpeedUp()
	{
		// With nothing picked an error is shown, and the window stays open with no callbacks
		// fired.
		if (m_consumablesUsed.Count < 1)
		{
			GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("speed_up_item_use_error"));
			return;
		}
		// The tally is sent to the owner for the target's kind. If the needed building is missing
		// nothing is sent, yet m_onSpeedUpApplied still runs and the window still closes.
		if (m_target.IsEntity())
		{
			m_target.ec.ApplySpeedUp(m_consumablesUsed, m_onSpeedUpSuccess);
		}
		else if (m_target.IsResearch())
		{
			EntityController one = Main.GetInstance().tagQuery.GetOne(TagEnum.armory);
			if (one != null)
			{
				one.ApplySpeedUpResearch(m_consumablesUsed, m_target.research, m_onSpeedUpSuccess);
			}
		}
		else if (m_target.IsTech())
		{
			EntityController one2 = Main.GetInstance().tagQuery.GetOne(TagEnum.library);
			if (one2 != null)
			{
				one2.ApplySpeedUpResearch(m_consumablesUsed, m_target.tech.id, m_onSpeedUpSuccess);
			}
		}
		else if (m_target.IsMastery())
		{
			EntityController one3 = Main.GetInstance().tagQuery.GetOne(TagEnum.university);
			if (one3 != null)
			{
				one3.ApplySpeedUpResearch(m_consumablesUsed, m_target.mastery, m_onSpeedUpSuccess);
			}
		}
		else if (m_target.IsExpedition())
		{
			EntityController one4 = Main.GetInstance().tagQuery.GetOne(TagEnum.port);
			if (one4 != null)
			{
				one4.ApplySpeedUpExpedition(m_consumablesUsed, m_expeditionIndex, m_onSpeedUpSuccess);
			}
		}
		else if (m_target.IsArtifact())
		{
			m_target.artifact.ApplySpeedUp(m_consumablesUsed, m_onSpeedUpSuccess);
		}
		if (m_onSpeedUpApplied != null)
		{
			m_onSpeedUpApplied();
		}
		WinMgr.GetInstance().HideSpeedUpUseWin();
	}

	public void OnEnable()
	{
		// Registers the window with WinMgr while it is active. OnDisable removes it again.
		WinMgr.GetInstance().AddOpenedWindow(base.gameObject);
	}

	public void OnDisable()
	{
		WinMgr.GetInstance().RemoveOpenedWindow(base.gameObject);
	}
}
