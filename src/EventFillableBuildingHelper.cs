/*
 * Two-state helper for a fillable event building whose only visible effect is its display state:
 * while regenerating it shows "default", and in any other state "harvest". FixedUpdate ticks the
 * state machine only at home, and the enter handlers registered in InitOnceOnCreateNew refresh the
 * display.
 */
using UnityEngine;


public class EventFillableBuildingHelper {
    private EntityController ec;

    public const string STATE_READY = "state_ready";
    public const string STATE_REGENERATING = "state_regenerating";

    private StateMachine m_stateMachine;
    
    public EventFillableBuildingHelper( EntityController ec )
    {
        this.ec = ec;
        // The machine is built here, but its handlers exist only after InitOnceOnCreateNew has
        // run.
        m_stateMachine = new StateMachine();
    }

    public void Reset() {
        m_stateMachine.currentState = m_stateMachine.nextState = STATE_READY;
    }

    public void SetRegenerating() {
        m_stateMachine.currentState = m_stateMachine.nextState = STATE_REGENERATING;
    }

    public void FixedUpdate()
    {
        // logic only on the main home
        if (!Main.GetInstance().IsAtPeacefulHome())
            return;

        m_stateMachine.Tick();
    }
    
    void FinishRegenerate()
    {
        m_stateMachine.nextState = STATE_READY;
    }

    public void UpdateDisplay() {
        if (m_stateMachine.currentState == STATE_REGENERATING) {
            ec.display.changeState("default");
        }
        else {
            ec.display.changeState("harvest");
        }
    }

    public void FinishRegenerating() {
        // Returns to ready and then refreshes the display directly.
        Reset();
        UpdateDisplay();
    }

    public void OnAddedToSimulation() {
        UpdateDisplay();
    }

    public void InitOnceOnCreateNew()
    {

        m_stateMachine.register(STATE_READY, StateMachine.ON_ENTER, () =>
        {
            UpdateDisplay();
        });

        m_stateMachine.register(STATE_REGENERATING, StateMachine.ON_ENTER, () =>
        {
            UpdateDisplay();
        });
    }
}
