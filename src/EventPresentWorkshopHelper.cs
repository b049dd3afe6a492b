/*
 * Drives a building that sells a level-based shipment and then offers a collectable present
 * through a guitar pick. A purchase goes from the action icon's popup through StartRecipeDelivery
 * to CreateRecipe. CreateRecipe either confirms a placeable item or grants a mystery reward.
 * Collecting calls GiveGuitarPickGift, stamps m_bonusStartTime and hides the pick. FixedUpdate
 * shows the pick again once EVENT_PRESENTS_COLLECT_PROCESS_TIME has passed, and Update redraws the
 * cooldown bar. InitOnceOnCreateNew must run first, since Select, Unselect and the bar code use
 * m_overlay without a null check.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EventPresentWorkshopHelper
{
	private EntityController ec;

	private ItemPurchaser m_itemPurchaser;

	private double m_startTime;

	/// <summary>
	/// Time of the last collection, where the cooldown starts. Reset sets it to zero, so the
	/// cooldown is over as soon as game time passes the process time.
	/// </summary>
	private double m_bonusStartTime;

	private GuitarPickController m_guitarPick;

	/// <summary>
	/// When set, the next ProcessPresent call clears it instead of showing the pick, so the pick
	/// stays hidden for one more pass.
	/// </summary>
	private bool m_hideDisabledPick;

	private Overlay m_overlay;

	public EventPresentWorkshopHelper(EntityController ec)
	{
		this.ec = ec;
		m_itemPurchaser = new ItemPurchaser();
	}

	public void OnRemovedFromSimulation()
	{
		m_guitarPick = null;
	}

	public void Reset()
	{
		m_bonusStartTime = 0.0;
		m_hideDisabledPick = false;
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

	public EventPresentWorkshopHelperConfig Config()
	{
		return ec.c.eventPresentWorkshopHelperConfig;
	}

	/// <summary>
	/// Returns the first shipment whose inclusive level range holds the entity's level; for
	/// example, level 5 matches minLevel 3 and maxLevel 7. Returns an empty string when no range
	/// fits, and GetShipment turns that into its placeholder.
	/// </summary>
	private string GetCurrentRecipeName()
	{
		List<Shipment> shipments = Config().shipments;
		for (int i = 0; i < shipments.Count; i++)
		{
			if (ec.GetLevel() >= shipments[i].minLevel && ec.GetLevel() <= shipments[i].maxLevel)
			{
				return shipments[i].name;
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// Looks up by exact name. With no match it returns a placeholder with an empty name, NULL tags
	/// and zero-built values, so callers never get null.
	/// </summary>
	private Shipment GetShipment(string recipeName)
	{
		List<Shipment> shipments = Config().shipments;
		for (int i = 0; i < shipments.Count; i++)
		{
			Shipment shipment = shipments[i];
			if (shipment.name == recipeName)
			{
				return shipment;
			}
		}
		return new Shipment(string.Empty, LocID.NONE, 0, 0, new KeyValuePair<TagEnum, FuzzedInt>(TagEnum.NULL, FuzzedInt.Create(ref Shipment.shipmentCoefficients, 0)), new KeyValuePair<TagEnum, FuzzedInt>(TagEnum.NULL, FuzzedInt.Create(ref Shipment.shipmentCoefficients, 0)), new KeyValuePair<TagEnum, FuzzedInt>(TagEnum.NULL, FuzzedInt.Create(ref Shipment.shipmentCoefficients, 0)));
	}

	/// <summary>
	/// True while less than the process time has passed since the last collection. For example,
	/// with a process time of 600 and a collection at 1000, it holds until 1600.
	/// </summary>
	private bool OnCooldown()
	{
		return Main.getTime() < m_bonusStartTime + GlobalVars.EVENT_PRESENTS_COLLECT_PROCESS_TIME;
	}

	/// <summary>
	/// Shows the cooldown bar only while cooling down; Update then keeps it filled.
	/// </summary>
	public void Select()
	{
		if (OnCooldown())
		{
			m_overlay.SetProgressBarActive(true, TagEnum.progress_bar_cooldown);
			m_overlay.SetProgressBarIcon("Time_194", "isSpriteSmall");
		}
	}

	public void Unselect()
	{
		if (OnCooldown())
		{
			m_overlay.SetProgressBarActive(false, TagEnum.progress_bar_cooldown);
		}
	}

	/// <summary>
	/// Fills the slider with elapsed time over process time, capped at 1, and shows the rounded
	/// seconds left; for example, 15 s into 60 gives 0.25 and 45.
	/// </summary>
	private void UpdateCooldownBar()
	{
		double elapsed = Main.getTime() - m_bonusStartTime;
		double processTime = GlobalVars.EVENT_PRESENTS_COLLECT_PROCESS_TIME;
		m_overlay.UpdateProgressBarSlider((float)(Mathf.Min((float)elapsed, (float)processTime) / processTime));
		m_overlay.UpdateProgressBarText(UIMarkup.GetTimeString(Mathf.Round((float)(processTime - elapsed)), false));
	}

	public void Update()
	{
		// Redraws only while the bar is visible in the hierarchy, which Select and
		// GiveGuitarPickGift control.
		if (OnCooldown() && m_overlay != null && m_overlay.progressBar != null && m_overlay.progressBar.activeInHierarchy)
		{
			UpdateCooldownBar();
		}
	}

	public void FixedUpdate()
	{
		// Shows the pick only at the peaceful home, only when the pick exists but is hidden, and
		// only strictly after the cooldown ends.
		if (Main.GetInstance().IsAtPeacefulHome() && m_guitarPick != null && !m_guitarPick.gameObject.activeSelf && Main.getTime() > m_bonusStartTime + GlobalVars.EVENT_PRESENTS_COLLECT_PROCESS_TIME)
		{
			ProcessPresent();
		}
	}

	/// <summary>
	/// With spawnPresent, the reward is bought as a placeable item behind a confirmation overlay.
	/// In that case okCallback runs only if the player confirms and placement is allowed. Otherwise
	/// the mystery reward is granted at once and okCallback runs straight away.
	/// </summary>
	public void CreateRecipe(string recipeName, Action<TagEnum> okCallback, Action noCallback = null)
	{
		Shipment shipment = GetShipment(recipeName);
		TagEnum key = shipment.reward.Key;
		if (Config().spawnPresent)
		{
			ConfirmationOverlay confirmationOverlay = m_itemPurchaser.StartPurchase(key, true, false, null);
			confirmationOverlay.SetConfirmationAction(delegate
			{
				if (m_itemPurchaser.IsPurchaseAllowed())
				{
					// okCallback runs before CompletePurchase, so the caller's cost deduction and
					// save happen first.
					okCallback(key);
					m_itemPurchaser.CompletePurchase();
					string msg = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("trade_received"), LocMgr.instance.Get(shipment.displayNameID));
					GlobalMessage.Add(msg, true);
				}
				else
				{
					GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("global_cant_place"));
				}
			});
			// The cancel button is hidden when rails mode is on and forbids cancelling.
			bool cancelVisibility = RailsMgr.Instance.IsEnabled() && RailsMgr.Instance.NoCancel();
			confirmationOverlay.SetCancelVisibility(!cancelVisibility);
			confirmationOverlay.SetCancelAction(delegate
			{
				if (noCallback != null)
				{
					noCallback();
				}
				m_itemPurchaser.CancelPurchase(true);
			});
		}
		else
		{
			GiveMysteryReward(key);
			okCallback(key);
		}
	}

	/// <summary>
	/// Checks the balance up front but subtracts the cost only inside the callback, after
	/// confirmation; a cancel leaves the balance untouched.
	/// </summary>
	public void StartRecipeDelivery()
	{
		string currentRecipeName = GetCurrentRecipeName();
		Shipment shipment = GetShipment(currentRecipeName);
		int cost = shipment.cost.Value.Get(ref Shipment.shipmentCoefficients);
		if (ec.pm.GetTotalStat(shipment.cost.Key) < cost)
		{
			WinMgr.GetInstance().NotEnoughCrowns(null, false, null);
		}
		else
		{
			CreateRecipe(currentRecipeName, delegate(TagEnum reward)
			{
				int currentAmount = ec.pm.GetTotalStat(shipment.cost.Key);
				int maxAmount = ec.pm.GetTotalMaxStat(shipment.cost.Key);
				Analytics.Platform.SpendEvent("buy", "recipe", Tag.GetStringFromTag(ec.entityId), shipment.cost.Key, shipment.cost.Value.Get(ref Shipment.shipmentCoefficients), Tag.GetStringFromTag(reward), 0, 0, currentAmount, maxAmount, null);
				ec.pm.SimSubtract(shipment.cost.Key, cost);
				Main.GetInstance().SavePlayerState();
			});
		}
	}

	/// <summary>
	/// Re-attaches the pick when at home. If the cooldown is still running, the building is shown
	/// empty again.
	/// </summary>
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
	/// Creates the pick at most once per stay in the simulation; OnRemovedFromSimulation drops the
	/// reference, so the next stay makes a new one.
	/// </summary>
	public void EnsureGuitarPick()
	{
		if (m_guitarPick == null)
		{
			switch (ec.c.eventPresentWorkshopHelperConfig.guitarPickIcon)
			{
			case "loot":
				m_guitarPick = Util.AttachGuitarpickToGameObject(ec, GuitarPick.Icon.Loot);
				break;
			default:
				m_guitarPick = Util.AttachGuitarpickToGameObject(ec, GuitarPick.Icon.Event_Present_Workshop);
				break;
			}
		}
	}

	/// <summary>
	/// True only while the pick exists and is active, that is, between its reappearance and
	/// CollectPresent.
	/// </summary>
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
	/// Finishes regeneration, makes sure the pick exists, shows it and hides the cooldown bar.
	/// </summary>
	private void ProcessPresent()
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
	/// Uses the current level's shipment contents. With spawnPresent it creates that entity and
	/// places it at a special spot, or else at a free spot near the camera. It then marks the
	/// position for saving and adds the entity to the simulation. Otherwise it grants a mystery
	/// reward from the contents config.
	/// </summary>
	private void GiveGuitarPickGift()
	{
		string currentRecipeName = GetCurrentRecipeName();
		Shipment shipment = GetShipment(currentRecipeName);
		if (Config().spawnPresent)
		{
			EntityController entityController = GameObjectFactory.CreateEntityByConfig(shipment.contents.Key, ec.pm);
			Vector3 point = Vector3.zero;
			if (!Util.FindCanPlaceSpotSpecial(entityController, out point))
			{
				Util.FindCanPlaceSpot(entityController, out point, Util.GetCameraIsoPosition(), 20);
			}
			entityController.gameObject.SetActive(true);
			entityController.ForcePosition(point);
			entityController.isobody.MarkPositionSafeForPersistence();
			int count = 1;
			string msg = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("wonder_received_bonus"), count, entityController.GetDisplayName());
			ec.AddBubbleText(msg);
			Main.GetInstance().AddToSimulation(entityController);
			Main.GetInstance().InsertEntity(entityController);
		}
		else
		{
			GiveMysteryReward(shipment.contents.Key);
		}
		// Empties the building. If the building is selected, it shows the bar again so the new
		// cooldown is visible.
		ec.EmptyEventFillableBuilding();
		if (ec.IsSelected())
		{
			Util.EnableGameObject(m_overlay.progressBar);
		}
	}

	/// <summary>
	/// Picks entries from the config's ramping rewards, weighted when hasWeights is set, and stops
	/// at the first one CheckMysterySelection accepts. It makes at most list.Count picks, so an
	/// empty list makes no attempt.
	/// </summary>
	private void GiveMysteryReward(TagEnum shipmentKey)
	{
		GoodyHutHelperConfig goodyHutHelperConfig = EntityConfig.Get(shipmentKey).goodyHutHelperConfig;
		// Works on a copy, so the config's own list is never handed to CheckMysterySelection.
		List<RampingReward> list = new List<RampingReward>(goodyHutHelperConfig.rampingRewards);
		int attempts = 0;
		if (goodyHutHelperConfig.hasWeights)
		{
			int totalWeight = 0;
			foreach (RampingReward item in list)
			{
				totalWeight += item.weight;
			}
			while (attempts < list.Count)
			{
				int index = Util.PickRandomWeightedIndex(list, totalWeight);
				attempts++;
				TagEnum type = list[index].type;
				int amount = list[index].amount;
				if (Util.CheckMysterySelection(ec, type, amount, list, index, false))
				{
					break;
				}
			}
		}
		else
		{
			while (attempts < list.Count)
			{
				int index = Util.RandomRange(0, list.Count);
				attempts++;
				TagEnum type = list[index].type;
				int amount = list[index].amount;
				if (Util.CheckMysterySelection(ec, type, amount, list, index, false))
				{
					break;
				}
			}
		}
		if (attempts > list.Count)
		{
			DBG.Log("Hit max attempts in giving appropriate mystery reward.", DBG.LogSeverity.WARN);
		}
	}

	/// <summary>
	/// Order matters: the gift comes first, then the cooldown starts at the current time and the
	/// pick is hidden. FixedUpdate therefore waits a full process time before showing the pick
	/// again. The entity is then updated and the player model saved.
	/// </summary>
	public void CollectPresent()
	{
		GiveGuitarPickGift();
		m_bonusStartTime = Main.getTime();
		if (m_guitarPick != null)
		{
			Util.DisableGameObject(m_guitarPick.gameObject);
		}
		Main.GetInstance().UpdateEntity(ec, null);
		Main.GetInstance().SavePlayerModel();
	}

	/// <summary>
	/// The shipment is looked up once here and captured by the action, so the popup shows the cost
	/// from when the list was filled; StartRecipeDelivery looks it up again.
	/// </summary>
	public void FillActionIconDataList(List<ActionIconData> actionIconDataList)
	{
		string currentRecipeName = GetCurrentRecipeName();
		Shipment shipment = GetShipment(currentRecipeName);
		ActionIconData actionIconData = new ActionIconData();
		actionIconData.id = "action_present";
		switch (ec.c.eventPresentWorkshopHelperConfig.textSet)
		{
		case "crate_airlift":
			actionIconData.title = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_crate");
			break;
		default:
			actionIconData.title = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_present");
			break;
		}
		actionIconData.costType = shipment.cost.Key;
		actionIconData.cost = shipment.cost.Value.Get(ref Shipment.shipmentCoefficients);
		string icon = string.Empty;
		switch (ec.c.eventPresentWorkshopHelperConfig.guitarPickIcon)
		{
		case "loot":
			icon = "event_warshipment_action_icon";
			break;
		default:
			icon = "event_giving_shipment";
			break;
		}
		actionIconData.icon = icon;
		actionIconData.action = delegate
		{
			DBG.AddEventHistory("shipment_action_click");
			string withLoc;
			string text;
			switch (ec.c.eventPresentWorkshopHelperConfig.textSet)
			{
			case "crate_airlift":
				withLoc = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_crate_airlift_title");
				text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_crate_airlift_body"), NumericFormatter.ToDelimitedString(shipment.cost.Value.Get(ref Shipment.shipmentCoefficients)), UIMarkup.GetResourceTextIcon(shipment.cost.Key));
				break;
			default:
				withLoc = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_present_title");
				text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_present_body"), NumericFormatter.ToDelimitedString(shipment.cost.Value.Get(ref Shipment.shipmentCoefficients)), UIMarkup.GetResourceTextIcon(shipment.cost.Key));
				break;
			}
			WinMgr.GetInstance().ShowYesNoPopup(withLoc, text, StartRecipeDelivery);
		};
		actionIconDataList.Add(actionIconData);
	}

	/// <summary>
	/// Times are stored as strings via double.ToString, which formats with the current culture.
	/// </summary>
	public object GetSaveObject()
	{
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary["m_startTime"] = m_startTime.ToString();
		dictionary["m_bonusStartTime"] = m_bonusStartTime.ToString();
		return dictionary;
	}

	/// <summary>
	/// Commas become dots before invariant parsing, so values saved under a comma-decimal culture
	/// still load. A missing key throws.
	/// </summary>
	public void LoadObject(object obj)
	{
		Dictionary<string, object> dict = obj as Dictionary<string, object>;
		m_startTime = double.Parse(((string)dict["m_startTime"]).Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
		m_bonusStartTime = double.Parse(((string)dict["m_bonusStartTime"]).Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
	}
}
