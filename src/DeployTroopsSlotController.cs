/*
 * Drives one slot of the battle troop tray, which can hold a troop, an air or transport unit, a
 * spell, donated troops, a mercenary army, a general or the offensive missile silo. The caller
 * configures a slot through Reset, then the setters and then UpdateUI and UpdateSprite; UpdateUI
 * and UpdateLabels read the type and the Is* flags to choose colours and labels. Each frame,
 * Update asks the battle manager how many of the slot's units are alive and refreshes the labels
 * only when that number changes. The missile silo has its own container and its own countdown, and
 * it is the only slot kind that OnClick acts on.
 */
using UnityEngine;

public class DeployTroopsSlotController : MonoBehaviour
{
    public GameObject m_defaultContainer;
    public UISprite m_frontSprite;
    public UISprite m_BackSprite;
    public UILabel m_titleLabel;
    public UILabel m_countLabel;
    public UILabel m_aliveLabel;
    public UISprite m_aliveLabelback;
    public UISprite m_selectedSprite;
    public UILabel m_cooldownLabel;
    public UILabel m_airDeployedLabel;
    public GameObject m_troopFlagContainer;
    public UISprite m_troopSprite;
    public UISprite m_flagSprite;
    public GameObject m_missileSiloContainer;
    public UISprite m_missileSiloButtonSprite;
    public UILabel m_missileSiloCountdownLabel;
    /// <summary>
    /// Latches true on the first successful launch in OnClick and is cleared only by Reset, so each
    /// Reset allows one launch.
    /// </summary>
    private bool m_missileLaunched;
    /// <summary>
    /// Seconds left before the silo can fire; it counts down in Update only while the battle window
    /// allows a launch, and OnClick treats zero or less as ready.
    /// </summary>
    private double m_missileLaunchTimer;
    public Animation m_missileSiloAnimation;
    public GameObject m_missileSiloEffectContainer;
    public GameObject airReturnAnimation;

	private string m_name;
	private TagEnum m_type;
	private int m_level;
	private int m_count;
	/// <summary>
	/// Last alive count seen by Update, compared each frame so the labels are rebuilt only when the
	/// number changes.
	/// </summary>
	private int m_storedAlive;
	private bool m_isSelected;
	private bool m_isFlashing;
    /// <summary>
    /// Latch that makes the tray-cap error in SetCount fire at most once per slot until Init or
    /// Reset clears it.
    /// </summary>
    private bool networkError;

	public bool IsSpell { get; set;}
	public bool IsDonatedTroops { get; set;}
	public bool IsMercenaryArmy { get; set; }
    public bool IsGeneral { get; set; }

	public bool IsDefaultSelection { get; set; }

	private readonly Color enabledSpriteColor = new Color(1, 1, 1, 1);
	/// <summary>
	/// The disabled colour dims the sprite to 75% and half alpha; the amount colours below do the
	/// same for the count text.
	/// </summary>
	private readonly Color disabledSpriteColor = new Color(0.75f, 0.75f, 0.75f, 0.5f);

	private readonly Color enabledAmountColor = new Color(1, 0.988f, 0.835f, 1);
	private readonly Color disabledAmountColor = new Color(0.5f, 0.5f, 0.5f, 1);

	/// <summary>
	/// Checks that the core UI references are wired and clears the slot's data, but it does not
	/// touch the missile or label objects the way Reset does.
	/// </summary>
	public void Init()
	{
		if(m_frontSprite == null
		   || m_titleLabel == null
		   || m_countLabel == null
		   || m_selectedSprite == null)
		{
			Debug.LogError("The code is looking for a UIElement that it can't find.");
		}

		m_name = null;
		m_type = TagEnum.NULL;
		m_level = 0;
		m_count = 0;
		// With m_type just set to NULL, this counts active troops whose entityId is NULL.
		m_storedAlive = GetActiveTroopCount(m_type);
		m_isSelected = false;
        networkError = false;
	}

	/// <summary>
	/// Returns the slot to an empty, unselected, non-special state and rebuilds its visuals.
	/// SetName and SetSelected only store values, and SetCount(0) runs before m_type is cleared, so
	/// the cap check in SetCount still sees the old type.
	/// </summary>
	public void Reset()
	{
		SetName(null);
		SetCount(0);
		SetSelected(false);

		this.IsSpell = false;
		this.IsDonatedTroops = false;
		this.IsMercenaryArmy = false;
	    this.IsGeneral = false;
		this.IsDefaultSelection = false;

		m_type = TagEnum.NULL;
		m_storedAlive = 0;
		m_isFlashing = false;
        networkError = false;

        //MISSILE SILO STUFF
        m_missileLaunched = false;
        // The timer restarts from the full wait time, shortened by the player's missile-silo
        // cooldown tech.
        m_missileLaunchTimer = GetMissileLaunchWaitTime();

        // Sampling the clip at time 0 and then sampling the component rewinds the silo animation
        // to its first frame without playing it.
        m_missileSiloAnimation.clip.SampleAnimation(m_missileSiloAnimation.gameObject, 0);
        m_missileSiloAnimation.Sample();

        m_missileSiloEffectContainer.SetActive(false);
        m_missileSiloCountdownLabel.gameObject.SetActive(true);
        m_missileSiloCountdownLabel.color = new Color(1, 1, 1, 1);

        //Deploy troop features turned off for spell slots
        m_cooldownLabel.gameObject.SetActive(false);
        m_countLabel.gameObject.SetActive(true);
        m_troopFlagContainer.SetActive(false);
        m_troopSprite.gameObject.SetActive(false);

		// m_type is NULL at this point, so UpdateUI takes its full path rather than the missile
		// early return.
		UpdateUI();
	}

    /// <summary>
    /// Scales the global wait time by the percentage bonus. For example, a bonus of 20 gives wait ×
    /// 80 / 100, so a 30 second wait becomes 24 seconds. A bonus of 100 or more gives zero or a
    /// negative time, which OnClick already treats as ready.
    /// </summary>
    private double GetMissileLaunchWaitTime()
    {
        double cooldownModifier = Main.GetInstance().pm.GetTotalStat(TagEnum.TECH_OFFENSIVE_MISSILE_SILO_COOLDOWN_BONUS);
        return GlobalVars.MissileLaunchWaitTime * ((100 - cooldownModifier) / 100);
    }

	/// <summary>
	/// Runs once per frame. For the missile slot it advances the countdown; for every other kind it
	/// works out how many of the slot's units are alive, using a different source for each kind.
	/// </summary>
	public void Update()
	{
        int numAlive = 0;

        //Launch missile when timer completes
        if (m_type == TagEnum.offensive_missile)
        {
            // Once launched, the button is forced back to its spent sprite on every frame, and the
            // timer is no longer advanced.
            if (m_missileLaunched)
            {
                m_missileSiloButtonSprite.SetUISpriteNameUsingXmlId("missilesilo_button_dead");
                // stop launch timer after missile is launched or when the combat phase completes
            }

            else if (WinMgr.GetInstance().battleWin.CanLaunchMissile())
            {
                m_missileLaunchTimer -= Time.deltaTime;

                // After the timer first drops below zero it is clamped to 0, and 0 minus the next
                // frame's delta is negative again. So while no missile has been launched, the
                // ready sprite is set and Play is called on every frame.
                if (m_missileLaunchTimer < 0)
                {
                    m_missileLaunchTimer = 0;
                    m_missileSiloButtonSprite.SetUISpriteNameUsingXmlId("missilesilo_button");
                    m_missileSiloAnimation.Play();
                }
            }
            // The custom numeric format rounds the seconds to a whole number, pads it to four
            // digits and inserts the literal colon before the last two; 75.3 shows as 00:75 and
            // 5.6 as 00:06.
            m_missileSiloCountdownLabel.text = m_missileLaunchTimer.ToString("00:00");
        }
        else if (IsMercenaryArmy)
        {
            // A mercenary army covers several troop types, so the alive count sums every distinct
            // active type that TroopConfig classes as mercenary.
            var mercenaryTypes = GetActiveTroopTypes();

            foreach (var type in mercenaryTypes)
            {
                if (TroopConfig.GetType(type) == TagEnum.mercenary)
                {
                    numAlive += GetActiveTroopCount(type);
                }
            }
        }
        else if(IsDonatedTroops)
        {
            numAlive = Main.GetInstance().battleMgr.GetActiveDonatedCount();
        }
        else if (IsSpell)
        {
            // Spell slots count the units their spell summoned, looked up by the tag parsed from
            // the slot's name.
            numAlive = Main.GetInstance().battleMgr.GetActiveSummonedCount(Tag.GetTagFromString(m_name));
        }
        else
        {
            numAlive = GetActiveTroopCount(m_type);
        }

		// The missile branch leaves numAlive at 0, so a missile slot refreshes labels here only if
		// m_storedAlive was non-zero.
		if(m_storedAlive != numAlive)
		{
			UpdateLabels();
			m_storedAlive = numAlive;
		}
        else if(Main.GetInstance().battleMgr.GetDefensiveBonus())
        {
            UpdateLabels();
        }
	}

	public void SetName(string name)
	{
		m_name = name;
	}

	/// <summary>
	/// Call this before SetCount and UpdateUI, since both branch on m_type. The missile type swaps
	/// the normal slot container for the silo container and starts with the spent button sprite
	/// until the countdown finishes.
	/// </summary>
	public void SetType(TagEnum type)
	{
        m_type = type;

        if (m_type == TagEnum.offensive_missile)
        {
            m_defaultContainer.SetActive(false);
            m_missileSiloContainer.SetActive(true);
            m_missileSiloButtonSprite.SetUISpriteNameUsingXmlId("missilesilo_button_dead");
        }
        else
        {
            m_defaultContainer.SetActive(true);
            m_missileSiloContainer.SetActive(false);
        }
	}

	public void SetLevel(int level)
	{
		m_level = level;
	}

	/// <summary>
	/// Stores the tray count and, for ordinary troop slots, compares it with the tray cap. The
	/// check skips NULL types, mercenary, donated and spell slots, and air units during a replay.
	/// It fires once, because networkError latches. The count is stored even when it exceeds the
	/// cap, and nothing is redrawn until UpdateUI is called.
	/// </summary>
	public void SetCount(int count)
	{
		m_count = count;

        bool isAirDeployed = (Main.GetInstance().IsInReplay() && IsAirUnit());

        if (m_type != TagEnum.NULL && !IsMercenaryArmy && !IsDonatedTroops && !IsSpell && 
            !isAirDeployed && count > Main.GetInstance().troopMgr.GetMaxNumTroopsInTray(m_type) &&
            !networkError)
        {
            // The connection popup appears only when the global persistence error flag is set; its
            // retry action calls SoftReset, and the player id is added to the body text.
            if (GlobalVars.TrayPersistenceError)
            {
                WinMgr.GetInstance().ShowConfirmPopup(
                    Main.GetInstance().miscMessagesMgr.GetWithLoc("error_connection_title"),
                    Main.GetInstance().miscMessagesMgr.GetWithLoc("error_connection_body") +
                    "\n" + Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_win_player_id") +
                    Main.GetInstance().pid, Main.GetInstance().SoftReset,
                    Main.GetInstance().miscMessagesMgr.GetWithLoc("action_try_again"));
                GlobalVars.inPersistenceError = true;
            }
            // The analytics error is logged whether or not the popup was shown.
            Analytics.GetEvent<ErrorEvent>().Error("troop_cap_error", "TroopTray", "troop cap error");
            networkError = true;
        }
	}

	/// <summary>
	/// Counts active battle troops of one type, leaving out minions in a replay and any troop that
	/// has a troop master, so units spawned by other units do not inflate the slot's count. It
	/// walks the whole active list on each call, and UpdateLabels can call it more than once per
	/// refresh.
	/// </summary>
	public int GetActiveTroopCount(TagEnum troopType)
	{
		int numAlive = 0;
		foreach (EntityController troop in Main.GetInstance().battleMgr.GetActiveTroopList())
		{
		    if (troop.IsMinionInReplay() || troop.HasTroopMaster())
		    {
		        continue;
		    }

			if (troop.entityId == troopType)
			{
				numAlive++;
			}
		}

		return numAlive;
	}

    /// <summary>
    /// Returns each active type once, in the order first seen, using the same exclusions as
    /// GetActiveTroopCount. List.Contains is a linear search, so the cost grows with the square of
    /// the number of distinct types.
    /// </summary>
    public System.Collections.Generic.IEnumerable<TagEnum> GetActiveTroopTypes()
	{
	    var troopTypes = new System.Collections.Generic.List<TagEnum>();
		foreach (EntityController troop in Main.GetInstance().battleMgr.GetActiveTroopList())
		{
            if (troop.IsMinionInReplay() || troop.HasTroopMaster())
            {
                continue;
            }

		    if (troopTypes.Contains(troop.entityId) == false)
		    {
		        troopTypes.Add(troop.entityId);
		    }
		}

		return troopTypes;
	}

	public int GetCount()
	{
		return m_count;
	}

	public string GetName()
	{
		return m_name;
	}

	public TagEnum GetTagType()
	{
		return m_type;
	}

	public int GetLevel()
	{
		return m_level;
	}

	/// <summary>
	/// A slot counts as enabled exactly when it has a name, so SetName(null) in Reset disables it.
	/// </summary>
	public bool GetIsEnabled()
	{
		return m_name != null;
	}

	public void SetSelected(bool isSelected)
	{
		m_isSelected = isSelected;
	}

    /// <summary>
    /// Only the missile slot reacts here. When the timer is done, the first click launches the
    /// missile and greys the countdown; later clicks only post a message. While counting down, a
    /// click posts an unavailable message. The plural or singular wording depends on whether the
    /// attacker's NUM_MISSILES stat is above 1.
    /// </summary>
    public void OnClick()
    {
        if (this.m_type == TagEnum.offensive_missile)
        {
            if (m_missileLaunchTimer <= 0)
            {
                if (m_missileLaunched)
                {
                    if (Main.GetInstance().battleMgr.GetAttackerModel().GetTotalStat(TagEnum.NUM_MISSILES) > 1)
                    {
                        GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("input_missiles_deployed"));
                    }
                    else
                    {
                        GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("input_missile_deployed"));
                    }
                }
                else
                {
                    m_missileLaunched = true;
                    m_missileSiloButtonSprite.SetUISpriteNameUsingXmlId("missilesilo_button_pressed");
                    m_missileSiloAnimation.Stop();

                    m_missileSiloEffectContainer.SetActive(false);
                    m_missileSiloCountdownLabel.gameObject.SetActive(true);
                    m_missileSiloCountdownLabel.color = new Color(0.5f, 0.5f, 0.5f, 1);

                    Main.GetInstance().CastMissileSpell();
                }
            }
            else
            {
                if (Main.GetInstance().battleMgr.GetAttackerModel().GetTotalStat(TagEnum.NUM_MISSILES) > 1)
                {
                    GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("input_missiles_unavailable"));
                }
                else
                {
                    GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("input_missile_unavailable"));
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the slot's colours, background, selection highlight and labels. The missile slot
    /// returns at once because its silo container is drawn by Update and OnClick instead.
    /// </summary>
    public void UpdateUI()
    {
        if (m_type == TagEnum.offensive_missile)
        {
            return;
        }

        bool isEnabled = GetIsEnabled();

        m_BackSprite.gameObject.SetActive(isEnabled);
        m_frontSprite.gameObject.SetActive(isEnabled);
        // The title label is always hidden, although its text is still set below.
        m_titleLabel.gameObject.SetActive(false);

        // A slot looks available when it has a count left. Perpetual rally always looks available,
        // because it is treated as unlimited.
        bool troopAlive = (m_count > 0 || IsRally());

        if (IsSpell)
        {
            bool onCooldown = SpellMgr.instance.OnCooldown(m_type);
            // A spell on cooldown is drawn as unavailable even when it has charges, and its
            // remaining cooldown is shown in the cooldown label.
            troopAlive = ((m_count > 0 || IsRally()) && !onCooldown);

            // Display appropriately if spell is on cooldown
            // SpellSlotController object also displays cooldown status
            if (onCooldown)
            {
                m_cooldownLabel.gameObject.SetActive(true);
                m_cooldownLabel.text = UIMarkup.GetTimeString(SpellMgr.instance.CooldownRemaining(m_type));
            }
            else
            {
                m_cooldownLabel.gameObject.SetActive(false);
            }
        }
        
        if (!IsSpell && GetTagType() != TagEnum.NULL &&
            TroopConfig.GetType(GetTagType()) == TagEnum.general)
        {
            // This marks a non-spell troop as a general. Nothing here sets the flag back to false;
            // only Reset clears it, and from then on UpdateLabels routes the slot to
            // UpdateGeneralLabel.
            IsGeneral = true;
        }

        Color backgroundColor = new Color(1.0f, 0.45f, 1.0f, 1.0f);
        // Air units always use the dead background sprite name and are told apart by a cyan tint
        // when available; other units get the live sprite and a magenta tint. Unavailable slots
        // use a plain white tint over the background.
        if (IsAirUnit())
        {
            backgroundColor = new Color(0.34f, 0.86f, 1.0f, 1.0f);
            m_BackSprite.spriteName = "buildingBackgroundDEAD";

        }
        else
        {
            m_BackSprite.spriteName = troopAlive ? "buildingBackground" : "buildingBackgroundDEAD";
        }
        

        // A transport also needs at least one transport the battle manager reports as deployable
        // before it is drawn as available; apart from that extra condition, both branches set the
        // same colours.
        if (IsTransportUnit())
        {
            troopAlive = troopAlive && Main.GetInstance().battleMgr.IsAnyTransportDeployable(m_type);
            m_frontSprite.color = troopAlive ? enabledSpriteColor : disabledSpriteColor;
            m_troopSprite.color = troopAlive ? enabledSpriteColor : disabledSpriteColor;
            m_flagSprite.color = troopAlive ? enabledSpriteColor : disabledSpriteColor;
            m_countLabel.color = troopAlive ? enabledAmountColor : disabledAmountColor;
            m_BackSprite.color = troopAlive ? backgroundColor : enabledSpriteColor;
        }
        else
        {
            m_frontSprite.color = troopAlive ? enabledSpriteColor : disabledSpriteColor;
            m_troopSprite.color = troopAlive ? enabledSpriteColor : disabledSpriteColor;
            m_flagSprite.color = troopAlive ? enabledSpriteColor : disabledSpriteColor;
            m_countLabel.color = troopAlive ? enabledAmountColor : disabledAmountColor;
            m_BackSprite.color = troopAlive ? backgroundColor : enabledSpriteColor;
        }

        // A fade-in runs only when the slot becomes selected while the highlight is still
        // inactive. The tween is set to run from alpha 0 to 1 over 0.05 seconds, and its from
        // value is set after Begin so the fade starts at transparent.
        if (m_isSelected && m_selectedSprite.gameObject.activeSelf == false)
        {
            Color color = m_selectedSprite.color;
            color.a = 1.0f;

            TweenColor tween = TweenColor.Begin(m_selectedSprite.gameObject, 0.05f, color);

			color.a = 0.0f;
			tween.from = color;
        }

        m_selectedSprite.gameObject.SetActive(m_isSelected);

        m_titleLabel.text = m_name;
        UpdateLabels();
    }

    /// <summary>
    /// Chooses one label layout per refresh, and the order of the checks matters. General, donated,
    /// mercenary, rally and air slots are handled first. Any slot with a count left shows that
    /// count, including spells with charges. The later branches show how many units are alive. The
    /// colours are grey for nothing left, green under the defensive bonus and yellow otherwise.
    /// </summary>
    public void UpdateLabels()
    {
        if (IsGeneral)
        {
            UpdateGeneralLabel();
        }
        else if (IsDonatedTroops)
        {
            UpdateDonatedTroopsLabel();
        }
        else if (IsMercenaryArmy)
        {
            UpdateMercenaryArmyLabel();
        }
		else if(IsRally())
		{
			m_airDeployedLabel.gameObject.SetActive(false);
			m_countLabel.text = string.Empty;
			m_aliveLabel.text = string.Empty;
		}
		else if( IsAirUnit() )
		{
		    UpdateAirUnitLabel();
		}
        else if (m_count > 0)
        {
            m_airDeployedLabel.gameObject.SetActive(false);
            m_countLabel.text = m_count.ToString();
            m_aliveLabel.text = string.Empty;
            m_aliveLabelback.gameObject.SetActive(true);
        }
        else if (IsSpell)
        {
            m_airDeployedLabel.gameObject.SetActive(false);

            int activeSummonedCount = Main.GetInstance().battleMgr.GetActiveSummonedCount(Tag.GetTagFromString(m_name));

            m_countLabel.text = string.Empty;
            // The alive label turns grey only when the spell has no charges and no summoned units
            // remain.
            if (m_count == 0 && activeSummonedCount == 0 && GetIsEnabled())
            {
                m_aliveLabel.color = new Color32(100, 100, 100, 205);
            }
            else
            {
                m_aliveLabel.color = new Color32(255, 240, 62, 255);
            }
            m_aliveLabel.text = activeSummonedCount.ToString();
            m_aliveLabelback.gameObject.SetActive(true);
        }
        else if( GetActiveTroopCount(m_type) > 0 )
        {
            m_airDeployedLabel.gameObject.SetActive(false);
            m_countLabel.text = string.Empty;

            if (Main.GetInstance().battleMgr.GetDefensiveBonus())
            {
                m_aliveLabel.color = new Color32(109, 240, 62, 255);
            }
            else
            {
                m_aliveLabel.color = new Color32(255, 240, 62, 255);
            }

            m_aliveLabel.text = GetActiveTroopCount(m_type).ToString();
            m_aliveLabelback.gameObject.SetActive(true);
        }
        else if (m_count == 0 && GetActiveTroopCount(m_type) == 0 && GetIsEnabled())
        {
            m_airDeployedLabel.gameObject.SetActive(false);
            m_countLabel.text = string.Empty;

            if (Main.GetInstance().battleMgr.GetDefensiveBonus())
            {
                m_aliveLabel.color = new Color32(109, 240, 62, 255);
            }
            else
            {
                m_aliveLabel.color = new Color32(255, 240, 62, 255);
            }

            m_aliveLabel.text = GetActiveTroopCount(m_type).ToString();
            m_aliveLabelback.gameObject.SetActive(true);
        }
        else if(!GetIsEnabled())
        {
            m_airDeployedLabel.gameObject.SetActive(false);
            m_countLabel.text = string.Empty;
            m_aliveLabel.text = string.Empty;
			m_aliveLabelback.gameObject.SetActive(false);
        }
		else
		{
			m_airDeployedLabel.gameObject.SetActive(false);
            m_countLabel.text = string.Empty;
            m_aliveLabel.text = string.Empty;
            m_aliveLabelback.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// A general with a count left shows no numbers at all. Once its count is spent, the label
    /// shows how many generals are alive, greyed when none are.
    /// </summary>
    private void UpdateGeneralLabel()
    {
        m_airDeployedLabel.gameObject.SetActive(false);

        if (m_count <= 0)
        {
            m_countLabel.text = string.Empty;

            if (m_count == 0 && GetActiveTroopCount(m_type) == 0 && GetIsEnabled())
            {
                m_aliveLabel.color = new Color32(100, 100, 100, 205);
            }
            else if (Main.GetInstance().battleMgr.GetDefensiveBonus())
            {
                m_aliveLabel.color = new Color32(109, 240, 62, 255);
            }
            else
            {
                m_aliveLabel.color = new Color32(255, 240, 62, 255);
            }

            m_aliveLabel.text = GetActiveTroopCount(m_type).ToString();
            m_aliveLabelback.gameObject.SetActive(true);
        }
        else
        {
            m_countLabel.text = string.Empty;
            m_aliveLabel.text = string.Empty;
            m_aliveLabelback.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Follows the same pattern as the general label, but uses the battle's count of active donated
    /// troops as the alive number.
    /// </summary>
    private void UpdateDonatedTroopsLabel()
    {
        int activeDonatedTroopCount = Main.GetInstance().battleMgr.GetActiveDonatedCount();

        m_airDeployedLabel.gameObject.SetActive(false);

        if (m_count <= 0)
        {
            m_countLabel.text = string.Empty;
            if (m_count == 0 && activeDonatedTroopCount == 0 && GetIsEnabled())
            {
                m_aliveLabel.color = new Color32(100, 100, 100, 205);
            }
            else
            {
                m_aliveLabel.color = new Color32(255, 240, 62, 255);
            }
            m_aliveLabel.text = activeDonatedTroopCount.ToString();
            m_aliveLabelback.gameObject.SetActive(true);
        }
        else
        {
            m_countLabel.text = string.Empty;
            m_aliveLabel.text = string.Empty;
            m_aliveLabelback.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Recomputes the same mercenary sum that Update uses, then applies the same
    /// show-alive-once-spent rule as the general and donated labels.
    /// </summary>
    private void UpdateMercenaryArmyLabel()
    {
        m_airDeployedLabel.gameObject.SetActive(false);

        var numAlive = 0;
        var mercenaryTypes = GetActiveTroopTypes();
        foreach (var type in mercenaryTypes)
        {
            if (TroopConfig.GetType(type) == TagEnum.mercenary)
            {
                numAlive += GetActiveTroopCount(type);
            }
        }

        if (m_count <= 0)
        {
            m_countLabel.text = string.Empty;
            if (m_count == 0 && numAlive == 0 && GetIsEnabled())
            {
                m_aliveLabel.color = new Color32(100, 100, 100, 205);
            }
            else
            {
                m_aliveLabel.color = new Color32(255, 240, 62, 255);
            }
            m_aliveLabel.text = numAlive.ToString();
            m_aliveLabelback.gameObject.SetActive(true);
        }
        else
        {
            m_countLabel.text = string.Empty;
            m_aliveLabel.text = string.Empty;
            m_aliveLabelback.gameObject.SetActive(false);
        }
    }
    

    /// <summary>
    /// For transports, the blue label shows how many are on cooldown and the count label shows how
    /// many can deploy now. For example, 3 alive with 1 on cooldown shows 1 in blue and 2 as the
    /// count. Other air units show how many are in the air in blue, and their remaining tray count
    /// as the count.
    /// </summary>
    private void UpdateAirUnitLabel()
    {
        m_aliveLabel.text = string.Empty;
        if (IsTransportUnit())
        {
            int cooldown = Main.GetInstance().battleMgr.GetSmallestTransportCooldown(m_type);
            int numInCooldown = Main.GetInstance().battleMgr.GetNumTransportsInCooldown(m_type);
            int numAlive = (Main.GetInstance().battleMgr.GetNumTransportsAliveInCombat(m_type));
            // Deployable means alive in combat minus those on cooldown; this is a second call to
            // the same query that filled numAlive.
            int numDeployable = (Main.GetInstance().battleMgr.GetNumTransportsAliveInCombat(m_type) - numInCooldown);
            if (numInCooldown > 0)
            {
                m_airDeployedLabel.gameObject.SetActive(true);
                m_airDeployedLabel.color = new Color32(100, 150, 240, 255);
                m_airDeployedLabel.text = numInCooldown.ToString();
            }
            else
            {
                m_airDeployedLabel.text = string.Empty;
                m_airDeployedLabel.gameObject.SetActive(false);
            }



            // With no transports alive, every label is hidden and the method returns early.
            if (numAlive == 0)
            {
                m_countLabel.text = string.Empty;
                m_countLabel.gameObject.SetActive(false);
                m_aliveLabelback.gameObject.SetActive(false);
                m_airDeployedLabel.gameObject.SetActive(false);
                m_cooldownLabel.gameObject.SetActive(false);
                return;
            }

            // When none can deploy, the shortest remaining cooldown is shown instead of a count.
            // If none can deploy and that cooldown is zero or less, neither branch runs and the
            // labels keep their earlier state.
            if (numDeployable == 0 && cooldown > 0)
            {
                m_countLabel.text = string.Empty;
                m_countLabel.gameObject.SetActive(false);
                m_aliveLabelback.gameObject.SetActive(false);
                m_airDeployedLabel.gameObject.SetActive(false);
                m_cooldownLabel.gameObject.SetActive(true);
                m_cooldownLabel.text = UIMarkup.GetTimeString(cooldown);
            }
            else if (numDeployable > 0)
            {
                m_countLabel.text = numDeployable.ToString();
                m_countLabel.gameObject.SetActive(true);
                m_aliveLabelback.gameObject.SetActive(true);
                m_airDeployedLabel.gameObject.SetActive(true);
                m_cooldownLabel.gameObject.SetActive(false);
            }

        }
        else
        {
            int numAlive = GetActiveTroopCount(m_type);
            if (numAlive > 0)
            {
                m_airDeployedLabel.gameObject.SetActive(true);
                m_airDeployedLabel.color = new Color32(100, 150, 240, 255);
                m_airDeployedLabel.text = numAlive.ToString();
            }
            else
            {
                m_airDeployedLabel.gameObject.SetActive(false);
            }

            if (m_count > 0)
            {
                m_countLabel.text = m_count.ToString();
                m_aliveLabelback.gameObject.SetActive(true);
            }
            else
            {
                m_countLabel.text = string.Empty;
                m_aliveLabelback.gameObject.SetActive(false);
            }
        }
    }

	/// <summary>
	/// Picks the slot's main image from its kind. Unnamed slots are left as they are.
	/// </summary>
	public void UpdateSprite()
	{
		if(m_name != null)
		{
            if (IsDonatedTroops)
            {
                m_frontSprite.SetUISpriteNameUsingXmlId(Main.GetInstance().pm.GetAllianceCrestSprite());
                m_frontSprite.gameObject.SetActive(true);
                WinMgr.MakePixelPerfectTimesPercent(m_frontSprite, 0.95f);
            }
            else if (IsMercenaryArmy)
            {
                m_frontSprite.SetUISpriteNameUsingXmlId("mercenary_army");
                m_frontSprite.gameObject.SetActive(true);
                WinMgr.MakePixelPerfectTimesPercent(m_frontSprite, 0.95f);

            }
            else if (IsSpell)
            {
                //Defensive Rally Special Case - Perpetual Rally for Germany show Bonus Icon
                //Only applies to Defensive troop tray
                if (m_name == Tag.GetStringFromTag(TagEnum.perpetual_rally) 
                    && Main.GetInstance().pm.GetNation() == TagEnum.GERMANY)
                {
                    //Show bonus icon
                    this.m_troopFlagContainer.SetActive(false);
                    this.m_frontSprite.gameObject.SetActive(true);

                    // For a perpetual rally spell when the player's nation is GERMANY, the front
                    // sprite shows the German bonus rally icon and the flag container is hidden.
                    this.m_frontSprite.SetUISpriteNameUsingXmlId(Tag.GetStringFromTag(TagEnum.german_bonus_rally));
                }
                else if (Util.ShouldShowTroopFlagContainer(m_type))
                {
                    this.m_troopFlagContainer.SetActive(true);
                    this.m_frontSprite.gameObject.SetActive(false);
                    //Assuming first entry in summonedTroopKeys is a troop as per Util.ShouldShowTroopFlagContainer

                    SpellEffectConfig statsEffect = SpellConfig.GetSummonTroopEffect(m_type);
                    // The level comes from evaluating the first summoned level against the shared
                    // spell coefficients, and the nation tag is turned into a string for the
                    // sprite lookup.
                    string spellSpriteName = Util.GetUnitSpriteName(statsEffect.summonedTroopKeys[0], 
                        statsEffect.summonedTroopLevels[0].Get(ref SpellEffectConfig.spellEffectConfigCoefficients), Tag.GetStringFromTag(statsEffect.summonedTroopNations[0]));

                    this.m_troopSprite.SetUISpriteNameUsingXmlId(spellSpriteName);
                    this.m_troopSprite.gameObject.SetActive(true);
                    WinMgr.MakePixelPerfectTimesPercent(m_troopSprite, 0.75f);
                }
                else
                {
                    this.m_troopFlagContainer.SetActive(false);
                    this.m_frontSprite.gameObject.SetActive(true);

                    int level = Main.GetInstance().pm.GetSpellLevel(m_type);
                    // No local variable is named name here, so this assigns the inherited
                    // Object.name, renaming the GameObject rather than changing m_name.
                    name = Util.GetSpellSpriteName(m_type, level);
                    m_frontSprite.SetUISpriteNameUsingXmlId(name);
                }

                // This runs for every spell branch, including the flag-container branch where the
                // front sprite has just been hidden.
                WinMgr.MakePixelPerfectTimesPercent(m_frontSprite, 0.95f);

            }
            else
			{
                // The troop level is looked up from the tag parsed from the slot's name, while the
                // sprite uses m_type.
                var level = Main.GetInstance().pm.GetTroopLevel(Tag.GetTagFromString(m_name));

                var troopSpriteName = Util.GetUnitSpriteName(m_type, level);

				m_frontSprite.SetUISpriteNameUsingXmlId(troopSpriteName);
				m_frontSprite.gameObject.SetActive(true);
				WinMgr.MakePixelPerfectTimesPercent(m_frontSprite, 0.95f);
			}
		}
    }

    private bool IsRally()
    {
        return m_type == TagEnum.perpetual_rally;
    }

    /// <summary>
    /// Spells are never air units, even when their tag's category is air.
    /// </summary>
    private bool IsAirUnit()
    {
        return !(IsSpell) && GetTagType() != TagEnum.NULL &&
         TroopConfig.GetTroopCategory(GetTagType()) == TagEnum.type_air;
    }

    private bool IsTransportUnit()
    {
        return Util.IsTransportType(m_type) == true;
    }
    
    /// <summary>
    /// Shows the air-return effect for half a second. While it is showing, m_isFlashing makes
    /// further calls do nothing, so the effects cannot stack and each flash ends on its own timer.
    /// </summary>
    public void FlashSlot()
    {
        if (!m_isFlashing)
        {
            m_isFlashing = true;
            airReturnAnimation.SetActive(true);
            Util.WaitSeconds(0.5f, delegate { airReturnAnimation.SetActive(false); m_isFlashing = false; });
        }
    }
}
