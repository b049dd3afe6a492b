/*
 * Runs a present building whose level picks a Present from config. The present can be claimed free
 * after respawnTimeSeconds or bought early for its cost. FixedUpdate shows the guitar pick once
 * the respawn time passes or m_buyThrough is set. CollectPresent opens a mystery box window, and
 * its start and finish callbacks set the claim time, save the entity and hide the pick.
 */
using System.Collections.Generic;
using UnityEngine;

public class EventPresentWorkshopV2Helper
{
	private EntityController ec;

	/// <summary>
	/// Start of the current respawn wait; a bought claim leaves it unchanged.
	/// </summary>
	private double m_lastClaimedTime;

	/// <summary>
	/// Set by a purchase so the pick shows regardless of cooldown; StartClaim clears it. It is
	/// saved so a bought present survives a reload.
	/// </summary>
	private bool m_buyThrough;

	private GuitarPickController m_guitarPick;

	private bool m_hideDisabledPick;

	private Overlay m_overlay;

	public EventPresentWorkshopV2Helper(EntityController ec)
	{
		this.ec = ec;
	}

	public void OnRemovedFromSimulation()
	{
		m_guitarPick = null;
	}

	public void Reset()
	{
		m_lastClaimedTime = 0.0;
		m_hideDisabledPick = false;
		m_buyThrough = false;
		if (m_overlay != null)
		{
			m_overlay.SetProgressBarActive(false, TagEnum.progress_bar_defender);
		}
	}

	public void InitOnceOnCreateNew()
	{
		m_overlay = ec.GetOverlayComponent();
		m_overlay.SetProgressBarActive(false, TagEnum.progress_bar_defender);
		m_overlay.progressBar.GetComponent<UISlider>().value = 0f;
	}

	public EventPresentWorkshopV2HelperConfig Config()
	{
		return ec.c.eventPresentWorkshopV2HelperConfig;
	}

	public Present GetCurrentPresent()
	{
		return Config().GetPresent(ec.GetLevel());
	}

	/// <summary>
	/// For example, respawnTimeSeconds of 3600 and a claim at 100 keep the cooldown until 3700.
	/// </summary>
	private bool OnCooldown()
	{
		return Main.getTime() < m_lastClaimedTime + Config().respawnTimeSeconds;
	}

	public void Select()
	{
		if (OnCooldown())
		{
			m_overlay.SetProgressBarActive(true, TagEnum.progress_bar_cooldown);
			m_overlay.SetProgressBarIcon("Time_194", "isSpriteSmall");
		}
	}

	/// <summary>
	/// Also closes the action window, which FinishClaim relies on by calling Unselect.
	/// </summary>
	public void Unselect()
	{
		if (OnCooldown())
		{
			m_overlay.SetProgressBarActive(false, TagEnum.progress_bar_cooldown);
		}
		ActionWinController.GetInstance().HideActionWin();
	}

	/// <summary>
	/// Same bar math against respawnTimeSeconds, capped at 1; 900 s into 3600 shows 0.25 and 2700
	/// left.
	/// </summary>
	private void UpdateCooldownBar()
	{
		double elapsed = Main.getTime() - m_lastClaimedTime;
		double respawnTimeSeconds = Config().respawnTimeSeconds;
		m_overlay.UpdateProgressBarSlider((float)(Mathf.Min((float)elapsed, (float)respawnTimeSeconds) / respawnTimeSeconds));
		m_overlay.UpdateProgressBarText(UIMarkup.GetTimeString(Mathf.Round((float)(respawnTimeSeconds - elapsed)), false));
	}

	public void Update()
	{
		if (OnCooldown() && m_overlay != null && m_overlay.progressBar != null && m_overlay.progressBar.activeInHierarchy)
		{
			UpdateCooldownBar();
		}
	}

	public void FixedUpdate()
	{
		// m_buyThrough skips the time check, so a bought present appears on the next fixed step.
		if (Main.GetInstance().IsAtPeacefulHome() && m_guitarPick != null && !m_guitarPick.gameObject.activeSelf && (m_buyThrough || Main.getTime() > m_lastClaimedTime + Config().respawnTimeSeconds))
		{
			ShowGuitarPick();
		}
	}

	/// <summary>
	/// Shows the not-enough window when the balance is short. Otherwise it spends the cost and
	/// saves at once under a saving animation, which MarkAsBought hides when passed back through
	/// UpdateEntity. It also unselects, sets m_buyThrough and flushes server batches.
	/// </summary>
	public void TryToBuyPresent()
	{
		int cost = GetCurrentPresent().cost.Value.Get(ref Present.presentCoefficients);
		if (ec.pm.GetTotalStat(GetCurrentPresent().cost.Key) < cost)
		{
			WinMgr.GetInstance().NotEnoughCrowns(null, false, null);
			return;
		}
		int currentAmount = ec.pm.GetTotalStat(GetCurrentPresent().cost.Key);
		int maxAmount = ec.pm.GetTotalMaxStat(GetCurrentPresent().cost.Key);
		Analytics.Platform.SpendEvent("buy", "present", Tag.GetStringFromTag(ec.entityId), GetCurrentPresent().cost.Key, GetCurrentPresent().cost.Value.Get(ref Present.presentCoefficients), GetCurrentPresent().reward, 0, 0, currentAmount, maxAmount, null);
		ec.pm.SimSubtract(GetCurrentPresent().cost.Key, cost);
		Main.GetInstance().SavePlayerModelImmediate();
		WinMgr.GetInstance().ShowSavingAnimation();
		Main.GetInstance().GameInput.DoUnselect(false);
		m_buyThrough = true;
		Main.GetInstance().UpdateEntity(ec, MarkAsBought);
		Main.GetInstance().GetServer().FlushAllBatches(ServerNXMREST.BatchType.NONE);
	}

	public void MarkAsBought()
	{
		WinMgr.GetInstance().HideSavingAnimation();
	}

	public void GivePresent()
	{
		MysteryBox fromPresentWorkshop = MysteryBox.GetFromPresentWorkshop(GetCurrentPresent().reward, Config());
		WinMgr.GetInstance().ShowMysteryBoxWinAsPresent(fromPresentWorkshop, StartClaim, null, FinishClaim);
	}

	/// <summary>
	/// A bought present does not restart the respawn timer: only free claims update the claim time,
	/// and the flag is cleared either way.
	/// </summary>
	public void StartClaim()
	{
		if (!m_buyThrough)
		{
			m_lastClaimedTime = Main.getTime();
		}
		m_buyThrough = false;
	}

	/// <summary>
	/// Saves the entity and flushes before hiding the pick and unselecting, which also closes the
	/// action window.
	/// </summary>
	public void FinishClaim()
	{
		Main.GetInstance().UpdateEntity(ec, null);
		Main.GetInstance().GetServer().FlushAllBatches(ServerNXMREST.BatchType.NONE);
		DisableGuitarPick();
		Unselect();
	}

	public void OnAddedToSimulation()
	{
		if (Main.GetInstance().IsAtPeacefulHome())
		{
			EnsureGuitarPick();
		}
		if (OnCooldown())
		{
			ec.EmptyEventFillableBuilding();
		}
	}

	/// <summary>
	/// Uses the configured pick id and creates the pick once, until OnRemovedFromSimulation clears
	/// the reference.
	/// </summary>
	public void EnsureGuitarPick()
	{
		if (m_guitarPick == null)
		{
			m_guitarPick = Util.AttachGuitarpickToGameObject(ec, Config().guitarPickId);
		}
	}

	public bool CanHarvest()
	{
		if (m_guitarPick != null && m_guitarPick.gameObject.activeSelf)
		{
			return true;
		}
		return false;
	}

	public bool ShouldHarvestOnTap()
	{
		if (m_guitarPick != null && m_guitarPick.gameObject.activeSelf)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// While m_hideDisabledPick is set, skips one showing and clears the flag; otherwise shows the
	/// pick and hides the cooldown bar.
	/// </summary>
	private void ShowGuitarPick()
	{
		if (!m_hideDisabledPick)
		{
			ec.FinishRegenerating();
			EnsureGuitarPick();
			Util.EnableGameObject(m_guitarPick.gameObject);
			Util.DisableGameObject(m_overlay.progressBar);
			m_guitarPick.ShowEnabledBackground();
		}
		else
		{
			m_hideDisabledPick = false;
		}
	}

	/// <summary>
	/// The bar is enabled while the mystery box window is still open; StartClaim sets the claim
	/// time later.
	/// </summary>
	private void GiveGuitarPickGift()
	{
		GivePresent();
		ec.EmptyEventFillableBuilding();
		if (ec.IsSelected())
		{
			Util.EnableGameObject(m_overlay.progressBar);
		}
	}

	public void CollectPresent()
	{
		GiveGuitarPickGift();
	}

	public void DisableGuitarPick()
	{
		if (m_guitarPick != null)
		{
			Util.DisableGameObject(m_guitarPick.gameObject);
		}
	}

	/// <summary>
	/// The present is looked up again each time the action runs, so the popup shows the cost for
	/// the level at click time.
	/// </summary>
	public void FillActionIconDataList(List<ActionIconData> actionIconDataList)
	{
		ActionIconData actionIconData = new ActionIconData();
		actionIconData.id = "action_present";
		actionIconData.title = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_present");
		actionIconData.costType = GetCurrentPresent().cost.Key;
		actionIconData.cost = GetCurrentPresent().cost.Value.Get(ref Present.presentCoefficients);
		actionIconData.icon = "event_giving_shipment";
		actionIconData.action = delegate
		{
			DBG.AddEventHistory("shipment_action_click");
			string withLoc = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_present_title");
			string text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_present_body"), NumericFormatter.ToDelimitedString(GetCurrentPresent().cost.Value.Get(ref Present.presentCoefficients)), UIMarkup.GetResourceTextIcon(GetCurrentPresent().cost.Key));
			WinMgr.GetInstance().ShowYesNoPopup(withLoc, text, TryToBuyPresent);
		};
		actionIconDataList.Add(actionIconData);
	}

	public object GetSaveObject()
	{
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary["m_lastClaimedTime"] = m_lastClaimedTime.ToString();
		dictionary["m_buyThrough"] = m_buyThrough.ToString();
		return dictionary;
	}

	/// <summary>
	/// Numbers are parsed from invariant text after commas become dots; the flag is parsed from the
	/// "True" or "False" that bool.ToString writes.
	/// </summary>
	public void LoadObject(object obj)
	{
		Dictionary<string, object> dict = obj as Dictionary<string, object>;
		m_lastClaimedTime = double.Parse(((string)dict["m_lastClaimedTime"]).Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
		m_buyThrough = bool.Parse((string)dict["m_buyThrough"]);
	}
}
