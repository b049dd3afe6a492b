/*
 * Turns raw finger, gesture and mouse-scroll events from the static observers into selection,
 * drag-moving, taps and camera motion. A press records the object under the finger, drags past a
 * DPI-scaled threshold mark the finger as swiping, and a lift either commits a finished move or
 * raises a tap. OnTap then branches to home handling (select, harvest, double tap) or away
 * handling (troop, spell, donated or mercenary drops through DoBattleAction). Selection lives in
 * SelectedObject, m_lastSelectedObject and the static currentlySelectedObject, and DoSelect,
 * DoUnselect and DoMove keep them in step. The lock flags gate these paths, and OnSwipe's
 * subscription must stay in step with m_isLocked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class GameInputArbitrator {
    /// <summary>
    /// Does the actual picking of objects under a screen point and the citizen lookups used by home
    /// taps.
    /// </summary>
    private readonly InputHandlerHelper m_helper = new InputHandlerHelper();

    /// <summary>
    /// Seconds between taps fired while a finger is held still; 0.12 s gives roughly eight taps per
    /// second.
    /// </summary>
    public const float REPEAT_HOLD_TAP_COOLDOWN = 0.12f;
    /// <summary>
    /// A still finger must be down longer than this many seconds before repeated taps begin.
    /// </summary>
    public const float REPEAT_HOLD_TIME = 0.5f;
    /// <summary>
    /// Padding in iso units added to small objects when testing whether a press landed on the
    /// selection, so thin objects are easier to grab.
    /// </summary>
    public const float SWIPE_SELECTED_RADIUS = 0.5f;
    /// <summary>
    /// A swipe whose delta magnitude is at or below this is not treated as dragging the selection.
    /// </summary>
    public const float SWIPE_MINIMUM_DISTANCE = 0.1f;

    /// <summary>
    /// Static copy of the home selection for code that has no reference to this arbitrator;
    /// DoSelect's home branch sets it and DoUnselect clears it, but the away branch of DoSelect
    /// leaves it untouched.
    /// </summary>
    public static EntityController currentlySelectedObject;

    /// <summary>
    /// Pixel distance a finger must travel from where it started before it counts as swiping: 25
    /// scaled by the DPI factor and rounded, so a factor of 2 gives 50 and 1.5 gives 38.
    /// </summary>
    public int DragTreshold { get { return (int)Math.Round(25 * Util.DpiFactor()); } }

    /// <summary>
    /// Replaced by a new instance in Init, so any serialized value only lasts until Init runs.
    /// </summary>
    [SerializeField]
    private CameraHelper m_cameraHelper;
    /// <summary>
    /// Camera handler used instead of m_cameraHelper whenever GlobalVars.worldWarMode is set.
    /// </summary>
    private WWCameraHelper m_wwCameraHelper;
    private bool m_createSelectedMode;
    private bool m_deleteMode;
    private bool m_enableRepeatHoldTap;
    private bool m_isSelectionLocked;
    private TouchScreenKeyboard m_keyboard;
    /// <summary>
    /// Home-mode selection that DoUnselect works on and DoSelect compares against; it can stay set
    /// after SelectedObject is cleared, for example by UnlockSelection.
    /// </summary>
    private EntityController m_lastSelectedObject;
    /// <summary>
    /// Set by DoMove on every drag step and cleared when DoUnselect finishes the move; while it is
    /// true, lifts and unselects treat the selection as mid-move.
    /// </summary>
    private bool m_moveHappened;
    /// <summary>
    /// Set from DoMove's nudge argument; a lift does not commit a nudged move.
    /// </summary>
    private bool m_nudge;
    private TagEnum m_objectToCreate;
    private int m_objectToCreateLevel;
    /// <summary>
    /// Finger and iso position of the current tap, stored by OnTap before the home or away handlers
    /// run, because those handlers read these fields instead of taking parameters.
    /// </summary>
    private IInput m_onTapFinger;
    private Vector3 m_onTapIsoPos;
    /// <summary>
    /// Where the selection stood when the current drag began, used to restore it on an invalid drop
    /// and to clear and refresh the old footprint on a valid one.
    /// </summary>
    private Vector3 m_originalPositionBeforeMove;
    /// <summary>
    /// Counts down by frame time while a hold repeats taps; a tap fires each time it reaches zero.
    /// </summary>
    private float m_repeatHoldTapCooldown;
    private bool m_selectedDonatedTroops;
    private bool m_selectedMercenaryArmy;
    private bool m_spellSelectedMode;
    /// <summary>
    /// Object under the finger at press time; OnSwipe drags the selection only when this is the
    /// selection or part of its expanded selection, and lifting clears it.
    /// </summary>
    private EntityController m_touchDownObject;
    /// <summary>
    /// Result of the last placement check in DoMove; DoUnselect commits the move when true and
    /// rolls it back when false.
    /// </summary>
    private bool m_validMoveLocation;
    /// <summary>
    /// True while OnSwipe is unsubscribed for a camera lock, so unlocking and ResetEverything know
    /// whether to add it back without subscribing it twice.
    /// </summary>
    private bool m_isLocked;
    /// <summary>
    /// Ids of fingers that have passed the drag threshold; while any are present, taps and repeated
    /// taps are suppressed.
    /// </summary>
    private HashSet<int> m_swipingFingers = new HashSet<int>();

    /// <summary>
    /// The object currently acted on by taps, swipes and moves in both home and away play.
    /// </summary>
    public EntityController SelectedObject {
        get;
        private set;
    }

    /// <summary>
    /// When true, DoUnselect still ends a move and hides arrows but keeps the selection fields and
    /// the action window.
    /// </summary>
    public bool IsFTUESelectionLocked {
        get;
        private set;
    }

    #region Life cycle

    /// <summary>
    /// GlobalVars.lastInputTime is refreshed by finger presses, Init and ResetEverything, so this
    /// reports whether no press has happened for longer than IDLE_TIMEOUT.
    /// </summary>
    public bool HasBeenIdle() {
        return Main.GetLocalTime() - GlobalVars.lastInputTime > GlobalVars.IDLE_TIMEOUT;
    }

    public Camera MainCamera
    {
        get
        {
           return Camera.main;
        }
    }
    /// <summary>
    /// Clears every selection, mode and move flag back to the starting state, leaving the input
    /// subscriptions as they are apart from the swipe handler.
    /// </summary>
    public void ResetEverything() {
        currentlySelectedObject = null;
        m_createSelectedMode = false;
        m_deleteMode = false;
        m_enableRepeatHoldTap = false;
        m_isSelectionLocked = false;
        m_lastSelectedObject = null;
        m_moveHappened = false;
        m_nudge = false;
        m_objectToCreateLevel = 0;
        m_selectedDonatedTroops = false;
        m_selectedMercenaryArmy = false;
        SelectedObject = null;
        m_spellSelectedMode = false;
        IsFTUESelectionLocked = false;
        m_touchDownObject = null;
        m_validMoveLocation = false;
        // A camera lock removed OnSwipe, so it is added back here before the lock flag is cleared;
        // when input is disabled, EnableInput will subscribe it later, because by then m_isLocked
        // is false.
        if (m_isLocked && GlobalVars.inputEnabled) {
            GestureObserver.Swiped += OnSwipe;
        }
        m_isLocked = false;
        GlobalVars.lastInputTime = Main.GetLocalTime();
    }

    /// <summary>
    /// Creates both camera helpers before subscribing, since the swipe, pinch and scroll handlers
    /// call into them straight away.
    /// </summary>
    public void Init() {
        m_cameraHelper = new CameraHelper();
        m_wwCameraHelper = new WWCameraHelper();
        EnableInput();
        GlobalVars.lastInputTime = Main.GetLocalTime();
    }

    public void EnableInput() {
        // Unsubscribing first prevents any handler from being attached twice if this is called
        // while input is already enabled.
        DisableInput();
        // DisableInput always leaves the flag false, so this block runs on every call.
        if (!GlobalVars.inputEnabled) {
            FingerObserver.FingerPlaced += OnFingerPlaced;
            FingerObserver.FingerActive += OnFingerActive;
            FingerObserver.FingerLifted += OnFingerLifted;
            // Swipe stays off while the camera is locked; UnlockCamera or UnlockCameraPan adds it
            // back.
            if (!m_isLocked) {
                GestureObserver.Swiped += OnSwipe;
            }
            GestureObserver.Pinched += OnPinch;
            MouseObserver.Scrolled += OnMouseScrolled;
            GlobalVars.inputEnabled = true;
        }
    }

    /// <summary>
    /// Removes every handler EnableInput added and clears the shared flag; does nothing when input
    /// is already off.
    /// </summary>
    public void DisableInput() {
        if (GlobalVars.inputEnabled) {
            FingerObserver.FingerPlaced -= OnFingerPlaced;
            FingerObserver.FingerActive -= OnFingerActive;
            FingerObserver.FingerLifted -= OnFingerLifted;
            GestureObserver.Swiped -= OnSwipe;
            GestureObserver.Pinched -= OnPinch;
            MouseObserver.Scrolled -= OnMouseScrolled;
            GlobalVars.inputEnabled = false;
        }
    }
    
    /// <summary>
    /// Stops camera panning and selection dragging by dropping the swipe handler, and forgets
    /// fingers already marked as swiping so a lift does not count them; repeated calls do nothing
    /// while locked.
    /// </summary>
    public void LockCamera() {
        if (!m_isLocked) {
            m_swipingFingers.Clear();
            GestureObserver.Swiped -= OnSwipe;
            m_isLocked = true;
        }
    }


    /// <summary>
    /// Does the same work as LockCamera and shares the same m_isLocked flag, so either unlock
    /// method undoes either lock.
    /// </summary>
    public void LockCameraPan() {
        if (!m_isLocked) {
            m_swipingFingers.Clear();
            GestureObserver.Swiped -= OnSwipe;
            m_isLocked = true;
        }
    }

    /// <summary>
    /// Only resubscribes when a lock is active, which keeps OnSwipe attached at most once.
    /// </summary>
    public void UnlockCameraPan() {
        if (m_isLocked) {
            GestureObserver.Swiped += OnSwipe;
            m_isLocked = false;
        }
    }

    /// <summary>
    /// Same as UnlockCameraPan; the m_isLocked check stops a second subscription.
    /// </summary>
    public void UnlockCamera() {
        if (m_isLocked) {
            GestureObserver.Swiped += OnSwipe;
            m_isLocked = false;
        }
    }

    #endregion

    #region Input

    /// <summary>
    /// Records which object the press began on so a later swipe can decide whether to drag the
    /// selection or pan the camera.
    /// </summary>
    private void OnFingerPlaced(IInput finger) {
        using (new ScopeProfiler("GameInputArbitrator.OnFingerPlaced", ProfileCategory.General)) {
            // Check if a new object has already been selected and the finger was touching the new selected object.
            if (SelectedObject != null && IsFingerTouchingSelected(finger.Position)) {
                m_touchDownObject = SelectedObject;
            } else {
                // With no selection, or a press outside it, the helper's pick decides the
                // touch-down object, which may be null for bare terrain.
                m_touchDownObject = m_helper.pickObject(finger);
            }
            GlobalVars.lastInputTime = Main.GetLocalTime();
        }
    }


    /// <summary>
    /// Public pass-through to the helper's pick, letting other code pass the current selection as a
    /// hint.
    /// </summary>
    public EntityController PickObject(Vector3 screenPos, EntityController currentSelection=null) {
        return m_helper.pickObject(screenPos, currentSelection);
    }

    /// <summary>
    /// Runs every frame while a finger is down and drives both swipe detection and hold-to-repeat
    /// tapping.
    /// </summary>
    private void OnFingerActive(IInput finger) {
        using (new ScopeProfiler("GameInputArbitrator.OnFingerActive", ProfileCategory.General)) {
            // A finger is not marked as swiping once repeated tapping has started, so small drift
            // during a hold does not cancel it.
            if (!m_enableRepeatHoldTap && Vector3.Distance(finger.OriginalPosition, finger.Position) > DragTreshold) {
                m_swipingFingers.Add(finger.Id);
            }
            // Any swiping finger cancels repeated taps and rearms the cooldown to a full interval.
            if (m_swipingFingers.Count > 0) {
                m_enableRepeatHoldTap = false;
                m_repeatHoldTapCooldown = REPEAT_HOLD_TAP_COOLDOWN;
            } else {
                // Holding repeats taps only away from the peaceful home. Example: held 0.5 s,
                // cooldown at 0 after the last lift, so the first repeat tap fires this frame and
                // then every 0.12 s.
                if ((Main.getTime() - finger.TimeOfOrigin) > REPEAT_HOLD_TIME && !Main.GetInstance().IsAtPeacefulHome()) {
                    m_enableRepeatHoldTap = true;
                }
                if (m_enableRepeatHoldTap) {
                    // Frame time is subtracted, so tap frequency does not depend on frame rate
                    // beyond one frame of jitter.
                    m_repeatHoldTapCooldown -= Time.deltaTime;
                    if (m_repeatHoldTapCooldown <= 0) {
                        m_repeatHoldTapCooldown = REPEAT_HOLD_TAP_COOLDOWN;
                        OnTap(finger);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Ends a touch: clears hold and touch-down state, commits a finished drag, and raises a single
    /// tap when nothing swiped.
    /// </summary>
    private void OnFingerLifted(IInput finger) {
        using (new ScopeProfiler("GameInputArbitrator.OnFingerLifted", ProfileCategory.General)) {

            // skip HUD touchdowns
            if (finger.IsOnLayer(Camera.main, LayerMask.NameToLayer("UIPrefabs"))) {
                // A lift over the UI layer only forgets the finger; no tap, move commit or
                // unselect happens.
                m_swipingFingers.Remove(finger.Id);
                return;
            }

            // Lifting one finger of a multi-finger gesture briefly pauses camera dampening so the
            // remaining fingers do not fling the view.
            if (GestureObserver.Instance.Count > 1) {
                Main.GetInstance().PauseCameraDampening(0.25f);
            }

            // Zero, not a full interval, so the next hold fires its first repeated tap as soon as
            // it qualifies.
            m_repeatHoldTapCooldown = 0;
            m_enableRepeatHoldTap = false;
            m_touchDownObject = null;

            // A drag that ended on a valid spot is committed through DoUnselect; invalid drags
            // stay selected until the next unselect rolls them back.
            if (m_moveHappened && m_validMoveLocation && !m_nudge) {
                bool reselect = false;
                EntityController lastSelectedObject = SelectedObject;
                RailsMgr rails = RailsMgr.Instance;
                // During a UI-only rail step the object must stay selected, so it is reselected
                // after the commit.
                if (rails.IsEnabled()) {
                    RailStep currentStep = rails.CurrentStep();
                    if (currentStep != null && currentStep.HasTags(TagEnum.ui) && !currentStep.HasTags(TagEnum.allow_freedom)) {
                        reselect = true;
                    }
                }
                DoUnselect(false);
                if (reselect) {
                    // DoSelect returns early for the object held in m_lastSelectedObject, which an
                    // expanded selection keeps after a valid commit, so it is cleared first.
                    m_lastSelectedObject = null;
                    DoSelect(lastSelectedObject);
                }
            }

            // Check if count is 1 to make sure we only register a tap when the last finger is lifted.
            if (m_swipingFingers.Count == 0 && GestureObserver.Instance.Count == 1) {
                // Only the last finger of a gesture with no swiping fingers produces a tap, so
                // pinches and pans do not tap.
                OnTap(finger);
            }
            // Removal happens after the tap check so this finger's own swiping state still
            // suppresses its tap.
            m_swipingFingers.Remove(finger.Id);
        }
    }

    public void OnEndAttack() {
        // Clears selection and, at home, the selection references DoUnselect may have left behind,
        // and restores camera dampening.
        Reset();
    }

    public void OnStartAttack() {
        DoUnselect(false);
    }

    public void OnOpenWindow() {
        // Selection is unlocked first because DoUnselect returns early at home while the selection
        // is locked.
        Main.GetInstance().GameInput.UnlockSelection();
        Main.GetInstance().GameInput.DoUnselect(false);
        // Opening a window also drops pending market purchases, inventory and attack-history
        // claims, and shipments on every shipment provider and temple.
        if (WinMgr.GetInstance().HasMarketWinBeenOpened()) {
            WinMgr.GetInstance().marketWin.itemPurchaser.CancelPurchase(true);
            WinMgr.GetInstance().marketWin.CancelInventoryClaim();
        }
        if(WinMgr.GetInstance().IsAttackHistoryWinInit()) {
            WinMgr.GetInstance().attackHistoryWin.CancelClaims();
        }
        foreach (EntityController shipmentProvider in Main.GetInstance().tagQuery.Get(TagEnum.shipment_provider)) {
            shipmentProvider.CancelShipment();
        }
        foreach (EntityController temple in Main.GetInstance().tagQuery.Get(TagEnum.temple)) {
            temple.CancelShipment();
        }
    }

    /// <summary>
    /// When set, away terrain taps drop donated troops instead of running a battle action.
    /// </summary>
    public void SetDonatedTroopsSelected(bool onOff) {
        m_selectedDonatedTroops = onOff;
    }

    /// <summary>
    /// When set, and donated troops are not selected, away terrain taps drop the mercenary army.
    /// </summary>
    public void SetMercenaryArmySelected(bool onOff) {
        m_selectedMercenaryArmy = onOff;
    }

    // Flattened the vector2 check out from checking as world position
    public bool IsFingerTouchingSelected(Vector2 position) {
        // Needs a non-null SelectedObject. Compares the touch's iso point with the selection's
        // position on each axis separately, so the hit area is a square of half-width equal to the
        // bounds' x extent.
        float distance = SelectedObject.isobody.GetBounds().extents.x;
        Vector3 selectedPosition = SelectedObject.isobody.position;
        Vector3 isoPosition = IsoTransform.screen2Iso(Camera.main.ScreenToWorldPoint(position));

        float deltaX = Mathf.Abs(selectedPosition.x - isoPosition.x);
        float deltaY = Mathf.Abs(selectedPosition.y - isoPosition.y);
        float adjustedDist = distance;
        // Small objects get padding. Example: extent 0.4 becomes 0.9, so a touch 0.8 away on x and
        // 0.3 on y counts as a hit; extent 1.5 stays 1.5.
        if (distance <= SWIPE_SELECTED_RADIUS) {
            adjustedDist = distance + SWIPE_SELECTED_RADIUS;
        }
        if (deltaX <= adjustedDist && deltaY <= adjustedDist) {
            return true;
        } else {
            return false;
        }
    }

    /// <summary>
    /// Decides per swipe frame between dragging the selection and moving the camera.
    /// </summary>
    private void OnSwipe(Gesture gesture) {

        // Swipes during repeated tapping are ignored entirely, including camera panning.
        if (m_enableRepeatHoldTap) {
            return;
        }
        // Dragging needs a selection, a single-finger gesture, a swipe longer than the minimum and
        // a press that began on an object.
        if (SelectedObject != null && GestureObserver.Instance.Count == 1 && gesture.DeltaSwipe.magnitude > SWIPE_MINIMUM_DISTANCE && m_touchDownObject != null) {
            if (SelectedObject == m_touchDownObject || ((SelectedObject.IsSelectionExpanded() && SelectedObject.IsInExpandedSelection(m_touchDownObject)))) {
                bool doMove = true;
                // Only the first input in the gesture is checked; a real finger must be in the
                // Moved state, while non-finger inputs such as the mouse leave doMove true.
                foreach (IInput finger in gesture) {
                    Finger touch = finger as Finger;
                    if (touch != null) {
                        doMove = touch.State == FingerState.Moved;
                    }
                    break;
                }
                if (doMove) {
                   
                    DoMove2(gesture.Position);
                    // DoMove ignores objects without the moveable tag outside god mode, so for
                    // those the swipe also pans the camera instead of doing nothing.
                    if (!SelectedObject.GetTagComponent().HasTag(TagEnum.moveable) && !Main.godMode) {
                        m_cameraHelper.OnSwipe(gesture);
                    }
                    return;
                }
            }
        }
        // Reached when no drag applies; world-war mode uses its own camera handler.
        if (!GlobalVars.worldWarMode) {
            m_cameraHelper.OnSwipe(gesture);
        }
        else {
            m_wwCameraHelper.OnSwipe(gesture);
        }
    }

    /// <summary>
    /// Pinch zoom is skipped during repeated tapping, like swipes, and otherwise goes to the camera
    /// handler for the current mode.
    /// </summary>
    private void OnPinch(Gesture gesture) {
        if (m_enableRepeatHoldTap) {
            return;
        }
        if (!GlobalVars.worldWarMode) {
            m_cameraHelper.OnPinch(gesture);
        }
        else {
            m_wwCameraHelper.OnPinch(gesture);
        }
    }

    /// <summary>
    /// Mouse scroll is not blocked by repeated tapping and goes straight to the camera handler for
    /// the current mode.
    /// </summary>
    private void OnMouseScrolled(Mouse mouse) {
        if (!GlobalVars.worldWarMode) {
            m_cameraHelper.OnMouseScrolled(mouse.DeltaScroll);
        }
        else {
            m_wwCameraHelper.OnMouseScrolled(mouse.DeltaScroll);
        }
    }
    
    #endregion

    /// <summary>
    /// Runs when an attack ends.
    /// </summary>
    private void Reset() {
        DoUnselect(false);
        // At home DoUnselect leaves these set while the selection is locked or FTUE-locked, so
        // they are cleared directly here.
        if (Main.GetInstance().IsAtPeacefulHome()) {
            SelectedObject = null;
            m_lastSelectedObject = null;
            m_nudge = false;
        }
        EnableCameraDampening();
    }

    /// <summary>
    /// Polled; runs the typed text once the touch keyboard reports done, then drops the keyboard so
    /// the command runs only once.
    /// </summary>
    public void ExecuteKeyboardCommand() {
        if (m_keyboard != null && m_keyboard.done) {
            Main.GetInstance().terminalHelper.ExecuteTerminalCommand(m_keyboard.text);
            m_keyboard = null;
        }
    }

    /// <summary>
    /// Selects the given object and keeps it selected through later unselects until
    /// FTUEUnlockSelection.
    /// </summary>
    public void FTUELockSelection(EntityController objectToSelect) {
        DoUnselect(false);
        DoSelect(objectToSelect);
        IsFTUESelectionLocked = true;
    }

    /// <summary>
    /// Also clears the move flag so a move made during the locked step is not committed or rolled
    /// back by the next unselect.
    /// </summary>
    public void FTUEUnlockSelection() {
        IsFTUESelectionLocked = false;
        m_moveHappened = false;
    }

    /// <summary>
    /// Selects an object and then blocks DoSelect and DoUnselect at home until UnlockSelection.
    /// </summary>
    public void LockSelection(EntityController objectToSelect) {
        DoUnselect(false);
        // Must run before the flag is set, because DoSelect returns early at home while the
        // selection is locked.
        DoSelect(objectToSelect);
        m_isSelectionLocked = true;
    }

    /// <summary>
    /// Only acts while locked. Keeping the old selection in m_lastSelectedObject means the next
    /// DoUnselect still cleans it up, and DoSelect ignores that same object until then.
    /// </summary>
    public void UnlockSelection(bool forgetLastSelectedObject = false) {
        if (m_isSelectionLocked) {
            if (SelectedObject != null) {
                SelectedObject.display.EndFullFrontal();
            }
            m_isSelectionLocked = false;
            if (forgetLastSelectedObject) {
                m_lastSelectedObject = null;
            } else {
                m_lastSelectedObject = SelectedObject;
            }
            SelectedObject = null;
        }
    }

    public bool IsSelectionLocked() {
        return m_isSelectionLocked;
    }

    public CameraHelper GetCameraHelper() {
        return m_cameraHelper;
    }

    public WWCameraHelper GetWWCameraHelper() {
        return m_wwCameraHelper;
    }

    #region Object Manipulation

    /// <summary>
    /// Toggles the delete flag.
    /// </summary>
    public void ToggleDeleteMode() {
        m_deleteMode = !m_deleteMode;
    }

    /// <summary>
    /// At home this ends any move on m_lastSelectedObject, committing or rolling it back, then
    /// clears selection; away it only drops SelectedObject and its unit circle.
    /// </summary>
    public void DoUnselect(bool reselect = false) {
        if (Main.GetInstance().IsAtPeacefulHome()) {
            // A locked selection is left completely alone, including any move in progress.
            if (m_isSelectionLocked) {
                return;
            }
            if (m_lastSelectedObject != null) {
                // A drag is resolved here on the valid flag from the last DoMove step.
                if (m_moveHappened) {
                    if (!m_validMoveLocation) {
                        AudioMgr.Play(TagEnum.building, AudioClipAction.Invalid);
                    }
                    Vector3 isobodyPosition = m_lastSelectedObject.isobody.position;

                    if (m_validMoveLocation) {
                        Vector3 boxDimension = m_lastSelectedObject.isobody.box;
                        // Expanded selections place their own members, so the single-object
                        // placement below is skipped.
                        if (m_lastSelectedObject.IsSelectionExpanded()) {
                            // Each object is responsible for its own positioning now.
                            m_lastSelectedObject.UpdateSelectedWorldLocations(boxDimension);
                        } else {
                            // While a building is being purchased the world placement is not done
                            // here.
                            if (!GlobalVars.isPurchasingBuilding) {
                                // The old footprint is cleared only when DoMove recorded an
                                // original position for this drag.
                                if (m_useOriginalPosition) {
                                    Main.GetInstance().m_world.RemoveObjectBuildingFromLocation(m_lastSelectedObject, m_originalPositionBeforeMove);
                                }
                                Main.GetInstance().m_world.StartObjectBuilding(m_lastSelectedObject);
                                Main.GetInstance().m_world.CompleteObjectBuilding(m_lastSelectedObject);
                                // Both the vacated and the new bounds need nav-grid updates so
                                // paths avoid the new spot and may cross the old one.
                                Main.GetInstance().RequestDelayedNavGridUpdate(
                                    new Bounds(
                                        m_originalPositionBeforeMove,
                                        boxDimension));
                                Main.GetInstance().RequestDelayedNavGridUpdate(
                                    new Bounds(
                                        isobodyPosition,
                                        boxDimension));
                            }
                        }
                    } else {
                        // Invalid drop: the object, or each member of an expanded selection, is
                        // put back where it was.
                        if (m_lastSelectedObject.IsSelectionExpanded()) {
                            m_lastSelectedObject.MoveSelectionBack();
                        } else {
                            if (m_lastSelectedObject.IsRotatable()) {
                                m_lastSelectedObject.MoveSelectionBack();
                            }
                            // Tweens are stopped first, or the tween started in DoMove would keep
                            // moving the object after it was put back.
                            m_lastSelectedObject.isobody.KillTweens();
                            m_lastSelectedObject.isobody.position = m_originalPositionBeforeMove;
                        }
                        if (m_lastSelectedObject.IsRotatable()) {
                            Main.GetInstance().m_world.CompleteObjectBuilding(m_lastSelectedObject);
                        }
                    }

                    m_lastSelectedObject.display.EndFullFrontal();

                    // Cleared before the hooks below so they and later taps see the move as
                    // finished.
                    m_moveHappened = false;
                    m_nudge = false;

                    //Run this on everything
                    m_lastSelectedObject.display.Blip();
                    m_lastSelectedObject.OnMoveComplete();
                    m_lastSelectedObject.display.OnMoveComplete();
                    m_lastSelectedObject.isobody.OnMoveComplete();
                    ParticleEffectsMgr.instance.Play(TagEnum.moveComplete, m_lastSelectedObject);
                    // The no-troops zone mesh depends on building positions, so it is rebuilt and
                    // pulsed after any move, valid or not.
                    Main.GetInstance().noTroopsZoneManager
                                    .GetComponent<NoTroopsZoneManager>().RebuildMesh();
                    Main.GetInstance().noTroopsZoneManager
                                    .GetComponent<NoTroopsZoneManager>().Pulse();
                    // A valid expanded-selection move keeps the group selected; an invalid one
                    // drops the selection fully.
                    if (m_lastSelectedObject.IsSelectionExpanded()) {
                        m_lastSelectedObject.display.SetMoveMode(false);
                        if (m_validMoveLocation) {
                            return;
                        } else {
                            m_lastSelectedObject.Unselect(reselect);
                            m_lastSelectedObject = null;
                            SelectedObject = null;
                            currentlySelectedObject = null;
                            ActionWinController.GetInstance().HideActionWin();
                            return;
                        }
                    }
                }
                // The map editor is told about the placement result even when no move happened,
                // using the current valid flag.
                if (GlobalVars.inMapEditorMode) {
                    if (!m_validMoveLocation) {
                        WinMgr.GetInstance().mapEditorWin.OnInvalidPlacement(m_lastSelectedObject);
                    } else if (m_validMoveLocation) {
                        WinMgr.GetInstance().mapEditorWin.OnValidPlacement(m_lastSelectedObject, m_originalPositionBeforeMove);
                    }
                }

                m_lastSelectedObject.display.SetMoveMode(false);
                if (m_lastSelectedObject.GetTagComponent().HasTag(TagEnum.moveable)) {
                    MovableArrows.HideArrows(m_lastSelectedObject);
                }
                // Under an FTUE lock the object keeps its selection and action window; otherwise
                // every selection reference is cleared.
                if (!IsFTUESelectionLocked) {
                    m_lastSelectedObject.display.SetSelectMode(false);
                    m_lastSelectedObject.Unselect(reselect);
                    m_lastSelectedObject = null;
                    currentlySelectedObject = null;
                    SelectedObject = null;
                    ActionWinController.GetInstance().HideActionWin();
                }
            }
        } else {
            // Away, m_lastSelectedObject and currentlySelectedObject are not touched, because
            // DoSelect's away branch never sets them.
            if (SelectedObject != null) {
                SelectedObject.Unselect(false);
            }
            if (SelectedObject != null) {
                // Removes the selection ring component from the unit's game object.
                UnityEngine.Object.Destroy(SelectedObject.GetComponent<SelectedUnitCircle>());
            }
            SelectedObject = null;
        }
    }

    private Vector3 getFirstIsoTouchPoint(IInput finger) {
        return getFirstIsoTouchPoint(finger.Position);
    }

    private Vector3 getFirstIsoTouchPoint(Gesture gesture) {
        return getFirstIsoTouchPoint(gesture.Position);
    }

    /// <summary>
    /// Converts a screen point to world space with z 0, then into the isometric coordinates used by
    /// bodies and placement checks.
    /// </summary>
    private Vector3 getFirstIsoTouchPoint(Vector2 vector2) {
        return IsoTransform.getInstance().screenToIso(MainCamera.ScreenToWorldPoint(new Vector3(vector2.x, vector2.y, 0)));
    }

    /// <summary>
    /// Screen-space entry point used by OnSwipe.
    /// </summary>
    private void DoMove2(Vector2 vector) {
        DoMove(getFirstIsoTouchPoint(vector));
    }

    public void SetMoveHappened(bool happened) {
        m_moveHappened = happened;
    }

    public bool GetMoveHappened() {
        return m_moveHappened;
    }

    public void SetValidMoveLocation(bool valid) {
        m_validMoveLocation = valid;
    }

    /// <summary>
    /// Stored by DoMove for DoUnselect, so the commit knows whether m_originalPositionBeforeMove
    /// was recorded for this drag.
    /// </summary>
    private bool m_useOriginalPosition;

    /// <summary>
    /// One drag step: clamps the target, moves the selection or its expanded group, and recomputes
    /// placement validity and footprint color. Repeated calls form one drag until DoUnselect resets
    /// m_moveHappened.
    /// </summary>
    public void DoMove(Vector3 newPosition, bool nudge = false, bool useOriginalPosition = true) {

        if (SelectedObject == null) return;

        // A rail step tagged disable_movement blocks all moves.
        if (RailsMgr.Instance.IsEnabled() && RailsMgr.Instance.CurrentStep().HasTags(TagEnum.disable_movement)) {
            return;
        }

        // God mode lets any object move; otherwise the object needs a tag component with moveable.
        if (!Main.godMode) {
            Tag tag = SelectedObject.GetTagComponent();
            if (tag == null) {
                return;
            }

            if (!tag.HasTag(TagEnum.moveable)) {
                return;
            }
        }

        m_nudge = nudge;

        // The requested point is clamped for the selected entity first, and all later steps use
        // the clamped point.
        Vector3 newPos = Util.EntityClamp(SelectedObject, newPosition);

        m_useOriginalPosition = useOriginalPosition;

        // First step of a drag: enter move mode, remember the start position when asked, and run
        // each start hook; later steps only report the new point.
        if (!m_moveHappened) {
            SelectedObject.display.SetMoveMode(true);
            if (m_useOriginalPosition) {
                m_originalPositionBeforeMove = SelectedObject.isobody.position;
            }
            SelectedObject.display.OnMoveStart();
            SelectedObject.isobody.OnMoveStart();
            SelectedObject.OnMoveStart(true);
        } else {
            SelectedObject.OnMoving(newPos);
        }

        if (SelectedObject.IsSelectionExpanded()) {
            // Group moves are given the touch-down object's position as the reference, which
            // OnSwipe guarantees is non-null; direct callers with an expanded selection need it
            // set too.
            SelectedObject.MoveSelection(m_touchDownObject.isobody.position, newPos);
        } else {
            SelectedObject.isobody.TweenToPosition(newPos);
            if (SelectedObject.display.HasShadow()) {
                SelectedObject.display.UpdateShadowPosition();
            }
        }

        // Validity is recomputed on every step, so only the final position matters when DoUnselect
        // commits or rolls back.
        m_moveHappened = true;
        if (SelectedObject.IsSelectionExpanded()) {
            m_validMoveLocation = SelectedObject.CanPlaceSelection();
        } else {
            bool placementAllowed = Util.BuildingPlacementAllowed(SelectedObject);
            if (!placementAllowed) {
                SelectedObject.display.SetFootprintColor(Color.red);
                m_validMoveLocation = false;
            } else {
                SelectedObject.display.SetFootprintColor(Color.green);
                m_validMoveLocation = true;
            }
        }
        if (GlobalVars.inMapEditorMode) {
            WinMgr.GetInstance().mapEditorWin.OnObjectMove(SelectedObject, m_validMoveLocation);
        }
    }

    private void SummonTroop(TroopModel tm, Vector3 position) {
        TroopRequest tr = new TroopRequest();
        tr.model = tm;
        tr.position = position;
        Main.GetInstance().QueueTroopRequest(tr);
    }

    /// <summary>
    /// Handles an away terrain tap with no special drop mode: checks troop and spell state, finds a
    /// usable drop point, then queues a troop deploy or a spell cast, or posts a message explaining
    /// the refusal.
    /// </summary>
    private void DoBattleAction(Vector3 isoPos) {
        Vector3 placeLocation = isoPos;

        Util.TroopDropResult result;
        bool heliMode = false;
        bool heavyMode = false;
        bool transportMode = false;
        bool heliSupportTroopMode = false;

        TroopMgr troopMgr = Main.GetInstance().troopMgr;
        //reject conditions:
        //  - no active troop
        //  - no spells
        //  - no combat tactic
        if (
            !troopMgr.HasActiveTroop() &&
            !Main.GetInstance().pm.HasSpells &&
            SpellConfig.Get(SpellMgr.instance.ActiveSpell) != null &&
            !SpellConfig.Get(SpellMgr.instance.ActiveSpell).combatTactic
            ) {

            // The message differs by whether any troops remain at all or only the chosen type is
            // unavailable.
            if (!troopMgr.HasTroops()) {
                GlobalMessage.Add(String.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("input_deployed_all_troops"), UIMarkup.errorColor));
                return;
            } else {
                //there are troops but but none of that type
                GlobalMessage.Add(String.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("input_select_diff_troop"), UIMarkup.errorColor));
                return;
            }
        }

        // With no active troop and no spell, an air fighter or bomber type means its compound is
        // still cooling down, so the player is told instead of getting a drop error.
        if (!troopMgr.HasActiveTroop() &&
            SpellMgr.instance.ActiveSpell == TagEnum.NULL
        ) {
            TagEnum activeTroopType = troopMgr.GetActiveTroopType();

            // so player doesn't get confused when he leaves an air compound, taps another, and hasn't reached the original again
            if (
                Util.IsAirFighterUnit(activeTroopType) ||
                Util.IsAirBomberUnit(activeTroopType)) {
                int activeTroopLevel = Main.GetInstance().battleMgr.GetAttackerModel().GetTroopLevel(activeTroopType);
                GlobalMessage.Add(String.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("deploy_troop_cooldown"),
                                                Util.GetDisplayName(activeTroopType, activeTroopLevel)));
                return;
            }
        }

        // A transport type is refused while no transport of that type can deploy.
        if (SpellMgr.instance.ActiveSpell == TagEnum.NULL &&
            Util.IsTransportType(troopMgr.GetActiveTroopType()) &&
            !Main.GetInstance().battleMgr.IsAnyTransportDeployable(troopMgr.GetActiveTroopType())
        ) {
            GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("deploy_transport_cooldown"));
            return;
        }



        //evaluate some troop conditions:
        //  - activate heavy mode
        //    to allow placement of troops whose 
        //    height > placement height
        //  - transport mode
        //    if the active troop is a transport
        //  - support helicopter troop mode
        //    if a valid deployment type, and no spells are active
        if (troopMgr.HasActiveTroop()) {
            // Mode flags come from the active troop type at its current upgrade level and stay
            // false when no troop is active.
            TroopLevelConfig config = TroopConfig.GetLevelConfig(troopMgr.GetActiveTroopType(),
                                                                 TroopConfig.GetUpgradeLevel(troopMgr.GetActiveTroopType()));

            // Heavy troops skip the plain CanPlace requirement later on.
            heavyMode = config.maxHeight > 0;

            TagEnum activeTroopType = troopMgr.GetActiveTroopType();
            transportMode = Util.IsTransportType(activeTroopType);

            heliMode = Util.IsValidSupportHelicopterDeployType(activeTroopType) &&
                SpellMgr.instance.ActiveSpell == TagEnum.NULL;

            heliSupportTroopMode = Util.IsSupportHelicopterUnit(activeTroopType);
        }

        // Check for spell location 
        result = Util.CanCastSpell(placeLocation);
        // Transports must also pass the spell-cast location test; failing it stops the drop at
        // once.
        if (result != Util.TroopDropResult.CanPlace && transportMode) {
            GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("input_invalid_drop"));
            return;
        }

        // Check for troop deploy location
        result = Util.CanPlaceTroops(placeLocation);

        // Population to reserve on the chosen helicopter; -1 means nothing is reserved and any
        // helicopter with room qualifies.
        int reservedPop = -1;
        EntityController supportHelicopter = null;
        EntityController nearestBuildingToSupportHeli = null;
        
        if (heliMode) {
            // Support-helicopter drops can rescue a spot blocked only by a no-troop zone, as long
            // as the helicopter test does not call it invalid.
            Util.TroopDropResult troopsDir = Util.CanSupplyHelicopterDeployTroopAt(placeLocation);
            if (result == Util.TroopDropResult.NoTroopZone &&
                troopsDir != Util.TroopDropResult.InvalidLocation) {
                System.Collections.ObjectModel.ReadOnlyCollection<EntityController> supportHelicopters
                    = Main.GetInstance().tagQuery.Get(TagEnum.support_heli);
                if (supportHelicopters.Count > 0) {
                    TroopModel nextTroop = troopMgr.PeekActiveTroop(); 
                    if (nextTroop != null) {
                        // The cost is taken from the first helicopter's player data for the next
                        // queued troop.
                        reservedPop = TroopConfig.GetQueueCost(
                            supportHelicopters[0].pm, nextTroop.troopType, 
                            TroopConfig.GetUpgradeLevel(nextTroop.troopType)
                            );
                    }

                    bool anyInRange = false;
                    Vector3 dropPointV2D = Util.V2D(placeLocation);
                    // The first deploy-ready helicopter within its scan radius that has enough
                    // room wins. Example: cost 5, a helicopter with 3 left is skipped, one with 8
                    // left is chosen.
                    foreach (EntityController helicopter in supportHelicopters) {
                        if (helicopter.GetTroopHelper().CanSupportHelicopterModeDeployTroops()) {
                            float dist = Vector3.Distance(
                                dropPointV2D,
                                Util.V2D(helicopter.isobody.position)
                                );
                            if (dist <= helicopter.GetTroopHelper().deployScanRadius) {
                                anyInRange = true;
                                int currRemainingPopCap = helicopter.GetRemainingPopCap();
                                if (currRemainingPopCap > 0 && currRemainingPopCap >= reservedPop) {
                                    result = Util.TroopDropResult.CanPlace;
                                    supportHelicopter = helicopter;
                                    break;
                                }
                            }
                        }
                    }
                    //if not getting placed because of pop cap, give reason
                    if (supportHelicopter == null) {
                        // Helicopters in range but all too full get a pulse and a space message;
                        // none in range is an invalid drop.
                        if (anyInRange) {
                            Main.GetInstance().noTroopsZoneManager.GetComponent<NoTroopsZoneManager>().Pulse();
                            GlobalMessage.Add(
                                Main.GetInstance().miscMessagesMgr.GetWithLoc("input_support_heli_not_enough_space")
                                );
                            return;
                        } else {
                            GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("input_invalid_drop"));
                            return;
                        }
                    }
                }
            }

            // When the helicopter drop sits in a no-troop zone on a building, the drop point moves
            // onto that building's edge.
            if (supportHelicopter != null && 
                troopsDir == Util.TroopDropResult.NoTroopZone) {
                // See if we have a building nearby, if so use the direct path projection to from building to drop point as the enter location
                World world = Main.GetInstance().m_world;
                int gridX = world.GamePosToWorldPosX(placeLocation);
                int gridY = world.GamePosToWorldPosY(placeLocation);
                nearestBuildingToSupportHeli = world.GetBuildingAt(gridX, gridY);

                if (nearestBuildingToSupportHeli != null) {
                    Vector3 dropDir = placeLocation - Util.V2D(nearestBuildingToSupportHeli.isobody.position);
                    // Pushes 100 units beyond the drop point, away from the building centre, then
                    // takes the closest bounds point. Example: building at (0,0), tap at (3,0),
                    // projection (103,0), so the point lands on the building's +x face.
                    Vector3 projectedDir = placeLocation + dropDir.normalized * 100f;

                    placeLocation = nearestBuildingToSupportHeli.isobody.GetBounds().ClosestPoint(projectedDir);
                }
            }
        }

        // Process condition for deploying a spell or a troop
        if (SpellMgr.instance.ActiveSpell == TagEnum.NULL) {
            // Only troop drops are checked here; spells skip placement rules apart from the
            // transport test above.
            bool isValidPlacement = true;

            // Helicopter support troops fail only on InvalidLocation; other troops need CanPlace
            // unless heavy.
            if (heliSupportTroopMode) {
                if (result == Util.TroopDropResult.InvalidLocation) {
                    isValidPlacement = false;
                }
            } else if (!heavyMode &&
                result != Util.TroopDropResult.CanPlace) {
                isValidPlacement = false;
            }

            // An invalid spot still succeeds if a placeable point is found nearby, with
            // placeLocation updated by reference; otherwise the message says whether a no-troop
            // zone was the cause.
            if (!isValidPlacement && !Util.CanPlaceTroopsNearby(isoPos, ref placeLocation, 1)) {
                if (result == Util.TroopDropResult.NoTroopZone) {
                    Main.GetInstance().noTroopsZoneManager.GetComponent<NoTroopsZoneManager>().Pulse();
                    GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("input_troop_zone"));
                } else {
                    GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("input_invalid_drop"));
                }
                return;
            }
        }

        if (SpellMgr.instance.ActiveSpell == TagEnum.NULL) {
            // With no spell and no active troop nothing is deployed and nothing is shown.
            if (troopMgr.HasActiveTroop()) {
                TroopRequest troopRequest = new TroopRequest();
                troopRequest.model = troopMgr.RequestActiveTroop();
                troopRequest.position = placeLocation;

                // Population is taken from the helicopter now so taps before the troop spawns
                // cannot overfill it.
                if (supportHelicopter != null && reservedPop >= 0) {
                    // reserve some of the pop till the troop is created
                    supportHelicopter.ModifyRemainingPopCap(-reservedPop);

                    // assign target for slings deploying from helicopter
                    if (nearestBuildingToSupportHeli != null) {
                        troopRequest.model.targetUniqueId = nearestBuildingToSupportHeli.uniqueId;
                    }
                }

                // Queues the request, records the deploy and plays its sound, and marks the attack
                // as started by the player.
                Main.GetInstance().QueueTroopRequest(troopRequest);
                Main.GetInstance().pm.OnTroopDeployed(troopRequest.model.troopType);
                AudioMgr.Play(troopRequest.model.troopType, troopRequest.model.level, AudioClipAction.Place);
                Main.GetInstance().battleMgr.SetPlayerStartAttack();
            }
        } else if (Main.GetInstance().pm.GetSpellCount(SpellMgr.instance.ActiveSpell) < 1 &&
                   !SpellConfig.Get(SpellMgr.instance.ActiveSpell).combatTactic) {
            // A spell with no charges left is refused unless it is a combat tactic.
            GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("input_out_of_spell"),
                                            UIMarkup.errorColor,
                                            SpellMgr.instance.GetDisplayName(SpellMgr.instance.ActiveSpell)));
        } else if (SpellMgr.instance.ActiveSpell == TagEnum.perpetual_rally) {
            // Perpetual rally is cast only while at least one living entity is tagged
            // player_troop.
            bool enemyTargetExists = false;
            foreach (EntityController entity in Main.GetInstance().tagQuery.Get(TagEnum.player_troop)) {
                if (!entity.IsDead()) {
                    enemyTargetExists = true;
                    break;
                }
            }
            if (enemyTargetExists) {
                Main.GetInstance().QueueSpellCast(SpellMgr.instance.ActiveSpell, placeLocation);
            } else {
                GlobalMessage.Add(String.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("no_troops")));
            }
        } else {
            // Every other spell is queued at the final place location.
            Main.GetInstance().QueueSpellCast(SpellMgr.instance.ActiveSpell, placeLocation);
        }
    }
    #endregion

    public void Tick() {
    }

    /// <summary>
    /// Opens a single-line default touch keyboard; ExecuteKeyboardCommand polls it for the finished
    /// text.
    /// </summary>
    public void ShowKeyboard() {
        bool multiline = false;
        m_keyboard = TouchScreenKeyboard.Open(string.Empty, TouchScreenKeyboardType.Default, multiline);
    }

    /// <summary>
    /// Home tap on an object: plays sounds, harvests or explains why not, notifies tap listeners,
    /// then selects, reselects or double-taps.
    /// </summary>
    public void OnHomeObjectTap(EntityController picked) {
        // The tap sound is skipped for a quick re-tap of the same object and while selection is
        // locked.
        if (m_lastSelectedObject != picked || Main.getTime() - m_lastSelectedTime > GlobalVars.DOUBLE_TAP_TIME) {
            if (!IsSelectionLocked()) {
                AudioMgr.Play(picked.entityId, AudioClipAction.Tap);
            }
        }
        bool harvestHappened = false;

        // Rail steps can forbid gathering, debris clearing or hunting; such taps are dropped
        // before any other handling.
        if (RailsMgr.Instance.IsEnabled()) {
            if (RailsMgr.Instance.NoGather() && picked.GetTagComponent().HasTag(TagEnum.gatherable)) {
                return;
            }
            if (RailsMgr.Instance.NoDebris() && picked.GetTagComponent().HasTag(TagEnum.debris)) {
                return;
            }
            if (RailsMgr.Instance.NoHunt() && picked.GetTagComponent().HasTag(TagEnum.huntable)) {
                return;
            }
        }

        // In the map editor the editor handles the click and no selection or harvest happens.
        if (GlobalVars.inMapEditorMode) {
            WinMgr.GetInstance().mapEditorWin.OnObjectClick(picked);
            return;
        } else if (picked.ShouldHarvestOnTap() && picked.CanHarvest()) {
            // A harvest sets harvestHappened, which keeps the selection unchanged.
            picked.DoHarvest();
            harvestHappened = true;
        } else if (picked.ShouldHarvestOnTap() &&
                    !picked.CanHarvest()) {
            // Full storage gives a message for the resource type; troops get bubble text,
            // coalition goods a global message.
            TagEnum resourceType = picked.GetHarvestResourceType();
            if (resourceType == TagEnum.TROOPS) {
                picked.AddBubbleText(
                    Main.GetInstance().miscMessagesMgr.GetWithLoc("troop_over_cap")
                );
            }  else if (resourceType == TagEnum.COALITION) {
                GlobalMessage.Add(
                    Main.GetInstance().miscMessagesMgr.GetWithLoc("inventory_national_trade_goods_embassy_error")
                );
            } else if (resourceType != TagEnum.NULL) { 
                // The first food or gold cap starts its rail and bumps the stat, so each player
                // sees that rail only once.
                if (Main.GetInstance().pm.GetTotalStat(TagEnum.STAT_FTUE_RESOURCES) < 1) {
                    if (resourceType == TagEnum.FOOD) {
                        RailsMgr.Instance.Go("food_cap", true);
                        Main.GetInstance().pm.SimAdd(TagEnum.STAT_FTUE_RESOURCES, 1);
                    } else if (resourceType == TagEnum.GOLD) {
                        RailsMgr.Instance.Go("gold_cap", true);
                        Main.GetInstance().pm.SimAdd(TagEnum.STAT_FTUE_RESOURCES, 1);
                    }
                }
                // Other resources mark the object so its disabled-pick state is hidden and post
                // the limit message.
                picked.SetHideDisabledPick(true);
                GlobalMessage.Add(String.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("global_resource_limit"), UIMarkup.GetResourceTextIcon(picked.GetHarvestResourceType())));
            }
        }

        // Every object tagged object_tap_listener hears about each tap, even when selection is
        // locked.
        foreach (EntityController entity in Main.GetInstance().tagQuery.Get(TagEnum.object_tap_listener)) {
            entity.OnObjectTap(picked);
        }

        // Selection changes only when unlocked and nothing was harvested.
        if (!m_isSelectionLocked) {
            if (!harvestHappened) {
                // Tapping a different object ends any multi-drop purchase on the old one, moving
                // it instead when both share an entity id.
                if (m_lastSelectedObject == null || m_lastSelectedObject != picked) {
                    bool selectionOfPickedHandled = false;
                    if (m_lastSelectedObject != null) {
                        if (m_lastSelectedObject.IsMultiDrop()) {
                            if (m_lastSelectedObject.entityId != picked.entityId) {
                                m_lastSelectedObject.CancelPurchase();
                            } else {
                                m_lastSelectedObject.MovePurchase(picked);
                            }
                        }

                        // Tapping a member of the current expanded selection keeps the selection
                        // as it is.
                        if (m_lastSelectedObject.IsSelectionExpanded()) {
                            if (m_lastSelectedObject.IsInExpandedSelection(picked)) {
                                // Do nothing. Selection already taken care of.
                                selectionOfPickedHandled = true;
                            }
                        }
                    }
                    if (!selectionOfPickedHandled) {
                        DoUnselect(false);
                        DoSelect(picked);
                    }
                } else if (m_lastSelectedObject != null) {
                    // Same object again: toggling select mode off and on replays its select
                    // feedback.
                    m_lastSelectedObject.display.SetSelectMode(false);
                    m_lastSelectedObject.display.SetSelectMode(true);
                    if (m_lastSelectedObject.GetTagComponent().HasTag(TagEnum.building)) {
                        ParticleEffectsMgr.instance.Play(TagEnum.buildingTap, m_lastSelectedObject);
                    } else if (m_lastSelectedObject.GetTagComponent().HasTag(TagEnum.huntable)) {
                        ParticleEffectsMgr.instance.Play(TagEnum.animalTap, m_lastSelectedObject);
                    } else if (m_lastSelectedObject.GetTagComponent().HasTag(TagEnum.citizen)) {
                        ParticleEffectsMgr.instance.Play(TagEnum.citizenTap, m_lastSelectedObject);
                    } else {
                        ParticleEffectsMgr.instance.Play(TagEnum.buildingTap, m_lastSelectedObject);
                    }
                    // m_lastSelectedTime still holds the previous tap here, so two taps inside
                    // DOUBLE_TAP_TIME trigger the double-tap action.
                    if (Main.getTime() - m_lastSelectedTime < GlobalVars.DOUBLE_TAP_TIME) {
                        OnHomeObjectDoubleTap(picked);
                    }
                }
                // Updated only on unlocked, non-harvest taps, so harvest taps do not start a
                // double tap.
                m_lastSelectedTime = Main.getTime();
            }
        }
        RailsMgr.Instance.OnGameObjectTap(picked);
    }

    private void OnHomeObjectDoubleTap(EntityController picked) {
        // No double-tap action while the object is mid-move, so a drag that ends in a tap does not
        // trigger it.
        if (!m_moveHappened) {
            picked.DoDoubleTapAction();
        }
    }

    /// <summary>
    /// Home tap on bare terrain: tap effect, then rails or an unselect, then notify every simulated
    /// entity.
    /// </summary>
    private void OnHomeTerrainTap() {
        if (ParticleEffectsMgr.instance != null) {
            Main.GetInstance().ParticleAttackTap(IsoTransform.iso2Screen(m_onTapIsoPos), 1);
        }
        // With rails active, the rail step handles the terrain tap and the selection stays.
        if (RailsMgr.Instance != null && RailsMgr.Instance.IsEnabled()) {
            RailsMgr.Instance.OnTerrainTap();
        } else {
            // Pending multi-drop purchases on either selection reference are cancelled before
            // unselecting.
            if (m_lastSelectedObject != null && m_lastSelectedObject.IsMultiDrop()) {
                m_lastSelectedObject.CancelPurchase();
            }
            if (SelectedObject != null && SelectedObject.IsMultiDrop()) {
                SelectedObject.CancelPurchase();
            }

            DoUnselect(false);
        }
        // Every object in the simulation is notified, guarded by tagQuery existing.
        if (Main.GetInstance().tagQuery != null) {
            foreach (EntityController entity in Main.GetInstance().GetObjectsInSimulation()) {
                entity.OnTerrainTap(m_onTapIsoPos);
            }
        }
    }

    private void OnHomeTap() {
        using (new ScopeProfiler("GameInputArbitrator.OnHomeTap", ProfileCategory.General)) {
            // The current selection is passed to the pick so the helper can take it into account
            // for overlapping objects.
            EntityController picked = m_helper.pickObject(m_onTapFinger, SelectedObject);
            List<EntityController> citizens = m_helper.GetCitizens(m_onTapFinger.Position);

            // Citizens near the touch wave whether or not an object was picked.
            foreach (EntityController citizen in citizens) {
                citizen.DoWave();
            }

            if (picked != null) {
                OnHomeObjectTap(picked);
            } else {
                OnHomeTerrainTap();
            }
            WinMgr.GetInstance().OnHomeTap();
        }
    }

    /// <summary>
    /// Away taps are ignored while visiting another base or watching a replay.
    /// </summary>
    private bool ShouldAllowAwayTap() {
        if (Main.GetInstance().IsVisiting() || Main.GetInstance().IsInReplay()) {
            return false;
        }
        return true;
    }

    private void OnAwayTap() {
        using (new ScopeProfiler("GameInputArbitrator.OnAwayTap", ProfileCategory.General)) {
            if (!ShouldAllowAwayTap()) {
                return;
            }
            // The pick ignores the current selection, unlike the home tap.
            EntityController picked = m_helper.pickObject(m_onTapFinger);

            // With a spell chosen or active, taps always go to the terrain path so the spell
            // targets the location even over an object.
            if (m_spellSelectedMode) {
                OnAwayTerrainTap();
            } else if (SpellMgr.instance.ActiveSpell != TagEnum.NULL) {
                OnAwayTerrainTap();
            } else if (picked != null) {
                OnAwayObjectTap(picked);
            } else {
                OnAwayTerrainTap();
            }
        }
    }

    private void OnAwayObjectTap(EntityController picked) {
        using (new ScopeProfiler("GameInputArbitrator.OnAwayObjectTap", ProfileCategory.General)) {
            // Taps on objects still run the terrain logic, so troops and spells drop there, and
            // then inform the rails.
            OnAwayTerrainTap();
            RailsMgr.Instance.OnGameObjectTap(picked);
        }
    }

    private void OnAwayTerrainTap() {
        using (new ScopeProfiler("GameInputArbitrator.OnAwayTerrainTap", ProfileCategory.General)) {
            // No drops or casts once the battle is finishing.
            if (Main.GetInstance().battleMgr.IsFinishingBattle()) {
                return;
            }
            Main.GetInstance().ParticleAttackTap(IsoTransform.iso2Screen(m_onTapIsoPos), 1);

            // Donated troops take priority over mercenaries, and the mercenary check is skipped
            // while this flag is set.
            if (m_selectedDonatedTroops) {
                if (Main.GetInstance().pm.HasDonatedTroops2()) {
                    // Only one donated drop is allowed, so it is refused when a marker exists or
                    // is queued for the simulation.
                    if (Main.GetInstance().tagQuery.Get(TagEnum.donated_troops_marker).Count < 1 &&
                        !Main.GetInstance().IsInAddToSimulationQueue(TagEnum.donated_troops_marker)) {
                        Util.TroopDropResult result = Util.CanPlaceTroops(m_onTapIsoPos);
                        if (result == Util.TroopDropResult.CanPlace) {
                            // The first drop starts the battle if it is not already raging; the
                            // player is always marked as attacking.
                            if (!Main.GetInstance().battleMgr.IsBattleRaging()) {
                                Main.GetInstance().battleMgr.SignalBattleStart(BattleMgr.BattleStartReason.DonatedTroopDrop);
                            }
                            Main.GetInstance().battleMgr.SetPlayerStartAttack();
                            Main.GetInstance().pm.DropDonatedTroops(m_onTapIsoPos);
                            WinMgr.GetInstance().GetDeployTroopsWinController().OnDonatedTroopsDeployed();
                            Main.GetInstance().battleMgr.OnDonatedTroopsDeployed();
                        } else if (result == Util.TroopDropResult.NoTroopZone) {
                            Main.GetInstance().noTroopsZoneManager
                                            .GetComponent<NoTroopsZoneManager>().Pulse();
                            GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("input_troop_zone"));
                        } else {
                            GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("input_invalid_drop"));
                        }
                    } else {
                        GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("input_donated_deployed"));
                    }
                }
            } else if (m_selectedMercenaryArmy) {
                // Same single-drop rule as donated troops, using the mercenary marker.
                if (Main.GetInstance().tagQuery.Get(TagEnum.mercenary_army_marker).Count < 1 &&
                    !Main.GetInstance().IsInAddToSimulationQueue(TagEnum.mercenary_army_marker)) {
                    Util.TroopDropResult result = Util.CanPlaceTroops(m_onTapIsoPos);
                    if (result == Util.TroopDropResult.CanPlace) {
                        if (!Main.GetInstance().battleMgr.IsBattleRaging()) {
                            Main.GetInstance().battleMgr.SignalBattleStart(BattleMgr.BattleStartReason.MercTroopDrop);
                        }
                        Main.GetInstance().battleMgr.SetPlayerStartAttack();
                        Main.GetInstance().pm.DropMercenaryArmy(m_onTapIsoPos);
                        WinMgr.GetInstance().GetDeployTroopsWinController().OnMercenaryArmyDeployed();
                    } else if (result == Util.TroopDropResult.NoTroopZone) {
                        Main.GetInstance().noTroopsZoneManager
                                        .GetComponent<NoTroopsZoneManager>().Pulse();
                        GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("input_troop_zone"));
                    } else {
                        GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("input_invalid_drop"));
                    }
                } else {
                    GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("input_mercs_deployed"));
                }
            } else {
                Vector3 pos = m_onTapIsoPos;
                
                // Normal taps deploy or cast, then unselect unless the rails take the terrain tap.
                DoBattleAction(pos);
                if (RailsMgr.Instance.IsEnabled()) {
                    RailsMgr.Instance.OnTerrainTap();
                } else {
                    DoUnselect(false);
                }
            }
        }
    }

    /// <summary>
    /// Single entry for every tap, from a lift or a hold repeat: applies rail and debug gates,
    /// records tap data, and dispatches home or away.
    /// </summary>
    private void OnTap(IInput finger) {
        using (new ScopeProfiler("GameInputArbitrator.OnTap", ProfileCategory.General)) {
            RailsMgr rails = RailsMgr.Instance;
            // A UI-only rail step swallows world taps.
            if (rails.IsEnabled()) {
                RailStep currentStep = rails.CurrentStep();
                if (currentStep != null && currentStep.HasTags(TagEnum.ui) && !currentStep.HasTags(TagEnum.allow_freedom)) {
                    return;
                }
            }

            // Debug interrupt: the tap opens the terminal on non-mobile devices and the keyboard
            // on touch input.
            if (Main.GetInstance().isInDebugInterrupt) {
                Main.GetInstance().isWaitingTerminalCommand = true;
                Main.GetInstance().hasBeenDebugInterrupted = true;
                if (!Util.IsReallyMobileDevice()) {
                    // This does not respond to touch input
                    Main.GetInstance().terminalHelper.OpenTerminal();
                }
                if (Input.touchCount > 0) {
                    ShowKeyboard();
                }
                return;
            }

            // A tap while several touches are down drops the selection first.
            if (Input.touchCount > 1) {
                DoUnselect(false);
            }
            // Must be set before the home and away handlers, which read these fields.
            m_onTapIsoPos = getFirstIsoTouchPoint(finger);

            m_onTapFinger = finger;
            // Create mode spawns the chosen object at the tap and stays on, so each tap places
            // another until toggled off; the tap is then also handled normally.
            if (m_createSelectedMode) {
                EntityController newItem = GameObjectFactory.CreateEntityByConfig(m_objectToCreate, Main.GetInstance().pm);
                if (newItem.IsUpgradable()) {
                    // Levels up from the current level to the requested one. Example: level 1,
                    // target 4, so three LevelUp calls; a target at or below the current level
                    // does none.
                    for (int x = newItem.GetLevel(); x < m_objectToCreateLevel; x++) {
                        newItem.LevelUp();
                    }
                    newItem.UpdateDisplay();
                }
                Main.GetInstance().AddToSimulation(newItem);
                newItem.isobody.position = m_onTapIsoPos;
                newItem.OnMoveComplete();
            }
            // Taps during matchmaking, reset, player loading or world-war mode, or before the
            // world finishes populating, do nothing.
            bool waitingForMapLoaded = GlobalVars.inFindingNextMatch || GlobalVars.isResetting || GlobalVars.isLoadingPlayer ||
                                        GlobalVars.worldWarMode;
            if (GlobalVars.isWorldFinishedPopulating && !waitingForMapLoaded) {
                if(Main.GetInstance().IsAtPeacefulHome()) {
                    OnHomeTap();
                }
                else {
                    // Taps during home defense are ignored.
                    if(Main.GetInstance().GetCurrentPlayState() == Main.GamePlayState.Home_Defense) {
                        return;
                    }
                    OnAwayTap();
                }
            }
        }
    }

    /// <summary>
    /// automation calls this to move moveable objects (ie. units)
    /// </summary>
    /// <param name="position"></param>
    public void MoveSelected(Vector3 position) {
        // Sends the selection along a path to the point and shows a movement arrow at its screen
        // position.
        if (SelectedObject != null) {
            SelectedObject.PathTo(position);
            new MovementArrowAnimation(Camera.main.WorldToScreenPoint(IsoTransform.iso2Screen(position)));
        }
    }

    /// <summary>
    /// Time of the last unlocked, non-harvest home tap, read by the double-tap check.
    /// </summary>
    private double m_lastSelectedTime;

    /// <summary>
    /// Selects an object, subject to the current rail step; away it only sets SelectedObject, at
    /// home it also shows footprint, arrows, action window and effect.
    /// </summary>
    public void DoSelect(EntityController selected, bool reselect = false) {
        RailsMgr rails = RailsMgr.Instance;
        // A world rail step without allow_freedom only permits objects carrying the tag named by
        // the step.
        if (rails.IsEnabled()) {
            RailStep currentStep = rails.CurrentStep();
            if (currentStep != null && currentStep.HasTags(TagEnum.world) && !currentStep.HasTags(TagEnum.allow_freedom)) {
                if (!selected.GetTagComponent().HasTag(Tag.GetTagFromString(currentStep.GetGameObjectName()))) {
                    return;
                }
            }
        }

        // Selecting the object already held in m_lastSelectedObject does nothing; callers clear it
        // to force a reselect.
        if (selected == m_lastSelectedObject) {
            return;
        }
        // Away selection skips the home bookkeeping, so m_lastSelectedObject and
        // currentlySelectedObject stay as they were.
        if (!Main.GetInstance().IsAtPeacefulHome()) {
            if (selected.CanBeSelected()) {
                SelectedObject = selected;
                selected.Select();
            }
            return;
        } else {
            // At home, objects tagged away_selectable are not selected.
            if (selected.HasTag(TagEnum.away_selectable)) {
                return;
            }
            if (m_isSelectionLocked) {
                return;
            }
            if (!selected.CanBeSelected()) {
                return;
            }
            if (m_lastSelectedObject != selected) {
                SelectedObject = selected;
                selected.display.SetSelectMode(true);
                // The footprint shows at once whether the object's current spot is a valid
                // placement.
                if (Util.BuildingPlacementAllowed(selected)) {
                    selected.display.SetFootprintColor(Color.green);
                } else {
                    selected.display.SetFootprintColor(Color.red);
                }

                if(selected.CanBeSelected())
                    selected.Select(reselect);


                // Moveable objects get drag arrows unless they are still being purchased.
                if (selected.GetTagComponent().HasTag(TagEnum.moveable) && !selected.IsPurchaseMode()) {
                    MovableArrows.ShowArrows(selected);
                }
                ActionWinController.GetInstance().SetEntity(selected);
                // Recorded so DoUnselect and later taps can find this object.
                m_lastSelectedObject = selected;
                if (selected.GetTagComponent().HasTag(TagEnum.building)) {
                    ParticleEffectsMgr.instance.Play(TagEnum.buildingTap, selected);
                } else if (selected.GetTagComponent().HasTag(TagEnum.huntable)) {
                    ParticleEffectsMgr.instance.Play(TagEnum.animalTap, selected);
                } else if (selected.GetTagComponent().HasTag(TagEnum.citizen)) {
                    ParticleEffectsMgr.instance.Play(TagEnum.citizenTap, selected);
                } else {
                    ParticleEffectsMgr.instance.Play(TagEnum.buildingTap, selected);
                }
                currentlySelectedObject = SelectedObject;
            }
        }
    }

    /// <summary>
    /// Drops any selection, then selects the given object; null just clears.
    /// </summary>
    public void ChangeSelection(EntityController selected, bool reselect = false) {
        DoUnselect(reselect);
        if (selected != null) {
            DoSelect(selected, reselect);
        }
    }

    /// <summary>
    /// Target level for objects spawned in create mode.
    /// </summary>
    public void SetObjectLevel(int level) {
        m_objectToCreateLevel = level;
    }

    /// <summary>
    /// Turns on create mode for the tagged object and tells the player to tap where it should go.
    /// </summary>
    public void CreateSelectedObject(string name) {
        m_createSelectedMode = true;
        m_objectToCreate = Tag.GetTagFromString(name);
        GlobalMessage.Add(String.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("input_to_place"), name));
    }

    public void ToggleCreateSelectedMode(bool onoff) {
        m_createSelectedMode = onoff;
    }

    public bool isSelected(EntityController go) {
        return go == SelectedObject;
    }

    /// <summary>
    /// While set, away taps go to the terrain path even over objects.
    /// </summary>
    public void SpellSelected() {
        m_spellSelectedMode = true;
    }

    public void UnselectSpell() {
        m_spellSelectedMode = false;
    }

    /// <summary>
    /// A factor of zero turns camera dampening off until EnableCameraDampening restores the fixed
    /// value.
    /// </summary>
    public void DisableCameraDampening() {
        GlobalVars.MUTABLE_CAMERA_DAMPENING_FACTOR = 0;
    }

    public void EnableCameraDampening() {
        GlobalVars.MUTABLE_CAMERA_DAMPENING_FACTOR = GlobalVars.IMMUTABLE_CAMERA_DAMPENING_FACTOR;
    }

    /// <summary>
    /// Lets automation run the same battle action a tap would, at an iso position it supplies.
    /// </summary>
    public void Automation_DoBattleAction(Vector3 pos) {
        DoBattleAction(pos);
    }
}
