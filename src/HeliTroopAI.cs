/// <summary>
/// Drives a helicopter troop one physics step at a time by calling whichever behavior delegate is
/// current: an attack loop, a transport flight to a chosen location, or a healing loop that follows
/// the transport. FixedUpdate checks each step for death, interrupt time and knockback, counts down
/// the shared attack cooldown and the speed-cache timer, and then runs the delegate. Search
/// callbacks, rallies, SetAttackTarget and PathTo all pass their target through OnTargetFound,
/// which sets the current target and loads the waypoint helper. Helicopters tagged support_heli
/// begin in transport and switch to healing at the final waypoint; only the constructor and
/// OnAddedToSimulation select the attack behavior.
/// </summary>
public class HeliTroopAI : TroopAI {
  private EntityController m_ec;

  private EntityController m_currentTarget;

  /// <summary>
  /// Holds the target behind a wall, taken from the search result. If it dies, BehaviorAttack
  /// treats the current target as finished even when the wall still stands.
  /// </summary>
  private EntityController m_originalNonWallTarget;

  private APCHelper m_apcHelper;

  /// <summary>
  /// The behavior that FixedUpdate_Default runs each step. It is BehaviorAttack, BehaviorTransport
  /// or BehaviorTransportHealer, and the matching EHelicopterMode is written to the troop helper at
  /// the same time.
  /// </summary>
  private System.Action m_currentBehavior;

  private TroopAttackHelper m_attackHelper;

  private WaypointHelper m_waypointer;

  private TroopHelper m_troopHelper;

  private AirTroopTargetSelector m_targetSelector;

  private bool m_isMoving;

  private bool m_isAttacking;

  /// <summary>
  /// Makes sure AttackLimiterStartAttack is called only once per moving target, whether
  /// SetAttackTarget or OnTargetFound gets there first.
  /// </summary>
  private bool m_attackLimiterSet;

  private bool m_attackTargetSet;

  private bool m_isRallying;

  private EntityController m_rallyTarget;

  private UnityEngine.Vector3 m_rallyLocation;

  private FuzzedInt fuzzedAttackCooldown;

  /// <summary>
  /// Seconds left before BehaviorAttack may search again. A search that finds nothing sets it to 2.
  /// </summary>
  private float m_searchCooldown;

  /// <summary>
  /// While this is positive, FixedUpdate only counts it down and skips the whole step. The shown
  /// code only ever sets it back to zero.
  /// </summary>
  private float m_interruptTime;

  private bool m_playedTargetFoundAnimation;

  private bool m_performPersistentAttack;

  /// <summary>
  /// Set when the transport search returns. It lets OnTargetFound keep a path that has no target
  /// instead of resetting, and only OnAddedToSimulation clears it.
  /// </summary>
  private bool m_isTravelingToDirectTarget;

  private bool m_searchForWoundedTargets;

  /// <summary>
  /// Where the healing target stood when it was chosen. If the target moves more than
  /// DISTANCE_TOO_FAR_FROM_HEALING_TARGET from here, the healer gives up on it.
  /// </summary>
  private UnityEngine.Vector3 m_targetStartingLocation;

  /// <summary>
  /// Destination for the transport flight, set through SetTargetLocation and searched around by
  /// BehaviorTransport.
  /// </summary>
  private UnityEngine.Vector3 m_targetLocation;

  private UISlider m_slider;

  private EntityController m_bestHealingCandidate;

  /// <summary>
  /// Set true once a heal has been attempted on the current target. This makes
  /// SearchForWoundedTargets rescan for a new candidate instead of keeping the current one.
  /// </summary>
  private bool m_healed_target;

  /// <summary>
  /// Seconds until the cached speed is marked invalid. GetSpeed sets it back to 2 each time it
  /// recomputes the speed.
  /// </summary>
  private float m_cachedSpeedInvalidationCooldown = 2f;

  /// <summary>
  /// Every read and write of the cooldown passes through FuzzedInt with aiCoefficients, so the
  /// value is never kept as a plain float field. The increments and decrements elsewhere each go
  /// through a get and then a set.
  /// </summary>
  private float m_attackCooldown {
    get {
      return fuzzedAttackCooldown.GetFloat (ref aiCoefficients);
    }
    set {
      fuzzedAttackCooldown = FuzzedInt.CreateFloat (ref aiCoefficients, value);
    }
  }

  public HeliTroopAI (TroopHelper troop, TroopAttackHelper attackHelper) {
    m_troopHelper = troop;
    m_ec = troop.ec;
    m_attackHelper = attackHelper;
    fuzzedAttackCooldown = FuzzedInt.CreateFloat (ref aiCoefficients, 0f);
    m_targetSelector = new AirTroopTargetSelector (m_troopHelper);
    m_waypointer = new WaypointHelper (m_ec);
    m_waypointer.usesHeliAi = true;
    m_waypointer.Reset ();
    m_waypointer.ResetHeliState ();
    // The null check comes after troop.ec has already been read, so an initial behavior is only
    // chosen when a helper exists. Without a level config, the turning speed and attack radius are
    // both set to zero.
    if (m_troopHelper != null) {
      if (m_troopHelper.HasLevelConfig ()) {
        m_waypointer.InitHeliParams (m_troopHelper.turningSpeed, m_troopHelper.attackRadius);
      } else {
        m_waypointer.InitHeliParams (0f, 0f);
      }
      m_troopHelper.m_currentHelicopterMode = EHelicopterMode.Attack;
      m_currentBehavior = (System.Action)BehaviorAttack;
    }
    if (m_ec.HasTag (TagEnum.has_apc)) {
      m_apcHelper = new APCHelper (troop, m_ec);
    }
    // Reset also calls StateReset, which clears the waypoints and heli state that were set up just
    // above.
    Reset ();
  }

  public override void OnAddedToSimulation () {
    m_targetSelector.Reset ();
    m_attackCooldown = 0f;
    m_isRallying = false;
    m_currentTarget = null;
    m_healed_target = false;
    m_isTravelingToDirectTarget = false;
    // Buff effects are shown only for the attacking player's own troops during an attack or a
    // replay.
    if (Main.GetInstance ().IsInAttackState () || Main.GetInstance ().IsInReplay ()) {
      if (m_ec.pm == Main.GetInstance ().battleMgr.GetAttackerModel ()) {
        ShowBlessingBuffEffects ();
      }
    }
    // Outside home and visiting views, the helicopter is lowered by its minimum height along z and
    // starts its move animation as it enters the battle.
    if (!Main.GetInstance ().IsAtPeacefulHome () && !Main.GetInstance ().IsVisiting ()) {
      m_ec.ForcePosition (m_ec.isobody.position - new UnityEngine.Vector3 (0f, 0f, m_troopHelper.GetMinHeight ()));
      m_ec.ForceDirection (-m_ec.isobody.position);
      StartMoveAnimation ();
    }
    Overlay overlayComponent = m_ec.GetOverlayComponent ();
    if (overlayComponent != null) {
      overlayComponent.SetProgressBarActive (visibility: false, TagEnum.deploy_timer);
    }
    m_waypointer.InitHeliParams (m_troopHelper.turningSpeed, m_troopHelper.attackRadius);
    if (m_ec.HasTag (TagEnum.support_heli)) {
      BeginBehaviorTransport ();
    } else {
      m_troopHelper.m_currentHelicopterMode = EHelicopterMode.Attack;
      m_currentBehavior = (System.Action)BehaviorAttack;
    }
    if (Main.GetInstance ().IsAtPeacefulHome () || Main.GetInstance ().IsVisiting ()) {
      DisableTransportingVisuals ();
    } else {
      // The range graphic stays on when the troops carried can cover the smallest deploy value on
      // the tray. For example, carrying 6 against a tray minimum of 4 shows it, while a minimum of
      // 0 hides it unless a persistent attack radius is set.
      int num = Util.GetMinValidSupplyHelicopterDeployTroopValueOnTray ();
      m_troopHelper.m_remainingPopCap = m_troopHelper.numUnitsDeployedPerUse;
      bool flag = m_troopHelper.m_remainingPopCap > 0 && num != 0 && m_troopHelper.m_remainingPopCap >= num;
      if (flag || m_troopHelper.persistentAttackRadius > 0) {
        m_ec.ShowRangeRadiusGraphic ();
      } else {
        DisableTransportingVisuals ();
      }
    }
    if (m_apcHelper != null) {
      m_apcHelper.OnAddedToSimulation ();
      m_apcHelper.Reset ();
    }
  }

  /// <summary>
  /// Clears all AI state, including rally state, and resets the APC helper when one exists.
  /// </summary>
  public override void Reset () {
    StateReset ();
    if (m_apcHelper != null) {
      m_apcHelper.Reset ();
    }
  }

  /// <summary>
  /// Unlike ResetForNewPathing, this also drops the rally target and rally flag and stops the
  /// wounded-target search, so it fully ends the current task.
  /// </summary>
  private void StateReset () {
    m_searchCooldown = 0f;
    m_interruptTime = 0f;
    m_attackTargetSet = false;
    m_attackLimiterSet = false;
    m_isMoving = false;
    m_isAttacking = false;
    m_troopHelper.cachedSpeedValid = false;
    m_isRallying = false;
    m_rallyTarget = null;
    m_originalNonWallTarget = null;
    m_currentTarget = null;
    m_searchForWoundedTargets = false;
    m_performPersistentAttack = false;
    m_targetSelector.Reset ();
    m_waypointer.ClearWaypoints ();
    m_waypointer.ResetHeliState ();
  }

  public override void OnDeath () {
    if (m_apcHelper != null) {
      m_apcHelper.OnDeath ();
    }
  }

  public override void OnMinionDeath (EntityController ec) {
    if (m_apcHelper != null) {
      m_apcHelper.OnMinionDeath (ec);
    }
  }

  public override int GetFloodSearchGridCost (GridCostParameters gridParams) {
    return m_targetSelector.GetFloodSearchGridCost (gridParams);
  }

  /// <summary>
  /// Releases the wall-attacker slot taken in OnTargetFound before moving on. The rally flag is set
  /// before PathTo so that OnTargetFound keeps the target-less path.
  /// </summary>
  public override void Rally (UnityEngine.Vector3 target) {
    if (m_currentTarget != null && m_currentTarget.IsWall ()) {
      m_currentTarget.wallAttackerCount--;
    }
    m_isRallying = true;
    m_rallyLocation = target;
    PathTo (target, null);
  }

  public override void Rally (EntityController target, System.Action OnTargetFoundDead) {
    // The wall slot is released here only when the new target is alive. If it is dead, the call to
    // Rally(Vector3) releases it instead.
    if (m_currentTarget != null && m_currentTarget.IsWall () && !target.IsDead ()) {
      m_currentTarget.wallAttackerCount--;
    }
    if (target.IsDead ()) {
      // A dead rally target turns into a rally to the spot where it stood, and the caller is told
      // through the callback.
      Rally (target.isobody.position);
      OnTargetFoundDead();
    } else {
      m_isRallying = true;
      m_rallyTarget = target;
      ResetForNewPathing ();
      using (TargetSelectorSearchResult targetSelectorSearchResult = TargetSelectorSearchResult.GetOne (target, target.isobody.position)) {
        OnTargetFound (targetSelectorSearchResult);
      }
    }
  }

  public override void SetAttackTarget (EntityController target) {
    // The call is ignored during a rally or when an attack target has already been set, so only
    // the first forced target is kept until pathing is reset.
    if (target == null || target.IsDead () || m_isRallying || m_attackTargetSet) {
      return;
    }
    // ResetForNewPathing clears m_attackTargetSet and m_attackLimiterSet, which is why both are
    // set again after it.
    ResetForNewPathing ();
    m_attackTargetSet = true;
    if (target.Moves ()) {
      m_attackLimiterSet = true;
      m_ec.AttackLimiterStartAttack (target);
    }
    using (TargetSelectorSearchResult targetSelectorSearchResult = TargetSelectorSearchResult.GetOne (target, target.isobody.position)) {
      OnTargetFound (targetSelectorSearchResult);
    }
  }

  public override void SetTargetLocation (UnityEngine.Vector3 targetLocation) {
    m_targetLocation = targetLocation;
  }

  public override void ShowBlessingBuffEffects () {
    // Runs as a coroutine on the Main instance, so the staggered effects keep playing while this
    // AI goes on with its own steps.
    Main.GetInstance ().StartCoroutine (_ShowBlessingBuffEffects ());
  }

  private System.Collections.IEnumerator _ShowBlessingBuffEffects () {
    // Each buff that passes the filter is shown and then followed by a 0.75 second wait, so
    // effects play one after another. With coalitions, the buffs shown depend on whether the unit
    // is a factory unit, a mercenary or a barracks unit, checked in that order. Without
    // coalitions, non-barracks units skip three boost tags and barracks units skip only the air
    // hitpoint boost.
    foreach (TagEnum activeTroopAttackBlessingBuff in Main.GetInstance().battleMgr.GetAttackerModel().GetActiveTroopAttackBlessingBuffs()) {
      if (Main.GetInstance ().ShouldApplyCoalitions ()) {
        if (Util.IsFactoryUnit (m_ec.entityId)) {
          if (activeTroopAttackBlessingBuff == TagEnum.boost_coalition_factory_troop_attack || activeTroopAttackBlessingBuff == TagEnum.boost_coalition_factory_troop_health || activeTroopAttackBlessingBuff == TagEnum.STAT_GERMAN_VICTORY_BONUS_EARNED) {
            Util.ShowBuffEffect (m_ec, activeTroopAttackBlessingBuff);
            yield return new UnityEngine.WaitForSeconds (0.75f);
          }
        } else if (m_ec.HasTag (TagEnum.mercenary)) {
          if (activeTroopAttackBlessingBuff == TagEnum.boost_coalition_mercenary_attack || activeTroopAttackBlessingBuff == TagEnum.STAT_GERMAN_VICTORY_BONUS_EARNED) {
            Util.ShowBuffEffect (m_ec, activeTroopAttackBlessingBuff);
            yield return new UnityEngine.WaitForSeconds (0.75f);
          }
        } else if (Util.IsBarracksUnit (m_ec.entityId)) {
          if (activeTroopAttackBlessingBuff == TagEnum.boost_coalition_barracks_troop_attack || activeTroopAttackBlessingBuff == TagEnum.boost_coalition_barracks_troop_health || activeTroopAttackBlessingBuff == TagEnum.STAT_GERMAN_VICTORY_BONUS_EARNED) {
            Util.ShowBuffEffect (m_ec, activeTroopAttackBlessingBuff);
            yield return new UnityEngine.WaitForSeconds (0.75f);
          }
        }
      } else if (!Util.IsBarracksUnit (m_ec.entityId)) {
        if (activeTroopAttackBlessingBuff != TagEnum.boost_attack_damage && activeTroopAttackBlessingBuff != TagEnum.boost_attack_hitpoints && activeTroopAttackBlessingBuff != TagEnum.boost_air_unit_hitpoints) {
          Util.ShowBuffEffect (m_ec, activeTroopAttackBlessingBuff);
          yield return new UnityEngine.WaitForSeconds (0.75f);
        }
      } else if (activeTroopAttackBlessingBuff != TagEnum.boost_air_unit_hitpoints) {
        Util.ShowBuffEffect (m_ec, activeTroopAttackBlessingBuff);
        yield return new UnityEngine.WaitForSeconds (0.75f);
      }
    }
  }

  public override bool IsRallying () {
    return m_isRallying;
  }

  public override bool IsAttacking (TagEnum tag) {
    return m_isAttacking;
  }

  public override EntityController GetCurrentTarget () {
    return m_currentTarget;
  }

  public override void ShootAtTarget (EntityController target) {}

  public override void PathTo (UnityEngine.Vector3 location, System.Action OnComplete = null) {
    // The search result carries no target. OnTargetFound only keeps the path when a rally or a
    // direct transport trip is under way; otherwise the state is reset and the helicopter gets no
    // waypoints.
    ResetForNewPathing ();
    using (TargetSelectorSearchResult targetSelectorSearchResult = TargetSelectorSearchResult.GetOne (null, location)) {
      OnTargetFound (targetSelectorSearchResult);
    }
  }

  private void UpdateSpeed () {
    // The countdown runs only while the cache is valid. When it runs out, GetSpeed has to
    // recompute the speed on its next call.
    if (m_troopHelper.cachedSpeedValid && m_cachedSpeedInvalidationCooldown > 0f) {
      m_cachedSpeedInvalidationCooldown -= UnityEngine.Time.fixedDeltaTime;
      if (m_cachedSpeedInvalidationCooldown <= 0f) {
        m_troopHelper.cachedSpeedValid = false;
      }
    }
  }

  private void OnTargetFound (TargetSelectorSearchResult result) {
    EntityController target = result.target;
    System.Collections.ObjectModel.ReadOnlyCollection<UnityEngine.Vector3> path = result.path;
    // With no live target, the result is dropped unless a rally or a direct transport trip needs
    // the bare path.
    if (!m_isRallying && !m_isTravelingToDirectTarget && ((target == null) || target.IsDead ())) {
      StateReset ();
    } else {
      m_originalNonWallTarget = result.originalNonWallTarget;
      if (target != null) {
        m_currentTarget = target;
        // Records the target's ids and this helicopter's x and y position under a key built from
        // its own ids, for battle or replay logs.
        if (Main.GetInstance ().ShouldBattleLogData () || Main.GetInstance ().ShouldReplayLogData ()) {
          ReplayTester replayTester = Main.GetInstance ().replayTester;
          string testName = "targets_" + m_ec.entityId + m_ec.battleId;
          string[] array = new string[6];
          array[0] = target.entityId.ToString ();
          array[1] = target.battleId.ToString ();
          array[2] = " ";
          int num = 3;
          UnityEngine.Vector3 position = m_ec.isobody.position;
          array[num] = position.x.ToString ();
          array[4] = " ";
          int num2 = 5;
          UnityEngine.Vector3 position2 = m_ec.isobody.position;
          array[num2] = position2.y.ToString ();
          replayTester.RecordReplayCall (testName, string.Concat (array));
        }
        // The target-found particle plays only once for each AI instance, because nothing shown
        // ever clears the flag.
        if (!m_playedTargetFoundAnimation) {
          m_playedTargetFoundAnimation = true;
          ParticleEffectsMgr.instance.Play (TagEnum.troop_target, target);
        }
        if (!m_attackLimiterSet && m_currentTarget.Moves ()) {
          m_attackLimiterSet = true;
          m_ec.AttackLimiterStartAttack (m_currentTarget);
        }
        if (m_currentTarget.IsWall ()) {
          // Walls count their attackers. Rally releases this count before switching targets.
          m_currentTarget.wallAttackerCount++;
        }
        // The helicopter flies to a hover point spread around the target at attack radius rather
        // than to the target itself, and the result path is not used in this case.
        UnityEngine.Vector3 path2 = TroopSpreader.RequestPositionAirHover (m_ec, m_currentTarget, Util.V2D (m_ec.isobody.position), m_troopHelper.attackRadius);
        m_waypointer.SetAllWaypointsForPath (path2);
      } else {
        m_waypointer.SetAllWaypointsForPath (path);
      }
    }
  }

  public override void FixedUpdate () {
    if (m_ec.IsDead ()) {
      return;
    }
    // An interrupt pauses everything for this step, including the attack cooldown countdown.
    if (m_interruptTime > 0f) {
      m_interruptTime -= UnityEngine.Time.fixedDeltaTime;
      return;
    }
    if (m_troopHelper.IsBeingKnockedBack ()) {
      return;
    }
    // The cooldown goes down only while it is zero or more, so it stops up to one step below zero.
    // Movement in BehaviorAttack depends on it being negative.
    if (m_attackCooldown >= 0f) {
      m_attackCooldown -= UnityEngine.Time.fixedDeltaTime;
    }
    UpdateSpeed ();
    FixedUpdate_Default ();
  }

  private void StartMoveAnimation () {
    m_ec.ChangeDisplayState (TagEnum.walk, TagEnum.NULL);
  }

  private void StartIdleAnimation () {
    m_ec.ChangeDisplayState (TagEnum.idle, TagEnum.NULL);
  }

  private void StartAttackAnimation () {
    m_ec.ChangeDisplayState (TagEnum.attack, TagEnum.NULL);
  }

  private void ResetForNewPathing () {
    // Clears targeting and waypoints but keeps rally state, which lets Rally and PathTo start a
    // fresh path inside a rally. It switches to the idle animation only if the helicopter was
    // moving.
    m_targetSelector.Reset ();
    if (m_isMoving) {
      StartIdleAnimation ();
    }
    m_attackTargetSet = false;
    m_attackLimiterSet = false;
    m_isMoving = false;
    m_isAttacking = false;
    m_searchCooldown = 0f;
    m_troopHelper.cachedSpeedValid = false;
    m_interruptTime = 0f;
    m_currentTarget = null;
    m_originalNonWallTarget = null;
    m_performPersistentAttack = false;
    m_waypointer.ClearWaypoints ();
    m_waypointer.ResetHeliState ();
  }

  private void FixedUpdate_Default () {
    m_currentBehavior ();
  }

  /// <summary>
  /// Speed is the base speed times the quick-march bonus and the suppression factor, with a floor
  /// of 0.1. For example, base 1.0 with a bonus of 1.5 and a suppression factor of 0.5 gives 0.75.
  /// The result is cached on the troop helper for 2 seconds.
  /// </summary>
  public float GetSpeed () {
    if (m_troopHelper.cachedSpeedValid) {
      return m_troopHelper.cachedSpeed;
    }
    float num = m_ec.isobody.speed;
    if (m_ec.IsQuickMarch ()) {
      num *= m_ec.GetQuickMarchBonus ();
    }
    if (m_ec.IsSuppressed ()) {
      num *= m_ec.GetSuppressionSpeed ();
    }
    if (num < 0.1f) {
      num = 0.1f;
    }
    m_troopHelper.cachedSpeed = num;
    m_troopHelper.cachedSpeedValid = true;
    m_cachedSpeedInvalidationCooldown = 2f;
    return m_troopHelper.cachedSpeed;
  }

  public override bool HasRallyTarget () {
    return m_rallyTarget != null;
  }

  private void BehaviorAttack () {
    if (m_apcHelper != null) {
      m_apcHelper.FixedUpdate ();
    }
    // Outside a rally, the whole behavior waits until the attack cooldown is over, including
    // searching and moving.
    if (!m_isRallying && m_attackCooldown > 0f) {
      return;
    }
    m_searchCooldown -= UnityEngine.Time.fixedDeltaTime;
    if (m_currentTarget == null) {
      if (m_searchCooldown <= 0f && !m_isRallying) {
        // The search starts from the helicopter's own position. The callback turns a hit into a
        // single-target result for OnTargetFound, and a miss starts a 2 second wait before the
        // next search.
        m_targetSelector.Search (false, m_ec.isobody.position, (EntityController target, System.Collections.Generic.List<UnityEngine.Vector3> path) => {
          if (target == null) {
            m_searchCooldown = 2f;
          } else {
            using (TargetSelectorSearchResult targetSelectorSearchResult = TargetSelectorSearchResult.GetOne (target, target.isobody.position)) {
              OnTargetFound (targetSelectorSearchResult);
            }
          }
        });
      }
    } else {
      bool flag = m_originalNonWallTarget != null && m_originalNonWallTarget.IsDead ();
      // A target tagged player_troop is dropped at once.
      if (m_currentTarget.HasTag (TagEnum.player_troop)) {
        StateReset ();
        return;
      } else if (m_currentTarget.IsDead () || flag) {
        // During a rally, a dead wall in the way restarts the rally after a deterministic 0.1
        // second delay, or re-paths to the rally location when there is no rally entity. A dead
        // target that is the rally target ends the rally. Any other dead target during a rally
        // leaves the state as it is.
        if (m_isRallying) {
          if (m_currentTarget.IsWall ()) {
            if (m_rallyTarget != null) {
              if (!m_rallyTarget.IsDead ()) {
                Main.GetInstance ().battleMgr.WaitSecondsDeterministic (0.1f, delegate {
                  Rally (m_rallyTarget, delegate {});
                });
              } else {
                StateReset ();
              }
            } else {
              PathTo (m_rallyLocation);
            }
          } else if (m_rallyTarget == m_currentTarget) {
            StateReset ();
          }
        } else {
          StateReset ();
        }
        return;
      }
    }
    // A persistent attack hits every attackable entity within persistentAttackRadius of the
    // helicopter's world cell, and the current target is added even if it is outside that radius.
    // It runs on every step once enabled, whatever the cooldown.
    if (m_performPersistentAttack) {
      UnityEngine.Vector3 worldCoordinatesOfPosition = Util.GetWorldCoordinatesOfPosition (m_ec.isobody.position);
      using (ReleasableList<EntityController> releasableList = Main.GetInstance().GetWorld().GetAllInAreaOfType((int)worldCoordinatesOfPosition.x, (int)worldCoordinatesOfPosition.y, (int)m_troopHelper.persistentAttackRadius, TagEnum.attackable)) {
        if (m_currentTarget != null && !releasableList.List.Contains (m_currentTarget)) {
          releasableList.List.Add (m_currentTarget);
        }
        if (releasableList.List.Count > 0) {
          m_attackHelper.HeliRadialAttack (releasableList);
        }
      }
    }
    bool flag2 = m_waypointer.IsFinalDestinationReached ();
    bool flag3 = false;
    // An attack fires when the cooldown is over and the target is alive, and either the helicopter
    // has stopped at its final waypoint, which also ends a rally, or a moving target is within
    // attack radius.
    if (m_attackCooldown <= 0f && m_currentTarget != null && !m_currentTarget.IsDead ()) {
      if (flag2 && !m_isMoving) {
        flag3 = true;
        m_isRallying = false;
      } else if (m_currentTarget.Moves () && Util.AttackerRangeCheck2D (m_currentTarget, m_ec, m_troopHelper.attackRadius)) {
        flag3 = true;
      }
    }
    if (flag3) {
      m_isAttacking = true;
      m_attackHelper.attackTarget = m_currentTarget;
      // Runs when the attack ends. A moving target that has left the padded attack radius, or a
      // target that has died, resets the state so a new search can begin.
      System.Action obj = delegate {
        m_isAttacking = false;
        if (m_currentTarget != null) {
          if (!m_currentTarget.IsDead () && m_currentTarget.Moves ()) {
            if (!Util.AttackerRangeCheck2D (m_currentTarget, m_ec, m_troopHelper.attackRadius * GlobalVars.ATTACK_RANGE_PADDING)) {
              StateReset ();
            }
          } else if (m_currentTarget.IsDead ()) {
            StateReset ();
          }
        }
      };
      // With a persistent radius, the attack only switches on the area damage above, and the
      // completion check runs at once. It never starts during a rally.
      if (m_troopHelper.persistentAttackRadius > 0) {
        if (!m_isRallying) {
          m_performPersistentAttack = true;
          m_ec.isobody.LookAt (m_currentTarget);
          StartAttackAnimation ();
          obj ();
        }
      } else {
        m_attackHelper.HeliAttack (obj);
      }
      // The cooldown is set again after each attack. For example, a base of 2.0 with a convert
      // reduction of 0.25 becomes 2.0 × 1.25 = 2.5, after any berserk factor has been applied.
      m_attackCooldown = m_troopHelper.GetAttackSpeedWithBonuses ();
      if (m_ec.IsBerserk ()) {
        m_attackCooldown *= m_ec.BerserkAttackSpeedBonus ();
      }
      if (m_ec.ConvertReduction () > 0f) {
        m_attackCooldown *= 1f + m_ec.ConvertReduction ();
      }
    }
    bool flag4 = false;
    // The helicopter moves only during a rally or once the cooldown is below zero, only on steps
    // without an attack, and only if it has not reached its final waypoint and has a target or a
    // rally.
    if (m_isRallying || m_attackCooldown < 0f) {
      if (!flag3) {
        if (flag2) {
          flag4 = false;
        } else if (m_currentTarget != null || m_isRallying) {
          flag4 = true;
        } else if (m_isRallying && !flag2) {
          flag4 = true;
        } else {
          flag4 = false;
        }
      }
    }
    if (flag4) {
      if (!m_isMoving) {
        StartMoveAnimation ();
        m_isMoving = true;
      }
      m_waypointer.Update (m_ec, GetSpeed ());
    } else if (m_isMoving && !m_isAttacking) {
      m_isMoving = false;
    }
    // A rally to a bare location ends when the waypoints report arrival and no target was picked
    // up.
    if (m_isRallying && m_waypointer.IsRunning () && m_waypointer.IsFinalDestinationReached () && m_currentTarget == null) {
      StateReset ();
    }
  }

  private void SearchForWoundedTargets () {
    float num = 0.2f;
    if (!m_ec.IsDead ()) {
      // Defenders look through side_a_unit and everyone else through side_b_unit.
      TagEnum tag = (!m_ec.GetTagComponent ().HasTag (TagEnum.defender)) ? TagEnum.side_b_unit : TagEnum.side_a_unit;
      System.Collections.Generic.List<EntityController> list = new System.Collections.Generic.List<EntityController> ();
      list.AddRange (Main.GetInstance ().tagQuery.Get (tag));
      EntityController val = null;
      float num2 = 0f;
      // The current target is kept until it dies or has been healed; only then are all allies
      // rescanned.
      if (m_currentTarget == null || m_currentTarget.IsDead () || m_healed_target) {
        foreach (EntityController item in list) {
          if (!item.IsDead () && !item.IsHealer () && !item.IsAirUnit () && !item.IsDecoy ()) {
            // Each ally is scored by its missing health fraction divided by 1 plus 0.2 times its
            // squared distance. For example, an ally at 50 of 100 health and squared distance 10
            // scores 0.5001 ÷ 3 ≈ 0.167, which beats an ally at 90 of 100 right underneath at
            // 0.1001. The 0.01 offset gives allies at full health a small positive score, so one
            // can still be picked.
            float num3 = (item.GetHealth () - 0.01f) / item.GetMaxHealth ();
            float num4 = 1f - num3;
            float num5 = UnityEngine.Vector3.SqrMagnitude (item.isobody.position - m_ec.isobody.position);
            float num6 = num4 / (1f + num5 * num);
            if (num6 > num2) {
              num2 = num6;
              val = item;
            }
          }
        }
      } else if (m_currentTarget != null && !m_currentTarget.IsDead () && !m_healed_target) {
        val = m_currentTarget;
      }
      // Stays null when no ally qualifies. BehaviorTransportHealer then waits and keeps searching.
      m_bestHealingCandidate = val;
    }
  }

  private void BeginBehaviorTransportHealer () {
    StateReset ();
    m_troopHelper.m_currentHelicopterMode = EHelicopterMode.SupportTransportHeal;
    m_currentBehavior = (System.Action)BehaviorTransportHealer;
    m_searchForWoundedTargets = true;
  }

  /// <summary>
  /// While the search flag is set, the wounded-target search runs every step. In the combined
  /// transport-and-heal mode it also keeps the progress bar current, and it drops to plain healing
  /// once the remaining troops can no longer cover the smallest value on the tray.
  /// </summary>
  private void BehaviorTransportHealer () {
    if (m_searchForWoundedTargets) {
      SearchForWoundedTargets ();
    }
    if (m_troopHelper.m_currentHelicopterMode == EHelicopterMode.SupportTransportHeal) {
      UpdateProgressBar ();
      if (m_troopHelper.m_remainingPopCap <= 0) {
        DisableTransportingVisuals ();
        m_troopHelper.m_currentHelicopterMode = EHelicopterMode.SupportHeal;
      }
      int num = Util.GetMinValidSupplyHelicopterDeployTroopValueOnTray ();
      if (m_troopHelper.m_remainingPopCap < num || num == 0) {
        DisableTransportingVisuals ();
        m_troopHelper.m_currentHelicopterMode = EHelicopterMode.SupportHeal;
      }
    }
    // A rally takes priority: the healer flies on until the final waypoint is reached and only
    // then goes back to healing.
    if (IsRallying ()) {
      if (m_waypointer.IsFinalDestinationReached ()) {
        m_isRallying = false;
        m_targetSelector.Reset ();
      } else {
        if (!m_isMoving) {
          StartMoveAnimation ();
          m_isMoving = true;
        }
        m_waypointer.Update (m_ec, GetSpeed ());
        return;
      }
    }
    if (m_bestHealingCandidate == null) {
      if (m_currentTarget == null) {
        m_searchForWoundedTargets = true;
      }
      return;
    }
    bool flag = false;
    if (m_currentTarget != null) {
      if (m_currentTarget.IsDead ()) {
        StateReset ();
        m_searchForWoundedTargets = true;
        return;
      }
      flag = Util.RangeCheck (m_troopHelper.attackRadius, m_ec.isobody.position, m_currentTarget);
      // The healer drops a target that has moved more than 0.3 from where it stood when chosen,
      // and then searches again.
      if (UnityEngine.Vector3.Distance (m_targetStartingLocation, m_currentTarget.isobody.position) > DISTANCE_TOO_FAR_FROM_HEALING_TARGET) {
        StateReset ();
        m_searchForWoundedTargets = true;
        return;
      }
    }
    // Any attempt in range marks the target as healed, so the next search looks for another
    // candidate. A heal is only applied below full health, and it is added to the cooldown rather
    // than replacing it.
    if (m_attackCooldown <= 0f && m_currentTarget != null && !m_currentTarget.IsDead () && flag) {
      m_healed_target = true;
      if (m_currentTarget.GetHealth () < m_currentTarget.GetMaxHealth ()) {
        m_attackHelper.attackTarget = m_currentTarget;
        m_attackHelper.Attack ();
        m_attackCooldown += m_troopHelper.GetAttackSpeedWithBonuses ();
      }
    }
    if (m_currentTarget == null || m_bestHealingCandidate != null) {
      if (m_bestHealingCandidate != null && !m_bestHealingCandidate.IsDead ()) {
        EntityController best = m_bestHealingCandidate;
        if (best == null || best.IsDead () || best.IsWall ()) {
          StateReset ();
          m_searchForWoundedTargets = true;
          return;
        }
        // The healer switches to a better candidate only when it has no target, or when it is in
        // range of or has arrived at the current one. The new path is a single waypoint at the
        // candidate's position.
        if (m_currentTarget != null && (flag || m_waypointer.IsFinalDestinationReached ()) || m_currentTarget == null) {
          if (best != m_currentTarget) {
            m_healed_target = false;
            m_targetStartingLocation = best.isobody.position;
            m_currentTarget = best;
            m_waypointer.ClearWaypoints ();
            m_waypointer.SetAllWaypointsForPath (new System.Collections.Generic.List<UnityEngine.Vector3> {
              best.isobody.position
            });
          }
        }
      }
    }
    StartMoveAnimation ();
    // The healer holds position while in range or at its waypoint. Otherwise it flies on, and the
    // move animation is kept either way.
    if (flag || m_waypointer.IsFinalDestinationReached ()) {
      if (m_isMoving) {
        m_isMoving = false;
      }
    } else {
      if (!m_isMoving) {
        m_isMoving = true;
      }
      m_waypointer.Update (m_ec, GetSpeed ());
    }
  }

  private void BeginBehaviorTransport () {
    m_troopHelper.m_currentHelicopterMode = EHelicopterMode.SupportTransport;
    m_currentBehavior = (System.Action)BehaviorTransport;
    // The progress bar starts hidden but full. UpdateProgressBar shows it and lowers it as troops
    // are used up.
    Overlay overlayComponent = m_ec.GetOverlayComponent ();
    if (overlayComponent != null) {
      overlayComponent.SetProgressBarActive (visibility: false, TagEnum.deploy_timer);
      if (overlayComponent.progressBar != null) {
        m_slider = overlayComponent.progressBar.GetComponent<UISlider> ();
        if (m_slider != null) {
          m_slider.value = 1f;
        }
      }
    }
  }

  private void BehaviorTransport () {
    bool flag = true;
    // Reaching the final waypoint ends transport and starts healing.
    if (!m_waypointer.IsFinalDestinationReached ()) {
      int num = Util.GetMinValidSupplyHelicopterDeployTroopValueOnTray ();
      if (m_troopHelper.m_remainingPopCap <= 0) {
        DisableTransportingVisuals ();
      } else if (m_troopHelper.m_remainingPopCap < num || num == 0) {
        DisableTransportingVisuals ();
      } else {
        UpdateProgressBar ();
      }
      // The search runs once per trip, because the callback sets the direct-travel flag or a
      // target right away. Troops can surround the target only when they could be placed at the
      // destination.
      if (!m_isTravelingToDirectTarget && m_currentTarget == null) {
        bool useSurround = Util.CanPlaceTroops (m_targetLocation) == Util.TroopDropResult.CanPlace;
        m_targetSelector.Search (useSurround, m_targetLocation, delegate (EntityController target, System.Collections.Generic.List<UnityEngine.Vector3> path) {
          // If the behavior has already changed from transport when the callback runs, the result
          // is ignored.
          if (m_currentBehavior != (System.Action)BehaviorTransport) {
          } else {
            m_isTravelingToDirectTarget = true;
            if (target != null) {
              m_currentTarget = target;
              m_waypointer.ClearWaypoints ();
              m_waypointer.ResetHeliState ();
              // With a target, the helicopter flies to the point of the target's attack bounds
              // nearest to it. Without one, PathTo keeps the bare path because the direct-travel
              // flag is already set.
              UnityEngine.Vector3 path2 = m_currentTarget.GetAttackBounds ().ClosestPoint (Util.V2D (m_ec.isobody.position));
              m_waypointer.SetAllWaypointsForPath (path2);
              target.PlayParticle (TagEnum.air_target);
            } else {
              PathTo (m_targetLocation);
              ParticleEffectsMgr.instance.Play (TagEnum.air_target, IsoTransform.iso2Screen (m_targetLocation), 3, -1, null);
            }
          }
        });
      }
    } else {
      EndBehaviorTransport ();
      return;
    }
    StartMoveAnimation ();
    if (flag) {
      if (!m_isMoving) {
        m_isMoving = true;
      }
      m_waypointer.Update (m_ec, GetSpeed ());
    }
  }

  public void UpdateProgressBar () {
    Overlay overlayComponent = m_ec.GetOverlayComponent ();
    if (overlayComponent != null) {
      overlayComponent.SetProgressBarActive (visibility: true, TagEnum.deploy_timer);
    }
    if (m_slider != null) {
      // Shows the remaining troops as a fraction of the troops carried per use, with a floor of 0.
      // For example, 3 left out of 6 gives 0.5.
      float num = m_troopHelper.numUnitsDeployedPerUse;
      float num2 = m_troopHelper.m_remainingPopCap;
      m_slider.value = UnityEngine.Mathf.Max (0f, num2 / num);
    }
  }

  private void EndBehaviorTransport () {
    m_isAttacking = false;
    // The healer behavior starts with StateReset, which drops the transport target and waypoints.
    BeginBehaviorTransportHealer ();
  }

  private void DisableTransportingVisuals () {
    Overlay overlayComponent = m_ec.GetOverlayComponent ();
    if (overlayComponent != null) {
      overlayComponent.SetProgressBarActive (visibility: false, TagEnum.deploy_timer);
    }
    m_ec.HideRangeRadiusGraphic ();
  }

  /// <summary>
  /// The distance the healing target may move from its starting position before the healer drops
  /// it. It is compared with Vector3.Distance in BehaviorTransportHealer.
  /// </summary>
  private static float DISTANCE_TOO_FAR_FROM_HEALING_TARGET = 0.3f;
}
