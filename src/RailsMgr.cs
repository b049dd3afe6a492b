/*
 * Runs scripted tutorial rails. A rail is an ordered list of RailStep objects built from
 * RailConfig, and each step's tags decide what it shows, grants, locks, and which game event
 * finishes it. Go loads a rail, and NextStep advances it through a coroutine that waits for end of
 * frame, ends the current step with EndStep and starts the next with StartStep. Game code reports
 * taps, purchases, summons, battles and other events through the On* methods, which count progress
 * on the current step and call NextStep once its target is met. Progress is stored in the "rail"
 * and "rail_child" player attributes, which LoadObject reads to resume and FTUEHideUILogic reads
 * to replay HUD changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RailsMgr : MonoBehaviour
{
    /// <summary>
    /// Rail ids for which Go leaves an open download-bundle window showing; starting a rail with
    /// any other id hides that window.
    /// </summary>
    public static List<string> SoftPromptWhiteList = new List<string>(new string[]
    {
        "ftue1",
        "build_a_tower",
        "barb_attack",
        "barracks",
        "train",
        "attack",
        "go_home",
        "survivors",
        "age_up",
        "pick_name",
        "ending"
    });

    /// <summary>
    /// Set true at the start of every step and cleared when the step is tagged
    /// persistence_disabled_this_step. OnCheckpointPassed forces it true around its own save and
    /// then restores the earlier value.
    /// </summary>
    public bool persistenceEnabledThisStep = false;

    public bool omniataNextAction = false;

    public bool RailEnqueued = false;

    /// <summary>
    /// Root of the HUD guide arrow, parented to the UI root. Go builds it once and every later rail
    /// reuses it. Steps that no longer need it fade it out and move it back to local x, y zero.
    /// </summary>
    private GameObject m_arrow;

    /// <summary>
    /// Middle object of the arrow hierarchy. Go rotates it to -90 degrees about z and registers the
    /// arrowSprite prefab reference against it.
    /// </summary>
    private GameObject m_arrowSpriteContainer;

    /// <summary>
    /// One-shot flag for FTUEHideUILogic. It starts true, is cleared the first time that replay
    /// runs, and is set again only by Reset, and only when the HUD window exists.
    /// </summary>
    private bool m_needsUpdating = true;

    private GameObject m_arrowSprite;

    /// <summary>
    /// Id of the running rail, or null when no rail runs. CheckBattleWinFtueConditions treats null
    /// as free to start another rail.
    /// </summary>
    private string m_railId;

    /// <summary>
    /// Step that ran before the current one. OnSummonTroops reads it to carry a surplus of summoned
    /// troops into the next summon step.
    /// </summary>
    private RailStep m_previousStep;

    private RailStep m_currentStep;

    /// <summary>
    /// Fresh RailStep objects for the running rail. Every Go rebuilds this list, so counters from
    /// an earlier run are not reused. Steps are located by reference with IndexOf.
    /// </summary>
    private List<RailStep> m_currentSteps;

    /// <summary>
    /// True while a step is active. While it is false, the tap handlers return at once and
    /// ProcessWorldRaycastHits passes every hit through unchanged.
    /// </summary>
    private bool m_enabled;

    /// <summary>
    /// Guard that collapses several NextStep calls, made before the pending end-of-frame advance
    /// runs, into a single advance.
    /// </summary>
    private bool m_isNextStepQueued;

    /// <summary>
    /// Game-clock time, in Main.getTime units, after which FixedUpdate advances a buy_through step.
    /// </summary>
    private double m_forceStepTime;

    private bool m_forceTimerSet;

    /// <summary>
    /// Bouncing arrows that FindObjects places over world objects. EndStep and Reset destroy them.
    /// </summary>
    private List<GameObject> m_worldArrows;

    /// <summary>
    /// Records which side the last talking head showed on. A change of side makes the next Show
    /// call play its click.
    /// </summary>
    private bool m_lastTalkingHeadWasFlipped;

    public string RailId
    {
        get
        {
            return this.m_railId;
        }
    }

    /// <summary>
    /// Singleton assigned in Awake; if several instances awake, the last one wins.
    /// </summary>
    public static RailsMgr Instance { get; private set; }

    private void Awake()
    {
        RailsMgr.Instance = this;
    }

    public bool IsEnabled()
    {
        return this.m_enabled;
    }

    /// <summary>
    /// Reports whether the current step shows a guide: an arrow or either kind of talking head. A
    /// step tagged allow_goals_blink always answers false, even when it also shows a guide, and
    /// with no step the answer is false.
    /// </summary>
    public bool IsWantingUserAttention()
    {
        if (this.m_currentStep != null)
        {
            if (this.m_currentStep.config.tags.Contains(TagEnum.allow_goals_blink))
            {
                return false;
            }
            bool showsGuide = this.m_currentStep.config.tags.Contains(TagEnum.arrow) || this.m_currentStep.config.tags.Contains(TagEnum.talking_head) || this.m_currentStep.config.tags.Contains(TagEnum.talking_head_flip);
            if (showsGuide)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Aborts any rail and restores the normal HUD. World arrows are destroyed, the HUD arrow is
    /// faded, tutorial windows are hidden, the saved resume position is removed, and camera follow
    /// and camera lock are released. The current step and rail id are cleared, but m_currentSteps
    /// and m_previousStep are left as they are. A NextStep already waiting for end of frame then
    /// finds no step and no rail, and does nothing.
    /// </summary>
    public void Reset()
    {
        this.m_enabled = false;
        if (this.m_worldArrows != null)
        {
            using (List<GameObject>.Enumerator enumerator = this.m_worldArrows.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    GameObject arrow = enumerator.Current;
                    UnityEngine.Object.Destroy(arrow);
                }
            }
            // Clearing the list after destroying its objects lets a later EndStep loop over it
            // without touching destroyed objects.
            this.m_worldArrows.Clear();
        }
        if (this.m_arrow != null)
        {
            Util.FadeOutArrow(this.m_arrow);
            this.m_arrow.transform.localPosition = new UnityEngine.Vector3(0f, 0f, this.m_arrow.transform.localPosition.z);
        }
        WinMgr.GetInstance().HideFTUEDropTroops();
        WinMgr.GetInstance().HideTalkingHeadsWins();
        PlayerModel pm = Main.GetInstance().pm;
        if (pm != null && pm.attribs != null && pm.attribs.attribs != null)
        {
            // With both keys gone, LoadObject finds nothing to resume and FTUEHideUILogic finds no
            // rail to replay.
            pm.attribs.attribs.Remove("rail_child");
            pm.attribs.attribs.Remove("rail");
        }
        if (Camera.main.gameObject.GetComponent<UIFollowTarget>())
        {
            UnityEngine.Object.Destroy(Camera.main.gameObject.GetComponent<UIFollowTarget>());
        }
        Util.UnlockCamera();
        this.m_forceTimerSet = false;
        this.omniataNextAction = false;
        this.m_currentStep = null;
        this.m_railId = null;
        // The following steps run only when the HUD window exists: its anchors and add buttons are
        // restored, base squeeze is turned off, and m_needsUpdating is re-armed so the next
        // StartStep replays saved HUD changes again.
        bool @bool = WinMgr.GetInstance().DoesExist_Hudwin();
        if (@bool)
        {
            WinMgr.GetInstance().ShowBottomLeftAnchor();
            WinMgr.GetInstance().ShowBottomRightAnchor();
            WinMgr.GetInstance().ShowAddButtons = true;
            ItemPurchaser.baseSqueezeEnabled = false;
            this.m_needsUpdating = true;
        }
    }

    /// <summary>
    /// Starts a rail at most once per player, using railTag as a counter in the player's stats.
    /// With the stat at 0, the rail starts, the stat becomes 1, the model is saved at once and the
    /// method returns true. Every later call sees 1 and returns false without starting anything.
    /// </summary>
    public bool CheckAndGo(TagEnum railTag, string railId, bool startNextStep = true)
    {
        bool result;
        if (Main.GetInstance().pm.GetTotalStat(railTag) < 1)
        {
            this.Go(railId, startNextStep);
            Main.GetInstance().pm.SimAdd(railTag, 1);
            Main.GetInstance().SavePlayerModelImmediate();
            result = true;
        }
        else
        {
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Loads rail railId and, if startNextStep is true, queues its first step. An id with no
    /// RailConfig is logged and ignored, and any running rail continues. A known id replaces the
    /// running rail outright: the current step is dropped without EndStep and the step list is
    /// rebuilt from the config. LoadObject passes false so that it can choose the starting step
    /// itself.
    /// </summary>
    public void Go(string railId, bool startNextStep = true)
    {
        if (RailConfig.GetRailConfig(railId) == null)
        {
            DBG.Log("tried to start nonexistent RailID: " + railId, DBG.LogSeverity.ERROR);
        }
        else
        {
            this.m_railId = railId;
            // An FTUE selection lock left by an earlier rail is released, so the new rail starts
            // with selection free.
            if (Main.GetInstance().inputHandler.IsFTUESelectionLocked)
            {
                Main.GetInstance().GameInput.FTUEUnlockSelection();
            }
            this.m_currentStep = null;
            this.m_currentSteps = new List<RailStep>();
            foreach (RailStepConfig stepConfig in RailConfig.GetRailConfig(this.m_railId).railSteps)
            {
                this.m_currentSteps.Add(new RailStep(stepConfig));
            }
            // The arrow hierarchy is built only on the first Go and shared by every later rail. It
            // is created disabled; steps place it through RailStep.PositionAndRotateArrow and
            // UpdatePositionAndRotationOfArrow.
            if (this.m_arrow == null)
            {
                GameObject original = UIAssetMgr.LoadPrefab("arrowSprite");
                this.m_arrow = new GameObject("arrowContainer");
                this.m_arrowSpriteContainer = new GameObject("spriteContainer");
                UIAssetMgr.AddRef("arrowSprite", UIAssetConfig.AssetType.prefab, this.m_arrowSpriteContainer);
                this.m_arrowSprite = UnityEngine.Object.Instantiate<GameObject>(original);
                this.m_arrowSpriteContainer.SetActive(true);
                this.m_arrowSprite.SetActive(true);
                this.m_arrow.layer = LayerMask.NameToLayer("HUD");
                this.m_arrowSprite.layer = LayerMask.NameToLayer("HUD");
                this.m_arrowSpriteContainer.layer = LayerMask.NameToLayer("HUD");
                Util.Parent(this.m_arrow, Main.GetInstance().uiRoot);
                Util.Parent(this.m_arrowSpriteContainer, this.m_arrow);
                Util.Parent(this.m_arrowSprite, this.m_arrowSpriteContainer);
                this.m_arrow.transform.position = new UnityEngine.Vector3(this.m_arrow.transform.position.x, this.m_arrow.transform.position.y, 0f);
                // The 250 offset is multiplied by the sprite's world y scale, so the shift follows
                // the UI scaling. Under a UI root scaled to 0.004, for example, the sprite moves
                // down by 1 world unit.
                this.m_arrowSprite.transform.position -= new Vector3(0f, 250f * this.m_arrowSprite.transform.lossyScale.y, 0f);
                this.m_arrowSpriteContainer.transform.eulerAngles = new UnityEngine.Vector3(this.m_arrowSpriteContainer.transform.eulerAngles.x, this.m_arrowSpriteContainer.transform.eulerAngles.y, -90f);
                Util.DisableGameObject(this.m_arrow);
                Util.FtueArrowBounce(this.m_arrowSprite);
            }
            if (WinMgr.GetInstance().IsDownloadBundleWinActive() && !RailsMgr.SoftPromptWhiteList.Contains(railId))
            {
                WinMgr.GetInstance().HideDownloadBundleWin();
            }
            if (startNextStep)
            {
                this.NextStep();
            }
        }
    }

    public void Update()
    {
    }

    /// <summary>
    /// Entry point for advancing the rail. It does nothing while GlobalVars.inPersistenceError is
    /// set, so no step ends or starts in that state.
    /// </summary>
    private void NextStep()
    {
        if (GlobalVars.inPersistenceError)
        {
            return;
        }
        base.StartCoroutine(this._NextStep());
    }

    /// <summary>
    /// When no advance is pending, marks one as pending, waits for end of frame, clears the mark
    /// and advances once. Any NextStep that arrives while the mark is set returns at once. For
    /// example, a step tagged both hide_bottom_ui_anchors and show_bottom_right_ui_anchor calls
    /// NextStep twice inside StartStep, yet only one step is passed. The mark is cleared before
    /// EndStep and StartStep run, so a NextStep they issue queues a fresh advance.
    /// </summary>
    private IEnumerator _NextStep()
    {
        if (!this.m_isNextStepQueued)
        {
            this.m_isNextStepQueued = true;
            yield return new UnityEngine.WaitForEndOfFrame();
            this.m_isNextStepQueued = false;
            if (this.m_currentStep != null)
            {
                // The finishing step ends before the rail moves on, so its end effects (stats,
                // saves, chained rails) run before the next step begins.
                this.EndStep(this.m_currentStep);
                // Advances only when the current step is neither the last one nor tagged
                // end_rails. In a four-step rail, finishing index 2 starts index 3, while
                // finishing index 3 ends the rail.
                if (this.m_currentSteps.IndexOf(this.m_currentStep) < this.m_currentSteps.Count - 1 && !this.m_currentStep.config.tags.Contains(TagEnum.end_rails))
                {
                    // Go does not clear m_previousStep, and starting step 0 does not set it. The
                    // first step of a newly loaded rail therefore still sees the last step
                    // recorded before that rail.
                    this.m_previousStep = this.m_currentStep;
                    this.m_currentStep = this.m_currentSteps[this.m_currentSteps.IndexOf(this.m_currentStep) + 1];
                    this.StartStep(this.m_currentStep);
                }
                else
                {
                    // The selection lock is released here only when the rail ends through an
                    // end_rails step. Reaching the last step without that tag keeps any lock in
                    // place.
                    if (this.m_currentStep.config.tags.Contains(TagEnum.end_rails) && Main.GetInstance().inputHandler.IsFTUESelectionLocked)
                    {
                        Main.GetInstance().GameInput.FTUEUnlockSelection();
                    }
                    // With m_enabled false and both the current step and the rail id null, later
                    // NextStep calls do nothing until Go starts a rail.
                    this.m_enabled = false;
                    this.m_currentStep = null;
                    this.m_railId = null;
                    if (this.m_arrow != null)
                    {
                        Util.FadeOutArrow(this.m_arrow);
                        this.m_arrow.transform.localPosition = new UnityEngine.Vector3(0f, 0f, this.m_arrow.transform.localPosition.z);
                    }
                }
            }
            else
            {
                // With no current step, a non-null rail id means Go has just loaded a rail, so
                // step 0 starts. A null id, after Reset or a finished rail, leaves everything
                // idle.
                if (this.m_railId != null)
                {
                    this.m_currentStep = this.m_currentSteps[0];
                    this.StartStep(this.m_currentStep);
                }
            }
        }
        yield break;
    }

    public RailStep CurrentStep()
    {
        return this.m_currentStep;
    }

    /// <summary>
    /// Rebuilds HUD visibility after a resume by replaying the UI tags of the saved rail, from step
    /// 0 up to and including the saved "rail_child" index. For example, rail_child "3" applies
    /// steps 0, 1, 2 and 3, because the loop breaks once the counter reaches 4. A rail_child that
    /// fails to parse leaves savedStep at 0, so only step 0 is replayed. The m_needsUpdating flag limits
    /// this to once; Reset re-arms it when the HUD window exists.
    /// </summary>
    private void FTUEHideUILogic()
    {
        if (Main.GetInstance().pm.attribs.attribs.ContainsKey("rail") && Main.GetInstance().pm.attribs.attribs["rail"] != null && this.m_needsUpdating)
        {
            this.m_needsUpdating = false;
            string railId = Main.GetInstance().pm.attribs.attribs["rail"];
            int savedStep = 0;
            int.TryParse(Main.GetInstance().pm.attribs.attribs["rail_child"], out savedStep);
            int stepsReplayed = 0;
            using (List<RailStepConfig>.Enumerator enumerator = RailConfig.GetRailConfig(railId).railSteps.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    RailStepConfig stepConfig = enumerator.Current;
                    // A RailStep is built for each config only to read its tags. None of these
                    // steps is started, ended or counted.
                    RailStep railStep = new RailStep(stepConfig);
                    // Each matched tag repeats the HUD part of what StartStep does for it, but
                    // without StartStep's NextStep calls, so replayed steps change only
                    // visibility. Within one step, disable_add_buttons is applied before
                    // enable_add_buttons, so a step carrying both leaves the buttons shown. Across
                    // steps, the latest replayed step wins.
                    if (railStep.config.tags.Contains(TagEnum.hide_bottom_ui_anchors))
                    {
                        WinMgr.GetInstance().HideBottomRightAndLeftAnchors();
                        WinMgr.GetInstance().HideLAYPWin();
                    }
                    if (railStep.config.tags.Contains(TagEnum.disable_add_buttons))
                    {
                        WinMgr.GetInstance().ShowAddButtons = false;
                    }
                    if (railStep.config.tags.Contains(TagEnum.enable_add_buttons))
                    {
                        WinMgr.GetInstance().ShowAddButtons = true;
                    }
                    if (railStep.config.tags.Contains(TagEnum.show_bottom_left_ui_anchor))
                    {
                        WinMgr.GetInstance().ShowBottomLeftAnchor();
                    }
                    if (railStep.config.tags.Contains(TagEnum.show_bottom_right_ui_anchor))
                    {
                        WinMgr.GetInstance().ShowBottomRightAnchor();
                    }
                    if (railStep.config.tags.Contains(TagEnum.show_layp_win))
                    {
                        WinMgr.GetInstance().ShowLAYPWin();
                    }
                    stepsReplayed++;
                    if (stepsReplayed > savedStep)
                    {
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Applies the entry effects of step. It marks the rail enabled, hides the info window unless
    /// the step says otherwise, and replays saved HUD changes once. Two barracks checks can end the
    /// step at once, in which case EndStep starts another rail and no other tag is applied.
    /// Otherwise each tag is handled in turn. Calls to NextStep only queue an advance for end of
    /// frame, so the rest of this method still runs for the same step. The exceptions are the three
    /// already-satisfied click checks and the already-selected world target.
    /// </summary>
    public void StartStep(RailStep step)
    {
        this.m_enabled = true;
        this.persistenceEnabledThisStep = true;
        if (!step.config.tags.Contains(TagEnum.dont_hide_infowin_on_start))
        {
            WinMgr.GetInstance().HideInfoWin();
        }
        this.FTUEHideUILogic();
        // When no barracks exists, a ftue_barracks_check step ends immediately; EndStep then sets
        // the market category to defenses and starts the barracks rail. When a barracks exists,
        // the step runs normally.
        if (step.config.tags.Contains(TagEnum.ftue_barracks_check) && Main.GetInstance().tagQuery.Get(TagEnum.barracks).Count < 1)
        {
            this.EndStep(step);
        }
        else
        {
            // The opposite check: when a barracks exists, a ftue_has_barracks_train_check step
            // ends at once, and EndStep selects that barracks and starts the train rail.
            if (step.config.tags.Contains(TagEnum.ftue_has_barracks_train_check) && Main.GetInstance().tagQuery.Get(TagEnum.barracks).Count > 0)
            {
                this.EndStep(step);
            }
            else
            {
                // save_position stores the index of this starting step, so a later resume restarts
                // at this same step.
                if (step.config.tags.Contains(TagEnum.save_position))
                {
                    this.SavePosition();
                }
                if (step.config.tags.Contains(TagEnum.erase_position))
                {
                    this.ErasePosition();
                }
                // advance_immediately only queues the advance. Every later tag of this step is
                // still applied before the next step starts.
                if (step.config.tags.Contains(TagEnum.advance_immediately))
                {
                    this.NextStep();
                }
                if (step.config.tags.Contains(TagEnum.persistence_disabled_this_step))
                {
                    this.persistenceEnabledThisStep = false;
                }
                // on_ftue_battle_complete removes the troops from every troop camp found by the
                // tag query.
                if (step.config.tags.Contains(TagEnum.on_ftue_battle_complete))
                {
                    IList<EntityController> camps = Main.GetInstance().tagQuery.Get(TagEnum.troop_camp);
                    using (IEnumerator<EntityController> enumerator = camps.GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            EntityController camp = enumerator.Current;
                            camp.RemoveAllTroops();
                        }
                    }
                }
                if (step.config.tags.Contains(TagEnum.skip_if_dynamic_pricing_disabled) && !GlobalVars.CoalitionDynamicPricingEnabled)
                {
                    this.NextStep();
                }
                // camera_position reads its attribute from m_currentStep rather than step; on
                // every call from within this class they are the same object. The value must be
                // "X,Y", and Pan receives the difference from the camera's current x and y. A
                // camera at (10, 5) with "4,8" is panned by (-6, 3). An empty or missing value is
                // logged and no pan happens.
                if (step.config.tags.Contains(TagEnum.camera_position))
                {
                    string attribValue = this.m_currentStep.config.GetAttribValue("CAMERA_POSITION");
                    if (string.IsNullOrEmpty(attribValue))
                    {
                        UnityEngine.Debug.LogError(string.Format("CAMERA_POSITION ({0})is not formatted properly", this.m_currentStep.config.GetAttribValue("CAMERA_POSITION")));
                    }
                    else
                    {
                        int fieldIndex = 0;
                        float x = 0f;
                        float y = 0f;
                        bool valid = true;
                        string[] fields = attribValue.Split(new char[]
                        {
                            ','
                        });
                        for (int i = 0; i < fields.Length; i++)
                        {
                            string field = fields[i];
                            float value;
                            // Only the first two fields are accepted. A third field, or a field
                            // that is not a number, clears valid, so no pan happens at all.
                            if (fieldIndex < 2 && float.TryParse(field, out value))
                            {
                                if (fieldIndex == 0)
                                {
                                    x = value;
                                }
                                else
                                {
                                    if (fieldIndex == 1)
                                    {
                                        y = value;
                                    }
                                }
                            }
                            else
                            {
                                valid = false;
                                UnityEngine.Debug.LogError(string.Format("CAMERA_POSITION ({0})is not formatted properly,  Must be \"X,Y\"", this.m_currentStep.config.GetAttribValue("CAMERA_POSITION")));
                            }
                            fieldIndex++;
                        }
                        if (valid)
                        {
                            Vector2 cameraXY = new Vector2(Camera.main.transform.position.x, Camera.main.transform.position.y);
                            Vector2 targetXY = new Vector2(x, y);
                            Main.GetInstance().GetCameraInputHandler().Pan(targetXY - cameraXY);
                        }
                    }
                }
                // A missing or non-numeric CAMERA_ORTHOGRAPHIC_SIZE makes float.Parse throw. The
                // catch logs it and leaves the size unchanged.
                if (step.config.tags.Contains(TagEnum.camera_orthographic_size))
                {
                    try
                    {
                        CameraHelper.OrthographicSize = float.Parse(this.m_currentStep.config.GetAttribValue("CAMERA_ORTHOGRAPHIC_SIZE"));
                    }
                    catch
                    {
                        UnityEngine.Debug.LogError(string.Format("CAMERA_ORTHOGRAPHIC_SIZE ({0})is not a float", this.m_currentStep.config.GetAttribValue("CAMERA_ORTHOGRAPHIC_SIZE")));
                    }
                }
                // A step that is neither a ui step nor an arrow step hides the HUD arrow left by
                // the previous step.
                if (!step.config.tags.Contains(TagEnum.ui) && !step.config.tags.Contains(TagEnum.arrow) && this.m_arrow != null)
                {
                    Util.FadeOutArrow(this.m_arrow);
                    this.m_arrow.transform.localPosition = new UnityEngine.Vector3(0f, 0f, this.m_arrow.transform.localPosition.z);
                }
                // Three checks pass over a click step whose goal is already met: the market button
                // when the market window has been opened and is active, the leaderboard button
                // when its window is active, and a claim button when QuestMgr reports nothing to
                // claim. Any of them queues the advance and skips every later tag of this step,
                // including talking heads, counters and arrows.
                if (step.config.tags.Contains(TagEnum.ui) && step.config.tags.Contains(TagEnum.click) && this.m_currentStep.config.GetAttribValue("HUD_BUTTON") == "MarketButton" && WinMgr.GetInstance().HasMarketWinBeenOpened() && WinMgr.GetInstance().marketWin.gameObject.activeSelf)
                {
                    this.NextStep();
                }
                else
                {
                    if (step.config.tags.Contains(TagEnum.ui) && step.config.tags.Contains(TagEnum.click) && this.m_currentStep.config.GetAttribValue("HUD_BUTTON") == "LeaderboardButton" && WinMgr.GetInstance().leaderboardWin.gameObject.activeSelf)
                    {
                        this.NextStep();
                    }
                    else
                    {
                        if (step.config.tags.Contains(TagEnum.ui) && step.config.tags.Contains(TagEnum.click) && this.m_currentStep.config.GetAttribValue("CLAIM_BUTTON") == "CLAIM_BUTTON" && !QuestMgr.instance.CanClaimReward())
                        {
                            this.NextStep();
                        }
                        else
                        {
                            // A world click step whose target is already selected counts as done.
                            // The action window is pointed at that object, the rail advances, and
                            // the method returns before any later tag is applied.
                            if (step.config.tags.Contains(TagEnum.world) && step.config.tags.Contains(TagEnum.click))
                            {
                                string gameObjectName = step.GetGameObjectName();
                                TagEnum tagFromString = Tag.GetTagFromString(gameObjectName);
                                if (GameInputArbitrator.currentlySelectedObject != null && GameInputArbitrator.currentlySelectedObject.GetTagComponent().HasTag(tagFromString))
                                {
                                    ActionWinController.GetInstance().SetEntity(GameInputArbitrator.currentlySelectedObject);
                                    this.NextStep();
                                    return;
                                }
                            }
                            // DELAY_AMOUNT is parsed as seconds, and float.Parse throws if it is
                            // absent or not a number. The callback calls NextStep on whatever step
                            // is current when the delay runs out, which is not necessarily this
                            // step.
                            if (step.config.tags.Contains(TagEnum.delay))
                            {
                                float delaySeconds = float.Parse(step.config.GetAttribValue("DELAY_AMOUNT"));
                                Util.WaitSeconds(delaySeconds, delegate
                                {
                                    this.NextStep();
                                }, null);
                            }
                            // Only the first object carrying the FORCE_SELECT_OBJECT tag is
                            // selected; if none is found, the selection does not change.
                            if (step.config.tags.Contains(TagEnum.force_select))
                            {
                                TagEnum selectTag = Tag.GetTagFromString(step.config.GetAttribValue("FORCE_SELECT_OBJECT"));
                                IList<EntityController> selectTargets = Main.GetInstance().tagQuery.Get(selectTag);
                                if (selectTargets.Count > 0)
                                {
                                    Main.GetInstance().inputHandler.DoSelect(selectTargets[0], false);
                                }
                            }
                            if (step.config.tags.Contains(TagEnum.enable_base_squeeze))
                            {
                                ItemPurchaser.baseSqueezeEnabled = true;
                            }
                            if (step.config.tags.Contains(TagEnum.disable_base_squeeze))
                            {
                                ItemPurchaser.baseSqueezeEnabled = false;
                            }
                            if (step.config.tags.Contains(TagEnum.start_quest))
                            {
                                QuestMgr.instance.Start();
                            }
                            // If a step carries both add-button tags, disable is applied second
                            // and wins.
                            if (step.config.tags.Contains(TagEnum.enable_add_buttons))
                            {
                                WinMgr.GetInstance().ShowAddButtons = true;
                            }
                            if (step.config.tags.Contains(TagEnum.disable_add_buttons))
                            {
                                WinMgr.GetInstance().ShowAddButtons = false;
                            }
                            // Every gatherable in the tag query is forced to be ready.
                            if (step.config.tags.Contains(TagEnum.refresh_gatherables))
                            {
                                using (IEnumerator<EntityController> enumerator2 = Main.GetInstance().tagQuery.Get(TagEnum.gatherable).GetEnumerator())
                                {
                                    while (enumerator2.MoveNext())
                                    {
                                        EntityController gatherable = enumerator2.Current;
                                        gatherable.ForceToBeReady();
                                    }
                                }
                            }
                            if (step.config.tags.Contains(TagEnum.clear_selection))
                            {
                                Main.GetInstance().GameInput.DoUnselect(false);
                            }
                            // start_new_rail, and its variant that applies when alliance currency
                            // is enabled, end this step at once. EndStep then loads the rail named
                            // by RAIL_ID, replacing the current rail.
                            if (step.config.tags.Contains(TagEnum.start_new_rail))
                            {
                                this.EndStep(step);
                            }
                            if (step.config.tags.Contains(TagEnum.start_new_rail_if_alliance_currency_enabled) && GlobalVars.EnableAllianceCurrency)
                            {
                                this.EndStep(step);
                            }
                            if (step.config.tags.Contains(TagEnum.play_sequence))
                            {
                                HomeAttackSequence currentSequence = new HomeAttackSequence();
                                Main.GetInstance().StartSequence(currentSequence);
                            }
                            // These three HUD tags change visibility and then queue an advance, so
                            // such steps never wait for player input.
                            if (step.config.tags.Contains(TagEnum.hide_bottom_ui_anchors))
                            {
                                WinMgr.GetInstance().HideBottomRightAndLeftAnchors();
                                WinMgr.GetInstance().HideLAYPWin();
                                this.NextStep();
                            }
                            if (step.config.tags.Contains(TagEnum.show_bottom_right_ui_anchor))
                            {
                                WinMgr.GetInstance().ShowBottomRightAnchor();
                                this.NextStep();
                            }
                            if (step.config.tags.Contains(TagEnum.show_bottom_left_ui_anchor))
                            {
                                WinMgr.GetInstance().ShowBottomLeftAnchor();
                                this.NextStep();
                            }
                            if (step.config.tags.Contains(TagEnum.show_layp_win))
                            {
                                WinMgr.GetInstance().ShowLAYPWin();
                            }
                            if (step.config.tags.Contains(TagEnum.show_hud_buttons))
                            {
                                WinMgr.GetInstance().ShowLeaderboardButton();
                                WinMgr.GetInstance().ShowWorldWarButton();
                                WinMgr.GetInstance().ShowSettingsButton();
                                WinMgr.GetInstance().ShowInventoryButton();
                                WinMgr.GetInstance().ShowMessagesButton();
                            }
                            if (step.config.tags.Contains(TagEnum.show_ftuedroptroops))
                            {
                                WinMgr.GetInstance().ShowFTUEDropTroops();
                            }
                            if (step.config.tags.Contains(TagEnum.lock_camera))
                            {
                                Util.LockCamera();
                            }
                            if (step.config.tags.Contains(TagEnum.unlock_camera))
                            {
                                Util.UnlockCamera();
                            }
                            // ZOOM_LEVEL is parsed only when a FOCUS_OBJECT target exists, and the
                            // first match is the one focused.
                            if (step.config.tags.Contains(TagEnum.focus_and_zoom_on_object))
                            {
                                TagEnum focusTag = Tag.GetTagFromString(step.config.GetAttribValue("FOCUS_OBJECT"));
                                IList<EntityController> focusTargets = Main.GetInstance().tagQuery.Get(focusTag);
                                if (focusTargets.Count > 0)
                                {
                                    float zoomLevel = float.Parse(step.config.GetAttribValue("ZOOM_LEVEL"));
                                    Util.LookAtAndZoom(focusTargets[0], zoomLevel);
                                }
                            }
                            // The troop is created and added to the simulation; no position is set
                            // for it here.
                            if (step.config.tags.Contains(TagEnum.give_troop))
                            {
                                TagEnum troopType = Tag.GetTagFromString(step.config.GetAttribValue("TROOP_NAME"));
                                EntityController troop = GameObjectFactory.CreateEntityByConfig(troopType, Main.GetInstance().pm);
                                Main.GetInstance().AddToSimulation(troop);
                            }
                            // create_object adds the CREATE_NAME entity only when none exists yet,
                            // so running the step again, for example after a resume, does not
                            // duplicate it. The entity is placed at a free spot searched from the
                            // world origin, faded in and marked safe for persistence, then added
                            // to the simulation and inserted.
                            if (step.config.tags.Contains(TagEnum.create_object) && Main.GetInstance().tagQuery.Get(Tag.GetTagFromString(step.config.GetAttribValue("CREATE_NAME"))).Count == 0)
                            {
                                TagEnum createType = Tag.GetTagFromString(step.config.GetAttribValue("CREATE_NAME"));
                                EntityController created = GameObjectFactory.CreateEntityByConfig(createType, Main.GetInstance().pm);
                                Vector3 spot;
                                Util.FindCanPlaceSpot(created, out spot, UnityEngine.Vector3.zero, 20);
                                created.ForcePosition(spot);
                                created.display.FadeIn();
                                created.isobody.MarkPositionSafeForPersistence();
                                Main.GetInstance().AddToSimulation(created);
                                Main.GetInstance().InsertEntity(created);
                            }
                            // The analytics event is sent before the grant and reports the stat
                            // totals read beforehand, so those totals exclude AMOUNT.
                            if (step.config.tags.Contains(TagEnum.give_resource))
                            {
                                TagEnum resource = Tag.GetTagFromString(step.config.GetAttribValue("RESOURCE_NAME"));
                                int amount = Convert.ToInt32(step.config.GetAttribValue("AMOUNT"));
                                int totalStat = Main.GetInstance().pm.GetTotalStat(resource);
                                int totalMaxStat = Main.GetInstance().pm.GetTotalMaxStat(resource);
                                Analytics.Platform.EarnEvent("step", "ftue", string.Empty, resource, amount, amount, 0, 0, 0, "ftue", 0, 0, 1, totalStat, totalMaxStat);
                                Main.GetInstance().pm.SimAdd(resource, amount);
                            }
                            // Frees enough workers to reach CITIZENS available citizens. With
                            // CITIZENS at 5 and 3 available, the shortfall is 2; the citizen
                            // manager lists the entities holding the workers to free, and each one
                            // is bought through for free. A shortfall of 0 or less does nothing.
                            if (step.config.tags.Contains(TagEnum.ensure_free_citizens))
                            {
                                int citizensNeeded = step.config.GetAttribInt("CITIZENS");
                                int numCitizensAvailable = Main.GetInstance().citizenManager.GetNumCitizensAvailable();
                                CitizenManager citizenManager = Main.GetInstance().citizenManager;
                                int shortfall = citizensNeeded - numCitizensAvailable;
                                if (shortfall > 0)
                                {
                                    List<EntityController> workerHolders;
                                    citizenManager.GetCostToFreeUpWorkers(shortfall, out workerHolders);
                                    using (List<EntityController>.Enumerator enumerator3 = workerHolders.GetEnumerator())
                                    {
                                        while (enumerator3.MoveNext())
                                        {
                                            EntityController holder = enumerator3.Current;
                                            holder.DoFreeBuyThrough(true);
                                        }
                                    }
                                }
                            }
                            // Raises the resource to AMOUNT but never lowers it. With AMOUNT at
                            // 500 and a total of 320, excess is -180, so 180 is added and
                            // reported; with a total of 600, nothing changes. Once the market
                            // window has been opened, its slots are refreshed either way.
                            if (step.config.tags.Contains(TagEnum.resource_minimum))
                            {
                                TagEnum resource = Tag.GetTagFromString(step.config.GetAttribValue("RESOURCE_NAME"));
                                int minimum = step.config.GetAttribInt("AMOUNT");
                                int totalStat = Main.GetInstance().pm.GetTotalStat(resource);
                                int totalMaxStat = Main.GetInstance().pm.GetTotalMaxStat(resource);
                                int excess = totalStat - minimum;
                                if (excess < 0)
                                {
                                    Main.GetInstance().pm.SimAdd(resource, -excess);
                                    Analytics.Platform.EarnEvent("step", "ftue", string.Empty, resource, -excess, -excess, 0, 0, 0, string.Empty, 0, 0, 1, totalStat, totalMaxStat);
                                }
                                if (WinMgr.GetInstance().HasMarketWinBeenOpened())
                                {
                                    WinMgr.GetInstance().RefreshMarketSlots();
                                }
                            }
                            // Troops are gathered first so that GetTroopCount is current. The
                            // missing troops, for example 3 when 2 of 5 exist, are added one at a
                            // time at the barracks with snap formation. Without a barracks, none
                            // are added.
                            if (step.config.tags.Contains(TagEnum.ensure_troops))
                            {
                                TagEnum troopType = Tag.GetTagFromString(step.config.GetAttribValue("TROOP_NAME"));
                                int troopsNeeded = step.config.GetAttribInt("AMOUNT");
                                Main.GetInstance().troopMgr.GatherTroops();
                                int troopCount = Main.GetInstance().troopMgr.GetTroopCount(troopType);
                                int shortfall = troopsNeeded - troopCount;
                                EntityController barracks = Main.GetInstance().tagQuery.GetOne(TagEnum.barracks);
                                if (barracks != null && shortfall > 0)
                                {
                                    for (int i = 0; i < shortfall; i++)
                                    {
                                        Util.AddTroopToSimulation(barracks, troopType, TroopCampHelper.MethodToFormation.SNAP, true, null);
                                    }
                                }
                            }
                            // The lock is applied only when the current selection does not already
                            // carry the LOCK_OBJECT tag, and it goes to the first matching object.
                            if (step.config.tags.Contains(TagEnum.lock_selection))
                            {
                                TagEnum lockTag = Tag.GetTagFromString(step.config.GetAttribValue("LOCK_OBJECT"));
                                if (GameInputArbitrator.currentlySelectedObject == null || !GameInputArbitrator.currentlySelectedObject.GetTagComponent().HasTag(lockTag))
                                {
                                    IList<EntityController> lockTargets = Main.GetInstance().tagQuery.Get(lockTag);
                                    if (lockTargets.Count > 0)
                                    {
                                        Main.GetInstance().GameInput.FTUELockSelection(lockTargets[0]);
                                    }
                                }
                            }
                            if (step.config.tags.Contains(TagEnum.unlock_selection))
                            {
                                Main.GetInstance().GameInput.FTUEUnlockSelection();
                            }
                            if (step.config.tags.Contains(TagEnum.create_emissary))
                            {
                                TagEnum emissaryType = Tag.GetTagFromString(step.config.GetAttribValue("CREATE_NAME"));
                                int amount = 1;
                                base.StartCoroutine(this.DoCreateEmissary(emissaryType, amount));
                            }
                            if (step.config.tags.Contains(TagEnum.league_boat_ftue))
                            {
                                base.StartCoroutine(this.DoBoatFollow());
                            }
                            // Every entity matching ORIGINAL_ENTITY_NAME is swapped for a new
                            // REPLACEMENT_ENTITY_NAME entity at the original's clamped position.
                            // The loop runs from the last index down, so if removing an original
                            // shrinks this list, the indexes still to visit stay valid. Player
                            // state is saved once per swap.
                            if (step.config.tags.Contains(TagEnum.replace_entity))
                            {
                                string originalName = step.config.GetAttribValue("ORIGINAL_ENTITY_NAME");
                                TagEnum replacementType = Tag.GetTagFromString(step.config.GetAttribValue("REPLACEMENT_ENTITY_NAME"));
                                IList<EntityController> byString = Main.GetInstance().tagQuery.GetByString(originalName);
                                for (int i = byString.Count - 1; i >= 0; i--)
                                {
                                    EntityController original = byString[i];
                                    EntityController replacement = GameObjectFactory.CreateEntityByConfig(replacementType, Main.GetInstance().pm);
                                    replacement.ForcePosition(Util.EntityClamp(original, original.isobody.position));
                                    Main.GetInstance().AddToSimulation(replacement);
                                    Main.GetInstance().DeleteGameObject(original);
                                    Main.GetInstance().RemoveFromSimulation(original);
                                    replacement.isobody.MarkPositionSafeForPersistence();
                                    Main.GetInstance().SavePlayerState();
                                    Main.GetInstance().InsertEntity(replacement);
                                }
                            }
                            // Shows the talking-head text with "{name}" replaced by the player's
                            // unescaped name. The window is chosen by tag: genghis_talking first,
                            // then talking_helmet, otherwise the default window. playClick is true
                            // only when the previous talking head was on the flipped side, and the
                            // flag then switches back.
                            if (step.config.tags.Contains(TagEnum.replace_name))
                            {
                                bool playClick = false;
                                if (this.m_lastTalkingHeadWasFlipped)
                                {
                                    this.m_lastTalkingHeadWasFlipped = false;
                                    playClick = true;
                                }
                                string headText = LocMgr.instance.Get((LocID)step.config.GetAttribInt("TALKING_HEAD_TEXT_ID"));
                                headText = headText.Replace("{name}", Util.TotallyUnEscape(Main.GetInstance().pm.id.name));
                                if (step.config.tags.Contains(TagEnum.genghis_talking))
                                {
                                    WinMgr.GetInstance().genghisTalkingHeadsWin.Show(headText, playClick);
                                }
                                else
                                {
                                    if (step.config.tags.Contains(TagEnum.talking_helmet))
                                    {
                                        WinMgr.GetInstance().talkingHeadsHelmetWin.Show(headText, playClick);
                                    }
                                    else
                                    {
                                        WinMgr.GetInstance().talkingHeadsWin.Show(headText, playClick);
                                    }
                                }
                            }
                            // Uses the same window choice and click rule as replace_name, with the
                            // text shown unchanged. Two unflipped heads in a row play no click; a
                            // flipped head followed by this one plays it.
                            if (step.config.tags.Contains(TagEnum.talking_head))
                            {
                                bool playClick = false;
                                if (this.m_lastTalkingHeadWasFlipped)
                                {
                                    this.m_lastTalkingHeadWasFlipped = false;
                                    playClick = true;
                                }
                                string headText = LocMgr.instance.Get((LocID)step.config.GetAttribInt("TALKING_HEAD_TEXT_ID"));
                                if (step.config.tags.Contains(TagEnum.genghis_talking))
                                {
                                    WinMgr.GetInstance().genghisTalkingHeadsWin.Show(headText, playClick);
                                }
                                else
                                {
                                    if (step.config.tags.Contains(TagEnum.talking_helmet))
                                    {
                                        WinMgr.GetInstance().talkingHeadsHelmetWin.Show(headText, playClick);
                                    }
                                    else
                                    {
                                        WinMgr.GetInstance().talkingHeadsWin.Show(headText, playClick);
                                    }
                                }
                            }
                            // The flipped side uses the mirrored windows and checks
                            // talking_helmet_flip rather than talking_helmet for the helmet
                            // variant. The click plays when switching over from the unflipped
                            // side.
                            if (step.config.tags.Contains(TagEnum.talking_head_flip))
                            {
                                bool playClick = false;
                                if (!this.m_lastTalkingHeadWasFlipped)
                                {
                                    this.m_lastTalkingHeadWasFlipped = true;
                                    playClick = true;
                                }
                                string headText = LocMgr.instance.Get((LocID)step.config.GetAttribInt("TALKING_HEAD_TEXT_ID"));
                                if (step.config.tags.Contains(TagEnum.genghis_talking))
                                {
                                    WinMgr.GetInstance().genghisTalkingHeadsFlipWin.Show(headText, playClick);
                                }
                                else
                                {
                                    if (step.config.tags.Contains(TagEnum.talking_helmet_flip))
                                    {
                                        WinMgr.GetInstance().talkingHeadsHelmetFlipWin.Show(headText, playClick);
                                    }
                                    else
                                    {
                                        WinMgr.GetInstance().talkingHeadsFlipWin.Show(headText, playClick);
                                    }
                                }
                            }
                            // Counted steps reset their progress and take their target from
                            // AMOUNT. A delayed_arrow step then replaces that target with
                            // DELAYED_TAPS, the number of taps OnGameObjectTap waits for before
                            // showing its arrow.
                            if (step.config.tags.Contains(TagEnum.purchase) || step.config.tags.Contains(TagEnum.summon_troops) || step.config.tags.Contains(TagEnum.train_troops) || step.config.tags.Contains(TagEnum.event_train_troops) || step.config.tags.Contains(TagEnum.action) || step.config.tags.Contains(TagEnum.finish_replace) || step.config.tags.Contains(TagEnum.finish_hunt) || step.config.tags.Contains(TagEnum.finish_gather) || step.config.tags.Contains(TagEnum.finish_upgrade) || step.config.tags.Contains(TagEnum.finish_clear) || step.config.tags.Contains(TagEnum.delayed_arrow))
                            {
                                step.DesiredAmount = step.config.GetAttribInt("AMOUNT");
                                step.CurrentAmount = 0;
                            }
                            if (step.config.tags.Contains(TagEnum.delayed_arrow))
                            {
                                step.DesiredAmount = step.config.GetAttribInt("DELAYED_TAPS");
                                step.CurrentAmount = 0;
                            }
                            if (step.config.tags.Contains(TagEnum.pan_camera_to_selected) && GameInputArbitrator.currentlySelectedObject != null)
                            {
                                Util.CenterCameraOnIsoPosition(GameInputArbitrator.currentlySelectedObject.isobody.position, delegate
                                {
                                });
                            }
                            // A ui arrow step places the HUD arrow through a coroutine on the
                            // step. A world step fades the HUD arrow and, if it is tagged arrow,
                            // searches for world objects to bounce arrows over. This branch uses
                            // m_arrow without a check, because Go builds it before any step
                            // starts.
                            if (step.config.tags.Contains(TagEnum.ui) && step.config.tags.Contains(TagEnum.arrow))
                            {
                                base.StartCoroutine(step.PositionAndRotateArrow(this.m_arrow));
                            }
                            else
                            {
                                if (step.config.tags.Contains(TagEnum.world))
                                {
                                    Util.FadeOutArrow(this.m_arrow);
                                    this.m_arrow.transform.localPosition = new UnityEngine.Vector3(0f, 0f, this.m_arrow.transform.localPosition.z);
                                    if (step.config.tags.Contains(TagEnum.arrow))
                                    {
                                        base.StartCoroutine(this.FindObjects(step.GetGameObjectName()));
                                    }
                                }
                            }
                            // Sets the deadline that FixedUpdate checks: the current time plus
                            // TIME, so 1030 when TIME is 30 at time 1000. For the speedup_troops
                            // milestone, the deadline is instead the current time plus the
                            // barracks' remaining queue time, which needs a barracks to exist.
                            if (step.config.tags.Contains(TagEnum.buy_through))
                            {
                                this.m_forceStepTime = Main.getTime() + (double)step.config.GetAttribInt("TIME");
                                if (step.config.GetAttribValue("FTUE_MILESTONE") == "speedup_troops")
                                {
                                    double remainingTimeInQueues = Main.GetInstance().tagQuery.GetOne(TagEnum.barracks).GetRemainingTimeInQueues();
                                    this.m_forceStepTime = Main.getTime() + remainingTimeInQueues;
                                }
                                this.m_forceTimerSet = true;
                            }
                            // Shows the continue button on the same window the talking-head tags
                            // chose, using the same precedence.
                            if (step.config.tags.Contains(TagEnum.show_continue_button))
                            {
                                if (step.config.tags.Contains(TagEnum.talking_head) || step.config.tags.Contains(TagEnum.replace_name))
                                {
                                    if (step.config.tags.Contains(TagEnum.genghis_talking))
                                    {
                                        WinMgr.GetInstance().genghisTalkingHeadsWin.ShowContinueButton();
                                    }
                                    else
                                    {
                                        if (step.config.tags.Contains(TagEnum.talking_helmet))
                                        {
                                            WinMgr.GetInstance().talkingHeadsHelmetWin.ShowContinueButton();
                                        }
                                        else
                                        {
                                            WinMgr.GetInstance().talkingHeadsWin.ShowContinueButton();
                                        }
                                    }
                                }
                                if (step.config.tags.Contains(TagEnum.talking_head_flip))
                                {
                                    if (step.config.tags.Contains(TagEnum.genghis_talking))
                                    {
                                        WinMgr.GetInstance().genghisTalkingHeadsFlipWin.ShowContinueButton();
                                    }
                                    else
                                    {
                                        if (step.config.tags.Contains(TagEnum.talking_helmet_flip))
                                        {
                                            WinMgr.GetInstance().talkingHeadsHelmetFlipWin.ShowContinueButton();
                                        }
                                        else
                                        {
                                            WinMgr.GetInstance().talkingHeadsFlipWin.ShowContinueButton();
                                        }
                                    }
                                }
                            }
                            if (step.config.tags.Contains(TagEnum.close_uis))
                            {
                                WinMgr.GetInstance().CloseUIs(true, true);
                            }
                            if (step.config.tags.Contains(TagEnum.close_uis_without_unselect))
                            {
                                WinMgr.GetInstance().CloseUIsWithoutUnselect(true);
                            }
                            if (step.config.tags.Contains(TagEnum.barracks_scroll_lock_on))
                            {
                                WinMgr.GetInstance().SetBarracksScrollLock(true);
                            }
                            if (step.config.tags.Contains(TagEnum.barracks_scroll_lock_off))
                            {
                                WinMgr.GetInstance().SetBarracksScrollLock(false);
                            }
                            if (step.config.tags.Contains(TagEnum.market_scroll_lock_on))
                            {
                                WinMgr.GetInstance().SetMarketScrollLock(true);
                            }
                            if (step.config.tags.Contains(TagEnum.market_scroll_lock_off))
                            {
                                WinMgr.GetInstance().SetMarketScrollLock(false);
                            }
                            if (step.config.tags.Contains(TagEnum.show_pick_name_win))
                            {
                                WinMgr.GetInstance().ShowPickNameWin();
                            }
                            if (step.config.tags.Contains(TagEnum.reset_CTW_map))
                            {
                                Main.GetInstance().campaignMgr.ResetCampaigns();
                            }
                            if (step.config.tags.Contains(TagEnum.hide_world_war_hud))
                            {
                                WinMgr.GetInstance().HideWorldWarHud();
                            }
                            if (step.config.tags.Contains(TagEnum.show_world_war_hud))
                            {
                                WinMgr.GetInstance().ShowWorldWarHud();
                            }
                            // The crown pass window opens only if a crown dock exists.
                            if (step.config.tags.Contains(TagEnum.show_crown_pass_win))
                            {
                                EntityController crownDock = Main.GetInstance().tagQuery.GetOne(TagEnum.crown_dock);
                                if (crownDock != null)
                                {
                                    WinMgr.GetInstance().ShowCrownPassWin(crownDock, false, false, false, null, false, false);
                                }
                            }
                            // Centers the world war camera on a fixed point.
                            if (step.config.tags.Contains(TagEnum.world_war_max_zoom))
                            {
                                UnityEngine.Vector3 position = new UnityEngine.Vector3(-1f, -1f, -50f);
                                Camera cam = Main.GetInstance().wwCamera.GetComponent<Camera>();
                                Util.CenterCameraOnPosition(cam, position, delegate
                                {
                                });
                            }
                            // WAR_BASE_TARGET chooses the dot. "self" is the player's own dot.
                            // "ally" is the first good-guy dot, or the second when the first is
                            // the player's own. "enemy" is the first bad-guy dot, and
                            // "recommended" is the window's recommended dot. Any other value
                            // selects nothing. The window zooms and selects only when both the
                            // data and its controller were found.
                            if (step.config.tags.Contains(TagEnum.focus_war_base))
                            {
                                string warBaseTarget = step.config.GetAttribValue("WAR_BASE_TARGET");
                                WorldWarDotController worldWarDotController = null;
                                WorldWarDotData worldWarDotData = null;
                                if (warBaseTarget == "self")
                                {
                                    int id = Main.GetInstance().pm.GetPlayerID().id;
                                    worldWarDotData = Main.GetInstance().worldWarMgr.GetGoodGuyDot(id);
                                    worldWarDotController = WinMgr.GetInstance().worldWarWin.GetDotController(id);
                                }
                                else
                                {
                                    if (warBaseTarget == "ally")
                                    {
                                        worldWarDotData = Main.GetInstance().worldWarMgr.GetGoodGuys()[0];
                                        WorldWarDotData goodGuyDot = Main.GetInstance().worldWarMgr.GetGoodGuyDot(Main.GetInstance().player.id.id);
                                        if (worldWarDotData == goodGuyDot)
                                        {
                                            worldWarDotData = Main.GetInstance().worldWarMgr.GetGoodGuys()[1];
                                        }
                                        worldWarDotController = WinMgr.GetInstance().worldWarWin.GetDotController(worldWarDotData);
                                    }
                                    else
                                    {
                                        if (warBaseTarget == "enemy")
                                        {
                                            worldWarDotData = Main.GetInstance().worldWarMgr.GetBadGuys()[0];
                                            worldWarDotController = WinMgr.GetInstance().worldWarWin.GetDotController(worldWarDotData);
                                        }
                                        else
                                        {
                                            if (warBaseTarget == "recommended")
                                            {
                                                worldWarDotController = WinMgr.GetInstance().worldWarWin.recommendedDotController;
                                                if (worldWarDotController != null)
                                                {
                                                    worldWarDotData = worldWarDotController.GetDot();
                                                }
                                            }
                                        }
                                    }
                                }
                                if (worldWarDotData != null && worldWarDotController != null)
                                {
                                    WinMgr.GetInstance().worldWarWin.ZoomToDot(worldWarDotData);
                                    WinMgr.GetInstance().worldWarWin.SetSelectedDotController(worldWarDotController);
                                }
                            }
                            // Clearing a war-base selection also hides the swap window, and both
                            // happen only when a dot is selected.
                            if (step.config.tags.Contains(TagEnum.clear_war_base_selection))
                            {
                                if (WinMgr.GetInstance().worldWarWin.GetSelectedDotController() != null)
                                {
                                    WinMgr.GetInstance().worldWarWin.GetSelectedDotController().Unselect();
                                    WinMgr.GetInstance().worldWarHud.HideSwapWin();
                                }
                            }
                            if (step.config.tags.Contains(TagEnum.war_participation_stat))
                            {
                                QuestMgr.AddLifetimeStat(TagEnum.world_war_completed, 1);
                            }
                            if (step.config.tags.Contains(TagEnum.hide_world_war_wins))
                            {
                                WinMgr.GetInstance().HideWorldWarWins();
                            }
                            if (step.config.tags.Contains(TagEnum.traveling_merchant_scroll_lock_on))
                            {
                                WinMgr.GetInstance().SetTravelingMerchantScrollLock(true);
                            }
                            if (step.config.tags.Contains(TagEnum.traveling_merchant_scroll_lock_off))
                            {
                                WinMgr.GetInstance().SetTravelingMerchantScrollLock(false);
                            }
                            if (step.config.tags.Contains(TagEnum.artifact_inventory_scroll_lock_on))
                            {
                                WinMgr.GetInstance().SetArtifactInventoryScrollLock(true);
                            }
                            if (step.config.tags.Contains(TagEnum.artifact_inventory_scroll_lock_off))
                            {
                                WinMgr.GetInstance().SetArtifactInventoryScrollLock(false);
                            }
                            if (step.config.tags.Contains(TagEnum.exhibit_scroll_lock_on))
                            {
                                WinMgr.GetInstance().SetExhibitScrollLock(true);
                            }
                            if (step.config.tags.Contains(TagEnum.exhibit_scroll_lock_off))
                            {
                                WinMgr.GetInstance().SetExhibitScrollLock(false);
                            }
                            if (step.config.tags.Contains(TagEnum.battle_prep_scroll_lock_on))
                            {
                                WinMgr.GetInstance().SetBattlePrepScrollLock(true);
                            }
                            if (step.config.tags.Contains(TagEnum.battle_prep_scroll_lock_off))
                            {
                                WinMgr.GetInstance().SetBattlePrepScrollLock(false);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Game hook; advances only when the current step waits for an attack.
    /// </summary>
    public void OnPlayerAttacked()
    {
        if (this.m_currentStep != null && this.m_currentStep.config.tags.Contains(TagEnum.go_attack))
        {
            this.NextStep();
        }
    }

    public void OnPlayerWentHome()
    {
        if (this.m_currentStep != null && this.m_currentStep.config.tags.Contains(TagEnum.go_home))
        {
            this.NextStep();
        }
    }

    public void OnPickNameWinClosed()
    {
        if (this.m_currentStep != null && this.m_currentStep.config.tags.Contains(TagEnum.show_pick_name_win))
        {
            this.NextStep();
        }
    }

    /// <summary>
    /// Polls the tag query once per fixed update until entities named name exist, then places a
    /// bouncing arrow on each. The camera centers on the last one found and, when centering
    /// completes, follows it with pan locked; delayed_arrow steps skip this camera move. Each call
    /// replaces m_worldArrows with a new list, so arrows from an earlier list must already have
    /// been destroyed, which EndStep does.
    /// </summary>
    private IEnumerator FindObjects(string name)
    {
        // The timeout is ten seconds' worth of frames at the target rate, for example 600 at 60
        // frames per second. Once it is reached, each further pass logs a warning while the search
        // continues. A zero or negative target rate makes the warning appear from the first pass.
        int timeOut = Application.targetFrameRate * 10;
        int timeOutCounter = 0;
        EntityController cameraCenterEntity = null;
        this.m_worldArrows = new List<GameObject>();
        bool didFindObjects = false;
        while (!didFindObjects)
        {
            IList<EntityController> entities = Main.GetInstance().tagQuery.GetByString(name);
            if (entities.Count > 0)
            {
                didFindObjects = true;
                foreach (EntityController entity in entities)
                {
                    this.m_worldArrows.Add(Util.BounceArrowOnObject(entity));
                    cameraCenterEntity = entity;
                }
                // m_currentStep is read when the objects are found, so the check applies to
                // whichever step is running at that moment.
                if (cameraCenterEntity != null && !this.m_currentStep.config.tags.Contains(TagEnum.delayed_arrow))
                {
                    Util.CenterCameraOnIsoPosition(cameraCenterEntity.isobody.position, delegate
                    {
                        Camera.main.gameObject.AddComponent<UIFollowTarget>().target = cameraCenterEntity.display.display.transform;
                        Util.LockCameraPan();
                    });
                }
                break;
            }
            if (++timeOutCounter >= timeOut)
            {
                UnityEngine.Debug.LogWarning(string.Format("Can't find {0}", name));
            }
            yield return new UnityEngine.WaitForFixedUpdate();
        }
        yield break;
    }

    /// <summary>
    /// Spawns the objectTag entity at the fixed point (0, 28, 0), marks it safe for persistence and
    /// inserts it. It then centers the camera on it and starts following it.
    /// </summary>
    public IEnumerator DoCreateEmissary(TagEnum objectTag, int amount)
    {
        EntityController emissary = GameObjectFactory.CreateEntityByConfig(objectTag, Main.GetInstance().pm);
        Main.GetInstance().AddToSimulation(emissary);
        emissary.ForcePosition(new UnityEngine.Vector3(0f, 28f, 0f));
        emissary.isobody.MarkPositionSafeForPersistence();
        Main.GetInstance().InsertEntity(emissary);
        Util.CenterCameraOnIsoPosition(emissary.isobody.position, delegate
        {
            Util.CameraFollowEntity(emissary, 1f, delegate
            {
            });
        });
        yield return 0;
        yield break;
    }

    /// <summary>
    /// Waits one frame at a time, with no time limit, until a leagueBoat entity exists, then
    /// centers the camera on it and follows it.
    /// </summary>
    public IEnumerator DoBoatFollow()
    {
        EntityController boat = Main.GetInstance().tagQuery.GetOne(TagEnum.leagueBoat);
        while (boat==null)
        {
            boat = Main.GetInstance().tagQuery.GetOne(TagEnum.leagueBoat);
            yield return 0;
        }
        Util.CenterCameraOnIsoPosition(boat.isobody.position, delegate
        {
            Util.CameraFollowEntity(boat, 3f, delegate { });
        });
        yield return 0;
    }

    /// <summary>
    /// Called after a battle win to launch one-shot rails. The checks run in order, and each Go
    /// sets the rail id at once, so a rail started by an earlier check blocks the later ones in the
    /// same call. For example, a player of age 3 with no rail running gets victory_chest, and
    /// victory_chest_claim waits for a later call.
    /// </summary>
    public void CheckBattleWinFtueConditions()
    {
        if (GlobalVars.CTW_EVENTS_ENABLED && GlobalVars.CTW_EVENT_ACTIVE && Main.GetInstance().campaignMgr.GetCTWEventMgr().DoesPlayerMeetAgeRequirement(Main.GetInstance().pm))
        {
            TagEnum currentCTWEventID = Main.GetInstance().campaignMgr.GetCTWEventMgr().GetCurrentCTWEventID();
            this.DoBattleWinFtue(currentCTWEventID);
        }
        if (Main.GetInstance().pm.GetAge() >= 3 && this.RailId == null && Main.GetInstance().pm.GetTotalStat(TagEnum.STAT_FTUE_VICTORY_CHEST) < 1)
        {
            this.Go("victory_chest", true);
            Main.GetInstance().pm.SimAdd(TagEnum.STAT_FTUE_VICTORY_CHEST, 1);
            // The stat is raised before saving, so the chest rail is offered only once.
            Main.GetInstance().SavePlayerModel();
        }
        if (Main.GetInstance().pm.GetAge() >= 3 && Main.GetInstance().pm.CanClaimStarBonus() && this.RailId == null && Main.GetInstance().pm.GetTotalStat(TagEnum.STAT_FTUE_VICTORY_CHEST_CLAIM) < 1)
        {
            this.Go("victory_chest_claim", true);
            Main.GetInstance().pm.SimAdd(TagEnum.STAT_FTUE_VICTORY_CHEST_CLAIM, 1);
            Main.GetInstance().SavePlayerModel();
        }
    }

    /// <summary>
    /// Only the mongol_invasion event has a rail, and its id is the enum name as a string. It
    /// starts on every call until STAT_mongol_invasion_ftue_finished is raised by a step tagged
    /// mongol_invasion_ftue_finished.
    /// </summary>
    private void DoBattleWinFtue(TagEnum eventId)
    {
        if (eventId == TagEnum.mongol_invasion)
        {
            int totalStat = Main.GetInstance().pm.GetTotalStat(TagEnum.STAT_mongol_invasion_ftue_finished);
            if (totalStat <= 0)
            {
                string railId = Convert.ToString(eventId);
                this.Go(railId, true);
            }
            return;
        }
    }

    /// <summary>
    /// Applies the exit effects of step. It hides talking heads and continue buttons, releases
    /// camera follow, destroys world arrows, chains into other rails, queues checkpoint saves,
    /// reports milestones and raises completion stats. Callers are _NextStep for the finishing
    /// step, StartStep for steps that end at once, OnFinishBattleStartRail, and Finish for every
    /// step in the rail.
    /// </summary>
    public void EndStep(RailStep step)
    {
        if (step.config.tags.Contains(TagEnum.buy_through))
        {
            this.m_forceTimerSet = false;
        }
        if (step.config.tags.Contains(TagEnum.talking_head) || step.config.tags.Contains(TagEnum.replace_name))
        {
            if (step.config.tags.Contains(TagEnum.genghis_talking))
            {
                WinMgr.GetInstance().genghisTalkingHeadsWin.Hide();
            }
            else
            {
                if (step.config.tags.Contains(TagEnum.talking_helmet))
                {
                    WinMgr.GetInstance().talkingHeadsHelmetWin.Hide();
                }
                else
                {
                    WinMgr.GetInstance().talkingHeadsWin.Hide();
                }
            }
            if (step.config.tags.Contains(TagEnum.show_continue_button))
            {
                if (step.config.tags.Contains(TagEnum.genghis_talking))
                {
                    WinMgr.GetInstance().genghisTalkingHeadsWin.HideContinueButton();
                }
                else
                {
                    if (step.config.tags.Contains(TagEnum.talking_helmet))
                    {
                        WinMgr.GetInstance().talkingHeadsHelmetWin.HideContinueButton();
                    }
                    else
                    {
                        WinMgr.GetInstance().talkingHeadsWin.HideContinueButton();
                    }
                }
            }
        }
        if (step.config.tags.Contains(TagEnum.talking_head_flip))
        {
            if (step.config.tags.Contains(TagEnum.genghis_talking))
            {
                WinMgr.GetInstance().genghisTalkingHeadsFlipWin.Hide();
            }
            else
            {
                if (step.config.tags.Contains(TagEnum.talking_helmet_flip))
                {
                    WinMgr.GetInstance().talkingHeadsHelmetFlipWin.Hide();
                }
                else
                {
                    WinMgr.GetInstance().talkingHeadsFlipWin.Hide();
                }
            }
            if (step.config.tags.Contains(TagEnum.show_continue_button))
            {
                if (step.config.tags.Contains(TagEnum.genghis_talking))
                {
                    WinMgr.GetInstance().genghisTalkingHeadsFlipWin.HideContinueButton();
                }
                else
                {
                    if (step.config.tags.Contains(TagEnum.talking_helmet_flip))
                    {
                        WinMgr.GetInstance().talkingHeadsHelmetFlipWin.HideContinueButton();
                    }
                    else
                    {
                        WinMgr.GetInstance().talkingHeadsFlipWin.HideContinueButton();
                    }
                }
            }
        }
        // Any follow component on the main camera is removed and pan is unlocked, whichever step
        // added the component.
        if (Camera.main.gameObject.GetComponent<UIFollowTarget>())
        {
            UnityEngine.Object.Destroy(Camera.main.gameObject.GetComponent<UIFollowTarget>());
            Util.UnlockCameraPan();
        }
        if (step.config.tags.Contains(TagEnum.show_ftuedroptroops))
        {
            WinMgr.GetInstance().HideFTUEDropTroops();
        }
        // Both arrow tag combinations destroy the same list; the list object itself stays until
        // FindObjects replaces it or Reset clears it.
        if (step.config.tags.Contains(TagEnum.world) && step.config.tags.Contains(TagEnum.arrow) && this.m_worldArrows != null)
        {
            foreach (GameObject current in this.m_worldArrows)
            {
                UnityEngine.Object.Destroy(current);
            }
        }
        if (step.config.tags.Contains(TagEnum.world) && step.config.tags.Contains(TagEnum.delayed_arrow) && this.m_worldArrows != null)
        {
            foreach (GameObject current2 in this.m_worldArrows)
            {
                UnityEngine.Object.Destroy(current2);
            }
        }
        // Go replaces the running rail and queues its first step.
        if (step.config.tags.Contains(TagEnum.start_new_rail))
        {
            this.Go(step.config.GetAttribValue("RAIL_ID"), true);
        }
        if (step.config.tags.Contains(TagEnum.start_new_rail_if_alliance_currency_enabled) && GlobalVars.EnableAllianceCurrency)
        {
            this.Go(step.config.GetAttribValue("RAIL_ID"), true);
        }
        // Pairs with the early exit in StartStep: with no barracks, the market opens on defenses
        // and the barracks rail starts. The condition is tested again here, so a step that ends
        // later, after a barracks was built, starts nothing.
        if (step.config.tags.Contains(TagEnum.ftue_barracks_check) && Main.GetInstance().tagQuery.Get(TagEnum.barracks).Count < 1)
        {
            WinMgr.GetInstance().SetMarketCategory("defenses");
            this.Go("barracks", true);
        }
        // With a barracks present, it is selected and the train rail starts; this also happens
        // when such a step ends normally after a barracks appears.
        if (step.config.tags.Contains(TagEnum.ftue_has_barracks_train_check))
        {
            EntityController barracks = Main.GetInstance().tagQuery.GetOne(TagEnum.barracks);
            if (barracks != null)
            {
                Main.GetInstance().inputHandler.DoSelect(barracks, false);
                this.Go("train", true);
            }
        }
        // Checkpoint saving runs in a coroutine. The part before its first yield runs during
        // StartCoroutine, so when called from _NextStep, m_currentStep is still this ending step.
        if (step.config.tags.Contains(TagEnum.checkpoint))
        {
            base.StartCoroutine(this.OnCheckpointPassed());
        }
        // Any step with an FTUE_MILESTONE attribute reports it to analytics as it ends.
        string attribValue = step.config.GetAttribValue("FTUE_MILESTONE");
        if (!string.IsNullOrEmpty(attribValue))
        {
            Analytics.Platform.FTUEEvent(attribValue);
        }
        if (step.config.tags.Contains(TagEnum.end_rails))
        {
            Util.FadeOutArrow(this.m_arrow);
            this.m_arrow.transform.localPosition = new UnityEngine.Vector3(0f, 0f, this.m_arrow.transform.localPosition.z);
        }
        // Finishing the initial tutorial raises three stats and flags post-tutorial assets as
        // required. If the off_rails bundles are not ready, a loading-screen dialog event is sent;
        // otherwise the museum and the crown dock are placed now.
        if (step.config.tags.Contains(TagEnum.initial_ftue_finished))
        {
            Main.GetInstance().pm.SimAdd(TagEnum.STAT_FTUE_INITIAL_FINISHED, 1);
            Main.GetInstance().pm.SimAdd(TagEnum.STAT_CAN_ASK_FOR_LOCAL_NOTIFS, 1);
            Main.GetInstance().pm.SimAdd(TagEnum.STAT_FTUE_ADVISOR, 1);
            Main.GetInstance().PostFTUEAssetsRequired = true;
            if (!BundleMgr.IsReady(BundleConfig.LoadingGate.off_rails))
            {
                Analytics.GetEvent<DialogEvent>(null).GlobalMessage("finish_asset_load_screen", string.Empty, 0);
            }
            else
            {
                DBG.Log("Finished the FTUE and asset bundles are finished, too!");
                Main.GetInstance().TryPlaceMuseum();
                Main.GetInstance().PlaceCrownDock();
            }
            AdjustHandler.TrackEvent("RAILS_FINISHED_EVENT_TOKEN");
        }
        if (step.config.tags.Contains(TagEnum.mongol_invasion_ftue_finished))
        {
            Main.GetInstance().pm.SimAdd(TagEnum.STAT_mongol_invasion_ftue_finished, 1);
            Main.GetInstance().SavePlayerModel();
        }
        if (step.config.tags.Contains(TagEnum.omniata_next_action))
        {
            this.omniataNextAction = true;
        }
        // REGISTER_NOTIFICATIONS_DELAY is read as milliseconds with its sign dropped, so -2500 and
        // 2500 both wait 2.5 seconds. After the wait, notifications are registered and
        // STAT_PUSH_NOTIFY_PROMPT is raised.
        if (step.config.tags.Contains(TagEnum.register_push_notifications))
        {
            float delayMs = Mathf.Abs((float)step.config.GetAttribInt("REGISTER_NOTIFICATIONS_DELAY"));
            float seconds = delayMs / 1000f;
            Util.WaitSeconds(seconds, delegate
            {
                NativeServices.RegisterRemoteNotifications();
                Main.GetInstance().pm.SimAdd(TagEnum.STAT_PUSH_NOTIFY_PROMPT, 1);
            }, null);
        }
        // Plays the counselor pop-up sound as a step with a continue button ends.
        if (step.config.tags.Contains(TagEnum.show_continue_button))
        {
            AudioMgr.Play(TagEnum.ftue_counselor_pop_up);
        }
        if (step.config.tags.Contains(TagEnum.show_world_war_hud))
        {
            WinMgr.GetInstance().ShowWorldWarHud();
        }
        if (step.config.tags.Contains(TagEnum.check_conditional_sale))
        {
            Main.GetInstance().pm.CheckConditionalSaleStatus(true);
        }
        if (step.config.tags.Contains(TagEnum.show_step_up_sale))
        {
            WinMgr.GetInstance().ShowStepUpPromoAfterRails();
        }
        // Each *_ftue_finished tag raises its own stat and saves. The museum tags save
        // immediately; the others save through SavePlayerModel.
        if (step.config.tags.Contains(TagEnum.battle_prep_ftue_finished))
        {
            Main.GetInstance().pm.SimAdd(TagEnum.STAT_FTUE_BATTLE_PREP, 1);
            Main.GetInstance().SavePlayerModel();
        }
        if (step.config.tags.Contains(TagEnum.command_post_ftue_finished))
        {
            Main.GetInstance().pm.SimAdd(TagEnum.STAT_FTUE_COMMAND_POST, 1);
            Main.GetInstance().SavePlayerModel();
            Main.GetInstance().DoCommandPostFtue();
        }
        if (step.config.tags.Contains(TagEnum.Museum_ArtifactInventory_ftue_finished))
        {
            Main.GetInstance().pm.SimAdd(TagEnum.STAT_FTUE_MUSEUM, 1);
            Main.GetInstance().SavePlayerModelImmediate();
        }
        if (step.config.tags.Contains(TagEnum.Artifact_Upgrade_ftue_finished))
        {
            Main.GetInstance().pm.SimAdd(TagEnum.STAT_FTUE_ARTIFACT_UPGRADE, 1);
            Main.GetInstance().SavePlayerModel();
        }
        if (step.config.tags.Contains(TagEnum.Artifact_Inventory_ftue_finished))
        {
            WinMgr.GetInstance().craftArtifactWin.SetupCraftSlots(true);
        }
        if (step.config.tags.Contains(TagEnum.Artifact_LevelUp_ftue_finished))
        {
            Main.GetInstance().pm.SimAdd(TagEnum.STAT_FTUE_ARTIFACT_LEVEL_UP, 1);
            Main.GetInstance().SavePlayerModel();
        }
        if (step.config.tags.Contains(TagEnum.Museum_Upgrade_ftue_finished))
        {
            Main.GetInstance().pm.SimAdd(TagEnum.STAT_FTUE_MUSEUM_UPGRADE, 1);
            Main.GetInstance().SavePlayerModelImmediate();
            if (WinMgr.GetInstance().IsCraftArtifactWinReady())
            {
                WinMgr.GetInstance().craftArtifactWin.SetupCraftSlots(true);
            }
        }
        // Finishing the crown pass intro also raises STAT_FTUE_TREASURE_PASS_UPDATE, the same stat
        // that treasure_pass_update_ftue_finished raises.
        if (step.config.tags.Contains(TagEnum.crown_pass_intro_ftue_finished))
        {
            Main.GetInstance().pm.SimAdd(TagEnum.STAT_FTUE_CROWN_PASS_INTRO, 1);
            Main.GetInstance().pm.SimAdd(TagEnum.STAT_FTUE_TREASURE_PASS_UPDATE, 1);
            Main.GetInstance().SavePlayerModel();
        }
        if (step.config.tags.Contains(TagEnum.treasure_pass_update_ftue_finished))
        {
            Main.GetInstance().pm.SimAdd(TagEnum.STAT_FTUE_TREASURE_PASS_UPDATE, 1);
            Main.GetInstance().SavePlayerModel();
        }
        if (step.config.tags.Contains(TagEnum.crown_pass_purchase_ftue_finished))
        {
            Main.GetInstance().pm.SimAdd(TagEnum.STAT_FTUE_CROWN_PASS_PURCHASE, 1);
            Main.GetInstance().SavePlayerModel();
        }
        if (step.config.tags.Contains(TagEnum.upgrade_manual_ftue_finished))
        {
            Main.GetInstance().pm.SimAdd(TagEnum.STAT_FTUE_ARCHIVE_UPGRADE_MANUALS, 1);
            Main.GetInstance().SavePlayerModel();
        }
    }

    /// <summary>
    /// Stores the current step's index and the rail id so that LoadObject can restart at this step.
    /// It runs from StartStep, where the current step is the one starting.
    /// </summary>
    private void SavePosition()
    {
        Dictionary<string, string> attribs = Main.GetInstance().pm.attribs.attribs;
        attribs["rail_child"] = this.m_currentSteps.IndexOf(this.m_currentStep).ToString();
        attribs["rail"] = this.m_railId;
        Main.GetInstance().SavePlayerModel();
    }

    /// <summary>
    /// "-1" and null are the values that LoadObject and FTUEHideUILogic treat as nothing saved.
    /// </summary>
    private void ErasePosition()
    {
        Dictionary<string, string> attribs = Main.GetInstance().pm.attribs.attribs;
        attribs["rail_child"] = "-1";
        attribs["rail"] = null;
        Main.GetInstance().SavePlayerModel();
    }

    /// <summary>
    /// Records where a resume should start after this checkpoint, then saves. An end_rails step
    /// clears the position; otherwise the next index is stored, for example "3" after a checkpoint
    /// on index 2 of five steps. On the last step, a chained rail is stored with "0" so that a
    /// resume enters the new rail. A last step with no chaining leaves the attributes unchanged.
    /// </summary>
    private IEnumerator OnCheckpointPassed()
    {
        Dictionary<string, string> attributes = Main.GetInstance().pm.attribs.attribs;
        if (this.m_currentStep.config.tags.Contains(TagEnum.end_rails))
        {
            attributes["rail_child"] = "-1";
            attributes["rail"] = null;
        }
        else
        {
            if (this.m_currentSteps.IndexOf(this.m_currentStep) < this.m_currentSteps.Count - 1)
            {
                attributes["rail_child"] = (this.m_currentSteps.IndexOf(this.m_currentStep) + 1).ToString();
                attributes["rail"] = this.m_railId;
            }
            else
            {
                if (this.m_currentStep.config.tags.Contains(TagEnum.start_new_rail))
                {
                    attributes["rail_child"] = "0";
                    attributes["rail"] = this.m_currentStep.config.GetAttribValue("RAIL_ID");
                }
                else
                {
                    if (this.m_currentStep.config.tags.Contains(TagEnum.start_new_rail_if_alliance_currency_enabled) && GlobalVars.EnableAllianceCurrency)
                    {
                        attributes["rail_child"] = "0";
                        attributes["rail"] = this.m_currentStep.config.GetAttribValue("RAIL_ID");
                    }
                }
            }
        }
        // One fixed update later, the save and both flushes run with persistenceEnabledThisStep
        // forced to true, and the earlier value is restored afterwards.
        yield return new WaitForFixedUpdate();
        bool oldEnablePersistence = this.persistenceEnabledThisStep;
        this.persistenceEnabledThisStep = true;
        Main.GetInstance().SavePlayerModel();
        Main.GetInstance().FlushPersistenceQueues();
        Main.GetInstance().GetServer().FlushAllBatches(ServerNXMREST.BatchType.NONE);
        this.persistenceEnabledThisStep = oldEnablePersistence;
        yield break;
    }

    /// <summary>
    /// Resumes a saved rail, but only while the player is at home in peace. The step at the saved
    /// index starts directly, bypassing the end-of-frame queue, and also becomes the previous step.
    /// A "rail_child" of -1 or an empty rail id means there is nothing to resume.
    /// </summary>
    public void LoadObject()
    {
        if (Main.GetInstance().IsAtPeacefulHome())
        {
            Dictionary<string, string> attribs = Main.GetInstance().pm.attribs.attribs;
            if (attribs.ContainsKey("rail") && attribs.ContainsKey("rail_child"))
            {
                string railId = attribs["rail"];
                // int.Parse throws on a value that is not an integer.
                int stepIndex = int.Parse(attribs["rail_child"]);
                if (!string.IsNullOrEmpty(railId) && stepIndex != -1)
                {
                    DBG.Log(string.Format("Resuming rail {0} at position {1}.", railId, stepIndex));
                    this.Go(railId, false);
                    this.m_currentStep = this.m_currentSteps[stepIndex];
                    this.m_previousStep = this.m_currentStep;
                    this.StartStep(this.m_currentStep);
                }
            }
        }
    }

    public bool AllowFreeUnderFive()
    {
        return this.m_currentStep != null && this.m_currentStep.config.tags.Contains(TagEnum.allow_free_under_five);
    }

    /// <summary>
    /// These Should* queries default to true when no step runs, and become false only when the
    /// current step carries the matching no_* tag.
    /// </summary>
    public bool ShouldCloseMapEditorWindow()
    {
        return this.m_currentStep == null || !this.m_currentStep.config.tags.Contains(TagEnum.no_map_editor_exit);
    }

    /// <summary>
    /// True when the running rail is Museum_ArtifactInventory or Museum_Upgrade; each double
    /// negation is a plain equality test.
    /// </summary>
    public bool IsArtifactInventoryFTUEActive()
    {
        return !(this.m_railId != "Museum_ArtifactInventory") || !(this.m_railId != "Museum_Upgrade");
    }

    public bool ShouldAllowMapEditorAction()
    {
        return this.m_currentStep == null || !this.m_currentStep.config.tags.Contains(TagEnum.no_map_editor_actions);
    }

    public bool ShouldAllowWorldWarAction()
    {
        return this.m_currentStep == null || !this.m_currentStep.config.tags.Contains(TagEnum.no_world_war_actions);
    }

    public bool ShouldAllowCollectionsWinAction()
    {
        return this.m_currentStep == null || !this.m_currentStep.config.tags.Contains(TagEnum.no_collections_win_action);
    }

    public bool ShouldAllowBattleWinAction()
    {
        return this.m_currentStep == null || !this.m_currentStep.config.tags.Contains(TagEnum.no_battle_win_action);
    }

    public bool ShouldAllowExpeditionWinAction()
    {
        return this.m_currentStep == null || !this.m_currentStep.config.tags.Contains(TagEnum.no_expedition_win_action);
    }

    public bool ShouldAllowTravelingMerchantWinAction()
    {
        return this.m_currentStep == null || !this.m_currentStep.config.tags.Contains(TagEnum.no_traveling_merchant_win_action);
    }

    public bool ShouldAllowAllianceWinAction()
    {
        return this.m_currentStep == null || !this.m_currentStep.config.tags.Contains(TagEnum.no_alliance_win_action);
    }

    public bool ShouldAllowMysteryBoxWinAction()
    {
        return this.m_currentStep == null || !this.m_currentStep.config.tags.Contains(TagEnum.no_mystery_box_win_action);
    }

    public bool ShouldAllowBattlePrepWinAction()
    {
        return this.m_currentStep == null || !this.m_currentStep.config.tags.Contains(TagEnum.no_battle_prep_win_action);
    }

    /// <summary>
    /// These boolean step queries default to false when no step runs, and are true only when the
    /// current step carries the named tag.
    /// </summary>
    public bool PopupWinOnlyAllowShowMeButtonAction()
    {
        return this.m_currentStep != null && this.m_currentStep.config.tags.Contains(TagEnum.popup_win_only_allow_show_me_button_action);
    }

    /// <summary>
    /// Handles a tap on a world entity while a step runs. A world click step matches by entity name
    /// or by a tag of that name, and click_anywhere accepts any tap. Several matches in one tap
    /// still advance only once. On a delayed_arrow step each tap counts; when the taps reach
    /// DELAYED_TAPS, the arrow is shown once, on the HUD for a ui step or over world objects for a
    /// world step.
    /// </summary>
    public void OnGameObjectTap(EntityController go)
    {
        if (!this.m_enabled)
        {
            return;
        }
        if (this.m_currentStep == null)
        {
            return;
        }
        if (this.m_currentStep.config.tags.Contains(TagEnum.world) && this.m_currentStep.config.tags.Contains(TagEnum.click) && (this.m_currentStep.GetGameObjectName() == go.name || go.GetTagComponent().HasTagByString(this.m_currentStep.GetGameObjectName())))
        {
            this.NextStep();
        }
        if (this.m_currentStep.config.tags.Contains(TagEnum.click_anywhere))
        {
            this.NextStep();
        }
        if (this.m_currentStep.config.tags.Contains(TagEnum.delayed_arrow))
        {
            this.m_currentStep.CurrentAmount++;
            if (this.m_currentStep.CurrentAmount >= this.m_currentStep.DesiredAmount && !this.m_currentStep.DelayedArrowSeen)
            {
                this.m_currentStep.DelayedArrowSeen = true;
                if (this.m_currentStep.config.tags.Contains(TagEnum.ui))
                {
                    base.StartCoroutine(this.m_currentStep.PositionAndRotateArrow(this.m_arrow));
                }
                else
                {
                    if (this.m_currentStep.config.tags.Contains(TagEnum.world))
                    {
                        Util.FadeOutArrow(this.m_arrow);
                        this.m_arrow.transform.localPosition = new UnityEngine.Vector3(0f, 0f, this.m_arrow.transform.localPosition.z);
                        base.StartCoroutine(this.FindObjects(this.m_currentStep.GetGameObjectName()));
                    }
                }
            }
        }
    }

    /// <summary>
    /// On a terrain tap, an allow_freedom step clears the selection and a click_anywhere step
    /// advances.
    /// </summary>
    public void OnTerrainTap()
    {
        if (!this.m_enabled)
        {
            return;
        }
        if (this.m_currentStep != null && this.m_currentStep.config.tags.Contains(TagEnum.allow_freedom))
        {
            Main.GetInstance().GameInput.DoUnselect(false);
        }
        if (this.m_currentStep != null && this.m_currentStep.config.tags.Contains(TagEnum.click_anywhere))
        {
            this.NextStep();
        }
    }

    /// <summary>
    /// Counts troops summoned for a summon_troops step whose tag is troopName or the generic troop
    /// tag. A surplus from a previous summon step for the same troop also counts. If that step
    /// wanted 3 and got 5, a step wanting 4 advances after 2 more are summoned: 2 + 5 - 3 = 4.
    /// </summary>
    public void OnSummonTroops(TagEnum troopName, int amount)
    {
        if (this.m_currentStep != null && this.m_currentStep.config.tags.Contains(TagEnum.summon_troops) && (troopName == this.m_currentStep.GetGameObjectTag() || this.m_currentStep.GetGameObjectTag() == TagEnum.troop))
        {
            this.m_currentStep.CurrentAmount += amount;
            int summoned = this.m_currentStep.CurrentAmount;
            if (this.m_previousStep != null && this.m_previousStep.config.tags.Contains(TagEnum.summon_troops) && troopName == this.m_previousStep.GetGameObjectTag())
            {
                summoned += this.m_previousStep.CurrentAmount - this.m_previousStep.DesiredAmount;
            }
            if (summoned >= this.m_currentStep.DesiredAmount)
            {
                this.NextStep();
            }
        }
    }

    /// <summary>
    /// Held repeat clicks are allowed when no step runs or on a purchase step.
    /// </summary>
    public bool CanHoldRepeatClick()
    {
        return this.m_currentStep == null || this.m_currentStep.config.tags.Contains(TagEnum.purchase);
    }

    public bool IsPurchaseStep()
    {
        return this.m_currentStep != null && this.m_currentStep.config.tags.Contains(TagEnum.purchase);
    }

    public bool IsFinishHuntStep()
    {
        return this.m_currentStep != null && this.m_currentStep.config.tags.Contains(TagEnum.finish_hunt);
    }

    public bool IsFinishReplaceStep()
    {
        return this.m_currentStep != null && this.m_currentStep.config.tags.Contains(TagEnum.finish_replace);
    }

    public bool IsLeaderboardStep()
    {
        return this.m_currentStep != null && this.m_currentStep.config.tags.Contains(TagEnum.show_leaderboard_win);
    }

    public bool AllowEndBattle()
    {
        return this.m_currentStep != null && this.m_currentStep.config.tags.Contains(TagEnum.allow_end_battle);
    }

    public bool AllowFreedom()
    {
        return this.m_currentStep != null && this.m_currentStep.config.tags.Contains(TagEnum.allow_freedom);
    }

    public bool UseFTUETrainTime()
    {
        return this.m_currentStep != null && this.m_currentStep.config.tags.Contains(TagEnum.use_ftue_train_time);
    }

    public bool NoCancel()
    {
        return this.m_currentStep != null && this.m_currentStep.config.tags.Contains(TagEnum.no_cancel);
    }

    public bool AllowAgeUp()
    {
        return this.m_currentStep != null && this.m_currentStep.config.tags.Contains(TagEnum.allow_age_up);
    }

    public bool IsBuyThroughStep()
    {
        return this.m_currentStep != null && this.m_currentStep.config.tags.Contains(TagEnum.buy_through);
    }

    public bool NoGather()
    {
        return this.m_currentStep != null && this.m_currentStep.config.tags.Contains(TagEnum.no_gather);
    }

    public bool NoDebris()
    {
        return this.m_currentStep != null && this.m_currentStep.config.tags.Contains(TagEnum.no_debris);
    }

    public bool NoHunt()
    {
        return this.m_currentStep != null && this.m_currentStep.config.tags.Contains(TagEnum.no_hunt);
    }

    public bool NoBattle()
    {
        return this.m_currentStep != null && this.m_currentStep.config.tags.Contains(TagEnum.no_battle);
    }

    public bool NoInbox()
    {
        return this.m_currentStep != null && this.m_currentStep.config.tags.Contains(TagEnum.no_inbox);
    }

    public bool NoMapEditor()
    {
        return this.m_currentStep != null && this.m_currentStep.config.tags.Contains(TagEnum.no_mapeditor);
    }

    public bool NoStore()
    {
        return this.m_currentStep != null && this.m_currentStep.config.tags.Contains(TagEnum.no_store);
    }

    public bool NoAdvisor()
    {
        return this.m_currentStep != null && this.m_currentStep.config.tags.Contains(TagEnum.no_advisor);
    }

    public bool NoEndBattle()
    {
        return this.m_currentStep != null && this.m_currentStep.config.tags.Contains(TagEnum.no_end_battle);
    }

    public bool NoWonderChange()
    {
        return this.m_currentStep != null && this.m_currentStep.config.tags.Contains(TagEnum.no_wonder_change);
    }

    public void OnPurchase(TagEnum itemName)
    {
        this.OnPurchase(itemName, 1);
    }

    /// <summary>
    /// Adds amount to a purchase step whose target tag is itemName, and advances once the AMOUNT
    /// target is reached; for example, two buys of 2 reach a target of 4. Other items are ignored.
    /// </summary>
    public void OnPurchase(TagEnum itemName, int amount)
    {
        if (this.m_currentStep != null && this.m_currentStep.config.tags.Contains(TagEnum.purchase) && itemName == this.m_currentStep.GetGameObjectTag())
        {
            this.m_currentStep.CurrentAmount += amount;
            if (this.m_currentStep.CurrentAmount >= this.m_currentStep.DesiredAmount)
            {
                this.NextStep();
            }
        }
    }

    /// <summary>
    /// Upgrade counterpart of OnPurchase: it counts finished upgrades of the step's target and
    /// advances at AMOUNT.
    /// </summary>
    public void OnFinishUpgrade(TagEnum itemName, int amount)
    {
        if (this.m_currentStep != null && this.m_currentStep.config.tags.Contains(TagEnum.finish_upgrade) && itemName == this.m_currentStep.GetGameObjectTag())
        {
            this.m_currentStep.CurrentAmount += amount;
            if (this.m_currentStep.CurrentAmount >= this.m_currentStep.DesiredAmount)
            {
                this.NextStep();
            }
        }
    }

    /// <summary>
    /// Clears and hunts below count toward their step without matching an item, so any clear or
    /// hunt adds to the total.
    /// </summary>
    public void OnFinishClear(int amount)
    {
        if (this.m_currentStep != null && this.m_currentStep.config.tags.Contains(TagEnum.finish_clear))
        {
            this.m_currentStep.CurrentAmount += amount;
            if (this.m_currentStep.CurrentAmount >= this.m_currentStep.DesiredAmount)
            {
                this.NextStep();
            }
        }
    }

    public void OnFinishHunt(int amount)
    {
        if (this.m_currentStep != null && this.m_currentStep.config.tags.Contains(TagEnum.finish_hunt))
        {
            this.m_currentStep.CurrentAmount += amount;
            if (this.m_currentStep.CurrentAmount >= this.m_currentStep.DesiredAmount)
            {
                this.NextStep();
            }
        }
    }

    /// <summary>
    /// Returns true when the current step waited for a finished battle and an advance was queued,
    /// so the caller knows the rail accepted the event.
    /// </summary>
    public bool OnFinishBattle()
    {
        if (this.m_currentStep != null && this.m_currentStep.config.tags.Contains(TagEnum.finish_battle))
        {
            this.NextStep();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Ends the current step and then loads the rail named by its RAIL_ID; the attribute is read
    /// after EndStep has run.
    /// </summary>
    public void OnFinishBattleStartRail()
    {
        if (this.m_currentStep != null && this.m_currentStep.config.tags.Contains(TagEnum.finish_battle_start_rail))
        {
            this.EndStep(this.m_currentStep);
            this.Go(this.m_currentStep.config.GetAttribValue("RAIL_ID"), true);
        }
    }

    /// <summary>
    /// Unlocks the camera and ends the whole rail through Finish.
    /// </summary>
    public void OnFinishBattleEndRail()
    {
        if (this.m_currentStep != null && this.m_currentStep.config.tags.Contains(TagEnum.finish_battle_end_rail))
        {
            Util.UnlockCamera();
            this.Finish();
        }
    }

    public void OnFinishGather(int amount)
    {
        if (this.m_currentStep != null && this.m_currentStep.config.tags.Contains(TagEnum.finish_gather))
        {
            this.m_currentStep.CurrentAmount += amount;
            if (this.m_currentStep.CurrentAmount >= this.m_currentStep.DesiredAmount)
            {
                this.NextStep();
            }
        }
    }

    public void OnFinishSequence()
    {
        if (this.m_currentStep != null && this.m_currentStep.config.tags.Contains(TagEnum.play_sequence))
        {
            this.NextStep();
        }
    }

    public void OnBattlePrepScreenShown()
    {
    }

    public void OnReplaced(TagEnum itemName, int amount)
    {
        if (this.m_currentStep != null && this.m_currentStep.config.tags.Contains(TagEnum.finish_replace) && itemName == this.m_currentStep.GetGameObjectTag())
        {
            this.m_currentStep.CurrentAmount += amount;
            if (this.m_currentStep.CurrentAmount >= this.m_currentStep.DesiredAmount)
            {
                this.NextStep();
            }
        }
    }

    /// <summary>
    /// Handles a click on a UI object. A click step advances when the object's name equals the
    /// step's target name, click_anywhere advances on any click, and an action step counts clicks
    /// on its target until AMOUNT is reached. Each accepted click plays the UI click sound, and
    /// several matches still queue only one advance.
    /// </summary>
    public void OnUIClick(GameObject gameObject)
    {
        if (this.m_currentStep != null && this.m_currentStep.config.tags.Contains(TagEnum.click) && gameObject.name == this.m_currentStep.GetGameObjectName())
        {
            AudioMgr.Play(TagEnum.ui_click);
            this.NextStep();
        }
        if (this.m_currentStep != null && this.m_currentStep.config.tags.Contains(TagEnum.click_anywhere))
        {
            AudioMgr.Play(TagEnum.ui_click);
            this.NextStep();
        }
        if (this.m_currentStep != null && this.m_currentStep.config.tags.Contains(TagEnum.action) && this.m_currentStep.GetGameObjectName() == gameObject.name)
        {
            this.m_currentStep.CurrentAmount++;
            AudioMgr.Play(TagEnum.ui_click);
            if (this.m_currentStep.CurrentAmount >= this.m_currentStep.DesiredAmount)
            {
                this.NextStep();
            }
        }
    }

    /// <summary>
    /// Filters world raycast hits while a step runs. An inactive rail or an allow_freedom step
    /// passes every hit. A world step keeps only hits on objects named "check", and only when it is
    /// a purchase step: three hits with one "check" give one hit, and a world step that is not a
    /// purchase gives none. A ui step blocks every hit; other steps pass them all.
    /// </summary>
    public RaycastHit[] ProcessWorldRaycastHits(RaycastHit[] hits)
    {
        if (!this.m_enabled)
        {
            return hits;
        }
        if (this.m_currentStep != null && this.m_currentStep.config.tags.Contains(TagEnum.allow_freedom))
        {
            return hits;
        }
        List<RaycastHit> checkHits = new List<RaycastHit>();
        if (this.m_currentStep != null && this.m_currentStep.config.tags.Contains(TagEnum.world))
        {
            for (int i = 0; i < hits.Length; i++)
            {
                if (this.m_currentStep.config.tags.Contains(TagEnum.purchase) && hits[i].transform.name == "check")
                {
                    checkHits.Add(hits[i]);
                }
            }
            RaycastHit[] filtered = new RaycastHit[checkHits.Count];
            for (int j = 0; j < checkHits.Count; j++)
            {
                filtered[j] = checkHits[j];
            }
            return filtered;
        }
        if (this.m_currentStep != null && this.m_currentStep.config.tags.Contains(TagEnum.ui))
        {
            return new RaycastHit[0];
        }
        return hits;
    }

    /// <summary>
    /// Runs each physics tick. A buy_through deadline that has passed is cleared and advances the
    /// rail once. On a ui arrow step, the HUD arrow tracks its target once the counter reaches the
    /// target, which for delayed_arrow means after the required taps. An ensure_selection step
    /// reselects an ENSURE_SELECT_OBJECT match whenever the selection is lost or wrong.
    /// </summary>
    private void FixedUpdate()
    {
        if (this.m_forceTimerSet)
        {
            double time = Main.getTime();
            if (time > this.m_forceStepTime)
            {
                // Clearing the flag before NextStep stops the following ticks from queuing more
                // advances for the same deadline.
                this.m_forceTimerSet = false;
                this.NextStep();
            }
        }
        if (this.m_currentStep != null)
        {
            if (this.m_currentStep.config.tags.Contains(TagEnum.ui) && (this.m_currentStep.config.tags.Contains(TagEnum.arrow) || this.m_currentStep.config.tags.Contains(TagEnum.delayed_arrow)) && this.m_currentStep.CurrentAmount >= this.m_currentStep.DesiredAmount)
            {
                this.m_currentStep.UpdatePositionAndRotationOfArrow(this.m_arrow);
            }
            if (this.m_currentStep.config.tags.Contains(TagEnum.ensure_selection))
            {
                EntityController currentlySelectedObject = GameInputArbitrator.currentlySelectedObject;
                TagEnum selectTag = Tag.GetTagFromString(this.m_currentStep.config.GetAttribValue("ENSURE_SELECT_OBJECT"));
                if (currentlySelectedObject == null || !currentlySelectedObject.HasTag(selectTag))
                {
                    Main.GetInstance().inputHandler.DoUnselect(false);
                    EntityController target = Main.GetInstance().tagQuery.GetOne(selectTag);
                    if (target != null)
                    {
                        Main.GetInstance().inputHandler.DoSelect(target, false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Stops the rail at once. The HUD arrow, if it has been built, is faded regardless. If a step
    /// is active, EndStep then runs for every step in the rail, not only the current one, so end
    /// effects such as stats and saves of steps never reached also take place. Finally the rail is
    /// cleared.
    /// </summary>
    public void Finish()
    {
        if (this.m_arrow != null)
        {
            Util.FadeOutArrow(this.m_arrow);
            this.m_arrow.transform.localPosition = new UnityEngine.Vector3(0f, 0f, this.m_arrow.transform.localPosition.z);
        }
        if (this.m_currentStep == null || !this.m_enabled)
        {
            return;
        }
        using (List<RailStep>.Enumerator enumerator = this.m_currentSteps.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                RailStep railStep = enumerator.Current;
                this.EndStep(railStep);
            }
        }
        this.m_enabled = false;
        this.m_currentStep = null;
        this.m_railId = null;
    }

    /// <summary>
    /// Starts the chat rail once, when GetClanId2 is not -1 and STAT_FTUE_ALLIANCE is still below
    /// 1. The stat is raised and saved before the rail starts.
    /// </summary>
    public void TryAllianceFTUE()
    {
        if (Main.GetInstance().pm.GetClanId2() != -1 && Main.GetInstance().pm.GetTotalStat(TagEnum.STAT_FTUE_ALLIANCE) < 1)
        {
            Main.GetInstance().pm.SimAdd(TagEnum.STAT_FTUE_ALLIANCE, 1);
            Main.GetInstance().SavePlayerModel();
            RailsMgr.Instance.Go("chat", true);
        }
    }
}
