/*
 * Drives a popup that lists league bonus rewards, with a separate state for players not yet placed
 * in a league. While enabled, it is registered with WinMgr as an open window whose close action
 * hides it. Init wires the buttons and fixed texts once. UpdateUI stores the callback and reward
 * list and switches panels by league membership; only the in-league path calls SetSlotValues,
 * which rebuilds one slot per reward from the template.
 */
using System.Collections.Generic;
using UnityEngine;

public class LeagueBonusWinController : MonoBehaviour
{
    public GameObject inLeaguePanel, outLeaguePanel, closeButton;
    public UIGrid bonusSlotContainer;
    public GameObject bonusSlot;
    public UILabel leagueTitle, leagueDesc;
    public UISprite leagueSprite;
    public UILabel selectLabel;

    public UILabel noLeagueDesc;
    public UILabel noLeagueBattleButtonLabel;
    public UILabel noLeagueBattleButtonCostLabel;
    public GameObject noLeagueBattleButton;

    public List<KeyValuePair<TagEnum, int>> leagueRewards;
    public System.Action<int> OnComplete;

    void OnEnable()
    {
        // Lets WinMgr close this window through the same hide call the buttons use.
        System.Action window_closeAction = () =>
        {
            WinMgr.GetInstance().HideLeagueBonusWin();
        };
        WinMgr.GetInstance().AddOpenedWindowWithAction(gameObject, window_closeAction);
    }
    void OnDisable()
    {
        WinMgr.GetInstance().RemoveOpenedWindow(gameObject);
    }

    public void Init()
    {
        // The template stays inactive under this window and only serves as the source for
        // Instantiate in SetSlotValues.
        Util.Parent(bonusSlot.gameObject, gameObject);
        NGUITools.SetActive(bonusSlot, false);
        selectLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("leaderboard_bonuses_league_select");

        // The placement threshold is the lowest division of league 0, with the [trophy] token
        // appended to the rating.
        noLeagueDesc.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("leaderboard_bonuses_not_in_league_placement"), LeagueConfig.Get(0).GetDivision(0).minRating + "[trophy]");
        noLeagueBattleButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("leaderboard_bonuses_not_in_league_battle");

        // Handlers are added with +=, so Init should run once per instance, or each click fires
        // repeatedly.
        UIEventListener.Get(noLeagueBattleButton).onClick += (go) =>
        {
            DBG.AddEventHistory("league_battle");
            // Without troops the window stays open and only an error message is shown.
            if (!Main.GetInstance().troopMgr.HasTroops())
            {
                GlobalMessage.Add(UIMarkup.errorColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("global_build_troops"));
                return;
            }
            // Closes this window and clears the selection before matchmaking starts.
            WinMgr.GetInstance().HideLeagueBonusWin();
            Main.GetInstance().inputHandler.DoUnselect(false);
            WinMgr.GetInstance().FindNextMatchButtonPress();
        };

        UIEventListener.Get(closeButton).onClick += (go) =>
        {
            DBG.AddEventHistory("league_return");
            WinMgr.GetInstance().HideLeagueBonusWin();
            Main.GetInstance().inputHandler.DoUnselect(false);
        };
    }

    public void UpdateUI()
    {
        // Passes a no-op callback and a null reward list.
        UpdateUI(
            (reward) => { },
            null
            );
    }

    public void UpdateUI(System.Action<int> OnComplete, List<KeyValuePair<TagEnum, int>> rewards)
    {
        this.OnComplete = OnComplete;
        leagueRewards = rewards;

        if (LeagueMgr.instance.IsInLeague())
        {
            int leagueId = Main.GetInstance().pm.GetLeague().id;
            int leagueDiv = Main.GetInstance().pm.GetLeague().division;
            leagueTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("leaderboard_bonuses_league_title");
            leagueDesc.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("leaderboard_bonuses_league_desc");
            // The sprite id combines league and division; league 2, division 1 gives League_2_1.
            leagueSprite.SetUISpriteNameUsingXmlId("League_" + leagueId + "_" + leagueDiv, false);

            // adjust size
            WinMgr.MakePixelPerfectTimesPercent(leagueSprite, 1.5f);

            selectLabel.gameObject.SetActive(true);
            inLeaguePanel.SetActive(true);
            outLeaguePanel.SetActive(false);
            SetSlotValues();
        }
        else
        {
            leagueTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("leaderboard_bonuses_not_in_league_title");
            leagueDesc.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("leaderboard_bonuses_not_in_league_desc");

            // If the balance of the next-match resource is below the cost, the cost is shown in
            // error color; balance 300 and cost 500 shows 500 in error color, followed by the
            // resource icon.
            int currentBalance = Main.GetInstance().pm.GetTotalStat(GlobalVars.nextMatchCostKey);
            string nextMatchCost = string.Empty;
            if (currentBalance < Main.GetInstance().pm.GetNextMatchCost())
            {
                nextMatchCost += UIMarkup.errorColor + NumericFormatter.ToDelimitedString(Main.GetInstance().pm.GetNextMatchCost()) + UIMarkup.endMarkup;
            }
            else
            {
                nextMatchCost += NumericFormatter.ToDelimitedString(Main.GetInstance().pm.GetNextMatchCost());
            }
            nextMatchCost += UIMarkup.GetResourceTextIcon(GlobalVars.nextMatchCostKey);

            noLeagueBattleButtonCostLabel.text = nextMatchCost;
            leagueSprite.SetUISpriteNameUsingXmlId("League_Empty", false);

            // adjust size
            WinMgr.MakePixelPerfectTimesPercent(leagueSprite, 1.5f);

            selectLabel.gameObject.SetActive(false);
            inLeaguePanel.SetActive(false);
            outLeaguePanel.SetActive(true);
        }
    }

    public void SetSlotValues()
    {
        int i = 0;
        // Removes slots from an earlier call so repeated updates do not stack duplicates.
        Util.DestroyChildren(bonusSlotContainer.gameObject, true);
        foreach (KeyValuePair<TagEnum, int> reward in leagueRewards)
        {
            // Clones copy the inactive template, so each is activated after setup.
            GameObject slot = Instantiate(bonusSlot) as GameObject;
            NGUITools.AddExistingChild(bonusSlotContainer.gameObject, slot);
            var bonusSlotController = slot.GetComponent<BonusesSlotController>();
            // Each slot gets this controller, its tag and amount pair, and its zero-based
            // position.
            bonusSlotController.Init(gameObject.GetComponent<LeagueBonusWinController>(), reward, i);
            slot.SetActive(true);

            ++i;
        }
        // Lays out the grid once, after all slots are added.
        bonusSlotContainer.Reposition();
    }
}
