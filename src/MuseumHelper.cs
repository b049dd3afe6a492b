/*
 * Runs the museum building's behaviour on top of its EntityController. Lifecycle hooks record
 * tutorial progress, and level-ups grant starting crafting resources. FixedUpdate decides each
 * tick whether a guitar pick marker should show and which icon it carries. That choice rests on
 * MeetsUpgradeFtueRequirements, which also names the rail that ReadyMuseumFTUE starts and feeds
 * the tap and harvest checks. The pick in m_guitarPick is created lazily by EnsureGuitarPick and
 * dropped on removal, and outside callers can force it hidden through SetHideGuitarPick.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using AssemblyCSharp;
public class MuseumHelper
{
	/// <summary>
	/// Stores the controller that most methods read level, player model and display from.
	/// </summary>
	public MuseumHelper(EntityController ec)
	{
		this.ec = ec;
	}

	public void OnNewWorldWakeUp()
	{
		if (!Main.GetInstance().IsAtPeacefulHome())
		{
			return;
		}
	}

	public void OnAddedToSimulation()
	{
		// Only at home on a level 1 museum with no rail running: owning any artifact marks the
		// museum tutorial done and saves, otherwise the entity's tutorial is readied.
		if (Main.GetInstance().IsAtPeacefulHome() && ec.GetLevel() == 1)
		{
			if (ec.pm.GetTotalStat(TagEnum.STAT_FTUE_MUSEUM) < 1 && RailsMgr.Instance.RailId == null)
			{
				if (ec.pm.sm.GetArtifactInventory(ArtifactCategory.ALL, ArtifactRegion.ALL, MuseumWing.ALL).Count > 0)
				{
					ec.pm.SimAdd(TagEnum.STAT_FTUE_MUSEUM, 1);
					Main.GetInstance().SavePlayerModel();
				}
				else
				{
					ec.ReadyFTUE();
				}
			}
		}

		// War-wing artifacts left active while that wing is disabled are unequipped on the server,
		// and the callback clears them from the local active set.
		if (Main.GetInstance().IsAtPeacefulHome() && !GlobalVars.EnableMuseumWarWing &&
		    Main.GetInstance().pm.sm.GetActiveArtifacts(MuseumWing.WAR, ArtifactCategory.ALL, ArtifactRegion.ALL).Count > 0)
		{
			Main.GetInstance().GetServer().UnequipWing(MuseumWing.WAR, Main.GetInstance().pm.sm.RemoveAllWorldWarArtifactsFromActive);
		}
	}

	public void OnRemovedFromSimulation()
	{
		// Only drops the reference, so EnsureGuitarPick attaches a fresh pick on next use.
		m_guitarPick = null;
	}

	public void OnLevelUp()
	{
		// The server is told about the new level before any local grants are made.
		Main.GetInstance().GetServer().UpgradeMuseum(ec.GetLevel());
		
		if(ec.GetLevel() == 1)
		{
			Main.GetInstance().GameInput.DoUnselect();

			//add large gizmo costs
			ArtifactCraftableCategory artifactCategory = Main.gameConfig.artifactCraftingConfig.GetArtifactCraftableCategory(ArtifactCategory.ALL);
			ArtifactCraftableCategory artifactMultiCategory = Main.gameConfig.artifactCraftingConfig.GetArtifactCraftableCategory(ArtifactCategory.ALL_MULTI);
			// The combined cost of one ALL and one ALL_MULTI craft is credited under the ALL
			// category's cost key.
			ec.pm.sm.SimAdd(artifactCategory.costKey, artifactCategory.cost + artifactMultiCategory.cost);

			//add supplies for initial upgrade cost
			ec.pm.sm.SimAdd(TagEnum.ARTIFACT_SUPPLIES, Main.gameConfig.artifactUpgradingConfig[ArtifactQuality.REMARKABLE].shardCost);

			//add resources to get initial artifacts to level 3
			int maxLevel = 3;
			// Sums the cost of three level steps, i = 0, 1 and 2; costs of 10, 20 and 30 would
			// grant 60.
			int resourceAmount = 0;
			for(int i = 0; i < maxLevel; i++)
			{
				resourceAmount += Main.gameConfig.artifactLevelingConfig.GetNextLevelResourceCost(i);
			}
			
			ec.pm.sm.SimAdd(TagEnum.ARTIFACT_LEVELUP1, resourceAmount);
		}
		else if (ec.GetLevel() == 2)
		{
			Main.GetInstance().GameInput.DoUnselect();
			//add large gizmo costs
			ArtifactCraftableCategory artifactCategory = Main.gameConfig.artifactCraftingConfig.GetArtifactCraftableCategory(ArtifactCategory.ALL);
			ec.pm.sm.SimAdd(artifactCategory.costKey, artifactCategory.cost);

			string ftue;
			// Shows the tutorial pick at once instead of waiting for the next FixedUpdate.
			if (MeetsUpgradeFtueRequirements(out ftue))
			{
				EnsureGuitarPick(true);
				Util.EnableGameObject(m_guitarPick.gameObject);
			}
		}
	}

	/// <summary>
	/// Clears both hide flags but leaves any existing pick alone.
	/// </summary>
	public void Reset()
	{
		m_hideDisabledPick = false;
		m_hideGuitarPick = false;
	}

	public void FillActionIconDataList(List<ActionIconData> actionIconDataList)
	{
		// An unbuilt museum offers no action icon.
		if(!ec.IsConstructed())
		{
			return;
		}
		
		ActionIconData museum = new ActionIconData();
		
		museum.id = "action_museum";
		museum.title = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_museum");
		museum.icon = "action_museum";
		museum.action = () =>
		{
			WinMgr.GetInstance().ShowMuseumWin(ec, MuseumWing.PEACE, null);
		};
		actionIconDataList.Add(museum);
	}

	public void FillInfoBarDataList(List<InfoBarData> infoBarDataList)
	{
		// Builds one entry whose title lists, per wing, a heading and one line for each category
		// with at least one exhibit unlocked at the current level.
		StringBuilder details = new StringBuilder();
			
		MuseumExhibitionsConfig exhibitionsConfig = Main.gameConfig.museumExhibitionsConfig;
		int currentMuseumLevel = ec.GetLevel();

		//ignore the None region
		for(int i = 1; i < Enum.GetValues(typeof(MuseumWing)).GetLength(0); i++)
		{
			// The index is cast straight to a wing, so this relies on wing values running from 0
			// upward with 0 being the skipped one.
			MuseumWing wing = (MuseumWing)i;
			string wingDisplayName = exhibitionsConfig.GetDisplayNameForWing(wing);
			
			details.AppendLine(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_exhibit_unlock_subtitle"), wingDisplayName));
			
			foreach(ArtifactCategory category in exhibitionsConfig.GetAllExhibitsForWing(wing).Keys)
			{
				string categoryDisplayName = Main.gameConfig.artifactDisplayConfig.GetCategoryDisplayName(category);
				int totalExhibits = exhibitionsConfig.GetNumExhibits(category, wing);
				int totalReachedExhibits = exhibitionsConfig.GetNumExhibitsAvailable(category, wing, currentMuseumLevel);
				
				if(totalReachedExhibits > 0)
				{
					details.AppendLine(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_exhibit_unlock_info"), totalReachedExhibits, totalExhibits, categoryDisplayName));
				}
			}

			details.Append("\n");
		}

		if (details.Length > 0)
		{
			details.Length -= 1; // Remove last newline
		}

		InfoBarData museum;
		museum = new InfoBarData();
		museum.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_exhibit_unlock");
		museum.title = details.ToString();
		infoBarDataList.Add(museum);
	}

	public void FillNextLevelDataList(List<InfoBarData> infoBarDataList)
	{
		StringBuilder details = new StringBuilder();
			
		MuseumExhibitionsConfig exhibitionsConfig = Main.gameConfig.museumExhibitionsConfig;
		int currentMuseumLevel = ec.GetLevel();

		//ignore the None region
		for(int i = 1; i < Enum.GetValues(typeof(MuseumWing)).GetLength(0); i++)
		{
			MuseumWing wing = (MuseumWing)i;
			string wingDisplayName = exhibitionsConfig.GetDisplayNameForWing(wing);
			
			details.AppendLine(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_exhibit_unlock_subtitle"), wingDisplayName));
			
			foreach(ArtifactCategory category in exhibitionsConfig.GetAllExhibitsForWing(wing).Keys)
			{
				string categoryDisplayName = Main.gameConfig.artifactDisplayConfig.GetCategoryDisplayName(category);
				int totalExhibits = exhibitionsConfig.GetNumExhibits(category, wing);
				int totalReachedExhibits = exhibitionsConfig.GetNumExhibitsAvailable(category, wing, currentMuseumLevel);
				int totalNewExhibits = exhibitionsConfig.GetNumExhibitsAvailable(category, wing, currentMuseumLevel + 1, currentMuseumLevel);

				// A category gaining exhibits at the next level uses the four-argument format,
				// e.g. 3 of 10 reached plus 2 new; otherwise it falls back to the current-level
				// line when anything is reached.
				if (totalNewExhibits > 0)
				{
					details.AppendLine(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_exhibit_unlock_info_next"), 
					                                 totalReachedExhibits, totalExhibits, categoryDisplayName, totalNewExhibits));
				}
				else if(totalReachedExhibits > 0)
				{
					details.AppendLine(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_exhibit_unlock_info"), 
					                                 totalReachedExhibits, totalExhibits, categoryDisplayName));
				}
			}

			details.Append("\n");
		}

		if (details.Length > 0)
		{
			details.Length -= 1; // Remove last newline
		}

		InfoBarData museum;
		museum = new InfoBarData();
		museum.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_exhibit_unlock");
		museum.title = details.ToString();
		infoBarDataList.Add(museum);
	}

	public void DoDoubleTapAction()
	{
		// Double tap does nothing while upgrading or before the museum is built (level 0).
		if (ec.IsUpgrading() || ec.GetLevel() == 0)
		{
			return;
		}

		WinMgr.GetInstance().ShowMuseumWin(ec, MuseumWing.PEACE, null);
	}

	public void FixedUpdate()
	{
		if (!Main.GetInstance().IsAtPeacefulHome())
		{
			return;
		}

		// The museum simulation only ticks at home; away, off-screen notifications are also left
		// untouched.
		ec.pm.sm.MuseumFixedUpdate();
		
		string ftue;
		bool meetsUpgradeFtue = MeetsUpgradeFtueRequirements(out ftue);

		// A pick is needed when upgraded artifacts wait or a tutorial applies whose rail isn't
		// already running; the tutorial icon wins when both hold.
		if (ec.HasUpgradedArtifacts() || (meetsUpgradeFtue && (RailsMgr.Instance.RailId != ftue)))
		{
			EnsureGuitarPick(meetsUpgradeFtue);
			// The external hide flag overrides; otherwise the pick is re-enabled only when
			// inactive, so the enabled background is set once per reappearance.
			if (m_hideGuitarPick)
			{
				Util.DisableGameObject(m_guitarPick.gameObject);
			}
			else if (!m_guitarPick.gameObject.activeSelf)
			{
				Util.EnableGameObject(m_guitarPick.gameObject);
				m_guitarPick.ShowEnabledBackground();
			}
		}
		else
		{
			// The disabled-pick hide flag is cleared once no upgraded artifacts remain.
			if (m_hideDisabledPick && !ec.HasUpgradedArtifacts())
			{
				m_hideDisabledPick = false;
			}

			if (m_guitarPick != null && m_guitarPick.gameObject.activeSelf)
			{
				// Called with no tutorial, so a tutorial-icon pick is replaced by an upgrade-icon
				// pick before being hidden.
				EnsureGuitarPick();
				Util.DisableGameObject(m_guitarPick.gameObject);
			}
		}

		UpdateOffScreenNotifications();
	}

	public void SetHideGuitarPick(bool yesno)
	{
		m_hideGuitarPick = yesno;
	}

	/// <summary>
	/// Keeps the current pick if its icon matches the requested kind; otherwise dismisses it and
	/// attaches a new one, and only a newly attached pick is moved to the museum offset.
	/// </summary>
	private void EnsureGuitarPick(bool ftue = false)
	{
		if (m_guitarPick != null)
		{
			if ((ftue && m_guitarPick.icon != GuitarPick.Icon.FTUE) ||
			    (!ftue && m_guitarPick.icon != GuitarPick.Icon.Museum_Artifact_Upgrade))
			{
				GameObjectFactory.DismissGuitarPick(m_guitarPick.gameObject, true);
				m_guitarPick = null;
			}
		}
		
		if (m_guitarPick == null)
		{
			if (ftue)
			{
				m_guitarPick = Util.AttachGuitarpickToGameObject(ec, GuitarPick.Icon.FTUE);
			}
			else
			{
				m_guitarPick = Util.AttachGuitarpickToGameObject(ec, GuitarPick.Icon.Museum_Artifact_Upgrade);
			}
			
			m_guitarPick.transform.localPosition = GlobalVars.MuseumGuitarPickPosition;
		}
	}

	public void SetHideDisabledPick(bool active)
	{
		m_hideDisabledPick = active;
	}

	public bool ShouldHarvestOnTap()
	{
		// True when upgraded artifacts are waiting or a museum tutorial applies.
		bool shouldHarvestOnTap = false;
		
		if (ec.pm.sm.GetUpgradedArtifacts().Count > 0 || MeetsUpgradeFtueRequirements() )
		{
			shouldHarvestOnTap = true;
		}
		
		return shouldHarvestOnTap;
	}

	public bool CanHarvest()
	{
		// Same test as ShouldHarvestOnTap.
		bool canExtract = false;	
		
		if (ec.pm.sm.GetUpgradedArtifacts().Count > 0 || MeetsUpgradeFtueRequirements() )
		{
			canExtract = true;
		}
		
		return canExtract;
	}

	//pop up upgrade animation sequence window
	public void ShowUpgrades()
	{
		// Keeps inventory order, taking only artifacts whose id is in the upgraded set.
		List<Artifact> artifactsToShow = new List<Artifact>();
		foreach (Artifact artifact in ec.pm.sm.GetArtifactInventory(ArtifactCategory.ALL, ArtifactRegion.ALL, MuseumWing.ALL))
		{
			if (ec.pm.sm.GetUpgradedArtifacts().Contains(artifact.id))
			{
				artifactsToShow.Add(artifact);
			}
		}
		
		WinMgr.GetInstance().ShowUpgradeArtifactAnimWin(artifactsToShow, true);
	}

	public void UpdateDisplay()
	{
		Display display = ec.display;
		
		//Change Museum Display only if State exists.
		string levelState = "level_" + ec.GetLevel().ToString();
		// State names follow the level, e.g. "level_2"; a level without a matching state leaves
		// the display unchanged.
		if(display.HasState(levelState))
		{
			display.changeState(levelState, false, true);
		}
	}

	public void ReadyMuseumFTUE()
	{
		Main.GetInstance().GameInput.DoSelect(ec);

		string ftue;
		// A rail starts only when none is active; the "Museum" rail sets the gunpowder stat so the
		// first case below stops matching.
		if (!RailsMgr.Instance.IsEnabled() && MeetsUpgradeFtueRequirements(out ftue) && !string.IsNullOrEmpty(ftue))
		{
			RailsMgr.Instance.Go(ftue);

			if (ftue == "Museum")
			{
				ec.pm.SimAdd(TagEnum.STAT_FTUE_MUSEUM_GUNPOWDER, 1);
				Main.GetInstance().SavePlayerModel();
			}
		}
	}

	public bool MeetsUpgradeFtueRequirements()
	{
		string dummy;
		return MeetsUpgradeFtueRequirements(out dummy);
	}

	/// <summary>
	/// Level 0, age 7 or more, gunpowder stat unset gives "Museum". Level 2 with the upgrade stat
	/// unset gives "Museum_JewelryExhibit" when any breakable jewelry exists, or "Museum_Upgrade"
	/// when there is none and inventory has room. A full inventory without jewelry returns false,
	/// and ftue stays empty whenever false is returned.
	/// </summary>
	public bool MeetsUpgradeFtueRequirements(out string ftue)
	{
		ftue = string.Empty;

		if ((ec.pm.GetTotalStat(TagEnum.STAT_FTUE_MUSEUM_GUNPOWDER) < 1) &&
		    ec.pm.GetAge() >= 7 && ec.GetLevel() == 0)
		{
			ftue = "Museum";
			return true;
		}
		else if ((ec.pm.GetTotalStat(TagEnum.STAT_FTUE_MUSEUM_UPGRADE) < 1) && ec.GetLevel() == 2)
		{
			int numJewelry = ec.pm.sm.GetBreakableArtifacts(ArtifactCategory.JEWELRY, ArtifactRegion.ALL).Count;

			if (!ec.pm.sm.IsArtifactInventoryFull() && numJewelry < 1)
			{
				ftue = "Museum_Upgrade";
				return true;
			}
			else if (numJewelry > 0)
			{
				ftue = "Museum_JewelryExhibit";
				return true;
			}
		}

		return false;
	}

	public void UpdateOffScreenNotifications()
	{
		// No notification while upgrading, unbuilt or away from home.
		if(ec.IsUpgrading() || ec.GetLevel() == 0 || !Main.GetInstance().IsAtPeacefulHome())
		{
			OffScreenNotifMgr.Instance.Deregister(ec);
		}
		else
		{
			// Crafting counts as ready once fragments reach the cap, e.g. 50 of 50.
			bool artifactsAvailableToCraft = ec.GetFragmentAvailable() >= ec.GetFragmentCap();

			if(ec.HasUpgradedArtifacts() || artifactsAvailableToCraft)
			{
				OffScreenNotifMgr.Instance.Register(ec);
			}
			else
			{
				OffScreenNotifMgr.Instance.Deregister(ec);
			}
		}
	}

	/// <summary>
	/// Null until EnsureGuitarPick attaches one; FixedUpdate checks for null before touching it on
	/// the hide path.
	/// </summary>
	private GuitarPickController m_guitarPick = null;
	private EntityController ec;
	/// <summary>
	/// Set from outside; FixedUpdate only ever clears it.
	/// </summary>
	private bool m_hideDisabledPick = false;
	/// <summary>
	/// While true, FixedUpdate keeps an existing pick disabled.
	/// </summary>
	private bool m_hideGuitarPick = false;
}
