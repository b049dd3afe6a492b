/*
 * Accumulates a threat level for one entity and runs a state machine that picks its secondary
 * display image. Troop and spell events are turned into threat values by matching tags against
 * configured ThreatType rules. UpdateThreatLevel adds each value, and CheckThresholdReached then
 * requests the warning or active state. Call InitOnceOnCreateNew before Reset, FixedUpdate or any
 * threat update, since it creates the state machine and caches the display. The static
 * GetThreatValueByEntityId computes the same values from config and XML tags without a live
 * entity.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using System;

public class ThreatHelper
{
    /// <summary>
    /// Both thresholds start as fuzzed zeros until Reset loads them from config, so a threat update
    /// before Reset would reach the active threshold at once.
    /// </summary>
    public ThreatHelper(EntityController ec)
    {
        this.ec = ec;

        m_threatLevel = 0;
        m_fuzzedActiveThreshold = FuzzedInt.Create(ref battleCoefficients, 0);
        m_fuzzedWarningThreshold = FuzzedInt.Create(ref battleCoefficients, 0);

        hasReachedWarningThreshold = false;
        hasReachedActiveThreshold = false;
    }

    //Get and set for warning thresholds to assure that threshold only uses Fuzzer get and set methods.
    private float m_warningThreshold
    {
        // Reads and writes always pass through FuzzedInt with the shared battleCoefficients, so a
        // compound assignment such as *= decodes, multiplies and re-encodes the value.
        get { return m_fuzzedWarningThreshold.GetFloat(ref battleCoefficients); }
        set { m_fuzzedWarningThreshold = FuzzedInt.CreateFloat(ref battleCoefficients, value); }
    }

    //Get and set for active thresholds to assure that threshold only uses Fuzzer get and set methods.
    private float m_activeThreshold
    {
        get { return m_fuzzedActiveThreshold.GetFloat(ref battleCoefficients); }
        set { m_fuzzedActiveThreshold = FuzzedInt.CreateFloat(ref battleCoefficients, value); }
    }
    public ThreatHelperConfig Config()
    {
        return ec.c.threatHelperConfig;
    }

    /// <summary>
    /// Registers enter and tick handlers per state; transitions are requested by assigning
    /// nextState, here and from CheckThresholdReached and ReloadMissile.
    /// </summary>
    public void InitOnceOnCreateNew()
    {
        m_display = ec.display;

        m_stateMachine = new StateMachine();

        m_stateMachine.register(STATE_INACTIVE, StateMachine.ON_ENTER, delegate {
            // Do nothing
        });

        // Stays inactive while the entity is dead or upgrading, otherwise moves to idle on the
        // next tick.
        m_stateMachine.register(STATE_INACTIVE, StateMachine.ON_TICK, delegate {
            bool isDead = ec.IsDead();

            if(isDead || ec.IsUpgrading())
            {
                m_stateMachine.nextState = STATE_INACTIVE;
                return;
            }

            m_stateMachine.nextState = STATE_IDLE;
        });

        m_stateMachine.register(STATE_MAIN_BATTLE, StateMachine.ON_ENTER, delegate {
            UpdateSecondaryDisplay();
        });

        m_stateMachine.register(STATE_MAIN_BATTLE, StateMachine.ON_TICK, delegate {
            // Do nothing
        });


        m_stateMachine.register(STATE_IDLE, StateMachine.ON_ENTER, delegate {
            UpdateSecondaryDisplay();
        });

        // Idle holds while the game reports the peaceful home, and switches to main battle as soon
        // as it does not.
        m_stateMachine.register(STATE_IDLE, StateMachine.ON_TICK, delegate {
            if(Main.GetInstance().IsAtPeacefulHome())
            {
                return;
            }

            m_stateMachine.nextState = STATE_MAIN_BATTLE;
        });

        // Entering the warning state refreshes the image and plays the activate sound once per
        // entry.
        m_stateMachine.register(STATE_WARNING_THRESHOLD, StateMachine.ON_ENTER, delegate {
            UpdateSecondaryDisplay();

            // Play sound
            AudioMgr.Play(ec, AudioClipAction.Activate);
        });

        m_stateMachine.register(STATE_WARNING_THRESHOLD, StateMachine.ON_TICK, delegate {
            // Do nothing
        });

        m_stateMachine.register(STATE_ACTIVE_THRESHOLD, StateMachine.ON_ENTER, delegate {
            UpdateSecondaryDisplay();
        });

        m_stateMachine.register(STATE_ACTIVE_THRESHOLD, StateMachine.ON_TICK, delegate {
            // Do nothing
        });

        m_stateMachine.register(STATE_RELOAD, StateMachine.ON_ENTER, delegate {
            m_sigmaDelta = 0;

            UpdateSecondaryDisplay();
        });

        // Adds one fixed timestep per tick; once the sum exceeds reloadAnimTime (e.g. 1.0s at
        // 0.02s steps takes 51 ticks), it moves to the active threshold state and clears the
        // timer.
        m_stateMachine.register(STATE_RELOAD, StateMachine.ON_TICK, delegate {
            float t = Config().reloadAnimTime;

            m_sigmaDelta += Time.fixedDeltaTime;

            if (m_sigmaDelta> t)
            {
                m_stateMachine.nextState = STATE_ACTIVE_THRESHOLD;
                m_sigmaDelta = 0;
            };
        });
    }


    /// <summary>
    /// State names double as keys compared in UpdateSecondaryDisplay, so renaming one changes which
    /// image suffix is chosen.
    /// </summary>
    private const string STATE_INACTIVE     = "inactive";
    private const string STATE_MAIN_BATTLE  = "main_battle_state";
    private const string STATE_WARNING_THRESHOLD = "warning_threshold_reached";
    private const string STATE_ACTIVE_THRESHOLD = "active_threshold_reached";
    private const string STATE_RELOAD = "reload";
    private const string STATE_IDLE = "idle_state";

    private const int FAKE_RANDOM = 133456789;
    private const uint XOR1 = 486051392u;
    private const uint XOR2 = 494255501u;

    /// <summary>
    /// Raw accumulated threat; only ResetThreatLevel lowers it.
    /// </summary>
    private float m_threatLevel;

    private FuzzedInt m_fuzzedWarningThreshold;
    private FuzzedInt m_fuzzedActiveThreshold;

    /// <summary>
    /// Latched flags; CheckThresholdReached only sets them, and only Reset clears them.
    /// </summary>
    private bool hasReachedWarningThreshold;
    private bool hasReachedActiveThreshold;

    /// <summary>
    /// Requests reload regardless of the current state; after the reload timer it always ends in
    /// the active threshold state.
    /// </summary>
    public void ReloadMissile()
    {
        m_stateMachine.nextState = STATE_RELOAD;
    }

    /// <summary>
    /// Builds a state name as "level_&lt;level&gt;" plus a suffix for the current state, e.g. level
    /// 3 in warning gives "level_3_warning". Inactive adds no suffix, giving "level_3".
    /// </summary>
    public void UpdateSecondaryDisplay()
    {
        if(ec.IsUpgrading())
        {
            return;
        }

        string displayState = string.Empty;

        int lvl = ec.GetLevel();

        displayState += "level_" + lvl;

        if(m_stateMachine.currentState == STATE_WARNING_THRESHOLD)
        {
            displayState += "_warning";
        }
        else if(m_stateMachine.currentState == STATE_ACTIVE_THRESHOLD)
        {
            displayState += "_active";
        }
        else if(m_stateMachine.currentState == STATE_MAIN_BATTLE)
        {
            displayState += "_hatch_closed";
        }
        else if(m_stateMachine.currentState == STATE_RELOAD)
        {
            displayState += "_hatch_open";
        }
        else if(m_stateMachine.currentState == STATE_IDLE)
        {
            displayState += "_idle";
        }

        // Level 0 always uses the level 1 idle image, overriding any state suffix.
        if(lvl == 0)
        {
            displayState = "level_1_idle";
        }

        // If the display has no state with this name, the secondary layer is removed rather than
        // left showing a stale image.
        if(m_display.HasSecondaryState(displayState))
        {
            // Set the image for current stage
            m_display.ChangeSecondaryState(displayState);
        }
        else
        {
            m_display.RemoveCurrentState("secondary");
        }
    }

    public void OnAddedToSimulation()
    {
    }

    /// <summary>
    /// Must run after Reset, since Reset overwrites both thresholds from config. A bonus of 25
    /// gives a factor of 0.75, turning a warning threshold of 100 into 75. Calling it twice
    /// compounds the reduction.
    /// </summary>
    public void ApplyLibraryDependentStats()
    {

        float percentageReduction = (100 - ec.pm.GetTotalStat(TagEnum.TECH_TOWER_SILO_THREAT_REDUCTION_BONUS)) / 100f;

        m_warningThreshold *= percentageReduction;
        m_activeThreshold *= percentageReduction;
    }

    /// <summary>
    /// Restores the threat level, flags and thresholds from config, and forces both current and
    /// next state to inactive.
    /// </summary>
    public void Reset()
    {
        ResetThreatLevel();

        hasReachedWarningThreshold = false;
        hasReachedActiveThreshold = false;

        m_warningThreshold = Config().warningThreshold;
        m_activeThreshold = Config().activeThreshold;

        // Reset to intial state - no mission going
        m_stateMachine.currentState = STATE_INACTIVE;
        m_stateMachine.nextState = STATE_INACTIVE;
    }

    /// <summary>
    /// Every addition is checked against the thresholds immediately.
    /// </summary>
    public void UpdateThreatLevel(float delta)
    {
        m_threatLevel += delta;

        CheckThresholdReached();
    }

    /// <summary>
    /// Colour follows the latched flags, active before warning: red, yellow, else white.
    /// </summary>
    void FireThreatText()
    {
        Color c = Color.white;
        if(HasReachedActiveThreshold())
        {
            c = Color.red;
        }
        else if(HasReachedWarningThreshold())
        {
            c = Color.yellow;
        }

        BubbleText.Fire("Threat: " + GetThreatLevel(), ec, c);
    }


    /// <summary>
    /// Stealth and decoy troops yield null. Otherwise it collects each configured type whose tag
    /// the troop has and that does not exclude it. Summoned troops that are neither mercenaries nor
    /// generals have that list replaced by the coalition or event type. Exactly one match is
    /// required.
    /// </summary>
    private ThreatType GetThreatTypeForTroop(EntityController troop)
    {
        ThreatType type = null;

        List<ThreatType> types = new List<ThreatType>();

        // Disable if is stealth or decoy
        if(troop.IsStealth() || troop.IsDecoy())
        {
            return null;
        }

        foreach(TagEnum key in Config().threatLevelsByType.Keys)
        {
            bool hasTag = troop.HasTag(key);
            bool hasExcludeTag = Config().threatLevelsByType[key].IsExcluded(troop);

            if(hasTag && !hasExcludeTag)
            {
                types.Add(Config().threatLevelsByType[key]);
            }
        }

        // A summoner of unknown means the troop was not summoned.
        TagEnum summoner = troop.GetSummoningEntity();
        // only troops summoned by coaltions or events
        if (summoner != TagEnum.unknown && !troop.HasTag(TagEnum.mercenary) && !troop.IsGeneral())
        {
            types.Clear();

            if (GlobalVars.coalitions.Contains(summoner))
            {
                types.Add(Config().threatLevelsByType[TagEnum.coalition]);
            }
            else
            {
                types.Add(Config().threatLevelsByType[TagEnum.event_troop]);
            }
        }

        // Unlike the static variant, any second match is rejected here even if the two types are
        // identical.
        if(types.Count > 1 || types.Count == 0)
        {
            DBG.Log("There seems to be a troop that can contribute more than 1 amount of threat. Or no corresponding tag is found. Make sure all tags in missile_silo.xml are setup so that there are excludes when necessary " + troop.entityId.ToString(),DBG.LogSeverity.WARN);

            return null;
        }

        type = types[0];

        return type;
    }

    /// <summary>
    /// Only spells map to a type; anything else leaves v at 0 and just logs.
    /// </summary>
    public void FindAndUpdateThreatLevel_Spell(TagEnum spell)
    {
        float v = 0;

        ThreatType type = null;

        if(Util.IsSpell(spell))
        {
            type = Config().threatLevelsByType[TagEnum.spell];
        }

        if(type != null)
        {
            v = SpellConfig.Get(spell).popValue * type.multiplier;
        }

        // Zero or negative values never change the threat level.
        if(v > 0)
        {
            UpdateThreatLevel(v);
        }
        else
        {
            DBG.Log("Unable to find threat level for " + spell.ToString(),DBG.LogSeverity.WARN);
        }
    }

    /// <summary>
    /// Threat per troop depends on the type's source: PopValue and MercValue scale the level config
    /// value, TroopLevel scales the level, and General takes the larger of multiplier*level and
    /// flat. For example, a multiplier of 2, level 3 and flat 10 gives 10.
    /// </summary>
    public void FindAndUpdateThreatLevel_Troop(EntityController troop)
    {
        float v = 0;

        // Object is stealth, disable
        if(troop.IsStealth())
        {
            return;
        }

        // Stronghold air mercenaries skip tag matching and use the per-level threatValue directly.
        if (Util.IsStrongholdAirMerc(troop.entityId))
        {
            v = TroopConfig.GetLevelConfig(troop.entityId, troop.GetLevel()).threatValue;
        }
        else
        {
            ThreatType type = this.GetThreatTypeForTroop(troop);

            if (type == null)
            {
                return;
            }

            if (type != null)
            {
                if (type.sourceType == ThreatType.SourceType.PopValue)
                {
                    int pop = TroopConfig.GetLevelConfig(troop.entityId, troop.GetLevel()).popValue;

                    v = pop * type.multiplier;
                }
                else if (type.sourceType == ThreatType.SourceType.MercValue)
                {
                    int merc = TroopConfig.GetLevelConfig(troop.entityId, troop.GetLevel()).mercValue;

                    v = merc * type.multiplier;
                }
                else if (type.sourceType == ThreatType.SourceType.General)
                {
                    int troopLevel = troop.GetLevel();

                    v = Math.Max(type.multiplier * troopLevel, type.flat);

                }
                else if (type.sourceType == ThreatType.SourceType.TroopLevel)
                {
                    int troopLevel = troop.GetLevel();

                    v = troopLevel * type.multiplier;
                }
            }
        }

        // A troop that matched a type but computed a value of 0 logs a warning and adds nothing.
        if(v > 0)
        {
            UpdateThreatLevel(v);
            return;
        }
        else if(!troop.IsStealth())
        {
            DBG.Log("Unable to find threat for " + troop.entityId.ToString(),DBG.LogSeverity.WARN);
        }
    }
    /// <summary>
    /// Shared by every instance and by the static paths, so all fuzzed thresholds are encoded with
    /// the same coefficients.
    /// </summary>
    public static FuzzingCoefficients battleCoefficients = new FuzzingCoefficients{random = FAKE_RANDOM,xor1=XOR1,xor2=XOR2};

    /// <summary>
    /// Config-only counterpart of the instance lookups, taking the level and the entity's tags XML
    /// in place of a live troop. It returns 0 when no type applies.
    /// </summary>
    public static float GetThreatValueByEntityId(TagEnum key, int level = 0, XmlNode entityTagsNode = null)
    {
        float threat = 0;
        ThreatType type = null;

        // When the type table is null, or the key is neither a spell nor a troop, control falls
        // through to the final warning and 0 is returned.
        if(ThreatHelperConfig.threatTypesByTagEnum != null)
        {
            if (Util.IsSpell(key))
            {
                // Spells whose config does not set contributesThreat yield 0 and a warning.
                if (SpellConfig.Get(key).contributesThreat)
                {
                    type = ThreatHelperConfig.threatTypesByTagEnum[TagEnum.spell];
                }

                if (type != null)
                {
                    threat = SpellConfig.Get(key).popValue * type.multiplier;
                }
                else
                {
                    DBG.Log("Unable to find threat value for " + key.ToString(), DBG.LogSeverity.WARN);
                }

                return threat;

            }            
            else if (Util.IsTroop(key)) 
            {
                if (Util.IsStrongholdAirMerc(key))
                {
                    threat = TroopConfig.GetLevelConfig(key, level).threatValue;
                }
                else
                {
                    type = GetThreatTypeForTroop(key, level, entityTagsNode);

                    if(type != null)
                    {
                        if(type.sourceType == ThreatType.SourceType.PopValue)
                        {
                            int pop = TroopConfig.GetLevelConfig(key, level).popValue;

                            threat = pop * type.multiplier;
                        }
                        else if(type.sourceType == ThreatType.SourceType.MercValue)
                        {
                            int merc = TroopConfig.GetLevelConfig(key, level).mercValue;

                            threat = merc * type.multiplier;
                        }
                        else if(type.sourceType == ThreatType.SourceType.General)
                        {
                            threat = Math.Max(type.multiplier * level, type.flat);
                        }
                        else if(type.sourceType == ThreatType.SourceType.TroopLevel)
                        {
                            threat = level * type.multiplier;
                        }
                        else
                        {
                            DBG.Log("Invalid threat type for " + key.ToString(),DBG.LogSeverity.WARN);
                        }
                    }
                }
                return threat;
            }   
        }

        // Also reached for keys that are neither spells nor troops, despite the message.
        DBG.Log("ThreatType collection is NULL",DBG.LogSeverity.WARN);
        return threat;
    }

    /// <summary>
    /// Matches the tags in entityTagsNode against the static type table, honouring each type's
    /// excluded tags. Stealth comes from the level config and decoy comes from the tags.
    /// </summary>
    private static ThreatType GetThreatTypeForTroop(TagEnum key, int lvl, XmlNode entityTagsNode)
    {
        // Level 0 is treated as missing, so callers relying on the default level always get null.
        if(lvl == 0 || entityTagsNode == null)
        {
            DBG.Log("Troops need a level and their tags to get their threatType", DBG.LogSeverity.WARN);
            return null;
        }

        ThreatType type = null;

        List<ThreatType> types = new List<ThreatType>();
        List<TagEnum> tags = new List<TagEnum>();

        // Check if the target entity has the "stealth" property, or is a decoy troop.
        // Most likely have its own threat property and can be triggered some other time.
        bool targetIsStealth = TroopConfig.GetLevelConfig(key, lvl).stealth; 
        bool targetIsDecoy = false;

        // Reads the value attribute of each "tag" child; strings that map to unknown are dropped.
        foreach(XmlNode tag in entityTagsNode.SelectNodes("tag"))
        {
            TagEnum xmlTag = Tag.GetTagFromString(tag.Attributes["value"].InnerText);
            if(xmlTag != TagEnum.unknown)
            {
                tags.Add(xmlTag);
                if (xmlTag == TagEnum.decoy_troop)
                {
                    targetIsDecoy = true;
                }
            }
        }

        // return null if the target either is stealth, or a decoy.
        if (targetIsStealth || targetIsDecoy)
        {
            return null;
        }


        foreach(TagEnum typeKey in ThreatHelperConfig.threatTypesByTagEnum.Keys)
        {

            bool hasTag = tags.Contains(typeKey);
            bool hasExcludeTag = false;
            //exclude the coalition tag in the check if the coalition_troop tag is found
            //coalition and mercenary tags are mutually exclusive so this should be fine
            if(!hasTag && tags.Contains(TagEnum.coalition_troop) && typeKey == TagEnum.coalition)
            {
                hasTag = true;
            }
            // A coalition_troop tag also counts as the coalition type.
            if (hasTag)
            {
                foreach (TagEnum excludedTag in ThreatHelperConfig.threatTypesByTagEnum[typeKey].GetExcludedTags())
                {
                    if (tags.Contains(excludedTag))
                    {
                        hasExcludeTag = true;
                        break;
                    }
                }
            }

            if(hasTag && !hasExcludeTag)
            {
                types.Add(ThreatHelperConfig.threatTypesByTagEnum[typeKey]);
            }
        }

        // Several matches are accepted only when all have equal flat, multiplier and source type,
        // in which case the first is used.
        if(types.Count > 1 || types.Count == 0)
        {
            if(types.Count == 0)
            {
                DBG.Log("No corresponding threatType is found. Make sure threattypes in tower_silo.xml are set correctly.", DBG.LogSeverity.WARN);
                return null;
            }

            float currentType_Flat = types[0].flat;
            float currentType_Multiplier = types[0].multiplier; 
            string currenType_SourceType = types[0].sourceType.ToString();

            // check if all types found have same flat, multiplier and class type, i.e. that they are equal
            foreach(ThreatType tType in types)
            {
                if(tType.flat != currentType_Flat || tType.multiplier != currentType_Multiplier || tType.sourceType.ToString() != currenType_SourceType)
                {
                    DBG.Log(types.Count + " different kinds of threatType found on " + key.ToString() + ". Make sure all tags in tower_silo.xm are setup so that there are excludes when necessary.", DBG.LogSeverity.WARN);
                    return null;
                }
            }
        }


        type = types[0];

        return type;
    }

    /// <summary>
    /// Clears only the level; the latched threshold flags and the state are left as they are.
    /// </summary>
    public void ResetThreatLevel()
    {
        m_threatLevel = 0;
    }

    /// <summary>
    /// Once active is latched, further updates change nothing. Active is tested first, so with a
    /// warning threshold of 50 and an active threshold of 100, going from 40 to 110 jumps straight
    /// to active. While the level sits between the two thresholds, every update requests the
    /// warning state again.
    /// </summary>
    private void CheckThresholdReached()
    {
        if(hasReachedActiveThreshold)
        {
            return;
        }

        if(m_threatLevel >= m_activeThreshold)
        {
            hasReachedActiveThreshold = true;

            m_stateMachine.nextState = STATE_ACTIVE_THRESHOLD;
        }
        else if(m_threatLevel >= m_warningThreshold)
        {
            hasReachedWarningThreshold = true;

            m_stateMachine.nextState = STATE_WARNING_THRESHOLD;
        }
    }

    public float GetThreatLevel()
    {
        return m_threatLevel;
    }

    float GetActiveThresholdAmount()
    {
        return m_activeThreshold;
    }

    public bool HasReachedWarningThreshold()
    {
        return hasReachedWarningThreshold;
    }

    public bool HasReachedActiveThreshold()
    {
        return hasReachedActiveThreshold;
    }

    /// <summary>
    /// No ticks run while the entity is dead or upgrading, so all states, including the reload
    /// timer, pause.
    /// </summary>
    public void FixedUpdate()
    {
        if(ec.IsDead() || ec.IsUpgrading())
        {
            return;
        }

        m_stateMachine.Tick();
    }

    EntityController ec;

    StateMachine m_stateMachine;

    Display m_display;
    /// <summary>
    /// Seconds spent in the reload state; cleared on entry and on leaving.
    /// </summary>
    float m_sigmaDelta = 0;
}
