/*
 * Runs an event general's building in two modes. At the player's peaceful home it shows a
 * stationed general as decoration and offers a power-spell bonus through a guitar pick. The pick
 * is gated by a cooldown that starts at m_bonusStartTime, which is saved together with the defend
 * flag. In battle, once an active general exists and defending is on, FixedUpdate drives a string
 * state machine: search_for_enemy polls the AOE receivers in range, spawn_defender waits an
 * initial delay and spawns each queued general plus any tech-granted escort units, and inactive
 * ends the wave. InitOnceOnCreateNew must run before Reset, Select, Unselect or FixedUpdate,
 * because it creates the state machine and caches the overlay.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class EventGeneralBuildingHelper
{
    private const string STATE_SEARCH_FOR_ENEMY = "search_for_enemy";
    private const string STATE_SPAWN_DEFENDER = "spawn_defender";
    private const string STATE_INACTIVE = "inactive";

    private const int FAKE_RANDOM = 123456789;
    private const uint EBH_XOR1 = 3890904521u;
    private const uint EBH_XOR2 = 2721388308u;

    public static FuzzingCoefficients eventGeneralBuildingCoefficients = new FuzzingCoefficients()
    {
        random = 123456789,
        xor1 = 3890904521,
        xor2 = 2721388308
    };

    public const bool MAKE_DEFENDERS = true;

    EntityController ec;
    StateMachine m_stateMachine;
    /// <summary>
    /// Counts the generals spawned in the current wave. It is reset on entering spawn_defender and
    /// compared with DefenderWaveSize to end the wave.
    /// </summary>
    int m_defendersCreated = 0;
    /// <summary>
    /// Set by SpawnDefender. While it is true, each battle FixedUpdate calls CreateDefenders to
    /// place one queued escort unit, and CreateDefenders clears it once m_defenders is empty.
    /// </summary>
    bool m_spawnDefenders;
    /// <summary>
    /// Re-entry guard for the enemy scan; it is true only while _LookForEnemy is running.
    /// </summary>
    bool m_lookingForEnemy;

    public bool init;
    List<EntityController> m_spawnedDefenders;	//current spawned defenders in the building
    List<TagEnum> m_activeGeneral;				//active generals with bonus aura
    List<TagEnum> m_startCooldown;

    StatsHelper2 m_stats;				//the stats for this special building

    /// <summary>
    /// Spawn timer, advanced by 130 per battle FixedUpdate outside lockdown and compared with
    /// Config().initialDelay in milliseconds. It is reset when a wave starts and after each general
    /// except the last.
    /// </summary>
    int m_spawnCooldownTimeElapsed = 0;
    bool m_shouldDefend;
    /// <summary>
    /// Working copy of m_activeGeneral for one wave. Index 0 is the next general to spawn and is
    /// removed after it spawns.
    /// </summary>
    List<TagEnum> m_generalsToSpawn;
    /// <summary>
    /// Queue of escort unit types built by PopulateDefenders, with one entry per unit, consumed
    /// from the front by CreateDefenders.
    /// </summary>
    List<TagEnum> m_defenders;
    /// <summary>
    /// Level for each escort type in m_defenders. It is created lazily with TagEnumComparer and
    /// rebuilt together with the queue.
    /// </summary>
    Dictionary<TagEnum, int> m_defenderLevels;
    /// <summary>
    /// Display-only general parented to the building's display. CreateStationedDefender creates it,
    /// and it is hidden or shown around moves, kills and spawns.
    /// </summary>
    EntityController m_stationedGeneral;

    GuitarPickController m_guitarPick;
    /// <summary>
    /// Set when a collect finds the spell inventory already full. While it is set,
    /// ProcessGeneralPowerSpell keeps the pick hidden until the spell count drops below the bonus
    /// amount.
    /// </summary>
    bool m_hideDisabledPick;

    /// <summary>
    /// Game time of the last successful collect; the cooldown lasts
    /// EVENT_GENERAL_COLLECT_PROCESS_TIME from here.
    /// </summary>
    double m_bonusStartTime;
    bool m_lockdown;
    /// <summary>
    /// Lockdown length in milliseconds, converted from seconds in SetLockdown.
    /// </summary>
    int m_durationLockdown;
    int m_lockdownTimeElapsed;

    Overlay m_overlay;
    bool m_overlayInitialized;

    //constructor
    public EventGeneralBuildingHelper(EntityController ec)
    {
        // The stats object is fetched once here, so Reset later resets that same object.
        // m_stateMachine and m_overlay are not created here; InitOnceOnCreateNew sets them.
        this.ec = ec;
        m_stats = ec.GetStats();
        m_spawnedDefenders = new List<EntityController>();
        m_activeGeneral = new List<TagEnum>();
        m_startCooldown = new List<TagEnum>();
        m_defenders = new List<TagEnum>();
        m_bonusStartTime = 0;
    }

    public void Reset()
    {
        // Returns the helper to its first battle state: defending on, no stationed general
        // reference, no cooldown, no lockdown, and both state fields on search_for_enemy. It needs
        // m_stateMachine from InitOnceOnCreateNew.
        m_stats.Reset();
        m_spawnedDefenders.Clear();
        m_overlayInitialized = false;
        m_lookingForEnemy = false;
        m_lockdown = false;
        m_stateMachine.nextState = STATE_SEARCH_FOR_ENEMY;
        m_stateMachine.currentState = STATE_SEARCH_FOR_ENEMY;
        m_activeGeneral.Clear();
        m_startCooldown.Clear();
        m_defenders.Clear();
        m_shouldDefend = true;
        m_hideDisabledPick = false;
        m_stationedGeneral = null;
        m_bonusStartTime = 0;
        m_spawnDefenders = false;

        ec.GetOverlayComponent().SetProgressBarActive(false, TagEnum.progress_bar_defender);
    }

    public void EnsureGuitarPick()
    {
        // The cast makes Unity's equality operator apply, which also treats a destroyed pick as
        // null so a new one can be attached. A pick is created only for the two general types
        // checked here; for any other type m_guitarPick stays null.
        if ((UnityEngine.Object)m_guitarPick == (UnityEngine.Object)null)
        {
            if (Config().generalType == TagEnum.event_genghiskhan)
            {
                this.m_guitarPick = Util.AttachGuitarpickToGameObject(this.ec, GuitarPick.Icon.Event_Genghiskhan_Building);
            }
            else if (Config().generalType == TagEnum.event_joan_of_arc)
            {
                this.m_guitarPick = Util.AttachGuitarpickToGameObject(this.ec, GuitarPick.Icon.Event_Genghiskhan_Building);
            }
        }
    }

    /// <summary>
    /// Hides the stationed general while the building moves; OnMoveComplete shows it again.
    /// </summary>
    public void OnMoveStart()
    {
        HideDefenders();
    }

    public void HideDefenders()
    {
        if (m_stationedGeneral != null)
        {
            m_stationedGeneral.display.Hide();
        }
    }

    //show a displayed defender
    public void ShowDefenders()
    {
        // Glow and level markers are hidden again after every Show, matching the setup done in
        // CreateStationedDefender.
        if (m_stationedGeneral != null)
        {
            m_stationedGeneral.display.Show();
            m_stationedGeneral.display.HideGeneralGlow();
            m_stationedGeneral.display.HideGeneralLevel();
        }
    }

    public void OnMoveComplete()
    {
        ShowDefenders();

    }

    public void CreateStationedDefender()
    {
        // Only one stationed general exists at a time, so repeated OnAddedToSimulation calls
        // return here.
        if (m_stationedGeneral != null)
        {
            return;
        }

        // Uses the placement list for the highest configured level at or below the building's
        // level, and only its first entry.
        List<EntityPlacementConfig> list = GetListForLevel();
        EntityPlacementConfig entitySpawnLocation = list[0];

        //spawn defender
        TagEnum generalType = Config().generalType;
        // The general is built at the player's troop level for this type, parented under the
        // building's display and colored according to whether the scene is the peaceful home.
        EntityController defender = GameObjectFactory.CreateEntityByConfig(generalType, ec.pm);
        defender.SetLevel(ec.pm.GetTroopLevel(generalType));
        defender.ChangeDisplayState(TagEnum.idle, TagEnum.se);
        Util.Parent(defender.gameObject, ec.display.display);
        defender.transform.localPosition = Vector3.zero;


        if (Main.GetInstance().IsAtPeacefulHome())
        {
            defender.SetEntityColor(GlobalVars.GoodGuyColor);
        }
        else
        {
            defender.SetEntityColor(GlobalVars.BadGuyColor);
        }

        defender.gameObject.SetActive(true);
        defender.GarrisonDefenderInit();
        defender.gameObject.SetActive(true);
        
        defender.transform.localPosition = Vector3.zero;
        // Position is first reset to the parent origin, then offset by the placement config, and
        // only then is the shadow moved to follow.
        defender.ForcePosition(new Vector3(entitySpawnLocation.xOffset, entitySpawnLocation.yOffset, entitySpawnLocation.zOffset));
        defender.display.UpdateShadowPosition();


        m_stationedGeneral = defender;
        m_stationedGeneral.display.HideGeneralGlow();
        m_stationedGeneral.display.HideGeneralLevel();

    }

    //remove the stationed defender
    public void RemoveStationedDefender()
    {
        if (null != m_stationedGeneral)
        {
            // The general is detached from the building's display before it is removed from the
            // simulation. The reference is then cleared so CreateStationedDefender can build a new
            // one.
            m_stationedGeneral.transform.parent = null;
            Main.GetInstance().RemoveFromSimulation(m_stationedGeneral);
            m_stationedGeneral = null;
        }
    }

    private bool OnCooldown()
    {
        // True while less than EVENT_GENERAL_COLLECT_PROCESS_TIME has passed since the last
        // collect. With m_bonusStartTime at 0, this holds only while game time is below that span.
        return Main.getTime() < m_bonusStartTime + GlobalVars.EVENT_GENERAL_COLLECT_PROCESS_TIME;
    }

    private void UpdateCooldownBar()
    {
        // The slider shows the fraction already used, capped at 1, and the text shows the
        // remaining time rounded. Example: a span of 100 with 25 spent gives a slider of 0.25 and
        // a text for 75.
        double spentCooldown = Main.getTime() - m_bonusStartTime;
        double totalCooldown = GlobalVars.EVENT_GENERAL_COLLECT_PROCESS_TIME;

        m_overlay.UpdateProgressBarSlider((float)(Mathf.Min((float)spentCooldown, (float)totalCooldown) / totalCooldown));
        m_overlay.UpdateProgressBarText(UIMarkup.GetTimeString(Mathf.Round((float)(totalCooldown - spentCooldown)), false));
    }

    public void Select()
    {
        // The cooldown bar shows only while the building is selected; Update refreshes it each
        // frame while both conditions hold.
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
    /// Harvesting is offered whenever the pick exists and is active; ShouldHarvestOnTap uses the
    /// same test.
    /// </summary>
    public bool CanHarvest()
    {
        return null != m_guitarPick && m_guitarPick.gameObject.activeSelf;
    }
    
    public bool ShouldHarvestOnTap()
    {
        return null != m_guitarPick && m_guitarPick.gameObject.activeSelf;
    }

    public void OnRemovedFromSimulation()
    {
        // The pick reference is dropped rather than destroyed, and the stationed general is taken
        // out of the simulation along with the building.
        this.m_guitarPick = null;
        RemoveStationedDefender();
    }

    public void Update()
    {
        if (OnCooldown() && ec.IsSelected())
        {
            UpdateCooldownBar();
        }
    }

    private List<EntityPlacementConfig> GetListForLevel()
    {
        // Walks down from the building's level to 1 and returns the first level that has
        // placements. Example: level 5 with placements for 1 and 3 returns the list for 3. No
        // match at any level returns null.
        for (int level = ec.GetLevel(); level > 0; --level)
        {
            if (Config().placements.ContainsKey(level))
            {
                return Config().placements[level];
            }
        }
        return null;
    }
    
    private TagEnum GetSpellTagWithLevel(TagEnum tag)
    {
        int level = ec.pm.GetTroopLevel(Config().generalType);
        // Builds the level-specific spell tag by appending _level_ and the player's troop level
        // for the general. Example: at level 3, a tag named T maps to T_level_3.
        string str = Tag.GetStringFromTag(tag);
        str = str + "_level_" + level;
        TagEnum newTag = Tag.GetTagFromString(str);
        return newTag;
    }

    private void ProcessGeneralPowerSpell()
    {
        // Only the first entry of the summon-general spell list is examined, because the loop body
        // returns; an empty list does nothing.
        foreach (EventGeneralBonus powerSpell in this.Config().eventGeneralBonuses[TagEnum.event_summon_general_spell])
        {
            TagEnum newTag = GetSpellTagWithLevel(powerSpell.key);
            // d is how many spells can still be granted: the bonus amount minus what the player
            // already holds of the levelled spell. Example: amount 2 while holding 1 gives d 1 and
            // the enabled background; holding 2 gives d 0 and the disabled background.
            int d = powerSpell.amount - ec.pm.GetSpellCount(newTag);
            bool flag = false;
            if (d > 0)
            {
                flag = true;
            }
            // Normally the pick is shown with either background. After a capped collect has set
            // m_hideDisabledPick, the pick stays hidden; the flag is cleared once d turns
            // positive, so a later pass shows the pick again.
            if (!m_hideDisabledPick)
            {
                EnsureGuitarPick();
                Util.EnableGameObject(this.m_guitarPick.gameObject);
                if (flag)
                {
                    this.m_guitarPick.ShowEnabledBackground();
                    m_overlay.SetProgressBarActive(false, TagEnum.progress_bar_cooldown);
                }
                else
                {
                    this.m_guitarPick.ShowDisabledBackground();
                    m_overlay.SetProgressBarActive(false, TagEnum.progress_bar_cooldown);
                }
            }
            else if (d > 0)
            {
                m_hideDisabledPick = false;
            }
            else if ((UnityEngine.Object)this.m_guitarPick != (UnityEngine.Object)null)
            {
                Util.DisableGameObject(this.m_guitarPick.gameObject);
            }
            return;
        }
    }

    public void CollectGeneralPowerSpell()
    {
        // flag becomes true only if at least one spell was added; a num1 of zero or less skips the
        // loop.
        bool flag = false;
        foreach (EventGeneralBonus powerSpell in this.Config().eventGeneralBonuses[TagEnum.event_summon_general_spell])
        {
            TagEnum newTag = GetSpellTagWithLevel(powerSpell.key);
            int num1 = powerSpell.amount - ec.pm.GetSpellCount(newTag);
            for (int index = 0; index < num1; ++index)
            {
                ec.pm.AddToSpellInventory(newTag);
                flag = true;
            }
            if (flag)
            {
                // On success, reports the granted count, starts the cooldown from now, hides the
                // pick and saves the player model.
                string text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("wonder_received_bonus"), num1, SpellConfig.Get(newTag).GetDisplayName());
                ec.AddBubbleText(text);
                this.m_bonusStartTime = Main.getTime();
                if (this.m_guitarPick != null)
                    Util.DisableGameObject(this.m_guitarPick.gameObject);
                Main.GetInstance().UpdateEntity(ec);
                Main.GetInstance().SavePlayerModel();
            }
            else
            {
                // Nothing was added because the inventory already holds the bonus amount. The pick
                // is hidden and stays hidden through ProcessGeneralPowerSpell until there is room,
                // and the cap message appears only when a pick exists.
                this.m_hideDisabledPick = true;
                if (this.m_guitarPick != null)
                {
                    Util.DisableGameObject(this.m_guitarPick.gameObject);
                    GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("wonder_spell_cap_error"), SpellConfig.Get(newTag).GetDisplayName()));
                }
            }
            // Only the first bonus entry is handled; the code after the loop runs only when the
            // list is empty.
            return;
        }
        if (this.m_guitarPick != null)
        {
            Util.DisableGameObject(this.m_guitarPick.gameObject);
        }
        Main.GetInstance().UpdateEntity(ec);
    }
    
    public bool IsLockdown()
    {
        return m_lockdown;
    }

    public void SetLockdown(bool onoff, double duration)
    {
        if (onoff)
        {
            // Duration arrives in seconds and is kept in milliseconds, so 2.0 becomes 2000.
            // Turning lockdown off leaves the previous duration in place.
            m_durationLockdown = (int)(duration * 1000);
            m_lockdownTimeElapsed = 0;
        }

        m_lockdown = onoff;
    }

    private bool IsInactive()
    {
        // Counts a pending switch to inactive as inactive too, so that state is not requested
        // twice.
        return m_stateMachine.currentState == STATE_INACTIVE || m_stateMachine.nextState == STATE_INACTIVE;
    }

    public void FixedUpdate()
    {
        // At the peaceful home, the pick is re-evaluated only when it exists, is hidden and the
        // collect cooldown has ended. The battle logic below does not run there.
        if (Main.GetInstance().IsAtPeacefulHome())
        {
            //try to select the general power spell
            if (m_guitarPick != null && !m_guitarPick.gameObject.activeSelf && Main.getTime() > m_bonusStartTime + GlobalVars.EVENT_GENERAL_COLLECT_PROCESS_TIME)
                ProcessGeneralPowerSpell();
        }
        else
        {
            // In battle nothing happens without an active general, or while defending is turned
            // off.
            if (m_activeGeneral.Count < 1)
            {
                return;
            }
            //don't bother... we can't do anything
            if (!m_shouldDefend)
            {
                return;
            }

            // A dead or upgrading building is sent to inactive before the tick, in addition to the
            // same check inside the state callbacks.
            bool isDead = ec.IsDead();
            if (isDead || ec.IsUpgrading())
            {
                if (!IsInactive())
                {
                    m_stateMachine.nextState = STATE_INACTIVE;
                }
            }

            // Lockdown adds 130 per tick toward m_durationLockdown and pauses the spawn timer
            // meanwhile. Example: a 2000 ms lockdown ends on the 16th tick, since 15 × 130 = 1950
            // and 16 × 130 = 2080.
            if (m_lockdown)
            {
                m_lockdownTimeElapsed += 130;
                if (m_lockdownTimeElapsed >= m_durationLockdown)
                {
                    m_lockdown = false;
                }
            }
            else
            {
                m_spawnCooldownTimeElapsed += 130;
            }

            // The state tick runs before CreateDefenders, so escort units queued by a
            // SpawnDefender in this tick start appearing in the same FixedUpdate.
            m_stateMachine.Tick();

            //spawn defenders that need spawning
            if (m_spawnDefenders)
            {
                CreateDefenders();
            }
        }
    }

    void LookForEnemy()
    {
        // Guards against starting a second scan while one is running.
        if (m_lookingForEnemy)
        {
            return;
        }
        _LookForEnemy();
    }
    void _LookForEnemy()
    {
        bool foundEnemy = false;
        m_lookingForEnemy = true;
        // Scans every receiver the AOE manager reports within range, as registered in
        // OnAddedToSimulation with GetRange. The first one that is not the building, not tagged
        // defender and not dead starts the spawn state; with none, the state is left unchanged.
        foreach (EntityController obj in Extensions._foreach<EntityController>(Main.GetInstance().aoeManager.GetReceiversInRange(ec, true)))
        {
            if (obj != ec.gameObject
                && (!obj.GetTagComponent().HasTag(TagEnum.defender))
                && !Util.IsDead(obj))
            {
                foundEnemy = true;
                break;
            }
        }
        if (foundEnemy)
        {
            m_stateMachine.nextState = STATE_SPAWN_DEFENDER;
        }
        m_lookingForEnemy = false;
    }

    public void OnAddedToSimulation()
    {
        //register for AOE events
        AoeManager.PossibleTargets possibleTargets = AoeManager.GetPossibleTargetFlags(Config().targetType);

        Main.GetInstance().aoeManager.RegisterAoeSource(ec, possibleTargets, 0, GetRange());


        //set the active general
        DeactivateGenerals();
        SetActiveGeneral(Config().generalType);

        // A stationed general is created in both modes. At home the pick is ensured as well; in
        // battle any active pick is hidden.
        if (Main.GetInstance().IsAtPeacefulHome())
        {
            EnsureGuitarPick();

            CreateStationedDefender();
        }
        else
        {
            if (m_guitarPick && m_guitarPick.gameObject.activeSelf)
            {
                Util.DisableGameObject(m_guitarPick.gameObject);
            }
            CreateStationedDefender();
        }
    }

    public void InitOnceOnCreateNew()
    {
        // Hides the defender progress bar and empties it before the overlay is cached.
        ec.GetOverlayComponent().SetProgressBarActive(false, TagEnum.progress_bar_defender);
        ec.GetOverlayComponent().progressBar.GetComponent<UISlider>().value = 0.0f;

        m_overlay = ec.GetOverlayComponent();

        // Three states drive a battle wave: search_for_enemy looks for a target each tick,
        // spawn_defender sets up and runs the wave, and inactive hides the defender bar. No
        // callback here leaves inactive; Reset returns the machine to search.
        m_stateMachine = new StateMachine();

        m_stateMachine.register(STATE_SEARCH_FOR_ENEMY, StateMachine.ON_TICK, delegate ()
        {
            bool isDead = ec.IsDead();
            // Death or an upgrade ends searching, while lockdown skips the scan for this tick
            // without changing state.
            if (isDead || ec.IsUpgrading())
            {
                m_stateMachine.nextState = STATE_INACTIVE;
                return;
            }

            if (m_lockdown)
            {
                return;
            }

            if (!m_lookingForEnemy)
            {
                LookForEnemy();
            }
        });

        m_stateMachine.register(STATE_SPAWN_DEFENDER, StateMachine.ON_ENTER, delegate ()
        {
            //before starting, set up variables
            m_generalsToSpawn = new List<TagEnum>(m_activeGeneral);

            m_defendersCreated = 0;

            m_spawnCooldownTimeElapsed = 0;

            ec.GetOverlayComponent().SetProgressBarActive(true, TagEnum.progress_bar_defender);
            m_overlayInitialized = true;
        });

        //state: tick
        m_stateMachine.register(STATE_SPAWN_DEFENDER, StateMachine.ON_TICK, delegate ()
        {
            SpawnTick();
        });

        //state: transition into inactive
        m_stateMachine.register(STATE_INACTIVE, StateMachine.ON_ENTER, delegate ()
        {
            // The bar is hidden only if it exists and is showing.
            if (ec.GetOverlayComponent().progressBar != null && ec.GetOverlayComponent().progressBar.activeSelf)
            {
                ec.GetOverlayComponent().SetProgressBarActive(false, TagEnum.progress_bar_defender);
            }
        });
    }

    public EventGeneralBuildingHelperConfig Config()
    {
        return ec.c.eventGeneralBuildingHelperConfig;
    }

    private void SpawnTick()
    {
        bool isDead = ec.IsDead();
        if (isDead || ec.IsUpgrading())
        {
            m_stateMachine.nextState = STATE_INACTIVE;
            return;
        }

        // initialDelay is in seconds, while the spawn timer counts milliseconds. Before the delay
        // passes, the bar fills toward 1 with the next general's icon. Example: a delay of 2.0
        // gives 2000; at 500 elapsed, 1500 remain and the slider reads 0.25.
        int initialDelayMs = (int)(Config().initialDelay * 1000.0f);
        if (m_spawnCooldownTimeElapsed < initialDelayMs)
        {
            int initialDelayRemainingMs = initialDelayMs - m_spawnCooldownTimeElapsed;
            if (m_overlayInitialized)
            {
                Overlay o = ec.GetOverlayComponent();

                string spriteName = Util.GetUnitSpriteName(m_generalsToSpawn[0], GetDefenderLevel());

                o.SetProgressBarIcon(spriteName, "isSpriteLarge");
                o.progressBar.GetComponent<UISlider>().value = Mathf.Max(0f, 1f - (float)initialDelayRemainingMs / (float)initialDelayMs);
            }
            return;
        }
        else if (CanCreateDefenders())
        {

            // After the delay, one general spawns per tick while CanCreateDefenders holds.
            // SpawnDefender restarts the timer when more generals remain, so each later general
            // waits the full delay again.
            SpawnDefender();
            HideDefenders();
        }

        // The wave ends once the timer is strictly past the delay and every general of the wave
        // has spawned. A spawn on the tick where the timer equals the delay is therefore followed
        // by the end on a later tick.
        if (m_spawnCooldownTimeElapsed > initialDelayMs && m_defendersCreated >= DefenderWaveSize())
        {
            m_stateMachine.nextState = STATE_INACTIVE;
        }
    }

    //return true if the number of defenders created this wave is less than the defender wave size
    private bool CanCreateDefenders()
    {
        return !m_lockdown && m_defendersCreated < DefenderWaveSize();
    }

    //currently 1 per general
    private int DefenderWaveSize()
    {
        return m_activeGeneral.Count;
    }

    //get the level of the defender we are going to create
    private int GetDefenderLevel()
    {
        // Reads the troop level of the general at the front of the queue, so it must run before
        // SpawnDefender removes that entry.
        return ec.pm.GetTroopLevel(m_generalsToSpawn[0]);
    }

    public float GetTotalDamageDealt()
    {
        float totalDamageDealt = 0;
        // Sums damage over the generals spawned by SpawnDefender. Escort units from
        // CreateDefenders are not kept in m_spawnedDefenders, so they are not counted.
        foreach (EntityController defender in m_spawnedDefenders)
        {
            totalDamageDealt += defender.GetTotalDamageDealt();
        }
        return totalDamageDealt;
    }

    //create a new defender if there are defenders that need to be created
    private void SpawnDefender()
    {
        // Spawns the front general at a random point on the edge of the building's bounds, at the
        // player's troop level, in defense mode.
        EntityController newDef = GameObjectFactory.CreateEntityByConfig(m_generalsToSpawn[0], ec.pm);

        newDef.ForcePosition(Util.GetRandomOnBoundsEdgeForBattle(ec.isobody.GetBounds()));

        newDef.SetLevel(GetDefenderLevel());

        newDef.SetAttackMode(true);
        newDef.SwitchToDefense();

        // Three behavior tags are stripped from the spawned general, if present.
        if (newDef.GetTagComponent().HasTag(TagEnum.retarget_to_attacking_defender))
        {
            newDef.GetTagComponent().RemoveTag(TagEnum.retarget_to_attacking_defender);
        }

        if (newDef.GetTagComponent().HasTag(TagEnum.can_charge))
        {
            newDef.GetTagComponent().RemoveTag(TagEnum.can_charge);
        }
        if (newDef.GetTagComponent().HasTag(TagEnum.can_empower))
        {
            newDef.GetTagComponent().RemoveTag(TagEnum.can_empower);
        }

        m_spawnedDefenders.Add(newDef);
        Main.GetInstance().AddToSimulation(newDef);

        m_defendersCreated++;
        Main.GetInstance().battleMgr.RecordDefenderCreation();

        // When battle or replay logging is on, the spawn is recorded with its ids and position.
        if (Main.GetInstance().ShouldBattleLogData() || Main.GetInstance().ShouldReplayLogData())
        {
            Main.GetInstance().replayTester.RecordReplayCall("defender_spawned", newDef.entityId.ToString() + newDef.battleId.ToString() + " " + newDef.isobody.position.x.ToString() + " " + newDef.isobody.position.y.ToString());
        }

        // PopulateDefenders and RemoveGarrisonedGeneral read the front general, so they run before
        // RemoveAt(0). Setting m_spawnDefenders lets FixedUpdate release the escort queue one unit
        // per tick.
        PopulateDefenders();

        m_spawnDefenders = true;
        Main.GetInstance().battleMgr.RecordGeneralDefenseActivation(newDef);

        ec.RemoveGarrisonedGeneral(m_generalsToSpawn[0]);
        m_generalsToSpawn.RemoveAt(0);
        if (m_generalsToSpawn.Count > 0)
        {
            m_spawnCooldownTimeElapsed = 0;
        }

    }

    private void PopulateDefenders()
    {
        m_defenders.Clear();
        if (m_defenderLevels == null)
        {
            m_defenderLevels = new Dictionary<TagEnum, int>(TagEnumComparer.Instance);
        }
        else
        {
            m_defenderLevels.Clear();
        }
        // Escorts are queued only when TECH_GENERAL_DEFENDER_BONUS is above zero; otherwise both
        // collections stay empty and CreateDefenders just clears m_spawnDefenders.
        if (ec.pm.GetTotalStat(TagEnum.TECH_GENERAL_DEFENDER_BONUS) > 0)
        {
            bool brush = ec.pm.GetTotalStat(TagEnum.TECH_MACHINEGUN_RETINUE) > 0;
            TagEnum type = TagEnum.NULL;
            int amount = 0;
            int level = 1;
            foreach (GeneralDefenderData defender in TroopConfig.GetGeneralDefenders(m_generalsToSpawn[0], ec.GetNation(), GetDefenderLevel()))
            {
                // With TECH_MACHINEGUN_RETINUE above zero, an entry's upgraded variant is used
                // when it has one. Each entry adds amount copies of its type, so amount 3 of type
                // X queues X three times; a type seen twice keeps the later level.
                if (brush && defender.upgradedType != TagEnum.NULL)
                {
                    amount = defender.upgradedAmount;
                    type = defender.upgradedType;
                    level = defender.upgradedLevel;
                }
                else
                {
                    amount = defender.amount;
                    type = defender.type;
                    level = defender.level;
                }
                for (int n = 0; n < amount; n++)
                {
                    m_defenders.Add(type);
                }
                m_defenderLevels[type] = level;
            }
        }
    }

    private void CreateDefenders()
    {
        if (m_defenders.Count > 0)
        {
            // Places one escort per call at a random point on the building's bounds edge, at the
            // level from m_defenderLevels, then drops it from the queue.
            TagEnum tag = m_defenders[0];
            EntityController s = GameObjectFactory.CreateEntityByConfig(tag, ec.pm);
            s.SetLevel(m_defenderLevels[tag]);
            s.SetAttackMode(true);
            s.ForcePosition(Util.GetRandomOnBoundsEdgeForBattle(ec.isobody.GetBounds()));

            Main.GetInstance().AddToSimulation(s);
            Main.GetInstance().battleMgr.RecordDefenderCreation();

            if (Main.GetInstance().ShouldBattleLogData() || Main.GetInstance().ShouldReplayLogData())
            {
                Main.GetInstance().replayTester.RecordReplayCall("defender_spawned", s.entityId.ToString() + s.battleId.ToString() + " " + s.isobody.position.x.ToString() + " " + s.isobody.position.y.ToString());
            }

            m_defenders.RemoveAt(0);
        }
        else
        {
            m_spawnDefenders = false;
        }
    }

    public List<TroopModel> GetUnspawnedDefenders()
    {
        // If no wave has started, the active generals are copied in, so the result lists every
        // active general. During a wave it lists only the generals not yet spawned.
        if (null == m_generalsToSpawn)
        {
            m_generalsToSpawn = new List<TagEnum>(m_activeGeneral);
        }

        List<TroopModel> unspawned = new List<TroopModel>();

        for (int i = 0; i < m_generalsToSpawn.Count; i++)
        {
            TagEnum tag = m_generalsToSpawn[i];
            int level = 1;
            int troopLevel = ec.pm.GetTroopLevel(tag);
            TagEnum nation = ec.GetNation();
            // Each entry uses the player's troop level for that general and the building's nation.
            unspawned.Add(new TroopModel(tag, troopLevel, nation, level, 0, -1));
        }

        return unspawned;
    }

    public void OnKilled()
    {
        HideDefenders();
    }

    public void FillInfoBarDataList(List<InfoBarData> infoBarDataList)
    {
        // Adds one info row per active general, each shown as 1 of 1.
        foreach (TagEnum tag in m_activeGeneral)
        {
            InfoBarData iwd = new InfoBarData();
            iwd.current = 1;
            iwd.max = 1;
            iwd.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("info_window_event_deploy_general");

            iwd.title = TroopConfig.GetDisplayName(tag, ec.GetNation(), ec.pm.GetTroopLevel(tag));
            iwd.spriteId = "icon_action_defender_type";
            infoBarDataList.Add(iwd);
        }
    }
    
    //return the range of the building
    public int GetRange()
    {
        Bounds entityBounds = ec.GetAttackBounds();
        int rangeQuantifier = Config().aggroRange;

        // Range is the configured aggro range plus the attack bounds' half-width rounded up.
        // Example: aggroRange 5 with extents.x 2.3 gives 5 + 3 = 8.
        return rangeQuantifier + (int)Mathf.Ceil(entityBounds.extents.x);
    }

    public void SetActiveGeneral(TagEnum general)
    {
        // Duplicates are allowed, and each one adds one to DefenderWaveSize.
        m_activeGeneral.Add(general);
    }

    //clear the active generals
    public void DeactivateGenerals()
    {
        m_activeGeneral.Clear();
    }

    public void DeactivateGeneral(TagEnum general)
    {
        // Removes only the first matching entry.
        m_activeGeneral.Remove(general);
    }

    public List<TagEnum> GetActiveGenerals()
    {
        // Returns the live list, so a caller's changes also change the wave size.
        return m_activeGeneral;
    }

    //return true if the building should defend
    public bool ShouldGeneralDefend()
    {
        return m_shouldDefend;
    }

    //set if the building should defend
    public void SetGeneralDefend(bool shouldDefend)
    {
        // Also pushes an entity update. FixedUpdate skips all battle logic while this flag is
        // false.
        m_shouldDefend = shouldDefend;
        Main.GetInstance().UpdateEntity(ec);
    }

    public System.Object GetSaveObject()
    {
        // Only the defend flag and the cooldown start are saved, both as strings; state, lockdown
        // and spawned units are not.
        Dictionary<string, System.Object> data = new Dictionary<string, System.Object>();

        data["m_shouldDefend"] = m_shouldDefend.ToString();
        data["m_bonusStartTime"] = m_bonusStartTime.ToString();

        return data;
    }

    public void LoadObject(System.Object obj)
    {
        Dictionary<string, System.Object> dict = obj as Dictionary<string, System.Object>;
        if (dict.ContainsKey("m_bonusStartTime"))
        {
            // double.ToString uses the current culture, so a comma decimal separator is turned
            // into a dot before parsing with the invariant culture. Missing keys keep the current
            // values.
            m_bonusStartTime = Double.Parse(((string)dict["m_bonusStartTime"]).Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
        }
        if (dict.ContainsKey("m_shouldDefend"))
        {
            // Parses the True/False text written by GetSaveObject.
            m_shouldDefend = Boolean.Parse((string)dict["m_shouldDefend"]);
        }
    }
}
