/*
 * Drives one slot in a spell-training list: it shows a spell's icon, name, level and cost, and
 * turns a click or a held press on the buy button into a purchase. It has two modes, chosen by
 * m_isStrongholdSpell. Normal spells are paid for with a resource and queued in the factory. Troop
 * spells and air mercs are activated through their container with an asynchronous callback. Init
 * wires the click handlers; then SetSpell, SetTroopSpell or SetAirMerc fills the slot and redraws
 * it, and FixedUpdate keeps the enabled state and the loading indicator current on every physics
 * step.
 */
using UnityEngine;

public class TrainSpellsSlotController : MonoBehaviour
{
	private string m_name;

	private TagEnum m_type;

	private TagEnum m_costType;

	/// <summary>
	/// Cached build cost, refreshed by UpdateSpellCost; it stays 0 until SetSpell runs, and
	/// SetAirMerc never sets it.
	/// </summary>
	private int m_costAmount;

	/// <summary>
	/// False hides every control in UpdateUI and makes FixedUpdate and the normal purchase path do
	/// nothing.
	/// </summary>
	private bool m_valid;

	private EntityController m_spellFactory;

	public UILabel costLabel;

	public UILabel reqLabel;

	public UILabel itemLabel;

	public UILabel levelLabel;

	public UILabel amountLabel;

	public UISprite itemSprite;

	public GameObject flagTroopContainer;

	public UISprite troopSprite;

	public UISprite backSprite;

	public GameObject buyButton;

	public UISprite buyFrame;

	public GameObject infoButton;

	public UISprite infoSprite;

	public GameObject lockSprite;

	public UISlider progressBar;

	public GameObject loadingSnake;

	public GameObject upgradeAvailableButton;

	public UISprite levelbackingSprite;

	/// <summary>
	/// Tracks whether the spell is unlocked; FixedUpdate resets it from SpellUnlocked on every step
	/// while the slot is valid.
	/// </summary>
	private bool m_enabled = true;

	private bool m_isStrongholdSpell;

	private long m_lastAddedTime;

	private ButtonRepeater m_buyRepeater;

	/// <summary>
	/// Counts short-of-resources presses while GlobalVars.ResourcePurchaseActive is on, so that
	/// every third press opens the purchase window instead of the popup.
	/// </summary>
	private int m_numPushes;

	/// <summary>
	/// Holds the processing flag that ActivateSpell sets and the activation callback clears;
	/// IsProcessing reads it for the loading indicator.
	/// </summary>
	private SpellBucket m_spellBucket;

	public void Init()
	{
		m_numPushes = 0;
		// Air mercs open troop info, other troop spells open army marker info, and normal spells
		// open spell info at the player's current level.
		UIEventListener.Get(infoButton).onClick = delegate
		{
			DBG.AddEventHistory("train_spells_info");
			if (m_isStrongholdSpell)
			{
				if (Util.IsStrongholdAirMerc(m_type))
				{
					WinMgr.GetInstance().ShowTroopInfoWin(TroopConfig.Get(m_type));
				}
				else
				{
					WinMgr.GetInstance().ShowArmyMarkerInfoWin(m_type);
				}
			}
			else
			{
				int spellLevel = Main.GetInstance().pm.GetSpellLevel(m_type);
				WinMgr.GetInstance().ShowSpellInfoWin(m_type, spellLevel);
			}
		};
		m_buyRepeater = buyButton.GetComponent<ButtonRepeater>();
		UIEventListener.Get(buyButton).onClick = delegate
		{
			DBG.AddEventHistory("train_spells_buy");
			TryToBuySpell();
		};
		if (upgradeAvailableButton != null)
		{
			UIEventListener.Get(upgradeAvailableButton).onClick = delegate
			{
				ResearchUtils.OpenResearchWinForUnit(m_type);
			};
		}
	}

	/// <summary>
	/// The type tag comes from the name, and the cost key and amount are cached before any redraw
	/// so that the cost label is correct on the first UpdateUI.
	/// </summary>
	public void SetSpell(string name, EntityController spellFactory)
	{
		m_name = name;
		buyButton.name = name;
		m_type = Tag.GetTagFromString(name);
		m_spellFactory = spellFactory;
		m_valid = true;
		m_costType = SpellMgr.instance.GetBuildCostKey(m_type);
		UpdateSpellCost();
		// Slots that have a troop flag container show the first summoned troop for summon spells
		// and a level-1 spell icon otherwise; slots without one show the icon for the player's
		// current level.
		if (flagTroopContainer != null && troopSprite != null)
		{
			if (Util.ShouldShowTroopFlagContainer(m_type))
			{
				flagTroopContainer.SetActive(true);
				itemSprite.gameObject.SetActive(false);
				SpellEffectConfig summonTroopEffect = SpellConfig.GetSummonTroopEffect(m_type);
				string unitSpriteName = Util.GetUnitSpriteName(summonTroopEffect.summonedTroopKeys[0], summonTroopEffect.summonedTroopLevels[0].Get(ref SpellEffectConfig.spellEffectConfigCoefficients), Tag.GetStringFromTag(summonTroopEffect.summonedTroopNations[0]));
				troopSprite.SetUISpriteNameUsingXmlId(unitSpriteName);
				WinMgr.MakePixelPerfectTimesPercent(troopSprite, 1.3f);
			}
			else
			{
				flagTroopContainer.SetActive(false);
				itemSprite.gameObject.SetActive(true);
				string spellSpriteName = Util.GetSpellSpriteName(m_type, 1);
				itemSprite.SetUISpriteNameUsingXmlId(spellSpriteName);
				WinMgr.MakePixelPerfectTimesPercent(itemSprite, 1.3f);
			}
		}
		else
		{
			int spellLevel = Main.GetInstance().pm.GetSpellLevel(m_type);
			// Reusing the parameter changes only the sprite lookup; m_name keeps the spell name.
			name = Util.GetSpellSpriteName(m_type, spellLevel);
			itemSprite.SetUISpriteNameUsingXmlId(name);
			WinMgr.MakePixelPerfectTimesPercent(itemSprite, 1.3f);
		}
		UpdateUI();
	}

	public void SetSpellBucket(SpellBucket bucket)
	{
		m_spellBucket = bucket;
	}

	public void SetTroopSpell(string name, EntityController troopSpellContainer)
	{
		// Set before SetSpell so that SetSpell's own UpdateUI runs in troop-spell mode.
		m_isStrongholdSpell = true;
		SetSpell(name, troopSpellContainer);
		// Written after SetSpell because SetSpell's redraw sets the count only when the slot is
		// enabled.
		amountLabel.text = "[x]" + troopSpellContainer.GetAvailableCountByTroopSpell(m_type);
	}

	/// <summary>
	/// Skips SetSpell, so no cost key or cost is cached; the icon is the unit sprite at the
	/// player's troop level with an empty nation string.
	/// </summary>
	public void SetAirMerc(string name, EntityController troopSpellContainer)
	{
		m_name = name;
		buyButton.name = name;
		m_type = Tag.GetTagFromString(name);
		m_spellFactory = troopSpellContainer;
		m_valid = true;
		amountLabel.text = "[x]" + troopSpellContainer.GetAvailableCountByTroopSpell(m_type);
		m_isStrongholdSpell = true;
		if (flagTroopContainer != null)
		{
			flagTroopContainer.SetActive(false);
		}
		itemSprite.gameObject.SetActive(true);
		name = Util.GetUnitSpriteName(m_type, m_spellFactory.pm.GetTroopLevel(m_type), string.Empty);
		itemSprite.SetUISpriteNameUsingXmlId(name);
		WinMgr.MakePixelPerfectTimesPercent(itemSprite, 1.3f);
		UpdateUI();
	}

	public void OnOpen()
	{
		UpdateUI();
	}

	/// <summary>
	/// Normal spells are checked in order: valid, queue room, unlocked, affordable, enabled; each
	/// failure returns before BuySpell. Troop spells activate only when the container allows it.
	/// </summary>
	public void TryToBuySpell()
	{
		if (!m_isStrongholdSpell)
		{
			if (!m_valid)
			{
				return;
			}
			if (!HasRoom())
			{
				int popValue = SpellConfig.Get(m_type).popValue;
				string displayName = SpellConfig.Get(m_type).GetDisplayName();
				string text = string.Format((Main.GetInstance().miscMessagesMgr.GetWithLoc("trainspell_exceed_max_spells_alt")), displayName, popValue);
				text = UIMarkup.errorColor + text;
				GlobalMessage.Add(text);
				return;
			}
			if (!SpellUnlocked())
			{
				int troopFactoryRequirement = Util.GetTroopFactoryRequirement(m_name, m_spellFactory);
				GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("global_building_level_required"), troopFactoryRequirement, m_spellFactory.GetDisplayName()));
				return;
			}
			Main instance = Main.GetInstance();
			int totalStat = instance.pm.GetTotalStat(m_costType);
			// The shortfall is what remains to pay, e.g. cost 500 with 320 held gives 180.
			if (instance.pm.GetTotalStat(m_costType) < GetSpellCostAmount() && totalStat < GetSpellCostAmount())
			{
				int num = GetSpellCostAmount() - totalStat;
				// With ResourcePurchaseActive, the first two short presses show the resource popup
				// and the third opens the purchase window and resets the counter to 0.
				if (!GlobalVars.ResourcePurchaseActive)
				{
					WinMgr.GetInstance().ShowResourceBuyPopup(num, m_costType, "spells", m_name, Main.GetInstance().pm.GetSpellLevel(m_type), RefreshAllSlots);
				}
				else if (m_numPushes < 2)
				{
					WinMgr.GetInstance().ShowResourceBuyPopup(num, m_costType, "spells", m_name, Main.GetInstance().pm.GetSpellLevel(m_type), RefreshAllSlots);
					m_numPushes++;
				}
				else
				{
					WinMgr.GetInstance().ShowPurchaseResources(num, m_costType, delegate
					{
						if (WinMgr.GetInstance().IsTrainSpellsWinInitialized())
						{
							WinMgr.GetInstance().trainSpellsWin.RefreshSlots();
						}
					});
					m_numPushes = 0;
				}
				return;
			}
			if (!m_enabled)
			{
				return;
			}
			BuySpell();
		}
		else if (m_spellFactory.CanActivateTroopSpells())
		{
			ActivateSpell();
		}
		else
		{
			GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("global_object_limit"));
		}
		// Reached after a purchase, an activation or an object-limit message; the normal-spell
		// failure paths return earlier and do not redraw.
		UpdateUI();
	}

	private void Update()
	{
		// A held buy button repeats purchases only for normal spells, and only when the repeater
		// exists, is pressed and is ready, and RailsMgr allows repeated clicks.
		if (!m_isStrongholdSpell && (bool)m_buyRepeater && m_buyRepeater.IsPressed() && RailsMgr.Instance.CanHoldRepeatClick() && m_buyRepeater.IsClickReady())
		{
			m_buyRepeater.RegisterClick();
			TryToBuySpell();
		}
	}

	public void UpdateUI()
	{
		if (!m_isStrongholdSpell)
		{
			// Troop-spell slots manage the item sprite in SetSpell or SetAirMerc, so visibility is
			// not forced here.
			NGUITools.SetActive(itemSprite.gameObject, m_valid);
		}
		NGUITools.SetActive(buyButton, m_valid);
		NGUITools.SetActive(infoButton.gameObject, m_valid);
		NGUITools.SetActive(reqLabel.gameObject, m_valid);
		NGUITools.SetActive(itemLabel.gameObject, m_valid);
		NGUITools.SetActive(levelLabel.gameObject, m_valid);
		NGUITools.SetActive(lockSprite, m_valid);
		// An invalid slot only hides its controls; the styling and labels below are left as they
		// were.
		if (!m_valid)
		{
			return;
		}
		if (m_enabled)
		{
			backSprite.color = new Color(1f, 0.45f, 1f, 1f);
			infoSprite.color = new Color32(byte.MaxValue, 164, 137, byte.MaxValue);
			backSprite.spriteName = "buildingBackground";
			reqLabel.gameObject.SetActive(false);
			itemSprite.color = Color.white;
			itemLabel.gameObject.SetActive(true);
			levelLabel.gameObject.SetActive(true);
			levelLabel.color = new Color32(byte.MaxValue, 252, 215, byte.MaxValue);
			itemLabel.color = new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);
			buyButton.SetActive(true);
			lockSprite.SetActive(false);
			levelbackingSprite.gameObject.SetActive(true);
			if (Util.IsStrongholdAirMerc(m_type))
			{
				itemLabel.text = TroopConfig.GetDisplayName(m_type, m_spellFactory.pm.GetTroopLevel(m_type));
			}
			else
			{
				itemLabel.text = SpellMgr.instance.GetDisplayName(m_type);
			}
			if (!m_isStrongholdSpell)
			{
				levelLabel.text = SpellMgr.instance.GetDisplayLevel(m_type);
			}
			else
			{
				// At capacity the button only looks dead; TryToBuySpell still runs, and it rejects
				// the click through CanActivateTroopSpells.
				if (m_spellFactory.IsAtSpellCapacity())
				{
					buyFrame.spriteName = "ButtonDEAD";
					buyButton.GetComponent<UIButton>().normalSprite = "ButtonDEAD";
					buyButton.GetComponent<UIButton>().hoverSprite = "ButtonDEAD";
					buyButton.GetComponent<UIButton>().pressedSprite = "ButtonDEAD";
				}
				else
				{
					buyFrame.spriteName = "ButtonGreen";
					buyButton.GetComponent<UIButton>().normalSprite = "ButtonGreen";
					buyButton.GetComponent<UIButton>().hoverSprite = "ButtonGreen";
					buyButton.GetComponent<UIButton>().pressedSprite = "ButtonGreenDOWN";
				}
				amountLabel.text = "[x]" + m_spellFactory.GetAvailableCountByTroopSpell(m_type);
				if (Util.IsStrongholdAirMerc(m_type))
				{
					levelLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_level") + " " + m_spellFactory.pm.GetTroopLevel(m_type);
				}
				else
				{
					levelLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_level") + " " + Util.GetTroopSpellLevel(m_type);
				}
			}
			// This only turns the indicator on; FixedUpdate turns it off when processing ends.
			if (IsProcessing() && loadingSnake != null)
			{
				loadingSnake.SetActive(true);
			}
		}
		else
		{
			backSprite.color = Color.white;
			backSprite.spriteName = "buildingBackgroundDEAD";
			itemSprite.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
			infoSprite.color = new Color32(180, 180, 180, byte.MaxValue);
			itemLabel.gameObject.SetActive(true);
			levelLabel.color = new Color32(180, 180, 180, byte.MaxValue);
			itemLabel.color = new Color32(180, 180, 180, byte.MaxValue);
			levelLabel.gameObject.SetActive(true);
			levelbackingSprite.gameObject.SetActive(false);
			if (!m_isStrongholdSpell)
			{
				reqLabel.gameObject.SetActive(true);
				int troopFactoryRequirement = Util.GetTroopFactoryRequirement(m_name, m_spellFactory);
				reqLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("global_building_level_required"), troopFactoryRequirement, m_spellFactory.GetDisplayName());
				buyButton.SetActive(false);
			}
			else
			{
				reqLabel.gameObject.SetActive(false);
			}
			lockSprite.SetActive(true);
		}
		if (!m_isStrongholdSpell)
		{
			// The cost is re-read on every redraw so that it follows level changes, and the label
			// gets the error colour when the held amount is below it.
			UpdateSpellCost();
			string text = string.Empty;
			text = NumericFormatter.ToDelimitedString(GetSpellCostAmount()) + string.Empty + UIMarkup.GetResourceTextIcon(m_costType);
			if (Main.GetInstance().pm.GetTotalStat(m_costType) < GetSpellCostAmount())
			{
				costLabel.text = UIMarkup.errorColor + text;
			}
			else
			{
				costLabel.text = text;
			}
			if (upgradeAvailableButton != null)
			{
				upgradeAvailableButton.SetActive(ResearchUtils.IsResearchAvailableForUnit(m_type, true, true));
			}
		}
		else
		{
			// Troop spells have no resource cost, so a fixed localized label takes its place.
			costLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("add_general_label");
		}
	}

	/// <summary>
	/// FixedUpdate calls this on every step, so the redraw runs only when the value actually
	/// changes.
	/// </summary>
	public void SetEnabled(bool enabled)
	{
		if (m_enabled != enabled)
		{
			m_enabled = enabled;
			UpdateUI();
		}
	}

	/// <summary>
	/// Releases the repeater's press so that a slot hidden mid-hold does not keep buying when it is
	/// shown again.
	/// </summary>
	public void OnDisable()
	{
		if ((bool)m_buyRepeater)
		{
			m_buyRepeater.OnPress(false);
		}
	}

	/// <summary>
	/// Invalidating also disables the slot. Revalidating does not re-enable it here; the next
	/// FixedUpdate does that through SetEnabled(SpellUnlocked()).
	/// </summary>
	public void SetValid(bool valid)
	{
		m_valid = valid;
		if (!m_valid)
		{
			m_enabled = false;
		}
		UpdateUI();
	}

	public void FixedUpdate()
	{
		if (!m_valid)
		{
			return;
		}
		SetEnabled(SpellUnlocked());
		if (IsProcessing())
		{
			if (loadingSnake != null && !loadingSnake.activeSelf)
			{
				loadingSnake.SetActive(true);
			}
		}
		else if (loadingSnake != null && loadingSnake.activeSelf)
		{
			loadingSnake.SetActive(false);
		}
	}

	private bool CanAfford()
	{
		return Main.GetInstance().pm.GetTotalStat(m_costType) >= GetSpellCostAmount();
	}

	private bool SpellUnlocked()
	{
		if (m_isStrongholdSpell)
		{
			return true;
		}
		return m_spellFactory.IsSpellUnlocked(m_type);
	}

	/// <summary>
	/// Counts the new spell's pop value plus owned and queued spells against queue capacity, e.g.
	/// pop 2 + 5 owned + 3 queued = 10 fits a capacity of 10, while pop 3 gives 11 and is refused.
	/// </summary>
	private bool HasRoom()
	{
		return SpellConfig.Get(m_type).popValue + Main.GetInstance().pm.GetTotalSpellCount() + m_spellFactory.GetEnqueuedSpellCount() <= m_spellFactory.GetQueueCapacity();
	}

	public string GetSpellName()
	{
		return m_name;
	}

	public TagEnum GetSpellType()
	{
		return m_type;
	}

	/// <summary>
	/// Returns the cached value and does not recompute it; call UpdateSpellCost first if the level
	/// may have changed.
	/// </summary>
	public int GetSpellCostAmount()
	{
		int costAmount = m_costAmount;
		return costAmount;
	}

	/// <summary>
	/// Does not check room, unlock or funds itself; TryToBuySpell does. Analytics records the
	/// resource totals before the subtraction, then the cost is deducted, the spell is queued, the
	/// state is saved and the window's labels and slots are refreshed.
	/// </summary>
	public void BuySpell()
	{
		int totalStat = m_spellFactory.pm.GetTotalStat(m_costType);
		int totalMaxStat = m_spellFactory.pm.GetTotalMaxStat(m_costType);
		Analytics.Platform.SpendEvent("buy", "spells", string.Empty, m_costType, GetSpellCostAmount(), Tag.GetStringFromTag(m_type), Main.GetInstance().pm.GetSpellLevel(m_type), 1, totalStat, totalMaxStat);
		Main.GetInstance().pm.SimSubtract(m_costType, GetSpellCostAmount());
		RailsMgr.Instance.OnPurchase(m_type);
		m_spellFactory.EnqueueSpell(m_type);
		Main.GetInstance().pm.TryToRemoveFromRetrainSpells(m_type);
		Main.GetInstance().SavePlayerState();
		WinMgr.GetInstance().trainSpellsWin.UpdateCapacityLabel();
		RefreshAllSlots();
	}

	public void ActivateSpell()
	{
		// Only one troop-spell request may be in flight at a time; otherwise the player is told to
		// wait and nothing is sent.
		if (TroopSpellContainerHelper.requestInFlight)
		{
			GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_please_wait"));
			return;
		}
		if (loadingSnake != null)
		{
			loadingSnake.SetActive(true);
		}
		// m_spellBucket must be set through SetSpellBucket before activation, because it is
		// dereferenced here without a null check.
		m_spellBucket.isProcessing = true;
		TrainSpellsSlotController thisInstance = this;
		m_spellFactory.ActivateTroopSpell(m_type, delegate
		{
			OnTroopSpellActivated(thisInstance);
		});
	}

	/// <summary>
	/// Clears the processing flag and stamps the activation time on the captured slot, then
	/// refreshes the troop-spell window's capacity label.
	/// </summary>
	private void OnTroopSpellActivated(TrainSpellsSlotController thisInstance)
	{
		thisInstance.m_spellBucket.isProcessing = false;
		thisInstance.m_lastAddedTime = Main.GetUnwarpedTimeMilliseconds();
		WinMgr.GetInstance().trainTroopSpellsWin.UpdateCapacityLabel();
	}

	private void RefreshAllSlots()
	{
		WinMgr.GetInstance().trainSpellsWin.RefreshSlots();
	}

	public long GetLastAddedTime()
	{
		return m_lastAddedTime;
	}

	public int GetAmount()
	{
		return m_spellFactory.GetAvailableCountByTroopSpell(m_type);
	}

	/// <summary>
	/// With no bucket assigned, the slot never counts as processing.
	/// </summary>
	public bool IsProcessing()
	{
		if (m_spellBucket != null)
		{
			return m_spellBucket.isProcessing;
		}
		return false;
	}

	private void UpdateSpellCost()
	{
		m_costAmount = SpellMgr.instance.GetBuildCostAmount(m_type);
	}
}
