/*
 * Holds the combat state of one troop entity: stats read from level configs, health kept in
 * FuzzedInt fields, timed buffs, targeting, death handling and conversion from defender to
 * attacker. Most stat properties choose between a normal and a dual-attack TroopLevelConfig, and
 * those getters need the configs loaded by Reset or OnAddedToSimulation first. Movement and
 * targeting go to a home or an away state-machine helper, and m_currentStateMachineHelper decides
 * which one FixedUpdate, PathTo and the grid-cost queries drive. FixedUpdate advances a private
 * attack clock, and every buff timer here is measured against it. The EntityController given to
 * the constructor supplies tags, player-model stats and display calls throughout.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class TroopHelper
{

    /// <summary>
    /// These three constants fill the one coefficients instance below. Every FuzzedInt in this
    /// class is created and read through that single field, passed by ref.
    /// </summary>
    private const int FAKE_RANDOM = 123456789;
    private const uint XOR1 = 2218632456;
    private const uint XOR2 = 2903601346;
    /// <summary>
    /// Shared by ref by every FuzzedInt.Create and Get call in this class, so all fuzzed values
    /// here go through the same coefficients.
    /// </summary>
    private FuzzingCoefficients coefficients = new FuzzingCoefficients()
    {
        random = FAKE_RANDOM,
        xor1 = XOR1,
        xor2 = XOR2
    };

    /// <summary>
    /// The owning entity. Tags, the player model (pm), nation, level, display and world position
    /// are all read through it.
    /// </summary>
    public EntityController ec;
    /// <summary>
    /// Starts at 1. OnAddedToSimulation replaces it with GetAttackRadius(), or with
    /// meleeAttackRadius when that is above zero.
    /// </summary>
    public float spreadRadius = 1f;

    /// <summary>
    /// Set once in the constructor from the dual_attack tag. Getters that test it read only
    /// m_levelConfig when it is false.
    /// </summary>
    private bool m_hasDualAttack;

    /// <summary>
    /// Assigned from ec.GetLevel() in OnAddedToSimulation. It feeds the TroopConfig lookups for max
    /// health, splash radius, damage modifiers and units per use. It is separate from m_level,
    /// which Reset sets to 1 and the move-speed lookup uses.
    /// </summary>
    private int m_upgradeLevel;



    /// <summary>
    /// In this class cachedSpeed is read only by FillInfoBarDataList when bonuses are asked for.
    /// Otherwise that method shows the isobody speed.
    /// </summary>
    public float cachedSpeed;
    public bool cachedSpeedValid;


    /// <summary>
    /// IsInBurstAttackMode is true while this is above zero.
    /// </summary>
    public int burstAttacksRemaining;



    /// <summary>
    /// Recomputed from the plane_ai tag on every OnAddedToSimulation.
    /// </summary>
    public bool usesPlaneAI = false;


    /// <summary>
    /// These FuzzedInt fields back the damage, starting-damage, health, max-health and flat-bonus
    /// values. The float property setters cast to int, so fractions are dropped toward zero: health
    /// set to 99.6 reads back as 99. The constructor creates damage, health and max health at zero.
    /// The starting-damage and flat-bonus fields are first written by Reset.
    /// </summary>
    private FuzzedInt fuzzedDamage;

    private FuzzedInt fuzzedStartingDamagePercent;

    private FuzzedInt fuzzedHealth;

    private FuzzedInt fuzzedMaxHealth;

    private FuzzedInt fuzzedFlatBonusHP;

    /// <summary>
    /// Reset sets this back to 1. OnAddedToSimulation passes it to TroopConfig.GetMoveSpeed.
    /// </summary>
    private int m_level = 1;

    /// <summary>
    /// Added on top of the config splash radius by the splashRadius property. Only
    /// OnAddedToSimulation sets it, and only for heavy tanks that use library techs.
    /// </summary>
    private float splashRadiusBonus = 0;

    /// <summary>
    /// Set from the defender and player_troop tags in OnAddedToSimulation. SwitchToDefense and
    /// DoConvert flip them.
    /// </summary>
    public bool isOnDefense = false;
    public bool isOnOffense = false;
    public bool isBatteringRam = false;
    /// <summary>
    /// For units whose config marks them melee-and-ranged, this chooses whether damage adds the
    /// melee or the ranged flat modifier. Reset clears it.
    /// </summary>
    public bool useMeleeMode = false;
    /// <summary>
    /// Created only for entities with the has_troop_aura tag. Every use below is therefore
    /// null-checked.
    /// </summary>
    private TroopAuraHelper m_troopAuraHelper;

    /// <summary>
    /// Reset starts the threshold at 100. UpdateHealth lowers it by the delta each time a general's
    /// health percent drops below it. With a delta of 25 the saves happen on the first drop below
    /// 100%, then below 75%, 50% and 25%.
    /// </summary>
    private int m_generalHealthUpdateThreshold;
    private int m_generalHealthUpdateDelta = 25;

    public bool nationSpecific;
    public int nationLevel;

    /// <summary>
    /// Builds the helper objects and leaves the troop in home mode. Level configs are not loaded
    /// here, so stat getters that dereference m_levelConfig must wait for Reset or
    /// OnAddedToSimulation.
    /// </summary>
    public TroopHelper(EntityController ec)
    {
        const bool canHaveDualAttacks = true;

        this.ec = ec;

        // Comparing with a constant true makes the flag equal to the result of the tag test.
        m_hasDualAttack = ec.HasTag(TagEnum.dual_attack) == canHaveDualAttacks;

        // The paratrooper helper exists only for units Util.IsParatrooperUnit accepts.
        // GetParatrooperHelper returns null for every other unit.
        if (Util.IsParatrooperUnit(ec.entityId))
        {
            m_paratrooperHelper = new ParatrooperTroopUnitHelper(ec);
        }

        if (ec.HasTag(TagEnum.has_troop_aura))
        {
            m_troopAuraHelper = new TroopAuraHelper(ec, this);
        }

        // Damage, health and max health start at zero before any getter can read them.
        fuzzedDamage = FuzzedInt.Create(ref coefficients, 0);
        fuzzedHealth = FuzzedInt.Create(ref coefficients, 0);
        fuzzedMaxHealth = FuzzedInt.Create(ref coefficients, 0);

        // One list for the whole life of the object. Reset clears and trims it rather than making
        // a new one.
        m_attackers = new List<EntityController>();

        m_master = null;
        m_isMinionInReplay = false;
        m_summoningEntity = TagEnum.NULL;
        m_isConverted = false;

        // The attack helper is built first because the away state-machine helper takes it as a
        // constructor argument.
        m_attackHelper = new TroopAttackHelper(this);
        m_homeStateMachineHelper = new TroopHelper_HomeHelper(this);
        m_attackStateMachineHelper = new TroopHelper_AwayHelper(this, m_attackHelper);


        // Troops start in home mode. SetAttackMode(true) switches FixedUpdate, PathTo and
        // grid-cost queries to the away helper.
        m_currentStateMachineHelper = m_homeStateMachineHelper;



    }


    /// <summary>
    /// Most stat getters below dereference m_levelConfig without a null check. Callers can use this
    /// to test whether Reset or OnAddedToSimulation has loaded it yet.
    /// </summary>
    public bool HasLevelConfig()
    {
        return (m_levelConfig != null);
    }


    /// <summary>
    /// Plain storage. OnAddedToSimulation sets it to the entity level, and TroopConfig lookups in
    /// this class pass it as the level.
    /// </summary>
    public int upgradeLevel
    {
        get
        {
            return m_upgradeLevel;
        }
        set
        {
            m_upgradeLevel = value;
        }
    }



    /// <summary>
    /// Owns damage-bonus math, taunts and the running damage total. The away helper shares this
    /// same instance.
    /// </summary>
    private TroopAttackHelper m_attackHelper;

    [SerializeField]
    private TroopHelper_HomeHelper m_homeStateMachineHelper;

    [SerializeField]
    private TroopHelper_AwayHelper m_attackStateMachineHelper;

    /// <summary>
    /// Always points to either the home helper or the attack helper. SetAttackMode, SetHomeMode and
    /// Reset decide which one.
    /// </summary>
    [SerializeField]
    private ITroopHelperHelper m_currentStateMachineHelper;



    /// <summary>
    /// Null unless the constructor identified a paratrooper unit.
    /// </summary>
    private ParatrooperTroopUnitHelper m_paratrooperHelper;



    /// <summary>
    /// TagEnum.NULL means no summoner. The constructor and Reset both restore that value.
    /// </summary>
    private TagEnum m_summoningEntity;




    /// <summary>
    /// When set, this entity counts as a minion of the master. OnAddedToSimulation reports the
    /// spawn to it, and OnDeath and DoConvert report the death.
    /// </summary>
    private EntityController m_master;
    private bool m_isMinionInReplay;



    /// <summary>
    /// Gates UpdateHealth, FixedUpdate and the knockback wake-up callback. OnRemovedFromSimulation
    /// clears it, and Reset and OnAddedToSimulation set it.
    /// </summary>
    private bool m_inSimulation;
    public const bool DIES = true;
    public const bool DOES_DAMAGE = true;
    public bool debugMe;



    /// <summary>
    /// FixedUpdate does nothing while this is set. Reset clears it.
    /// </summary>
    private bool m_pauseUpdates;




    /// <summary>
    /// Each timed buff below follows one pattern: an active flag, a duration, and a start time
    /// copied from m_attackTime. FixedUpdate stops the buff once elapsed time reaches the duration.
    /// For example, a buff started at 4.0 seconds with duration 2.5 ends on the first step where
    /// the clock reaches 6.5.
    /// </summary>
    private bool m_invulnerable;
    private double m_durationInvulnerable;
    private double m_startInvulnerableTime;

    /// <summary>
    /// m_protectionValue acts as a fraction of incoming damage removed. UpdateHealth multiplies a
    /// negative delta by one minus this value.
    /// </summary>
    private bool m_protection;
    private double m_durationProtection;
    private double m_startProtectionTime;
    private float m_protectionValue;


    /// <summary>
    /// The berserk bonus values are only stored here and handed out through BerserkDamageBonus and
    /// BerserkAttackSpeedBonus.
    /// </summary>
    private bool m_berserk;
    private float m_damageBonusBerkerk;
    private float m_attackSpeedBonusBerkerk;
    private double m_durationBerserk;
    private double m_startBerserkTime;

    /// <summary>
    /// m_quickMarchSpeedBonus is handed out through GetQuickMarchBonus. Its duration and start time
    /// use the same attack clock as the other buffs.
    /// </summary>
    private bool m_quickMarch;
    private float m_quickMarchSpeedBonus;
    private double m_quickMarchDuration;
    private double m_quickMarchStartTime;


    /// <summary>
    /// The alert bonuses are stored by SetAlerted and read through AlertedAttackSpeedBonus and
    /// AlertedMovementSpeedBonus.
    /// </summary>
    private bool m_alerted;
    private float m_alertedMovementSpeedBonus;
    private float m_alertedAttackSpeedBonus;
    private double m_alertedDuration;
    private double m_alertedStartTime;

    /// <summary>
    /// The amount is reported by GetAuraDamageBuffAmount. FillInfoBarDataList also adds it to the
    /// displayed damage bonus while the buff is active.
    /// </summary>
    private bool m_hasAuraDamageBuff;
    private float m_amountAuraDamageBuff;
    private double m_durationAuraDamageBuff;
    private double m_startAuraDamageBuffTime;

    public bool isHealer = false;



    /// <summary>
    /// Set by DoConvert and returned by ConvertReduction. Reset zeroes it.
    /// </summary>
    private float m_convertReduction;


    private bool m_usedBatteringRamSkill;




    /// <summary>
    /// m_suppressionDamage and m_suppressionSpeed hold the values passed to StartSuppression, not
    /// the config values the public suppression properties return.
    /// </summary>
    private bool m_suppression;
    private float m_suppressionDamage;
    private float m_suppressionSpeed;
    private double m_durationSuppression;
    private double m_startSuppressionTime;

    private bool m_undetectable;

    /// <summary>
    /// m_hasEnraged stays true after the enrage ends. This limits enrage to once per Reset, even if
    /// health drops again.
    /// </summary>
    private bool m_enraged;
    private bool m_hasEnraged;
    private double m_startEnragedTime;

    /// <summary>
    /// The clock every buff is timed against. FixedUpdate advances it by Time.fixedDeltaTime and
    /// Reset zeroes it, so it counts only simulated steps.
    /// </summary>
    private double m_attackTime;

    /// <summary>
    /// A plain flag exposed through SetCanSurvive and CanSurvive. Reset clears it.
    /// </summary>
    private bool m_canSurvive;


    /// <summary>
    /// These role flags are cached once by InitOnceOnCreateNew. Later tag changes, such as those in
    /// DoConvert, do not update them.
    /// </summary>
    private bool m_isAirBarracksTroop;
    private bool m_isBarracksTroop;
    private bool m_isMercenaryTroop;
    private bool m_isOilBarracksTroop;
    private bool m_isGeneral = false;
    private bool m_isDecoy;
    private bool m_isAirHoverUnit = false;
    private bool m_shouldSnapToCamp;

    public bool m_isCommando = false;
    private bool m_isSpy = false;
    private bool m_ignoresLibraryTechs;
    private bool m_isConverted;

    private bool m_sneaksThroughGates;
    private bool m_isSupportHelicopter = false;

    /// <summary>
    /// A queue of entities that will have their target on this troop cleared, one per FixedUpdate,
    /// while m_retargetAttackers is true.
    /// </summary>
    private List<EntityController> m_attackers;

    private bool m_retargetAttackers = false;
    [SerializeField]
    private bool m_isBeingKnockedBack = false;


    /// <summary>
    /// Created on the first Select and reused after that. Unselect only disables its game object.
    /// </summary>
    private GuitarPickController m_readyToFirePick;









    /// <summary>
    /// Loaded from TroopConfig by entity id, nation and level. m_levelConfigDualAttack holds the
    /// alternate stats the getters switch to while the dual attack is active.
    /// </summary>
    private TroopLevelConfig m_levelConfig;

    private TroopLevelConfig m_levelConfigDualAttack;

    /// <summary>
    /// ModifyRemainingPopCap keeps this at zero or above.
    /// </summary>
    public int m_remainingPopCap = 0;
    public EHelicopterMode m_currentHelicopterMode = EHelicopterMode.None;
    public EntityController m_defaultDeployTarget;




    /// <summary>
    /// Set per target by CheckSetShouldUseDualAttack. It only counts while ShouldUseDualAttack also
    /// sees a raging battle.
    /// </summary>
    public bool isDualAttackCurrentlyOn = false;
    /// <summary>
    /// When set, the visual getters below switch to the config's cast-on-attack particle and
    /// projectile.
    /// </summary>
    public bool useCastOnAttackVariants = false;





    /// <summary>
    /// The getters from here on mostly follow one pattern. They read the dual config only when the
    /// unit has a dual attack and ShouldUseDualAttack is true at the moment of the read. Otherwise
    /// they read m_levelConfig. A value can therefore change between two reads if the target or the
    /// battle state changes.
    /// </summary>
    private float attackSpeed
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.attackSpeed : m_levelConfig.attackSpeed;
            }
            return m_levelConfig.attackSpeed;
        }
    }


    public bool IsInBurstAttackMode
    {
        get
        {
            return (burstAttacksRemaining > 0);
        }
    }

    /// <summary>
    /// Reads only the main config, whatever the dual-attack state.
    /// </summary>
    public bool animateEachBurstAttack
    {
        get
        {
            return m_levelConfig.animateEachBurstAttack;
        }
    }

    public bool isMeleeUnit
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.isMeleeUnit : m_levelConfig.isMeleeUnit;
            }
            return m_levelConfig.isMeleeUnit;
        }
    }

    public bool isMeleeRangeDescription
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.isMeleeRangeDescription : m_levelConfig.isMeleeRangeDescription;
            }
            return m_levelConfig.isMeleeRangeDescription;
        }
    }

    public bool isTankGeneral
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.isTankGeneral : m_levelConfig.isTankGeneral;
            }
            return m_levelConfig.isTankGeneral;
        }
    }

    public float attackRadius
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.attackRadius : m_levelConfig.attackRadius;
            }
            return m_levelConfig.attackRadius;
        }
    }

    public float preferredTargetAttackRange
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.preferredTargetAttackRange : m_levelConfig.preferredTargetAttackRange;
            }
            return m_levelConfig.preferredTargetAttackRange;
        }
    }

    public float superPreferredTargetAttackRange
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.superPreferredTargetAttackRange : m_levelConfig.superPreferredTargetAttackRange;
            }
            return m_levelConfig.superPreferredTargetAttackRange;
        }
    }

    public float minRange
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.minRange : m_levelConfig.minRange;
            }
            return m_levelConfig.minRange;
        }
    }

    /// <summary>
    /// Picks the active config, then, for melee-and-ranged units, adds the melee or ranged flat
    /// modifier and clamps at zero. For example, config damage 40 with a melee modifier of -50
    /// returns 0, and with a ranged modifier of +10 returns 50. Other units get the config damage
    /// unchanged.
    /// </summary>
    public float damage
    {
        get
        {
            TroopLevelConfig levelConfig = m_levelConfig;
            if (m_hasDualAttack)
            {
                levelConfig = ShouldUseDualAttack() ? m_levelConfigDualAttack : m_levelConfig;
            }

            if (isMeleeAndRanged)
            {
                if (useMeleeMode)
                {
                    return Mathf.Max(0,
                        levelConfig.damage + meleeFlatDamageModifier);
                }
                else
                {
                    return Mathf.Max(0,
                        levelConfig.damage + rangedFlatDamageModifier);
                }
            }

            return levelConfig.damage;
        }
    }

    public float meleeFlatDamageModifier
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.meleeFlatDamageModifier : m_levelConfig.meleeFlatDamageModifier;
            }
            return m_levelConfig.meleeFlatDamageModifier;
        }
    }

    public float rangedFlatDamageModifier
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.rangedFlatDamageModifier : m_levelConfig.rangedFlatDamageModifier;
            }
            return m_levelConfig.rangedFlatDamageModifier;
        }
    }

    /// <summary>
    /// Despite its field-style name this is a property. The setter truncates, so 12.7 is stored as
    /// 12. OnAddedToSimulation applies it as a percentage of starting health.
    /// </summary>
    public float m_startingDamagePercent
    {
        get
        {
            return fuzzedStartingDamagePercent.Get(ref coefficients);
        }
        set
        {
            fuzzedStartingDamagePercent = FuzzedInt.Create(ref coefficients, (int)value);
        }
    }

    /// <summary>
    /// Each compound update such as health += x does a Get followed by a new Create, so the sum is
    /// truncated on every write.
    /// </summary>
    public float health
    {
        get
        {
            return fuzzedHealth.Get(ref coefficients);
        }
        set
        {
            fuzzedHealth = FuzzedInt.Create(ref coefficients, (int) value);
        }
    }

    /// <summary>
    /// The base value from TroopConfig. GetMaxHealth layers the percentage and flat bonuses on top
    /// of it.
    /// </summary>
    public float maxHealth
    {
        get
        {
            return fuzzedMaxHealth.Get(ref coefficients);
        }
        set
        {
            fuzzedMaxHealth = FuzzedInt.Create(ref coefficients, (int) value);
        }
    }

    /// <summary>
    /// Written by InitFlatHealthBonus and read by GetFlatHealthBonus.
    /// </summary>
    private int m_flatBonusHP
    {
        get
        {
            return fuzzedFlatBonusHP.Get(ref coefficients);
        }
        set
        {
            fuzzedFlatBonusHP = FuzzedInt.Create(ref coefficients, value);
        }
    }

    public float damageBonusModifier
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.damageBonusModifier : m_levelConfig.damageBonusModifier;
            }
            return m_levelConfig.damageBonusModifier;
        }
    }

    public float preferredDamageBonusModifierOnDefense
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.preferredDamageBonusModifierOnDefense : m_levelConfig.preferredDamageBonusModifierOnDefense;
            }
            return m_levelConfig.preferredDamageBonusModifierOnDefense;
        }
    }

    /// <summary>
    /// Adds splashRadiusBonus, which OnAddedToSimulation sets for heavy tanks, to the config value
    /// of whichever config is active.
    /// </summary>
    public float splashRadius
    {
        get
        {
            if (m_hasDualAttack)
            {
                return splashRadiusBonus + (ShouldUseDualAttack() ? m_levelConfigDualAttack.splashRadius : m_levelConfig.splashRadius);
            }
            return splashRadiusBonus + m_levelConfig.splashRadius;
        }
    }

    public bool isConeAttack
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.isConeAttack : m_levelConfig.isConeAttack;
            }
            return m_levelConfig.isConeAttack;
        }
    }

    public float suppressionDamage
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.suppressionDamage : m_levelConfig.suppressionDamage;
            }
            return m_levelConfig.suppressionDamage;
        }
    }

    public float suppressionSpeed
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.suppressionSpeed : m_levelConfig.suppressionSpeed;
            }
            return m_levelConfig.suppressionSpeed;
        }
    }

    public float suppressionDuration
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.suppressionDuration : m_levelConfig.suppressionDuration;
            }
            return m_levelConfig.suppressionDuration;
        }
    }

    /// <summary>
    /// FixedUpdate compares this, in seconds, against the attack clock measured from the start of
    /// the enrage.
    /// </summary>
    public float enragedDuration
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.enrageDuration : m_levelConfig.enrageDuration;
            }
            return m_levelConfig.enrageDuration;
        }
    }

    public float enragedBoostAttackSpeed
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.enrageBoostAttackSpeed : m_levelConfig.enrageBoostAttackSpeed;
            }
            return m_levelConfig.enrageBoostAttackSpeed;
        }
    }

    public float enragedBoostDamage
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.enrageBoostDamage : m_levelConfig.enrageBoostDamage;
            }
            return m_levelConfig.enrageBoostDamage;
        }
    }

    /// <summary>
    /// FixedUpdate compares this with a health ratio between 0 and 1. A value of zero or below
    /// turns off the enrage check entirely.
    /// </summary>
    public float enrageTargetHealthPercent
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.enrageTargetHealthPercent : m_levelConfig.enrageTargetHealthPercent;
            }
            return m_levelConfig.enrageTargetHealthPercent;
        }
    }

    public float lockdownDuration
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.lockdownDuration : m_levelConfig.lockdownDuration;
            }
            return m_levelConfig.lockdownDuration;
        }
    }

    public float lockdownDelay
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.lockdownDelay : m_levelConfig.lockdownDelay;
            }
            return m_levelConfig.lockdownDelay;
        }
    }

    public float disarmDelay
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.disarmDelay : m_levelConfig.disarmDelay;
            }
            return m_levelConfig.disarmDelay;
        }
    }

    public bool isHybrid
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.isHybrid : m_levelConfig.isHybrid;
            }
            return m_levelConfig.isHybrid;
        }
    }

    public bool canTargetAirHoverUnits
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.canTargetAirHoverUnits : m_levelConfig.canTargetAirHoverUnits;
            }

            return m_levelConfig.canTargetAirHoverUnits;
        }
    }

    public TagEnum preferredTargetOnDefense
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.preferredTargetOnDefense : m_levelConfig.preferredTargetOnDefense;
            }
            return m_levelConfig.preferredTargetOnDefense;
        }
    }

    public float meleeAttackSpeed
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.meleeAttackSpeed : m_levelConfig.meleeAttackSpeed;
            }
            return m_levelConfig.meleeAttackSpeed;
        }
    }

    public float meleeAttackRadius
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.meleeAttackRadius : m_levelConfig.meleeAttackRadius;
            }
            return m_levelConfig.meleeAttackRadius;
        }
    }

    public float rangedAttackSpeed
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.rangedAttackSpeed : m_levelConfig.rangedAttackSpeed;
            }
            return m_levelConfig.rangedAttackSpeed;
        }
    }

    public float rangedAttackRadius
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.rangedAttackRadius : m_levelConfig.rangedAttackRadius;
            }
            return m_levelConfig.rangedAttackRadius;
        }
    }

    public TagEnum rangedAttackTarget
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.rangedAttackTarget : m_levelConfig.rangedAttackTarget;
            }
            return m_levelConfig.rangedAttackTarget;
        }
    }

    public bool isMeleeAndRanged
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.isMeleeAndRanged : m_levelConfig.isMeleeAndRanged;
            }
            return m_levelConfig.isMeleeAndRanged;
        }
    }

    public bool doesMeleeBuildings
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.doesMeleeBuildings : m_levelConfig.doesMeleeBuildings;
            }
            return m_levelConfig.doesMeleeBuildings;
        }
    }

    public int strafingRuns
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.strafingRuns : m_levelConfig.strafingRuns;
            }
            return m_levelConfig.strafingRuns;
        }
    }

    public int strafingDistance
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.strafingDistance : m_levelConfig.strafingDistance;
            }
            return m_levelConfig.strafingDistance;
        }
    }

    public int buildingSuppression
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.buildingSuppression : m_levelConfig.buildingSuppression;
            }
            return m_levelConfig.buildingSuppression;
        }
    }

    public double buildingSuppressionDuration
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.buildingSuppressionDuration : m_levelConfig.buildingSuppressionDuration;
            }
            return m_levelConfig.buildingSuppressionDuration;
        }
    }

    public int bombingRuns
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.bombingRuns : m_levelConfig.bombingRuns;
            }
            return m_levelConfig.bombingRuns;
        }
    }

    public int bombingDistance
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.bombingDistance : m_levelConfig.bombingDistance;
            }
            return m_levelConfig.bombingDistance;
        }
    }





    private TagEnum deployedUnitName
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.deployedUnitName : m_levelConfig.deployedUnitName;
            }
            return m_levelConfig.deployedUnitName;
        }
    }

    public int deployedUnitLevel
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.deployedUnitLevel : m_levelConfig.deployedUnitLevel;
            }
            return m_levelConfig.deployedUnitLevel;
        }
    }

    /// <summary>
    /// For the apc entity id it adds the APC unit-count tech stat to the config count. For example,
    /// config 4 with a stat of 2 gives 6. Unlike GetNumUnitsDeployedPerUse, it does not check
    /// IgnoresLibraryTechs.
    /// </summary>
    public int numUnitsDeployedPerUse
    {
        get
        {
            int apc_unit_count = 0;
            if (ec.entityId == TagEnum.apc) 
            {
                apc_unit_count = ec.pm.GetTotalStat(TagEnum.TECH_APC_UNIT_COUNT_BONUS);
            }

            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() 
                    ? m_levelConfigDualAttack.numUnitsDeployedPerUse + apc_unit_count 
                    : m_levelConfig.numUnitsDeployedPerUse + apc_unit_count;
            }
            return m_levelConfig.numUnitsDeployedPerUse + apc_unit_count;
        }
    }

    public int maxNumUnitsDeployed
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.maxNumUnitsDeployed : m_levelConfig.maxNumUnitsDeployed;
            }
            return m_levelConfig.maxNumUnitsDeployed;
        }
    }

    public int deployScanRadius
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.deployScanRadius : m_levelConfig.deployScanRadius;
            }
            return m_levelConfig.deployScanRadius;
        }
    }

    public float turningSpeed
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.turningSpeed : m_levelConfig.turningSpeed;
            }
            return m_levelConfig.turningSpeed;
        }
    }

    public float flightSpeed
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.flightSpeed : m_levelConfig.flightSpeed;
            }
            return m_levelConfig.flightSpeed;
        }
    }

    public float multiAttackDelay
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.multiAttackDelay : m_levelConfig.multiAttackDelay;
            }
            return m_levelConfig.multiAttackDelay;
        }
    }

    public int multiAttackCount
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.multiAttackCount : m_levelConfig.multiAttackCount;
            }
            return m_levelConfig.multiAttackCount;
        }
    }

    public float multiAttackRadius
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.multiAttackRadius : m_levelConfig.multiAttackRadius;
            }
            return m_levelConfig.multiAttackRadius;
        }
    }

    public TagEnum castSpell
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.castSpell : m_levelConfig.castSpell;
            }
            return m_levelConfig.castSpell;
        }
    }

    public TagEnum castOnDeathSpell
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.castOnDeathSpell : m_levelConfig.castOnDeathSpell;
            }
            return m_levelConfig.castOnDeathSpell;
        }
    }

    public int spellLevel
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.spellLevel : m_levelConfig.spellLevel;
            }
            return m_levelConfig.spellLevel;
        }
    }

    public int castOnDeathSpellLevel
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.castOnDeathSpellLevel : m_levelConfig.castOnDeathSpellLevel;
            }
            return m_levelConfig.castOnDeathSpellLevel;
        }
    }

    public int castOnAttackCount
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.castOnAttackCount : m_levelConfig.castOnAttackCount;
            }
            return m_levelConfig.castOnAttackCount;
        }
    }

    /// <summary>
    /// The persistent and burst getters here read only m_levelConfig and ignore the dual-attack
    /// state.
    /// </summary>
    public int persistentAttackRadius
    {
        get
        {
            return m_levelConfig.persistentAttackRadius;
        }
    }

    /// <summary>
    /// The only getter here that tolerates a missing config. Without one it returns int.MaxValue.
    /// </summary>
    public int burstOnAttackCount
    {
        get
        {
            return (m_levelConfig != null)
                ? m_levelConfig.burstOnAttackCount
                : int.MaxValue;
        }
    }

    public float burstAttackCooldown
    {
        get
        {
            return m_levelConfig.burstAttackCooldown;
        }
    }

    public int numberOfBurstAttacks
    {
        get
        {
            return m_levelConfig.numberOfBurstAttacks;
        }
    }

    private float minHeight
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.minHeight : m_levelConfig.minHeight;
            }
            return m_levelConfig.minHeight;
        }
    }

    private float maxHeight
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.maxHeight : m_levelConfig.maxHeight;
            }
            return m_levelConfig.maxHeight;
        }
    }

    public bool doesKnockback
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.doesKnockback : m_levelConfig.doesKnockback;
            }
            return m_levelConfig.doesKnockback;
        }
    }

    public float damageDelay
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.damageDelay : m_levelConfig.damageDelay;
            }
            return m_levelConfig.damageDelay;
        }
    }

    /// <summary>
    /// Unlike most getters, this one calls ShouldUseDualAttack without first testing
    /// m_hasDualAttack. It returns attack2 for an active dual attack, or for cast-on-attack
    /// variants when the main config has them.
    /// </summary>
    public TagEnum attackDisplayState1
    {
        get
        {
            if (ShouldUseDualAttack() || (useCastOnAttackVariants && m_levelConfig.hasCastOnAttackVariants))
            {
                return TagEnum.attack2;
            }
            return TagEnum.attack;
        }
    }

    /// <summary>
    /// Same condition as attackDisplayState1, so the animation state and the audio clip always
    /// change together.
    /// </summary>
    public AudioClipAction attackAudio
    {
        get
        {
            if (ShouldUseDualAttack() || (useCastOnAttackVariants && m_levelConfig.hasCastOnAttackVariants))
            {
                return AudioClipAction.Attack2;
            }
            return AudioClipAction.Attack;
        }
    }

    /// <summary>
    /// In both non-default cases this reads the dual config, including the cast-on-attack-variant
    /// case.
    /// </summary>
    public TagEnum damageBonusTarget
    {
        get
        {
            if (ShouldUseDualAttack() || (useCastOnAttackVariants && m_levelConfig.hasCastOnAttackVariants))
            {
                return m_levelConfigDualAttack.damageBonusTarget;
            }
            return m_levelConfig.damageBonusTarget;
        }
    }


    /// <summary>
    /// Order of precedence: active dual attack first, then the cast-on-attack particle when
    /// variants are in use, then the default. This branch does not check hasCastOnAttackVariants.
    /// </summary>
    public TagEnum forwardAttackParticle
    {
        get
        {
            if (ShouldUseDualAttack())
            {
                return m_levelConfigDualAttack.forwardAttackParticle;
            }
            if (useCastOnAttackVariants)
            {
                return m_levelConfig.castOnAttackForwardAttackParticle;
            }
            return m_levelConfig.forwardAttackParticle;
        }
    }

    public float forwardAttackParticleOffset
    {
        get
        {
            if (ShouldUseDualAttack())
            {
                return m_levelConfigDualAttack.forwardAttackParticleOffset;
            }
            if (useCastOnAttackVariants)
            {
                return m_levelConfig.castOnAttackForwardAttackParticleHeightOffset;
            }
            return m_levelConfig.forwardAttackParticleOffset;
        }
    }

    public float projectileAnimationHeightOffset
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.projectileAnimationHeightOffset : m_levelConfig.projectileAnimationHeightOffset;
            }
            return m_levelConfig.projectileAnimationHeightOffset;
        }
    }

    /// <summary>
    /// Same precedence as forwardAttackParticle, applied to the projectile animation.
    /// </summary>
    public TagEnum projectileAnimation
    {
        get
        {
            if (ShouldUseDualAttack())
            {
                return m_levelConfigDualAttack.projectileAnimation;
            }
            if (useCastOnAttackVariants)
            {
                return m_levelConfig.castOnAttackProjectileAnimation;
            }
            return m_levelConfig.projectileAnimation;
        }
    }

    public TagEnum projectileHitAnimation
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.projectileHitAnimation : m_levelConfig.projectileHitAnimation;
            }
            return m_levelConfig.projectileHitAnimation;
        }
    }

    public TagEnum preferredTarget
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.preferredTarget : m_levelConfig.preferredTarget;
            }
            return m_levelConfig.preferredTarget;
        }
    }

    public TagEnum superPreferredTarget
    {
        get
        {
            if (m_hasDualAttack)
            {
                return ShouldUseDualAttack() ? m_levelConfigDualAttack.superPreferredTarget : m_levelConfig.superPreferredTarget;
            }
            return m_levelConfig.superPreferredTarget;
        }
    }

    /// <summary>
    /// Returns NULL when no dual config has been loaded. dualTargetOnly below reads the dual config
    /// without that check.
    /// </summary>
    public TagEnum dualAttackType
    {
        get
        {
            if (m_levelConfigDualAttack == null)
            {
                return TagEnum.NULL;
            }
            return m_levelConfigDualAttack.dualAttackType;
        }
    }

    public TagEnum dualTargetOnly
    {
        get
        {
            return m_levelConfigDualAttack.dualTargetOnly;
        }
    }

    public int level
    {
        get
        {
            return m_level;
        }
        set
        {
            m_level = value;
        }
    }

    public bool DoesSneakThroughGates()
    {
        return this.m_sneaksThroughGates;
    }

    /// <summary>
    /// Chooses the ranged radius only when a target is given and carries the config's
    /// rangedAttackTarget tag. A null target gets the melee radius.
    /// </summary>
    public float GetCommandoAttackRadius(EntityController target = null)
    {
        if (target != null && target.HasTag(rangedAttackTarget))
        {
            return rangedAttackRadius;
        }
        return meleeAttackRadius;
    }

    /// <summary>
    /// Light siege units add the mortar range tech stat. For example, attack radius 6 with a stat
    /// of 2 gives 8. Units that ignore library techs get the plain radius.
    /// </summary>
    public float GetAttackRadius()
    {
        if (ec.IgnoresLibraryTechs())
        {
            return attackRadius;
        }
        if (ec.HasTag(TagEnum.lightsiege))
        {
            int bonus = ec.pm.GetTotalStat(TagEnum.TECH_HIGH_EXPLOSIVES_MORTAR_RANGE_BONUS);
            return attackRadius + bonus;
        }
        return attackRadius;
    }

    public float GetSpreadRadius()
    {
        return spreadRadius;
    }

    /// <summary>
    /// Reads the splash radius from TroopConfig by upgradeLevel instead of the cached config. Heavy
    /// tanks that use library techs then add the splash radius tech stat.
    /// </summary>
    public float GetSplashDamageRadius()
    {
        float radius = TroopConfig.GetSplashRadius(ec.entityId, ec.GetNation(), upgradeLevel);

        if (ec.IgnoresLibraryTechs())
        {
            return radius;
        }

        if (ec.HasTag(TagEnum.heavytank))
        {
            radius += ec.pm.GetTotalStat(TagEnum.TECH_HEAVY_TANK_SPLASH_DAMAGE_RADIUS_BONUS);
        }
        return radius;
    }

    /// <summary>
    /// Both public damage-modifier methods start from a TroopConfig value and run it through the
    /// same tech adjustments in HelpGetDamageBonusModifierWithBonuses.
    /// </summary>
    public float GetDamageBonusModifierWithBonuses()
    {
        float baseModifier = TroopConfig.GetDamageBonusModifier(ec.entityId, ec.GetNation(), upgradeLevel);

        baseModifier = HelpGetDamageBonusModifierWithBonuses(baseModifier);

        return baseModifier;
    }

    public float GetPreferredDamageBonusModifierOnDefense()
    {
        float baseModifier = TroopConfig.GetPreferredDamageBonusModifierOnDefense(ec.entityId, ec.GetNation(), upgradeLevel);

        baseModifier = HelpGetDamageBonusModifierWithBonuses(baseModifier);

        return baseModifier;
    }

    /// <summary>
    /// Adds the flat tech stats that match the unit's tags first. Soldiers then get a percentage
    /// multiplier, so order matters: a base of 1.5 with a defender-infantry bonus of 20 becomes 1.5
    /// × 1.2 = 1.8.
    /// </summary>
    private float HelpGetDamageBonusModifierWithBonuses(float baseModifier)
    {
        if (ec.IgnoresLibraryTechs())
        {
            return baseModifier;
        }
        if (ec.HasTag(TagEnum.machinegun))
        {
            baseModifier += ec.pm.GetTotalStat(TagEnum.TECH_MACHINE_GUN_MULTIPLIER_BONUS);
        }

        if (ec.HasTag(TagEnum.attack_heli))
        {
            baseModifier += ec.pm.GetTotalStat(TagEnum.TECH_ATTACK_HELI_MULTIPLIER_BONUS);
        }

        if (ec.IsGeneral())
        {
            baseModifier += ec.pm.GetTotalStat(TagEnum.TECH_GENERAL_BONUS_DAMAGE_AGAINST_GENERALS);
        }

        if (ec.entityId == TagEnum.soldier)
        {
            int defenderInfantryBonus = ec.pm.GetTotalStat(TagEnum.TECH_SOLDIER_BONUS_DAMAGE_AGAINST_DEFENDER_INFANTRY);
            baseModifier *= (100 + defenderInfantryBonus) / 100.0f;
        }
        return baseModifier;
    }

    public float GetAttackSpeed()
    {
        return attackSpeed;
    }

    /// <summary>
    /// Each matching tag replaces slowdown instead of adding to it, so the last matching branch
    /// wins. In a battle where coalitions apply, the coalition stat replaces any siege tech value.
    /// The result scales attackSpeed down by that percentage.
    /// </summary>
    public float GetAttackSpeedWithBonuses()
    {
        float slowdown = 0f;
        if (!ec.IgnoresLibraryTechs())
        {
            if (ec.HasTag(TagEnum.heavytank))
            {
                slowdown = ec.pm.GetTotalStat(TagEnum.TECH_HEAVYTANK_ATTACK_SPEED_BONUS);
            }

            if (ec.HasTag(TagEnum.rangedsiege))
            {
                slowdown = ec.pm.GetTotalStat(TagEnum.TECH_RANGEDSIEGE_ATTACK_SPEED_BONUS);
            }

            if (ec.HasTag(TagEnum.mrl))
            {
                slowdown = ec.pm.GetTotalStat(TagEnum.TECH_MRL_ATTACK_SPEED_BONUS);
            }

            if (!Main.GetInstance().IsAtPeacefulHome() &&
                Main.GetInstance().ShouldApplyCoalitions())
            {
                if (ec.HasTag(TagEnum.rangedsiege) ||
                    ec.HasTag(TagEnum.lightsiege))
                {
                    slowdown = ec.pm.GetTotalStat(TagEnum.boost_coalition_siege_attack_speed);
                }
            }
        }

        // Capping at 100 keeps the factor (100 − slowdown)/100 at zero or above. For example,
        // speed 2.0 with a slowdown of 25 returns 1.5.
        slowdown = Mathf.Min(slowdown, 100);

        float attackSpeedWithTechs = attackSpeed * ((100f - slowdown) / 100f);

        return attackSpeedWithTechs;
    }

    /// <summary>
    /// Starts from TroopConfig at upgradeLevel. Units tagged apc add the APC unit-count tech unless
    /// they ignore library techs.
    /// </summary>
    public int GetNumUnitsDeployedPerUse()
    {
        int numUnitsDeployed = TroopConfig.GetNumUnitsDeployedPerUse(ec.entityId, upgradeLevel);
        if (ec.IgnoresLibraryTechs())
        {
            return numUnitsDeployed;
        }

        if (ec.HasTag(TagEnum.apc))
        {
            numUnitsDeployed += ec.pm.GetTotalStat(TagEnum.TECH_APC_UNIT_COUNT_BONUS);
        }

        return numUnitsDeployed;
    }

    /// <summary>
    /// Mirrors GetCommandoAttackRadius: ranged speed only against a target with the
    /// rangedAttackTarget tag.
    /// </summary>
    public float GetCommandoAttackSpeed(EntityController target = null)
    {
        if (target != null && target.HasTag(rangedAttackTarget))
        {
            return rangedAttackSpeed;
        }
        return meleeAttackSpeed;
    }

    public float GetMinHeight()
    {
        return minHeight;
    }

    public float GetMaxHeight()
    {
        return maxHeight;
    }

    /// <summary>
    /// Both aura-target properties do a fresh TroopConfig lookup on every read, using entity id and
    /// ec.GetLevel() without the nation, rather than the cached config.
    /// </summary>
    public TagEnum troopAuraTargetsOnOffense
    {
        get
        {
            return TroopConfig.GetLevelConfig(ec.entityId, ec.GetLevel()).troopAuraTargetsOnOffense;
        }
    }

    public TagEnum troopAuraTargetsOnDefense
    {
        get
        {
            return TroopConfig.GetLevelConfig(ec.entityId, ec.GetLevel()).troopAuraTargetsOnDefense;
        }
    }

    public void SetMaxHealth(int amount)
    {
        maxHealth = amount;
    }

    /// <summary>
    /// Scales the base max health by the summed percentage bonus, but never below MAX_DEBUFF_AMOUNT
    /// percent of the base, then adds the flat bonus and truncates. For example, base 200 with a
    /// 15% bonus and flat 10 gives 230 + 10 = 240.
    /// </summary>
    public int GetMaxHealth()
    {
        using (new ScopeProfiler("TroopHelper.GetMaxHealth"))
        {
            float finalMaxHealth =
                Math.Max(maxHealth * (GetHealthBonus() + 100.0f) / 100.0f,
                        maxHealth * (GlobalVars.MAX_DEBUFF_AMOUNT / 100.0f))
                + GetFlatHealthBonus();

            return (int) finalMaxHealth;
        }
    }


    public bool HasMaster()
    {
        return m_master != null;
    }

    public void SetMaster(EntityController master)
    {
        m_master = master;
    }

    public EntityController GetTroopMaster()
    {
        return m_master;
    }

    public void SetIsMinionInReplayFlag(bool b)
    {
        m_isMinionInReplay = b;
    }

    public bool IsMinionInReplay()
    {
        return m_isMinionInReplay;
    }

    /// <summary>
    /// Works from the troop type passed in, not the unit's own tags. Light siege sums two stats,
    /// and any type not listed returns 0.
    /// </summary>
    public int GetUniversityHealthBonus(TagEnum troopType)
    {
        if (ec.IgnoresLibraryTechs())
        {
            return 0;
        }
        if (troopType == TagEnum.defender_cavalry)
        {
            return ec.pm.GetTotalStat(TagEnum.TECH_DEFENDER_CAVALRY_HITPOINT_BONUS);
        }
        else if (troopType == TagEnum.lightsiege)
        {
            int bonus = ec.pm.GetTotalStat(TagEnum.TECH_LIGHTSIEGE_HITPOINT_BONUS);
            bonus += ec.pm.GetTotalStat(TagEnum.TECH_HIGH_EXPLOSIVES_MORTAR_HITPOINTS_BONUS);

            return bonus;
        }
        else if (troopType == TagEnum.heavytank)
        {
            return ec.pm.GetTotalStat(TagEnum.TECH_HEAVYTANK_HITPOINT_BONUS);
        }

        return 0;
    }

    /// <summary>
    /// Adds up percentage bonuses from every tag the unit carries, so a unit with several matching
    /// tags stacks them. Units that ignore library techs get 0 before any stat is read.
    /// </summary>
    public float GetHealthBonus()
    {
        float health = 0;

        if (ec.IgnoresLibraryTechs())
        {
            return health;
        }
        if (ec.GetTagComponent().HasTag(TagEnum.soldier))
        {
            health += ec.pm.GetTotalStat(TagEnum.TECH_SOLDIER_HITPOINT_BONUS);
        }
        if (ec.GetTagComponent().HasTag(TagEnum.archer))
        {
            health += ec.pm.GetTotalStat(TagEnum.TECH_ARCHER_HITPOINT_BONUS);
        }
        if (ec.GetTagComponent().HasTag(TagEnum.cavalry))
        {
            health += ec.pm.GetTotalStat(TagEnum.TECH_CAVALRY_HITPOINT_BONUS);
        }
        if (ec.GetTagComponent().HasTag(TagEnum.rangedcav))
        {
            health += ec.pm.GetTotalStat(TagEnum.TECH_RANGEDCAV_HITPOINT_BONUS);
        }
        if (ec.GetTagComponent().HasTag(TagEnum.batteringram))
        {
            health += ec.pm.GetTotalStat(TagEnum.TECH_WALLBREAKER_HITPOINT_BONUS);
        }
        if (ec.GetTagComponent().HasTag(TagEnum.rangedsiege))
        {
            health += ec.pm.GetTotalStat(TagEnum.TECH_RANGEDSIEGE_HITPOINT_BONUS);
        }
        if (ec.GetTagComponent().HasTag(TagEnum.lightsiege))
        {
            health += ec.pm.GetTotalStat(TagEnum.TECH_LIGHTSIEGE_HITPOINT_BONUS);
            health += ec.pm.GetTotalStat(TagEnum.TECH_HIGH_EXPLOSIVES_MORTAR_HITPOINTS_BONUS);
        }
        if (ec.GetTagComponent().HasTag(TagEnum.fighter))
        {
            health += ec.pm.GetTotalStat(TagEnum.TECH_FIGHTER_HITPOINT_BONUS);
        }
        // This air-unit bonus and the later TECH_TROOP_HITPOINT_BONUS exclude each other: a unit
        // gets exactly one of the two.
        if (ec.IsAirUnit())
        {
            health += ec.pm.GetTotalStat(TagEnum.TECH_AIR_UNIT_HITPOINT_BONUS);
        }
        if (ec.GetTagComponent().HasTag(TagEnum.bomber))
        {
            health += ec.pm.GetTotalStat(TagEnum.TECH_BOMBER_HITPOINT_BONUS);
        }
        if (ec.GetTagComponent().HasTag(TagEnum.transport))
        {
            health += ec.pm.GetTotalStat(TagEnum.TECH_TRANSPORT_HITPOINT_BONUS);
        }
        if (ec.GetTagComponent().HasTag(TagEnum.paratrooper))
        {
            health += ec.pm.GetTotalStat(TagEnum.TECH_PARATROOPER_HITPOINT_BONUS);
        }
        if (ec.GetTagComponent().HasTag(TagEnum.general))
        {
            health += ec.pm.GetTotalStat(TagEnum.TECH_GENERAL_HITPOINT_BONUS);
        }
        if (ec.GetTagComponent().HasTag(TagEnum.supplywagon))
        {
            health += ec.pm.GetTotalStat(TagEnum.TECH_SUPPLY_VEHICLE_HITPOINT_BONUS);
        }
        if (ec.GetTagComponent().HasTag(TagEnum.bazooka))
        {
            health += ec.pm.GetTotalStat(TagEnum.TECH_BAZOOKA_HITPOINT_BONUS);
        }
        if (ec.GetTagComponent().HasTag(TagEnum.defender_heavytank))
        {
            health += ec.pm.GetTotalStat(TagEnum.TECH_BUNKER_DEFENDER_HITPOINT_BONUS);
        }
        if (ec.GetTagComponent().HasTag(TagEnum.coalition_troop))
        {
            health += ec.pm.GetTotalStat(TagEnum.TECH_COALITION_HITPOINT_BONUS);
        }
        if (ec.GetTagComponent().HasTag(TagEnum.mercenary))
        {
            health += ec.pm.GetTotalStat(TagEnum.TECH_MERCENARY_HITPOINT_BONUS);
            // Coalition boosts apply only away from the peaceful home and when
            // ShouldApplyCoalitions is true. Each is scaled by the multiplier
            // Util.GetJanissaryBoostsMultiplier returns for this entity and boost.
            if (!Main.GetInstance().IsAtPeacefulHome() &&
                Main.GetInstance().ShouldApplyCoalitions())
            {
                float multiplier = Util.GetJanissaryBoostsMultiplier(ec.entityId, TagEnum.boost_coalition_mercenary_health);

                health += ec.pm.GetTotalStat(TagEnum.boost_coalition_mercenary_health) * multiplier;
            }
        }
        // Generals carrying the defender tag are left out of the generic defender bonus.
        if (ec.GetTagComponent().HasTag(TagEnum.defender) && !ec.HasTag(TagEnum.general))
        {
            health += ec.pm.GetTotalStat(TagEnum.DEFENDER_HEALTH_BONUS);
            if (!Main.GetInstance().IsAtPeacefulHome() &&
                Main.GetInstance().ShouldApplyCoalitions())
            {
                float multiplier = Util.GetJanissaryBoostsMultiplier(ec.entityId, TagEnum.boost_coalition_defender_health);

                health += ec.pm.GetTotalStat(TagEnum.boost_coalition_defender_health) * multiplier;
            }
        }
        if (ec.GetTagComponent().HasTag(TagEnum.defender_infantry))
        {
            health += ec.pm.GetTotalStat(TagEnum.TECH_DEFENDER_INFANTRY_HITPOINT_BONUS);
        }
        if (ec.GetTagComponent().HasTag(TagEnum.defender_cavalry))
        {
            health += ec.pm.GetTotalStat(TagEnum.TECH_DEFENDER_CAVALRY_HITPOINT_BONUS);
        }
        if (ec.GetTagComponent().HasTag(TagEnum.machinegun))
        {
            health += ec.pm.GetTotalStat(TagEnum.TECH_MACHINEGUN_HITPOINT_BONUS);
        }
        if (ec.GetTagComponent().HasTag(TagEnum.commando))
        {
            health += ec.pm.GetTotalStat(TagEnum.TECH_COMMANDO_HITPOINT_BONUS);
        }
        if (ec.GetTagComponent().HasTag(TagEnum.heavytank))
        {
            health += ec.pm.GetTotalStat(TagEnum.TECH_HEAVYTANK_HITPOINT_BONUS);
        }
        if (ec.GetTagComponent().HasTag(TagEnum.oil_barracks_troop))
        {
            health += ec.pm.GetTotalStat(TagEnum.FACTORY_TROOP_HEALTH_BONUS);
            if (!Main.GetInstance().IsAtPeacefulHome() &&
                Main.GetInstance().ShouldApplyCoalitions())
            {
                health += ec.pm.GetTotalStat(TagEnum.boost_coalition_factory_troop_health);
            }
        }
        if (ec.HasTag(TagEnum.air_barracks_troop))
        {
            health += ec.pm.GetTotalStat(TagEnum.AIRSTRIP_TROOP_HEALTH_BONUS);
            health += ec.pm.GetTotalStat(TagEnum.boost_air_unit_hitpoints);

            if (!Main.GetInstance().IsAtPeacefulHome() &&
                Main.GetInstance().ShouldApplyCoalitions())
            {
                health += ec.pm.GetTotalStat(TagEnum.boost_coalition_airplane_health);
            }
        }
        if (ec.HasTag(TagEnum.decoy_tank) || ec.HasTag(TagEnum.decoy_soldier))
        {
            health += ec.pm.GetTotalStat(TagEnum.TECH_DECOY_HITPOINT_BONUS);
        }

        if (ec.IsAirUnit() == false)
        {
            health += ec.pm.GetTotalStat(TagEnum.TECH_TROOP_HITPOINT_BONUS);
        }

        // Barracks troops get the attack-hitpoints boost, the barracks tech and, in coalition
        // battles, the barracks coalition boost. Decoys get none of these.
        if (ec.HasTag(TagEnum.barracks_troop))
        {
            if (ec.IsDecoy() == false)
            {
                float multiplier = Util.GetJanissaryBoostsMultiplier(ec.entityId, TagEnum.boost_attack_hitpoints);

                health += (ec.pm.GetTotalStat(TagEnum.boost_attack_hitpoints) * multiplier);

                health += (ec.pm.GetTotalStat(TagEnum.TECH_BARRACKS_TROOP_HITPOINT_BONUS));

                if (!Main.GetInstance().IsAtPeacefulHome() &&
                    Main.GetInstance().ShouldApplyCoalitions())
                {
                    multiplier = Util.GetJanissaryBoostsMultiplier(ec.entityId, TagEnum.boost_coalition_barracks_troop_health);

                    health += ec.pm.GetTotalStat(TagEnum.boost_coalition_barracks_troop_health) * multiplier;
                }
            }
        }

        if (ec.HasTag(TagEnum.attack_heli))
        {
            health += ec.pm.GetTotalStat(TagEnum.TECH_ATTACK_HELI_HEALTH_BONUS);
        }

        if (ec.HasTag(TagEnum.support_heli))
        {
            health += ec.pm.GetTotalStat(TagEnum.TECH_TACTICAL_HELICOPTER_HITPOINTS_BONUS);
        }

        if (ec.HasTag(TagEnum.apc))
        {
            health += ec.pm.GetTotalStat(TagEnum.TECH_APC_HEALTH_BONUS);
        }

        if (ec.HasTag(TagEnum.mrl))
        {
            health += ec.pm.GetTotalStat(TagEnum.TECH_MRL_HITPOINT_BONUS);
        }

        // World-war alliance perks apply only during a world-war battle, and only to defenders,
        // troops or coalition troops by tag.
        if (!Main.GetInstance().IsAtPeacefulHome() &&
            Main.GetInstance().battleMgr.IsWorldWar())
        {
            if (ec.HasTag(TagEnum.defender))
            {
                health += ec.pm.GetTotalStat(TagEnum.alliance_perk_war_defender_hp_and_damage);
                health += ec.pm.GetTotalStat(TagEnum.alliance_perk_war_defender_hp);
            }
            if (ec.HasTag(TagEnum.troop))
            {
                health += ec.pm.GetTotalStat(TagEnum.alliance_perk_war_troop_hp_and_damage);
                health += ec.pm.GetTotalStat(TagEnum.alliance_perk_war_troop_hp);
            }
            if (ec.HasTag(TagEnum.coalition_troop))
            {
                health += ec.pm.GetTotalStat(TagEnum.alliance_perk_war_coalition_troop_hp_and_damage);
            }
        }

        // Artifact bonuses always apply. In battle the defender model's artifact reduction is then
        // subtracted.
        health += Util.GetArtifactHealthBonus(ec.pm, ec.entityId, null);

        if (!Main.GetInstance().IsAtPeacefulHome())
        {
            health -= Util.GetArtifactHealthReduction(Main.GetInstance().battleMgr.GetDefenderModel(), ec.entityId, null);
        }

        // Cap at MAXIUM DEBUFF
        health = Mathf.Max(health, -(int) (100 - GlobalVars.MAX_DEBUFF_AMOUNT));

        // The clamp keeps the bonus at least −(100 − MAX_DEBUFF_AMOUNT). That keeps the multiplier
        // (bonus + 100)/100 at or above MAX_DEBUFF_AMOUNT/100, the same floor GetMaxHealth
        // applies.
        return health;
    }

    /// <summary>
    /// Uses the player model's nation and the entity's current level. Reset calls this last, after
    /// pm-dependent state is in place.
    /// </summary>
    public void InitFlatHealthBonus()
    {
        this.m_flatBonusHP = TroopConfig.GetFlatHPBonus(ec.pm, ec.entityId, ec.pm.GetNation(), ec.GetLevel());
    }

    public int GetFlatHealthBonus()
    {
        return m_flatBonusHP;
    }

    /// <summary>
    /// Like GetUniversityHealthBonus, this keys on the troop type passed in. Types not listed, and
    /// units that ignore library techs, return 0.
    /// </summary>
    public int GetUniversityDamageBonus(TagEnum troopType)
    {
        if (ec.IgnoresLibraryTechs())
        {
            return 0;
        }
        if (troopType == TagEnum.defender_cavalry)
        {
            return ec.pm.GetTotalStat(TagEnum.TECH_DEFENDER_CAVALRY_ATTACK_BONUS);
        }
        else if (troopType == TagEnum.lightsiege)
        {
            return ec.pm.GetTotalStat(TagEnum.TECH_LIGHTSIEGE_ATTACK_BONUS);            
        }
        else if (troopType == TagEnum.heavytank)
        {
            return ec.pm.GetTotalStat(TagEnum.TECH_HEAVYTANK_ATTACK_BONUS);
        }
        else if (troopType == TagEnum.rangedsiege)
        {
            return ec.pm.GetTotalStat(TagEnum.TECH_RANGEDSIEGE_ATTACK_BONUS);
        }

        return 0;
    }

    /// <summary>
    /// Adds the flat bonus before applying the percentage. For example, damage 50, flat 10 and
    /// bonus 20 gives (50 + 10) × 1.2 = 72.
    /// </summary>
    public float GetDamageWithBonuses()
    {
        float d = this.damage;

        float dmg_bonus = this.m_attackHelper.GetDamageBonus();

        d += this.m_attackHelper.GetFlatDamageBonus();

        d *= ((dmg_bonus + 100.0f) / 100.0f);

        return d;
    }

    public TagEnum GetDeployedUnitName()
    {
        return deployedUnitName;
    }

    /// <summary>
    /// Both pathing queries go to the current helper, so the result depends on whether the troop is
    /// in home or attack mode.
    /// </summary>
    public int GetFloodSearchGridCost(GridCostParameters gridParams)
    {
        return m_currentStateMachineHelper.GetFloodSearchGridCost(gridParams);
    }

    public UnitNodeCostData GetUnitNodeCostData()
    {
        return m_currentStateMachineHelper.GetUnitNodeCostData();
    }

    public TagEnum GetSummoningEntity()
    {
        return m_summoningEntity;
    }

    public void SetSummoningEntity(TagEnum entity)
    {
        m_summoningEntity = entity;
    }

    public bool HasSummoningEntity()
    {
        return m_summoningEntity != TagEnum.NULL;
    }

    public bool CanBeSelected()
    {
        return (true);
    }

    /// <summary>
    /// Attaches the battle pick only once. Later calls reuse the existing controller.
    /// </summary>
    public void Select()
    {
        if (null == m_readyToFirePick)
        {
            m_readyToFirePick = Util.AttachGuitarpickToGameObject(ec, GuitarPick.Icon.Battle);
        }
    }

    public float GetApproximateDamageDoneToTarget_FAST(EntityController target)
    {
        float dmg = m_attackHelper.GetApproximateDamageDoneToTarget_FAST(target);
        return dmg;
    }

    public float GetDamageDoneToTarget(EntityController target)
    {
        float dmg = m_attackHelper.GetDamageDoneToTarget(target);
        return dmg;
    }

    public float GetTotalDamageDealt()
    {
        return m_attackHelper.totalDamageDealt;
    }

    /// <summary>
    /// Disables the pick object that Select created. It does not destroy it or clear the field.
    /// </summary>
    public void Unselect()
    {
        Util.DisableGameObject(m_readyToFirePick.gameObject);
    }

    /// <summary>
    /// Returns the troop to a fresh pooled state. It loads configs if missing, zeroes every buff
    /// and timer, resets the helpers, returns to home mode and recomputes the flat health bonus.
    /// Health ends at 0, so IsDead is true until OnAddedToSimulation sets real health.
    /// </summary>
    public void Reset()
    {
        // Configs load only when null, so a Reset keeps any config from an earlier spawn.
        // OnAddedToSimulation reloads both unconditionally.
        if (m_levelConfig == null)
        {
            m_levelConfig = TroopConfig.GetLevelConfig(ec.entityId, ec.GetNation(), ec.GetLevel());
        }

        if (m_levelConfigDualAttack == null)
        {
            m_levelConfigDualAttack = TroopConfig.GetDualAttack(ec.entityId, ec.GetNation(), ec.GetLevel());
        }

        m_durationInvulnerable = 0;
        m_startInvulnerableTime = 0;

        m_durationProtection = 0;
        m_startProtectionTime = 0;
        m_protectionValue = 0;

        health = 0;

        m_damageBonusBerkerk = 0;
        m_attackSpeedBonusBerkerk = 0;
        m_durationBerserk = 0;
        m_startBerserkTime = 0;

        m_quickMarchSpeedBonus = 0;
        m_quickMarchDuration = 0;
        m_quickMarchStartTime = 0;

        m_convertReduction = 0;

        m_isBeingKnockedBack = false;

        m_attackTime = 0;

        level = 1;

        // Stays true after Reset, so UpdateHealth and FixedUpdate keep running even before
        // OnAddedToSimulation.
        m_inSimulation = true;
        m_pauseUpdates = false;
        m_canSurvive = false;
        m_usedBatteringRamSkill = false;

        m_isConverted = false;

        m_invulnerable = false;
        m_protection = false;
        m_berserk = false;
        m_undetectable = false;
        m_alerted = false;
        m_quickMarch = false;
        m_suppression = false;
        m_hasAuraDamageBuff = false;
        m_enraged = false;
        m_hasEnraged = false;
        useMeleeMode = false;
        m_retargetAttackers = false;

        // TrimExcess releases spare capacity left from a large retarget batch.
        m_attackers.Clear();
        m_attackers.TrimExcess();

        m_attackStateMachineHelper.Reset();
        m_homeStateMachineHelper.Reset();

        m_attackHelper.Reset();

        if (m_troopAuraHelper != null)
        {
            m_troopAuraHelper.Reset();
        }

        // Reset always returns to home mode, whatever SetAttackMode chose earlier.
        m_currentStateMachineHelper = m_homeStateMachineHelper;

        m_generalHealthUpdateThreshold = 100;

        // The starting-damage field is first created here, before OnAddedToSimulation reads it.
        m_startingDamagePercent = 0;

        m_master = null;
        m_isMinionInReplay = false;
        m_summoningEntity = TagEnum.NULL;

        // Called last because it needs the entity's pm, nation and level.
        InitFlatHealthBonus();
    }

    public void SetCanSurvive(bool canSurvive)
    {
        m_canSurvive = canSurvive;
    }

    public bool CanSurvive()
    {
        return m_canSurvive;
    }

    public bool CanBeTaunted()
    {
        return (true);
    }

    public void Taunt(EntityController taunter)
    {
        m_attackHelper.Taunt(taunter);
    }

    public void SetStartingDamagePercent(float percent)
    {
        m_startingDamagePercent = percent;
    }

    public int GetHealth()
    {
        return (int)health;
    }

    /// <summary>
    /// Ignored outside the simulation and while invulnerable. Protection shrinks only damage, heals
    /// are capped at GetMaxHealth, and quest stats are recorded only in real multiplayer attacks.
    /// Generals may also trigger a battle save.
    /// </summary>
    public void UpdateHealth(float delta)
    {
        if (!m_inSimulation)
        {
            return;
        }

        if (m_invulnerable)
        {
            return;
        }

        float adjustedDelta = delta;
        // For example, a delta of −100 with protection 0.3 becomes −70. Positive deltas pass
        // through unchanged.
        if (m_protection && delta < 0f)
        {
            adjustedDelta *= 1f - m_protectionValue;
        }

        // The healing stat counts only the part that fits under max health. For example, health
        // 90, max 100 and a heal of 25 records 10.
        if (adjustedDelta > 0.0)
        {
            float potentialHealAmount = adjustedDelta;
            if ((potentialHealAmount + health) > GetMaxHealth()) 
            {
                potentialHealAmount = GetMaxHealth() - health;
            }
            if (Main.GetInstance().IsInRealMultiplayerPlayerAttack() && (potentialHealAmount > 0.0f))
            {
                QuestMgr.AddLifetimeStat(TagEnum.event_heal_troops, (int)potentialHealAmount);
            }
        }

        // The damage stat is measured from the incoming delta before protection, capped at current
        // health.
        if (adjustedDelta < 0.0 && ec.HasTag(TagEnum.defender))
        {
            float potentialDealtDamageAmount = Mathf.Abs(delta);
            if (potentialDealtDamageAmount > health)
            {
                potentialDealtDamageAmount = health;
            }
            if (Main.GetInstance().IsInRealMultiplayerPlayerAttack() && (potentialDealtDamageAmount > 0.0f))
            {
                QuestMgr.AddLifetimeStat(TagEnum.event_damage_defenders_and_buildings, (int)potentialDealtDamageAmount);
            }
        }


        // Overheal is clamped to GetMaxHealth. Other changes are added and then truncated by the
        // health setter, so health may go negative here.
        if (health + adjustedDelta > GetMaxHealth())
        {
            health = GetMaxHealth();
        }
        else
        {
            health += adjustedDelta;
        }

        // In battles that save, each drop below the threshold, or death, lowers the threshold by
        // one step and saves once. A single large hit therefore moves the threshold only one step.
        if (ec.IsGeneral())
        {
            int currentPercent = (int) ((ec.GetHealth() / ec.GetMaxHealth()) * 100);
            if (Main.GetInstance().ShouldSaveInBattle())
            {
                if ((currentPercent < m_generalHealthUpdateThreshold) || IsDead() == true)
                {
                    m_generalHealthUpdateThreshold = m_generalHealthUpdateThreshold - m_generalHealthUpdateDelta;
                    ec.pm.cm.battleConsumptionHistory.UpdateGeneralHealthPercents(ec.entityId, currentPercent);
                    Main.GetInstance().SavePlayerModel();
                }
            }
        }
    }

    /// <summary>
    /// The start time and duration are recorded only when turning on. Passing false clears the flag
    /// without hiding the effect.
    /// </summary>
    public void SetInvulnerable(bool onoff, double duration)
    {
        if (onoff == true)
        {
            m_durationInvulnerable = duration;
            m_startInvulnerableTime = m_attackTime;
            Util.ShowBuffEffect(ec, TagEnum.invulnerable);
        }

        m_invulnerable = onoff;
    }

    public void StopInvulnerable()
    {
        m_invulnerable = false;
        Util.HideBuffEffect(ec, TagEnum.invulnerable);
    }

    /// <summary>
    /// A new call overwrites any running protection and restarts its timer from the current attack
    /// clock.
    /// </summary>
    public void StartProtection(double duration, float protection)
    {
        m_durationProtection = duration;
        m_protectionValue = protection;
        m_startProtectionTime = m_attackTime;
        Util.ShowBuffEffect(ec, TagEnum.protection);

        m_protection = true;
    }

    public void StopProtection()
    {
        m_protection = false;
        Util.HideBuffEffect(ec, TagEnum.protection);
    }

    public bool IsBerserk()
    {
        return m_berserk;
    }

    public float BerserkDamageBonus()
    {
        return m_damageBonusBerkerk;
    }

    public float BerserkAttackSpeedBonus()
    {
        return m_attackSpeedBonusBerkerk;
    }

    /// <summary>
    /// The bonuses are stored on every call, including when turning berserk off.
    /// </summary>
    public void SetBerserk(bool onoff, double duration, float damageBonus, float attackSpeedBonus)
    {
        if (onoff == true)
        {
            m_durationBerserk = duration;
            m_startBerserkTime = m_attackTime;
            Util.ShowBuffEffect(ec, TagEnum.empower);
        }

        m_berserk = onoff;
        m_damageBonusBerkerk = damageBonus;
        m_attackSpeedBonusBerkerk = attackSpeedBonus;
    }

    public void StopBerserk()
    {
        m_berserk = false;
        Util.HideBuffEffect(ec, TagEnum.empower);
    }

    public bool IsUndetectable()
    {
        return m_undetectable;
    }

    /// <summary>
    /// Not timed: this stays until turned off, or until CheckAndStopAllBuffs clears it.
    /// </summary>
    public void SetUndetectable(bool onoff)
    {
        if (onoff == true)
        {
            m_undetectable = true;
            Util.ShowBuffEffect(ec, TagEnum.F117);
        }
        else
        {
            m_undetectable = false;
            Util.HideBuffEffect(ec, TagEnum.F117);
        }
    }

    private void StopUndetectable()
    {
        m_undetectable = false;
        Util.HideBuffEffect(ec, TagEnum.F117);
    }

    public bool HasAuraDamageBuff()
    {
        return m_hasAuraDamageBuff;
    }

    public float GetAuraDamageBuffAmount()
    {
        return m_amountAuraDamageBuff;
    }

    /// <summary>
    /// A new call restarts the timer and replaces the amount.
    /// </summary>
    public void SetAuraDamageBuffed(double duration, float damageBonus)
    {
        m_durationAuraDamageBuff = duration;
        m_startAuraDamageBuffTime = m_attackTime;
        Util.ShowBuffEffect(ec, TagEnum.troop_aura_type_buff_damage);

        m_hasAuraDamageBuff = true;
        m_amountAuraDamageBuff = damageBonus;
    }

    /// <summary>
    /// Ends the buff by restoring the side color instead of hiding an effect. It does nothing to
    /// the color when no battle manager exists.
    /// </summary>
    public void StopAuraDamageBuff()
    {
        m_hasAuraDamageBuff = false;
        if (Main.GetInstance().battleMgr != null)
        {
            if (Main.GetInstance().battleMgr.GetAttackerModel() == ec.pm)
            {
                ec.SetEntityColor(Util.GetAttackerColor());
            }
            else
            {
                ec.SetEntityColor(Util.GetDefenderColor());
            }
        }
    }

    /// <summary>
    /// Turns the buff on immediately. A repeat call restarts the timer with the new bonuses.
    /// </summary>
    public void SetAlerted(double duration, float attackSpeedBonus, float movementSpeedBonus)
    {
        m_alertedDuration = duration;
        m_alertedStartTime = m_attackTime;
        m_alerted = true;
        m_alertedAttackSpeedBonus = attackSpeedBonus;
        m_alertedMovementSpeedBonus = movementSpeedBonus;
        Util.ShowBuffEffect(ec, TagEnum.alerted);
    }

    public void StopAlerted()
    {
        m_alerted = false;
        Util.HideBuffEffect(ec, TagEnum.alerted);
    }

    public bool IsAlerted()
    {
        return m_alerted;
    }

    public float AlertedAttackSpeedBonus()
    {
        return m_alertedAttackSpeedBonus;
    }

    public float AlertedMovementSpeedBonus()
    {
        return m_alertedMovementSpeedBonus;
    }

    /// <summary>
    /// Only the away helper is told about the switch. The current helper is not changed.
    /// </summary>
    public void SwitchToDefense()
    {
        isOnDefense = true;
        isOnOffense = false;
        m_attackStateMachineHelper.SwitchToDefense();
    }

    /// <summary>
    /// Turns a defender into an attacking player troop. It detaches from the master, swaps tags,
    /// moves the entity to the attacker's player model, stops all buffs and recolors it.
    /// </summary>
    public void DoConvert(float convertReduction)
    {
        isOnDefense = false;
        isOnOffense = true;

        m_isConverted = true;

        ec.isobody.SyncLayouts();

        if (HasMaster())
        {
            m_master.OnMinionDeath(ec);
            m_master = null;
        }

        // The tag component leaves the global tag query before its tags change and rejoins once
        // they are done, so queries by tag see the new set.
        Main.GetInstance().tagQuery.RemoveTag(ec.GetTagComponent());

        m_convertReduction = convertReduction;

        ec.GetTagComponent().RemoveTag(TagEnum.defender);
        ec.GetTagComponent().RemoveTag(TagEnum.attackable);
        ec.GetTagComponent().AddTag(TagEnum.player_troop);
        ec.GetTagComponent().AddTag(TagEnum.can_rally);
        ec.GetTagComponent().AddTag(TagEnum.retarget_to_attacking_defender);

        m_attackStateMachineHelper.DoConvert();

        if (ec.GetTagComponent().HasTag(TagEnum.defender_infantry))
        {
            ec.GetTagComponent().RemoveTag(TagEnum.defender_infantry);
            ec.GetTagComponent().AddTag(TagEnum.rally_speed_high);
        }

        if (ec.GetTagComponent().HasTag(TagEnum.defender_cavalry))
        {
            ec.GetTagComponent().RemoveTag(TagEnum.defender_cavalry);
            ec.GetTagComponent().AddTag(TagEnum.rally_speed_low);
        }

        // Converted infantry and siege types rally fast, while cavalry types rally slow.
        if (ec.GetTagComponent().HasTag(TagEnum.soldier) ||
            ec.GetTagComponent().HasTag(TagEnum.archer) ||
            ec.GetTagComponent().HasTag(TagEnum.batteringram) ||
            ec.GetTagComponent().HasTag(TagEnum.rangedsiege) ||
            ec.GetTagComponent().HasTag(TagEnum.supplywagon))
        {
            ec.GetTagComponent().AddTag(TagEnum.rally_speed_high);
        }

        if (ec.GetTagComponent().HasTag(TagEnum.cavalry) ||
            ec.GetTagComponent().HasTag(TagEnum.rangedcav))
        {
            ec.GetTagComponent().AddTag(TagEnum.rally_speed_low);
        }

        Main.GetInstance().tagQuery.AddTag(ec.GetTagComponent());

        // During a replay the entity joins the recorded attacker model. Otherwise it joins the
        // local player model.
        if (Main.GetInstance().IsInReplay())
        {
            ec.pm = Main.GetInstance().battleMgr.GetAttackerModel();
        }
        else
        {
            ec.pm = Main.GetInstance().pm;
        }

        CheckAndStopAllBuffs();

        ec.SetEntityColor(Util.GetAttackerColor());
    }

    public float ConvertReduction()
    {
        return m_convertReduction;
    }

    /// <summary>
    /// Queues every current player troop. FixedUpdate then drains the queue one entity per step.
    /// </summary>
    public void RetargetAttackers()
    {
        foreach (EntityController ent in Main.GetInstance().tagQuery.Get(TagEnum.player_troop))
        {
            m_attackers.Add(ent);
        }

        m_retargetAttackers = true;
    }

    /// <summary>
    /// Clears an attacker's target only if it is still aimed at this entity. The flag turns off on
    /// the first call that finds the queue empty.
    /// </summary>
    private void _RetargetAttackers()
    {
        if (m_attackers.Count > 0)
        {
            EntityController attacker = m_attackers[0];

            if (attacker.GetCurrentTarget() == ec)
            {
                attacker.ClearTarget();
            }

            m_attackers.RemoveAt(0);
        }
        else
        {
            m_retargetAttackers = false;
        }
    }

    public bool IsQuickMarch()
    {
        return m_quickMarch;
    }

    /// <summary>
    /// A repeat call restarts the timer. showEffect false skips the visual, but StopQuickMarch
    /// still hides it.
    /// </summary>
    public void StartQuickMarch(double duration, float speedBonus, bool showEffect = true)
    {
        m_quickMarch = true;
        m_quickMarchDuration = duration;
        m_quickMarchStartTime = m_attackTime;
        m_quickMarchSpeedBonus = speedBonus;
        if (showEffect)
        {
            Util.ShowBuffEffect(ec, TagEnum.quick_march);
        }
    }

    public void StopQuickMarch()
    {
        m_quickMarch = false;
        Util.HideBuffEffect(ec, TagEnum.quick_march);
    }

    public float GetQuickMarchBonus()
    {
        return m_quickMarchSpeedBonus;
    }

    public bool IsSuppressed()
    {
        return m_suppression;
    }

    public float GetSuppressionDamage()
    {
        return m_suppressionDamage;
    }

    public float GetSuppressionSpeed()
    {
        return m_suppressionSpeed;
    }

    /// <summary>
    /// Plays a particle instead of calling ShowBuffEffect. The duration is timed on the same clock
    /// as the other buffs.
    /// </summary>
    public void StartSuppression(double duration, float damage, float speed)
    {
        m_durationSuppression = duration;
        m_startSuppressionTime = m_attackTime;
        m_suppression = true;
        m_suppressionDamage = damage;
        m_suppressionSpeed = speed;

        ec.PlayParticle(TagEnum.building_suppressed);
    }

    public void StopSuppression()
    {
        m_suppression = false;
        Util.HideBuffEffect(ec, TagEnum.empower);
    }

    public bool IsEnraged()
    {
        return m_enraged;
    }

    public float GetEnragedBoostAttackSpeed()
    {
        return enragedBoostAttackSpeed;
    }

    public float GetEnragedBoostDamage()
    {
        return enragedBoostDamage;
    }

    /// <summary>
    /// Does nothing once the troop has enraged since the last Reset.
    /// </summary>
    public void StartEnraged()
    {
        if (m_hasEnraged)
        {
            return;
        }
        m_startEnragedTime = m_attackTime;
        m_enraged = true;
        m_hasEnraged = true;
        Util.ShowBuffEffect(ec, TagEnum.enraged);
    }

    public void StopEnraged()
    {
        m_enraged = false;
        Util.HideBuffEffect(ec, TagEnum.enraged);
    }

    /// <summary>
    /// Avoids restarting the idle animation when the entity already shows idle or idle_castle.
    /// </summary>
    public void SetIdle()
    {
        if (ec.GetLastDisplayStateAction() != TagEnum.idle &&
            ec.GetLastDisplayStateAction() != TagEnum.idle_castle)
        {
            ec.ChangeDisplayState(TagEnum.idle);
        }
    }

    public bool IsBeingKnockedBack()
    {
        return m_isBeingKnockedBack;
    }

    /// <summary>
    /// Ignored while a knockback is running or the unit is dead. It idles the unit, schedules a
    /// wake-up 0.3 s later and pushes it one step away from the source.
    /// </summary>
    public void Knockback(Vector3 sourceLocation)
    {
        if (m_isBeingKnockedBack == false && ec.IsDead() == false)
        {
            m_isBeingKnockedBack = true;
            ec.ChangeDisplayState(TagEnum.idle);

            // The wake-up checks m_inSimulation, so a troop removed during the knockback is not
            // woken.
            Main.GetInstance().battleMgr.WaitSecondsDeterministic(0.3f, () =>
                {
                    if (m_inSimulation)
                    {
                        m_isBeingKnockedBack = false;
                        m_attackStateMachineHelper.OnKnockbackWakeup();
                    }
                }
                );

            float d = Vector3.Distance(ec.isobody.position, sourceLocation);
            Vector3 pushDirection;
            // A source closer than 0.01 units would give a near-zero direction, so a fixed
            // diagonal is used before normalising.
            if (d <= 0.01f)
            {
                pushDirection = new Vector3(1f, 1f, 0f);
            }
            else
            {
                pushDirection = ec.isobody.position - sourceLocation;
            }
            pushDirection.Normalize();
            // The factor reduces to 1/(d + 1). For example, distance 1 pushes 0.5 units and
            // distance 3 pushes 0.25 units.
            pushDirection *= 1.0f - (1.0f - 1.0f / (d + 1.0f));

            Vector3 targetLoc = ec.isobody.position + pushDirection;

            // The push is skipped entirely unless the destination grid square is completely open.
            if (Util.IsCompletelyOpenGridSquare(targetLoc))
            {
                ec.UpdatePositionAndWorldGrid(targetLoc);
            }
        }
    }

    public bool CanBeAttacked()
    {
        return (true);
    }

    /// <summary>
    /// Because health is stored truncated, any value below 1 counts as dead. For example, 0.7 is
    /// stored as 0.
    /// </summary>
    public bool IsDead()
    {
        return health <= 0;
    }

    /// <summary>
    /// True while the temporary undetectable buff is on, or when the troop type is stealth in
    /// TroopConfig.
    /// </summary>
    public bool IsStealth()
    {
        if (m_undetectable)
        {
            return true;
        }

        return TroopConfig.IsStealth(ec.entityId);
    }

    public int DeployCountUndectable()
    {
        return TroopConfig.GetDeployCountUndectable(ec.entityId);
    }

    /// <summary>
    /// Sets health straight to zero, bypassing the invulnerability and protection checks in
    /// UpdateHealth. It does not call OnDeath.
    /// </summary>
    public void KillTroop()
    {
        health = 0;
    }

    /// <summary>
    /// Advances the attack clock and steps the current state machine. It then drains one queued
    /// retarget, expires timed buffs, checks enrage, and updates the aura helper.
    /// </summary>
    public void FixedUpdate()
    {
        if (!m_inSimulation || m_pauseUpdates)
        {
            return;
        }

        m_attackTime += Time.fixedDeltaTime;

        bool dead = IsDead();

        // The state machine is skipped during knockback, but still runs for a dead unit.
        if (!m_isBeingKnockedBack || dead)
        {
            m_currentStateMachineHelper.FixedUpdate();
        }

        if (m_retargetAttackers)
        {
            _RetargetAttackers();
        }

        // Each expiry check compares elapsed clock time with that buff's duration. A duration of
        // zero ends the buff on the next step.
        if (m_invulnerable)
        {
            if ((m_attackTime - m_startInvulnerableTime) >= m_durationInvulnerable)
            {
                StopInvulnerable();
            }
        }

        if (m_protection)
        {
            if ((m_attackTime - m_startProtectionTime) >= m_durationProtection)
            {
                StopProtection();
            }
        }

        if (m_berserk)
        {
            if ((m_attackTime - m_startBerserkTime) >= m_durationBerserk)
            {
                StopBerserk();
            }
        }

        if (m_hasAuraDamageBuff)
        {
            if ((m_attackTime - m_startAuraDamageBuffTime) >= m_durationAuraDamageBuff)
            {
                StopAuraDamageBuff();
            }
        }

        if (m_alerted)
        {
            if ((m_attackTime - m_alertedStartTime) >= m_alertedDuration)
            {
                StopAlerted();
            }
        }

        if (m_quickMarch)
        {
            if ((m_attackTime - m_quickMarchStartTime) >= m_quickMarchDuration)
            {
                StopQuickMarch();
            }
        }

        if (m_suppression)
        {
            if ((m_attackTime - m_startSuppressionTime) >= m_durationSuppression)
            {
                StopSuppression();
            }
        }

        // Enrage starts once health drops to the target fraction, and it ends after
        // enragedDuration.
        if (enrageTargetHealthPercent > 0f)
        {
            if (!m_enraged)
            {
                if (!m_hasEnraged)
                {
                    // Both values are cast to float so the ratio is not truncated. For example, 25
                    // of 100 gives 0.25, which triggers at a target of 0.3.
                    float currentHP = (float)GetHealth() / (float)GetMaxHealth();
                    if (currentHP <= enrageTargetHealthPercent)
                    {
                        StartEnraged();
                    }
                }
            }
            else
            {
                if ((m_attackTime - m_startEnragedTime) >= enragedDuration)
                {
                    StopEnraged();
                }
            }
        }

        if (m_troopAuraHelper != null)
        {
            m_troopAuraHelper.FixedUpdate();
        }
    }


    public bool HasUsedBatteringRamSkill()
    {
        return m_usedBatteringRamSkill;
    }

    public void SetUsedBatteringRamSkill()
    {
        m_usedBatteringRamSkill = true;
    }


    public bool CanSalute()
    {
        return m_homeStateMachineHelper.CanSalute();
    }

    /// <summary>
    /// Salutes only when the object is active, the entity has the salutes tag, the home helper
    /// allows it, and it is not already saluting.
    /// </summary>
    public void Salute(bool freeze = false)
    {
        if (ec.gameObject.activeSelf == true &&
            ec.GetTagComponent().HasTag(TagEnum.salutes) &&
            CanSalute() &&
            ec.currentDisplayAction != TagEnum.salute
            )
        {
            if (freeze)
            {
                ec.DoInteruptingAnimation_FreezeAtEnd(TagEnum.salute);
            }
            else
            {
                ec.DoInteruptingAnimation(TagEnum.salute);
            }
        }
    }

    /// <summary>
    /// Stops each active buff among protection, invulnerability, berserk, quick march, suppression,
    /// enrage, alert and undetectable, hiding its effect.
    /// </summary>
    private void CheckAndStopAllBuffs()
    {
        if (m_protection)
        {
            StopProtection();
        }

        if (m_invulnerable)
        {
            StopInvulnerable();
        }

        if (m_berserk)
        {
            StopBerserk();
        }

        if (m_quickMarch)
        {
            StopQuickMarch();
        }

        if (m_suppression)
        {
            StopSuppression();
        }

        if (m_enraged)
        {
            StopEnraged();
        }

        if (m_alerted)
        {
            StopAlerted();
        }

        if (m_undetectable)
        {
            StopUndetectable();
        }
    }

    /// <summary>
    /// The flag is cleared first so FixedUpdate, UpdateHealth and any pending knockback callback
    /// stop. Buffs are then cleared and the game object is deactivated.
    /// </summary>
    public void OnRemovedFromSimulation()
    {
        m_inSimulation = false;
        CheckAndStopAllBuffs();
        ec.gameObject.SetActive(false);
    }

    /// <summary>
    /// True selects the away helper and false selects the home helper.
    /// </summary>
    public void SetAttackMode(bool onOff)
    {
        if (onOff == true)
        {
            m_currentStateMachineHelper = m_attackStateMachineHelper;
        }
        else
        {
            m_currentStateMachineHelper = m_homeStateMachineHelper;
        }
    }

    /// <summary>
    /// Only true has an effect. False leaves the current helper as it is.
    /// </summary>
    public void SetHomeMode(bool onOff)
    {
        if (onOff == true)
        {
            m_currentStateMachineHelper = m_homeStateMachineHelper;
        }
    }

    /// <summary>
    /// Resets the whole away helper, not just its target.
    /// </summary>
    public void ClearTarget()
    {
        m_attackStateMachineHelper.Reset();
    }

    public void SetTroopHome(EntityController home)
    {
        m_homeStateMachineHelper.SetTroopHome(home);
    }

    public void PathTo(Vector3 location, System.Action onComplete=null)
    {
        m_currentStateMachineHelper.PathTo(location, onComplete);
    }

    public void ClearTroopPathHome()
    {
        m_homeStateMachineHelper.CancelPathingHome();
    }

    /// <summary>
    /// Passes an empty completion callback.
    /// </summary>
    public void SetTarget(EntityController target)
    {
        m_attackStateMachineHelper.ApproachTarget(target, () => {});
    }

    public void SetTargetLocation(Vector3 target)
    {
        m_attackStateMachineHelper.SetTargetLocation(target);
    }

    public void RallyToTarget(EntityController target, Action OnTargetFoundDead)
    {
        m_attackStateMachineHelper.Rally(target, OnTargetFoundDead);
    }

    public bool HasRallyTarget()
    {
        return m_attackStateMachineHelper.HasRallyTarget();
    }

    public bool IsRallying()
    {
        return m_attackStateMachineHelper.IsRallying();
    }

    public bool IsAttacking(TagEnum tag)
    {
        return m_attackStateMachineHelper.IsAttacking(tag);
    }

    public void SetAttackTarget(EntityController target)
    {
        m_attackStateMachineHelper.SetAttackTarget(target);
    }

    public void ForceAttackTarget(EntityController target)
    {
        m_attackStateMachineHelper.ForceAttackTarget(target);
    }

    public void RallyToLocation(Vector3 target)
    {
        m_attackStateMachineHelper.Rally(target);
    }

    public void ShootAtTarget(EntityController target)
    {
        m_attackStateMachineHelper.ShootAtTarget(target);
    }

    public void AttackType(TagEnum pref)
    {
        m_attackStateMachineHelper.AttackType(pref);
    }

    /// <summary>
    /// Decides only from the target's tags. Without a target it always returns false.
    /// </summary>
    public bool IsCommandoRangedUnit(EntityController target = null)
    {
        if (target != null && target.HasTag(rangedAttackTarget))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Follows the active config, so a dual attack can change the answer.
    /// </summary>
    public bool IsRangedUnit()
    {
        return !isMeleeUnit;
    }

    public EntityController GetCurrentTarget()
    {
        return m_attackStateMachineHelper.GetCurrentTarget();
    }

    /// <summary>
    /// Spawns the troop into play. It reloads configs, derives flags and health, applies starting
    /// damage, colors the entity by side, sets speed and spread radius, and notifies the master and
    /// aura helper.
    /// </summary>
    public void OnAddedToSimulation()
    {
        m_inSimulation = true;

        // Generals spawned in attack mode are moved to the local origin and get their summon
        // effect and level display.
        if (IsGeneral() && ec.attackMode == true)
        {
            ec.transform.localPosition = Vector3.zero;
            ParticleEffectsMgr.instance.Play(TagEnum.general_summon, ec);
            ec.display.ShowGeneralGlow();
            ec.display.ShowGeneralLevel(ec.GetLevel());
        }

        // Configs are loaded first because every stat getter read later in this method depends on
        // them.
        m_levelConfig = TroopConfig.GetLevelConfig(ec.entityId, ec.GetNation(), ec.GetLevel());
        m_levelConfigDualAttack = TroopConfig.GetDualAttack(ec.entityId, ec.GetNation(), ec.GetLevel());

        isOnDefense = ec.HasTag(TagEnum.defender);
        isOnOffense = ec.HasTag(TagEnum.player_troop);

        isBatteringRam = ec.HasTag(TagEnum.can_sap);

        upgradeLevel = ec.GetLevel();
        maxHealth = TroopConfig.GetMaxHealth(ec.entityId, ec.GetNation(), upgradeLevel);

        usesPlaneAI = ec.HasTag(TagEnum.plane_ai);
        m_sneaksThroughGates = ec.HasTag(TagEnum.sneaks_through_gates);

        if (!ec.IgnoresLibraryTechs() && ec.HasTag(TagEnum.heavytank))
        {
            splashRadiusBonus = ec.pm.GetTotalStat(TagEnum.TECH_HEAVY_TANK_SPLASH_DAMAGE_RADIUS_BONUS);
        }

        // Health starts at the full bonus-adjusted max, not the base value.
        health = GetMaxHealth();

        // Starting damage goes through ec.UpdateHealth. For example, health 400 with a starting
        // percent of 25 applies −100.
        if (m_startingDamagePercent > 0)
        {
            float delta = health * (m_startingDamagePercent / 100.0f);
            ec.UpdateHealth(-delta);
        }

        m_attackHelper.OnAddedToSimulation();
        m_attackStateMachineHelper.OnAddedToSimulation();
        
        // At the peaceful home every troop gets the friendly color. In battle the color follows
        // the defender tag.
        if (Main.GetInstance().IsAtPeacefulHome())
        {
            ec.SetEntityColor(GlobalVars.GoodGuyColor);
        }
        else if (ec.HasTag(TagEnum.defender))
        {
            ec.SetEntityColor(Util.GetDefenderColor());
        }
        else
        {
            ec.SetEntityColor(Util.GetAttackerColor());
        }

        m_inSimulation = true;

        // The move speed is written only when it is positive and differs from the current one.
        float moveSpeed = TroopConfig.GetMoveSpeed(ec.entityId, ec.GetNation(), level);
        if (moveSpeed > 0 && moveSpeed != ec.isobody.speed)
        {
            ec.isobody.speed = moveSpeed;
        }

        // The attack radius, including the mortar bonus, is the default. Any positive melee radius
        // replaces it.
        spreadRadius = this.GetAttackRadius();

        if (meleeAttackRadius > 0)
        {
            spreadRadius = meleeAttackRadius;
        }

        if (!Main.GetInstance().IsAtPeacefulHome())
        {
            Main.GetInstance().battleMgr.UpdateReturnedUnitHealth(ec);
        }

        if (m_master != null)
        {
            m_master.OnMinionSpawn(ec);
        }

        if (m_troopAuraHelper != null)
        {
            m_troopAuraHelper.OnAddedToSimulation();
        }

        ec.display.ShowShadow();
    }

    /// <summary>
    /// These getters return the role flags cached by InitOnceOnCreateNew.
    /// </summary>
    public bool IsAirBarracksTroop()
    {
        return m_isAirBarracksTroop;
    }

    public bool IsBarracksTroop()
    {
        return m_isBarracksTroop;
    }

    public bool IsGeneral()
    {
        return m_isGeneral;
    }

    public bool IsCommando()
    {
        return m_isCommando;
    }

    public bool IsSpy()
    {
        return m_isSpy;
    }

    public bool IsDecoy()
    {
        return m_isDecoy;
    }

    public bool IsAirHoverUnit()
    {
        return m_isAirHoverUnit;
    }

    public bool IsSupportHelicopter()
    {
        return m_isSupportHelicopter;
    }

    public bool ShouldSnapToCamp()
    {
        return m_shouldSnapToCamp;
    }

    public bool IsOilBarracksTroop()
    {
        return m_isOilBarracksTroop;
    }

    public bool IsMercenary()
    {
        return m_isMercenaryTroop;
    }

    public bool IgnoresLibraryTechs()
    {
        return m_ignoresLibraryTechs;
    }

    public ParatrooperTroopUnitHelper GetParatrooperHelper()
    {
        return m_paratrooperHelper;
    }

    /// <summary>
    /// Clamps at zero after adding. For example, 3 plus −5 gives 0.
    /// </summary>
    public void ModifyRemainingPopCap(int delta)
    {
        m_remainingPopCap += delta;
        m_remainingPopCap = Mathf.Max(0, m_remainingPopCap);
    }

    public int GetRemainingPopCap()
    {
        return m_remainingPopCap;
    }

    /// <summary>
    /// Only the two support-transport helicopter modes may deploy troops.
    /// </summary>
    public bool CanSupportHelicopterModeDeployTroops()
    {
        return (m_currentHelicopterMode == EHelicopterMode.SupportTransport || m_currentHelicopterMode == EHelicopterMode.SupportTransportHeal);
    }

    /// <summary>
    /// Caches role flags from the entity's tags. The getters above read these flags.
    /// </summary>
    public void InitOnceOnCreateNew()
    {
        m_isAirBarracksTroop = Tag.HasTag(ec, TagEnum.air_barracks_troop);
        m_isBarracksTroop = Tag.HasTag(ec, TagEnum.barracks_troop);
        m_isOilBarracksTroop = Tag.HasTag(ec, TagEnum.oil_barracks_troop);
        m_isMercenaryTroop = Tag.HasTag(ec, TagEnum.mercenary);
        m_isGeneral = Tag.HasTag(ec, TagEnum.general);
        m_isCommando = Tag.HasTag(ec, TagEnum.uses_commando_AI);
        m_isSpy = Tag.HasTag(ec, TagEnum.spy);
        isHealer = ec.HasTag(TagEnum.healer);
        m_isDecoy = ec.HasTag(TagEnum.decoy_troop);
        m_isAirHoverUnit = ec.HasTag(TagEnum.heli);
        m_shouldSnapToCamp = ec.HasTag(TagEnum.should_snap_to_camp);
        m_ignoresLibraryTechs = ec.HasTag(TagEnum.ignore_library_techs);
        m_isSupportHelicopter = ec.HasTag(TagEnum.support_heli);
    }

    /// <summary>
    /// Plays the death state and leaves the simulation. It then records the death by side, tells
    /// the master unless the troop was converted, and may cast the death spell.
    /// </summary>
    public void OnDeath()
    {
        ec.ChangeDisplayState(TagEnum.die);
        ec.RemoveFromSimulation();

        if (ec.HasTag(TagEnum.defender))
        {
            if (ec.GetCreatingFactory() != null)
            {
                ec.GetCreatingFactory().OnDefenderDeath(ec);
            }
            Main.GetInstance().battleMgr.RecordDefenderDeath(ec);
        }

        if (ec.HasTag(TagEnum.player_troop))
        {
            Main.GetInstance().battleMgr.RecordTroopDeath(ec);
        }

        if (m_master != null && m_isConverted == false)
        {
            m_master.OnMinionDeath(ec);
        }

        m_attackStateMachineHelper.OnDeath();

        ec.AttackLimiterReset();

        // Heavy tanks cast their death spell only when the machine-gunner tech stat is above zero.
        // Other units cast it whenever one is configured.
        if (castOnDeathSpell != TagEnum.none)
        {
            if (ec.entityId == TagEnum.heavytank ||
                ec.entityId == TagEnum.defender_heavytank)
            {
                bool machineGunnersAvailable = (ec.pm.GetTotalStat(TagEnum.TECH_GIVE_HEAVY_TANK_MACHINE_GUNNERS_ON_DEATH) > 0);
                if (machineGunnersAvailable)
                {
                    CastSpellOnDeath();
                }
            }
            else
            {
                CastSpellOnDeath();
            }
        }
    }

    public void OnMinionDeath(EntityController ec)
    {
        m_attackStateMachineHelper.OnMinionDeath(ec);
    }

    public void OnMinionSpawn(EntityController ec)
    {
        m_attackStateMachineHelper.OnMinionSpawn(ec);
    }

    public void DirectMinionsToAttack(EntityController ec)
    {
        m_attackStateMachineHelper.DirectMinionsToAttack(ec);
    }

    /// <summary>
    /// By default the spell is cast at the configured death-spell level, instantly unless the
    /// config forces non-instant. If any level-1 effect is not a summon, it uses SpellMgr's level
    /// for that spell and is not instant.
    /// </summary>
    private void CastSpellOnDeath()
    {
        SpellConfig spellConfig = SpellConfig.Get(castOnDeathSpell);
        if (spellConfig != null)
        {
            int spellLevel = castOnDeathSpellLevel;
            bool forceInstantSpell = true;
            if (spellConfig.forceNonInstant)
            {
                forceInstantSpell = false;
            }

            foreach (var effect in spellConfig.GetSpellLevel(1).effects)
            {
                if (effect.type != "summon")
                {
                    spellLevel = SpellMgr.instance.GetSpellLevel(castOnDeathSpell);
                    forceInstantSpell = false;
                    break;
                }
            }

            SpellMgr.instance.CastUnitSpell(castOnDeathSpell, spellLevel, ec.isobody.position, null, ec, forceInstantSpell, true);
        }
    }

    /// <summary>
    /// Adds display rows for health, its breakdown, bonuses, radius, speed, damage and suppression.
    /// The two enrage rows appear only when their multiplier differs from 1.
    /// </summary>
    public void FillInfoBarDataList(List<InfoBarData> infoBarDataList, bool includeBonuses = false)
    {
        InfoBarData tmp;

        tmp = new InfoBarData();
        tmp.subtitle = "Hitpoints";
        tmp.title = GetMaxHealth().ToString();
        tmp.current = GetHealth();
        tmp.max = GetMaxHealth();
        infoBarDataList.Add(tmp);

        tmp = new InfoBarData();
        // The middle term converts the percentage bonus to hitpoints. For example, base 200 at 15%
        // shows 30.
        tmp.subtitle = "Breakdown";
        tmp.title = "(Health) " + this.maxHealth.ToString()
            + " + (Bonus) " + (this.maxHealth * GetHealthBonus() / 100.0f)
            + " + (Expertise) " + GetFlatHealthBonus();
        infoBarDataList.Add(tmp);

        tmp = new InfoBarData();
        tmp.subtitle = "Health Bonus";
        tmp.title = GetHealthBonus().ToString() + "%";
        infoBarDataList.Add(tmp);

        tmp = new InfoBarData();
        if (ec.HasTag(TagEnum.healer))
        {
            tmp.subtitle = "Healing Bonus";
        }
        else
        {
            tmp.subtitle = "Damage Bonus";
        }
        // While the aura buff is active, its amount is added to the displayed bonus.
        float amt = m_attackHelper.GetDamageBonus();
        if (ec.HasAuraDamageBuff())
        {
            amt += ec.GetAuraDamageBuffAmount();
        }
        tmp.title = amt + "%";
        infoBarDataList.Add(tmp);

        tmp = new InfoBarData();
        tmp.subtitle = "Attack Radius";
        tmp.title = GetAttackRadius().ToString();
        infoBarDataList.Add(tmp);

        tmp = new InfoBarData();
        tmp.subtitle = "Attack Speed";
        tmp.title = includeBonuses ? GetAttackSpeedWithBonuses().ToString() : attackSpeed.ToString();
        infoBarDataList.Add(tmp);

        tmp = new InfoBarData();
        if (ec.HasTag(TagEnum.healer))
        {
            tmp.subtitle = "Healing Rate";
        }
        else
        {
            tmp.subtitle = "Damage";
        }
        tmp.title = GetDamageWithBonuses().ToString();
        infoBarDataList.Add(tmp);

        tmp = new InfoBarData();
        tmp.subtitle = "Movement Speed";
        tmp.title = includeBonuses ? cachedSpeed.ToString() : ec.isobody.speed.ToString();
        infoBarDataList.Add(tmp);

        tmp = new InfoBarData();
        tmp.subtitle = "Suppression Amount";
        tmp.title = m_suppressionSpeed.ToString();
        infoBarDataList.Add(tmp);

        if (enragedBoostDamage != 1f)
        {
            tmp = new InfoBarData();
            tmp.subtitle = "Enraged Damage";
            tmp.title = enragedBoostDamage.ToString();
            infoBarDataList.Add(tmp);
        }

        if (enragedBoostAttackSpeed != 1f)
        {
            tmp = new InfoBarData();
            tmp.subtitle = "Enraged Attack Speed Reduction";
            tmp.title = enragedBoostAttackSpeed.ToString();
            infoBarDataList.Add(tmp);
        }
    }

    /// <summary>
    /// MRL units add the rocket-amount tech stat to the multi-attack count of the active config.
    /// </summary>
    public int GetMultiAttackCountWithBonuses()
    {
        int apcBonus = 0;
        if (ec.HasTag(TagEnum.mrl))
        {
            apcBonus += ec.pm.GetTotalStat(TagEnum.TECH_MRL_ROCKET_AMOUNT_BONUS);
        }
        
        return multiAttackCount + apcBonus;
    }

    /// <summary>
    /// Turns the dual attack on only for a non-null target carrying the dual config's target tag.
    /// Any other target turns it off.
    /// </summary>
    public void CheckSetShouldUseDualAttack(EntityController target)
    {
        if (target != null && target.HasTag(m_levelConfigDualAttack.dualTargetOnly))
        {
            isDualAttackCurrentlyOn = true;
        }
        else
        {
            isDualAttackCurrentlyOn = false;
        }
    }

    /// <summary>
    /// Even with the flag set, the result is false outside a raging battle.
    /// </summary>
    public bool ShouldUseDualAttack()
    {
        return isDualAttackCurrentlyOn && Main.GetInstance().battleMgr.IsBattleRaging();
    }

    public bool HasDualAttack()
    {
        return m_hasDualAttack;
    }

}
