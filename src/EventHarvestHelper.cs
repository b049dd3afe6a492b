/*
 * Runs a timed harvest on an event building. While working, it counts from mStartTime until
 * Config().RefreshTime has passed, then becomes ready and shows a guitar pick; harvesting grants
 * the configured bonus and restarts the timer. The state is kept as three integers in
 * StateMachine2, while saves use string names, and GetSaveObject and LoadObject translate between
 * the two. InitOnceOnCreateNew must run before any other member touches the state machine or the
 * overlay.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class EventHarvestHelper
{
    /// <summary>
    /// Integer states used by StateMachine2; the string constants below are their names in saved
    /// data.
    /// </summary>
    private const int STATE_IDLE2 = 0;
    private const int STATE_WORKING2 = 1;
    private const int STATE_READY2 = 2;

    #region GENERAL CODE
    private const string STATE_IDLE = "idle";
    private const string STATE_WORKING = "working";
    private const string STATE_READY = "ready";

    EventHarvestHelperConfig Config()
    {
        return mEC.c.eventHarvestHelperConfig;
    }
    #endregion

    #region MEMBER_VARIABLES

    readonly EntityController mEC;
    Overlay mOverlay;
    StateMachine2 mStateMachine;

    /// <summary>
    /// Game time of the last harvest. A value of zero counts the full current game time as elapsed.
    /// </summary>
    double mStartTime;
    GuitarPickController mGuitarPick;
    #endregion

    #region CONSTRUCTOR / INIT
    public EventHarvestHelper(EntityController ec)
    {
        mEC = ec;
    }

    public void InitOnceOnCreateNew()
    {
        // Built for the three integer states. Work is registered with the working state and
        // requests ready once the refresh time has passed; the pick is shown and hidden by the
        // callbacks registered against ready.
        mStateMachine = new StateMachine2(3);

        mStateMachine.register(STATE_IDLE2, STATE_READY2, delegate { });
        mStateMachine.register(STATE_WORKING2, STATE_READY2, this.Work);
        mStateMachine.register(STATE_READY2, STATE_IDLE2, EnsureGuitarPick);
        mStateMachine.register(STATE_READY2, STATE_WORKING2, RemoveGuitarPick);

        mStartTime = 0;
        mOverlay = mEC.GetOverlayComponent();
    }
    #endregion

    public void OnAddedToSimulation()
    {
        // At the peaceful home the timer runs; elsewhere the building idles and cannot be
        // harvested.
        if (Main.GetInstance().IsAtPeacefulHome())
        {
            mStateMachine.nextState = STATE_WORKING2;
        }
        else
        {
            mStateMachine.nextState = STATE_IDLE2;
        }
    }

    public void OnRemoveFromSimulation()
    {
        mGuitarPick = null;
    }

    public bool CanHarvest()
    {
        return mStateMachine.currentState == STATE_READY2;
    }

    public void DoHarvest()
    {
        EventHarvestBonus bonus = GetBonus();
        if (bonus == null)
        {
            return;
        }

        int amt = bonus.GetAmount(mEC.pm);
        // Only collectible and coalition bonuses grant anything here: one random collectible per
        // unit of the amount, with the coalition flag set for coalition. Any other bonus type
        // still restarts the timer.
        if (bonus.Key == TagEnum.COLLECTIBLE)
        {
            for (int i = 0; i < amt; i++)
            {
                Collectible.GiveRandomCollectible(false, mEC, false);
            }
        }
        else if (bonus.Key == TagEnum.COALITION)
        {
            for (int i = 0; i < amt; i++)
            {
                Collectible.GiveRandomCollectible(false, mEC, true);
            }
        }

        // Restarts the refresh timer, returns to working and saves the player state.
        mStartTime = Main.getTime();
        mStateMachine.nextState = STATE_WORKING2;
        Main.GetInstance().UpdateEntity(mEC);
        Main.GetInstance().SavePlayerState();
    }

    public bool ShouldHarvestOnTap()
    {
        return mStateMachine.currentState == STATE_READY2;
    }

    public void FixedUpdate()
    {
        mStateMachine.Tick();
    }

    public void Select()
    {
        if (mStateMachine.currentState == STATE_WORKING2)
        {
            mOverlay.SetProgressBarActive(true, TagEnum.progress_bar_cooldown);
        }
    }

    public void UnSelect()
    {
        if (mStateMachine.currentState == STATE_WORKING2)
        {
            mOverlay.SetProgressBarActive(false, TagEnum.progress_bar_cooldown);
        }
    }

    public void Reset()
    {
        // Zeroing the start time makes the next Work pass count the full current game time as
        // elapsed.
        mStartTime = 0;
    }

    void Work()
    {
        double elapsedTime = Main.getTime() - mStartTime;
        // Example: with a RefreshTime of 100 and 9.6 elapsed, 90.4 remain and 90 is shown; at 100
        // elapsed the state becomes ready.
        if (elapsedTime >= Config().RefreshTime)
        {
            mStateMachine.nextState = STATE_READY2;
        }
        else
        {
            double remainTime = Config().RefreshTime - elapsedTime;
            mOverlay.UpdateProgressBarText(UIMarkup.GetTimeString(Math.Round(remainTime), false));
        }
    }

    void EnsureGuitarPick()
    {
        // The icon follows the bonus type after the coalition fallback, and any type not listed
        // shows the food icon. The pick is created once and re-enabled on later calls.
        if (mGuitarPick == null)
        {
            GuitarPick.Icon icon;

            TagEnum bonusType = GetBonusType();
            if (bonusType == TagEnum.GOLD)
            {
                icon = GuitarPick.Icon.Gold;
            }
            else if (bonusType == TagEnum.COLLECTIBLE || bonusType == TagEnum.COALITION)
            {
                icon = GuitarPick.Icon.Treasure;
            }
            else if (bonusType == TagEnum.OIL)
            {
                icon = GuitarPick.Icon.Oil;
            }
            else
            {
                icon = GuitarPick.Icon.Food;
            }

            mGuitarPick = Util.AttachGuitarpickToGameObject(mEC, icon);
        }

        Util.EnableGameObject(mGuitarPick.gameObject);
    }

    void RemoveGuitarPick()
    {
        if (mGuitarPick != null)
        {
            Util.DisableGameObject(mGuitarPick.gameObject);
        }
    }

    EventHarvestBonus GetBonus()
    {
        TagEnum bonusType = GetBonusType();
        // Returns the first harvest bonus whose key matches the effective type, or null when none
        // does.
        return Config().HarvestBonuses.Find(delegate (EventHarvestBonus b)
        {
            return b.Key == bonusType;
        });
    }

    TagEnum GetBonusType()
    {
        TagEnum type = Config().BonusType;
        // Coalition bonuses fall back to collectible when there is no active embassy.
        if (type == TagEnum.COALITION)
        {
            if (Util.HasActiveEmbassy())
            {
                return type;
            }
            return TagEnum.COLLECTIBLE;
        }
        return type;
    }

    public void FillInfoBarDataList(List<InfoBarData> infoBarDataList)
    {
        EventHarvestBonus bonus = GetBonus();
        InfoBarData iwd = new InfoBarData();
        // bonus can be null here, as in DoHarvest, and then no entry is added.
        if (bonus == null)
        {
            return;
        }
        iwd.subtitle = LocMgr.instance.Get(bonus.DescriptionID);
        iwd.title = bonus.GetAmount(mEC.pm).ToString();

        iwd.spriteId = Util.GetInfoWinHarvestIcon(bonus.Key);
        infoBarDataList.Add(iwd);
    }

    #region SAVE / LOAD
    public object GetSaveObject()
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data["mStartTime"] = mStartTime.ToString();
        // Saves the pending state, not the current one, under its string name.
        switch (mStateMachine.nextState)
        {
            case STATE_IDLE2:
                data["nextState"] = STATE_IDLE;
                break;
            case STATE_READY2:
                data["nextState"] = STATE_READY;
                break;
            case STATE_WORKING2:
                data["nextState"] = STATE_WORKING;
                break;
        }

        return data;
    }

    public void LoadObject(object obj)
    {
        Dictionary<string, object> dict = obj as Dictionary<string, object>;
        // Mirrors GetSaveObject: the comma-to-dot replacement handles culture-formatted numbers,
        // and an unrecognized state name leaves nextState unchanged.
        mStartTime = Double.Parse(((string)dict["mStartTime"]).Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
        switch (dict["nextState"] as string)
        {
            case STATE_IDLE:
                mStateMachine.nextState = STATE_IDLE2;
                break;
            case STATE_READY:
                mStateMachine.nextState = STATE_READY2;
                break;
            case STATE_WORKING:
                mStateMachine.nextState = STATE_WORKING2;
                break;
        }
    }
    #endregion
}
