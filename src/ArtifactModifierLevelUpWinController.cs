/*
 * Drives the window for leveling up one modifier of an artifact. Show fills in the artifact, the
 * current and next modifier amounts, the stars and a pooled grid of resource slots, and on a
 * player's first use may grant resources and start a tutorial rail. UpdateButtonUI prices the
 * level-up in the artifact's cost resource and ARTIFACT_LEVELUP1, marking any shortfall in the
 * error colour. The level-up button calls TryLevelUp, which opens purchase popups when resources
 * are short or calls DoLevelUp, which sends the request and then opens the animation window. The
 * static requestInFlight flag blocks repeat clicks and tells OnDisable whether to show the
 * upgraded-artifact window.
 */
using System.Collections.Generic;
using UnityEngine;

public class ArtifactModifierLevelUpWinController : MonoBehaviour
{
	public GameObject closeButton;

	public UILabel titleLabel;

	public UILabel levelLabel;

	public GameObject levelUpButton;

	public UILabel levelUpButtonLabel;

	public UILabel timeLabel;

	public UITexture artifactTexture;

	public UISprite artifactSprite;

	public GameObject legendaryBackingSprite;

	public GameObject[] upgradedStarsFilled;

	public UILabel artifactLevelLabel;

	public UILabel modifierLabel;

	public UILabel thisLevelLabel;

	public UILabel thisLevelAmountLabel;

	public UILabel nextLevelLabel;

	public UILabel nextLevelAmountLabel;

	public GameObject wwContainer;

	public GameObject peaceContainer;

	public GameObject resourceGrid;

	public GameObject resourceSlot;

	private List<ArtifactInventoryResourceSlotController> m_resources;

	private Artifact m_artifact;

	private int m_index;

	private ArtifactModifierSlotController m_slotController;

	/// <summary>
	/// Static, so every instance shares it. It is set while a level-up request or buy-through is
	/// pending and cleared by Init, by the request callback and by OnSoftReset.
	/// </summary>
	public static bool requestInFlight;

	/// <summary>
	/// Counts how often the quick buy popup has been shown for a cost-resource shortfall. The third
	/// attempt opens the full purchase screen instead and resets the count.
	/// </summary>
	private int m_numPushes;

	public void Init()
	{
		levelLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_modifier_level_up_title");
		thisLevelLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_this_level_title");
		nextLevelLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_next_level_title");
		timeLabel.text = UIMarkup.timeIcon + Main.GetInstance().miscMessagesMgr.GetWithLoc("upgrade_instant_label");
		// Init must run before Show, because it creates the slot pool that CreateResourceGrid
		// reuses.
		m_resources = new List<ArtifactInventoryResourceSlotController>();
		m_numPushes = 0;
		requestInFlight = false;
		UIEventListener.Get(closeButton).onClick = delegate
		{
			DBG.AddEventHistory("artifact_modifier_level_up_win_close_click");
			WinMgr.GetInstance().HideArtifactModLevelUpWin();
		};
		UIEventListener.Get(levelUpButton).onClick = delegate
		{
			DBG.AddEventHistory("artifact_modifier_level_up_win_upgrade_click");
			// Clicks are ignored while a request is pending, so one tap cannot send two level-up
			// requests.
			if (!requestInFlight)
			{
				TryLevelUp();
			}
		};
	}

	public void Show(Artifact artifact, int index, ArtifactModifierSlotController slotController)
	{
		WinMgr.BlockInput(base.gameObject);
		m_artifact = artifact;
		m_index = index;
		m_slotController = slotController;
		peaceContainer.SetActive(m_artifact.wing == MuseumWing.PEACE);
		wwContainer.SetActive(m_artifact.wing == MuseumWing.WAR);
		titleLabel.text = m_artifact.displayName;
		artifactLevelLabel.text = NumericFormatter.ToDelimitedString(m_artifact.level) + "/" + NumericFormatter.ToDelimitedString(m_artifact.maxLevel);
		ArtifactModifier artifactModifier = m_artifact.modifiers[index];
		ArtifactModifierConfig artifactModifierConfig = Main.gameConfig.artifactModifierConfigs[artifactModifier.modifierId];
		modifierLabel.text = artifactModifierConfig.GetDisplayName();
		string prefix = artifactModifierConfig.GetPrefix();
		string suffix = artifactModifierConfig.GetSuffix();
		thisLevelAmountLabel.text = prefix + NumericFormatter.ToDelimitedString(artifactModifier.GetAmount()) + suffix;
		nextLevelAmountLabel.text = prefix + NumericFormatter.ToDelimitedString(artifactModifier.GetNextLevelAmount()) + suffix;
		if ((bool)GlobalVars.UseArtifactShaders && m_artifact.category != ArtifactCategory.LEGENDARY)
		{
			artifactSprite.gameObject.SetActive(false);
			artifactTexture.gameObject.SetActive(true);
			Util.SetArtifactTexture(artifactTexture, m_artifact);
		}
		else
		{
			artifactSprite.gameObject.SetActive(true);
			artifactTexture.gameObject.SetActive(false);
			artifactSprite.SetUISpriteNameUsingXmlId(m_artifact.spriteName);
			WinMgr.MakePixelPerfectTimesPercent(artifactSprite, 1.5f);
		}
		legendaryBackingSprite.SetActive(m_artifact.category == ArtifactCategory.LEGENDARY);
		// The loop runs once per modifier, so upgradedStarsFilled needs at least that many
		// entries. Stars with an index below the quality are lit.
		for (int i = 0; i < m_artifact.modifiers.Count; i++)
		{
			if (i < (int)m_artifact.quality)
			{
				upgradedStarsFilled[i].SetActive(true);
			}
			else
			{
				upgradedStarsFilled[i].SetActive(false);
			}
		}
		// First-time tutorial: when no rail is running and the FTUE stat is still 0, the player
		// gets exactly the cost-resource amount this level-up needs. The rail then starts, the
		// stat goes to 1 so this runs once, and the player model is saved at once.
		if (RailsMgr.Instance.RailId == null && Main.GetInstance().pm.GetTotalStat(TagEnum.STAT_FTUE_ARTIFACT_LEVEL_UP) < 1)
		{
			TagEnum levelCostType = m_artifact.GetLevelCostType();
			int levelCost = artifactModifier.GetLevelCost(levelCostType);
			Main.GetInstance().pm.SimAdd(levelCostType, levelCost);
			RailsMgr.Instance.Go("Artifact_LevelUp");
			Main.GetInstance().pm.SimAdd(TagEnum.STAT_FTUE_ARTIFACT_LEVEL_UP, 1);
			Main.GetInstance().SavePlayerModelImmediate();
		}
		CreateResourceGrid();
		UpdateButtonUI();
	}

	/// <summary>
	/// Slot controllers are reused by index, and the hidden template is cloned only when the pool
	/// is shorter than the key list, so reopening the window adds no new slots.
	/// </summary>
	private void CreateResourceGrid()
	{
		using (new ScopeProfiler("ArtifactModifierLevelUpWin.CreateResourceGrid", ProfileCategory.General))
		{
			resourceSlot.SetActive(false);
			List<TagEnum> resourceKeys = GetResourceKeys();
			for (int i = 0; i < resourceKeys.Count; i++)
			{
				ArtifactInventoryResourceSlotController artifactInventoryResourceSlotController;
				if (i >= m_resources.Count)
				{
					GameObject gameObject = Object.Instantiate(resourceSlot);
					NGUITools.AddExistingChild(resourceGrid, gameObject);
					artifactInventoryResourceSlotController = gameObject.GetComponent<ArtifactInventoryResourceSlotController>();
					m_resources.Add(artifactInventoryResourceSlotController);
				}
				else
				{
					artifactInventoryResourceSlotController = m_resources[i];
				}
				// Museum currencies start their slot at scale 0.5; other resources start at 0.8.
				if (Util.IsMuseumCurrency(Tag.GetStringFromTag(resourceKeys[i])))
				{
					artifactInventoryResourceSlotController.Init(resourceKeys[i], 0.5f);
				}
				else
				{
					artifactInventoryResourceSlotController.Init(resourceKeys[i], 0.8f);
				}
				NGUITools.SetActive(artifactInventoryResourceSlotController.gameObject, true);
			}
			// Reposition runs after the slots are activated, so the grid lays out the visible
			// children.
			resourceGrid.GetComponent<UIGrid>().Reposition();
		}
	}

	private List<TagEnum> GetResourceKeys()
	{
		// The list order sets the slot order: cost resource, then ARTIFACT_LEVELUP1, then gems.
		return new List<TagEnum>
		{
			m_artifact.GetLevelCostType(),
			TagEnum.ARTIFACT_LEVELUP1,
			TagEnum.GEMS
		};
	}

	private void UpdateUI()
	{
		UpdateButtonUI();
		foreach (ArtifactInventoryResourceSlotController resource in m_resources)
		{
			resource.UpdateUI();
		}
	}

	public void UpdateButtonUI()
	{
		ArtifactModifier artifactModifier = m_artifact.modifiers[m_index];
		TagEnum levelCostType = m_artifact.GetLevelCostType();
		int levelCost = artifactModifier.GetLevelCost(levelCostType);
		int nextLevelResourceCost = Main.gameConfig.artifactLevelingConfig.GetNextLevelResourceCost(artifactModifier.level);
		// num and num2 are shortfalls, the cost minus the amount held. For example, a cost of 50
		// with 30 held gives 20, so that part of the label takes the error colour; with 60 held it
		// gives -10 and shows plainly.
		int num = levelCost - Main.GetInstance().pm.GetTotalStat(levelCostType);
		int num2 = nextLevelResourceCost - Main.GetInstance().pm.GetTotalStat(TagEnum.ARTIFACT_LEVELUP1);
		string text = string.Empty;
		text = ((num <= 0) ? (text + NumericFormatter.ToDelimitedString(levelCost) + UIMarkup.GetResourceTextIcon(levelCostType) + " ") : (text + UIMarkup.errorColor + NumericFormatter.ToDelimitedString(levelCost) + UIMarkup.GetResourceTextIcon(levelCostType) + UIMarkup.endMarkup + " "));
		text = ((num2 <= 0) ? (text + NumericFormatter.ToDelimitedString(nextLevelResourceCost) + UIMarkup.GetResourceTextIcon(TagEnum.ARTIFACT_LEVELUP1)) : (text + UIMarkup.errorColor + NumericFormatter.ToDelimitedString(nextLevelResourceCost) + UIMarkup.GetResourceTextIcon(TagEnum.ARTIFACT_LEVELUP1) + UIMarkup.endMarkup));
		levelUpButtonLabel.text = text;
	}

	/// <summary>
	/// Picks a path from the two shortfalls. If ARTIFACT_LEVELUP1 is short, the museum resource
	/// popup opens. If only the cost resource is short, the capacity check and buy flow run. If
	/// nothing is short, the level-up runs directly.
	/// </summary>
	private void TryLevelUp()
	{
		ArtifactModifier artifactModifier = m_artifact.modifiers[m_index];
		TagEnum levelCostType = m_artifact.GetLevelCostType();
		int levelCost = artifactModifier.GetLevelCost(levelCostType);
		int nextLevelResourceCost = Main.gameConfig.artifactLevelingConfig.GetNextLevelResourceCost(artifactModifier.level);
		int shardQty = levelCost - Main.GetInstance().pm.GetTotalStat(levelCostType);
		int num = nextLevelResourceCost - Main.GetInstance().pm.GetTotalStat(TagEnum.ARTIFACT_LEVELUP1);
		// Analytics detail label. For id 7 the id is padded to "007", giving "artifact_", the
		// creation seconds, "007", "_" and the modifier id.
		string detailLabel = "artifact_" + m_artifact.createTimeSeconds + m_artifact.id.ToString("D3") + "_" + artifactModifier.modifierId;
		if (num > 0 && shardQty > 0)
		{
			WinMgr.GetInstance().ShowMuseumResourcePopup(nextLevelResourceCost, shardQty, levelCostType, "level_artifact", detailLabel, artifactModifier.level, DoLevelUp, OnBuyThroughConfirm);
		}
		else if (num > 0)
		{
			// Only ARTIFACT_LEVELUP1 is short here, so the popup gets a cost-resource quantity of
			// 0 and type NULL.
			WinMgr.GetInstance().ShowMuseumResourcePopup(nextLevelResourceCost, 0, TagEnum.NULL, "level_artifact", detailLabel, artifactModifier.level, DoLevelUp, OnBuyThroughConfirm);
		}
		else if (shardQty > 0)
		{
			// If the storage cap is below the full cost, buying the shortfall cannot make the
			// level-up affordable, so a can't-hold message is shown instead.
			if (Main.GetInstance().pm.GetMaxResourceQuantity(levelCostType) < levelCost)
			{
				Analytics.GetEvent<DialogEvent>().GlobalMessage("resource_cant_hold", detailLabel, artifactModifier.level);
				Util.ShowCantHoldResourceMessage(levelCostType);
			}
			else if (m_numPushes < 2)
			{
				WinMgr.GetInstance().ShowResourceBuyPopup(shardQty, levelCostType, "level_artifact", detailLabel, artifactModifier.level, DoLevelUp);
				m_numPushes++;
			}
			else
			{
				WinMgr.GetInstance().ShowPurchaseResources(shardQty, levelCostType, delegate
				{
					if (WinMgr.GetInstance().IsArtifactModLevelUpWinActive())
					{
						WinMgr.GetInstance().artifactModLevelUpWin.UpdateUI();
					}
				});
				m_numPushes = 0;
			}
		}
		else
		{
			DoLevelUp();
		}
	}

	public void OnBuyThroughConfirm()
	{
		// requestInFlight is set before the window is hidden, so OnDisable skips the
		// upgraded-artifact window if the hide triggers it.
		WinMgr.GetInstance().ShowSavingAnimation();
		requestInFlight = true;
		WinMgr.GetInstance().HideArtifactModLevelUpWin();
	}

	private void DoLevelUp()
	{
		WinMgr.GetInstance().ShowSavingAnimation();
		requestInFlight = true;
		// The resource cost comes from the modifier's level before the request is sent.
		int nextLevelResourceCost = Main.gameConfig.artifactLevelingConfig.GetNextLevelResourceCost(m_artifact.modifiers[m_index].level);
		Main.GetInstance().pm.sm.LevelUpArtifactModifier(m_artifact, nextLevelResourceCost, m_index, delegate
		{
			// The flag is cleared before the window is hidden, so OnDisable may show upgraded
			// artifacts and the level-up button accepts clicks again.
			requestInFlight = false;
			WinMgr.GetInstance().HideSavingAnimation();
			if (m_slotController != null)
			{
				m_slotController.UpdateUI();
			}
			WinMgr.GetInstance().HideArtifactModLevelUpWin();
			// The completion callback hides the animation window and refreshes whichever of the
			// inventory, museum and artifact windows are open.
			WinMgr.GetInstance().ShowArtifactModLevelUpAnimWin(m_artifact, m_index, delegate
			{
				WinMgr.GetInstance().HideArtifactModLevelUpAnimWin();
				if (WinMgr.GetInstance().IsArtifactInventoryWinActive())
				{
					WinMgr.GetInstance().artifactInventoryWin.UpdateUI();
					WinMgr.GetInstance().artifactInventoryWin.UpdateArtifacts();
				}
				if (WinMgr.GetInstance().IsMuseumWinActive())
				{
					WinMgr.GetInstance().museumWin.UpdateUI();
				}
				if (WinMgr.GetInstance().IsArtifactWinActive())
				{
					WinMgr.GetInstance().artifactWin.UpdateUI();
				}
			});
		});
	}

	private void OnEnable()
	{
		WinMgr.GetInstance().AddOpenedWindow(base.gameObject);
	}

	private void OnDisable()
	{
		WinMgr.GetInstance().RemoveOpenedWindow(base.gameObject);
		// Skipped while a request is pending. Otherwise any recorded upgraded artifacts found
		// among stored and active artifacts are shown in the upgrade animation window.
		if (!requestInFlight && Main.GetInstance().pm.sm.GetUpgradedArtifacts().Count > 0)
		{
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
	}

	/// <summary>
	/// Clears the static flag, which would otherwise survive a soft reset and leave the level-up
	/// button ignoring clicks.
	/// </summary>
	public static void OnSoftReset()
	{
		requestInFlight = false;
	}
}
