/*
 * Drives a campaign map window: it lays out one pooled dot per campaign entry, tracks which dot is
 * selected, and fills a panel with that dot's description, rewards and attack controls. The static
 * campaign manager must be supplied through SetReferences before the component is enabled, because
 * OnEnable runs Init, which rebuilds every dot from the manager's list, and then UpdateUI.
 * Clicking a dot changes the selection and refreshes the panel. The attack button starts a
 * predefined singleplayer attack, and the win button, shown only in god mode, conquers the
 * selected dot directly.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

//*******************************************************************************
// CampaignWinController
//*******************************************************************************
public class CampaignWinController : MonoBehaviour
{
	public GameObject attackWin;
	public GameObject attackButton;
    public GameObject winButton;
	public UILabel attackLabel;
	public UILabel attackButtonLabel;
	public UILabel rewardsLabel;
	public UILabel rewardsSubLabel;
    /// <summary>
    /// Parent of rewardsLabel, found in _Init; UpdateUI toggles it to show or hide the whole
    /// rewards block at once.
    /// </summary>
    GameObject rewardsContainer;
	public UILabel titleLabel;
	public UILabel rewardLabel;
	public UILabel descriptionLabel;
	public CampaignDotController selectedDotController;
	public GameObject dotsWin;
	
    /// <summary>
    /// One controller per entry in the manager's dots, rebuilt on every _Init; UpdateUI refreshes
    /// each of them after the panel is filled.
    /// </summary>
    List<CampaignDotController> m_campaignDotControllers;
    GameObject campaignDotPrefab;
    /// <summary>
    /// Static, so it is shared by every instance and stays set for the rest of the run once a
    /// failure has been handled.
    /// </summary>
    public static bool firstCrash = false;
    bool m_attackClickSubscribed = false;
    bool m_winClickSubscribed = false;
    /// <summary>
    /// True only while _Init runs; read through IsInitializing and cleared in the finally block
    /// even when _Init throws.
    /// </summary>
    bool m_isInitializing = false;
	
	//---------------------------------------------------------------------------
	public CampaignWinController()
	{
	}
	//---------------------------------------------------------------------------
	public static void SetReferences(CampaignMgr campaignMgr) 
	{
		m_campaignMgr = campaignMgr;
	}

	//---------------------------------------------------------------------------
	// _Init
	//---------------------------------------------------------------------------
    void _Init()
    {
        // Everything below runs inside a profiler scope, which is disposed when the block exits,
        // including when an exception leaves it.
        using (ScopeProfiler profiler = new ScopeProfiler("CampaignWinController.Init", 
                                                              ProfileCategory.General, true,
                                                              ProfileLoggingFlags.Unity | ProfileLoggingFlags.Dbat |
                                                              ProfileLoggingFlags.Hud)) 
        {
            campaignDotPrefab = UIAssetMgr.LoadPrefab("CampaignDot");
            UIAssetMgr.AddRef("CampaignDot", UIAssetConfig.AssetType.prefab, gameObject);

            rewardsContainer = rewardsLabel.transform.parent.gameObject;
            attackLabel.gameObject.SetActive(false);
            attackButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("campaign_attack");
            InputHandler inputHandler = attackButton.GetComponent<InputHandler>();
            if(inputHandler == null)
            {
                inputHandler = attackButton.AddComponent<InputHandler>();
            }
            // Init runs on every OnEnable and the attack button keeps its InputHandler, so this
            // event is subscribed only once per instance.
            if (!m_attackClickSubscribed)
            {
                m_attackClickSubscribed = true;
                inputHandler.OnClickEventCallback += delegate()
                {
                    // The handler stays attached while the window is inactive, so clicks are
                    // ignored unless the window is active in the hierarchy.
                    if (!gameObject.activeInHierarchy) return;
                    // Without troops the attack is refused with an error message. Otherwise the
                    // combat select window is hidden, the manager is told which dot is attacked,
                    // and the dot's map attack starts with its predefined troops.
                    if(!Main.GetInstance().troopMgr.HasTroops())
                    {
                        GlobalMessage.Add(UIMarkup.errorColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("global_build_troops"));
                    } else
                    {
                        Analytics.Platform.BattleFunnelPveEvent("attack", selectedDotController.GetDot().mapFile);
                        DBG.AddEventHistory("campaign_win_attack_click");
                        WinMgr.GetInstance().combatSelectWin.Hide();
                        m_campaignMgr.StartAttack(selectedDotController.GetDot());
                        Main.GetInstance().StartPredefinedSingleplayMapAttack_PredefinedTroops(selectedDotController.GetDot().mapFile, false, selectedDotController.GetDot().ftue);
                    }
                };
            }

            inputHandler = winButton.GetComponent<InputHandler>();
            if (inputHandler == null)
            {
                inputHandler = winButton.AddComponent<InputHandler>();
            }
            // Like the attack handler, this is subscribed only once per instance.
            if (!m_winClickSubscribed)
            {
                m_winClickSubscribed = true;
                inputHandler.OnClickEventCallback += delegate ()
                {
                    if (!gameObject.activeInHierarchy) return;
                    DBG.AddEventHistory("campaign_win_win_click");
                    // Conquers the selected dot without a battle, then refreshes the panel with
                    // the attack window shown.
                    m_campaignMgr.Conquer(selectedDotController.GetDot());
                    UpdateUI();
                };
            }

            m_campaignDotControllers = new List<CampaignDotController>();
            bool first = true;
            // Returns the previous dots to the pool before new ones are spawned. Walking from the
            // last child keeps the lower indices valid if returning a child detaches it from
            // dotsWin.
            for (int i = dotsWin.gameObject.transform.childCount - 1; i >= 0; i--)
            {
                GameObjectFactory.PutOneBackFromPrefab(campaignDotPrefab, dotsWin.transform.GetChild(i).gameObject);
            }

            foreach(CampaignDotConfig dot in m_campaignMgr.dots)
            {
                // Each dot is named after its id and placed at its configured local position under
                // dotsWin; rotation is taken from the prefab and scale is forced to one.
                GameObject newObj = GameObjectFactory.GetOneFromPrefab(campaignDotPrefab);
                newObj.name = dot.id.ToString();
                newObj.transform.parent = dotsWin.transform;
                newObj.transform.localPosition = dot.position;
                newObj.transform.localRotation = campaignDotPrefab.transform.localRotation;
                newObj.transform.localScale = Vector3.one;
                newObj.SetActive(true);

                CampaignDotController dotController = newObj.GetComponent<CampaignDotController>();
                dotController.Init(m_campaignMgr, dot);
                m_campaignDotControllers.Add(dotController);

                // A click handler is added and subscribed only when the dot has none yet. The
                // closure captures this dotController and its config, so a click selects that dot,
                // refreshes the panel and reports the tap.
                inputHandler = dotController.GetComponent<InputHandler>();
                if (inputHandler == null)
                {
                    inputHandler = dotController.gameObject.AddComponent<InputHandler>();
                    inputHandler.OnClickEventCallback += delegate ()
                    {
                        DBG.AddEventHistory("campaign_win_dot_click:" + dotController.transform.name);

                        selectedDotController = dotController;
                        UpdateUI();
                        Analytics.Platform.BattleFunnelPveEvent("tap_node", dot.mapFile);
                    };
                }
                dotController.UpdateUI(false);
                // The first dot in the manager's list becomes the initial selection. If the list
                // is empty, selectedDotController keeps whatever value it already had.
                if (first)
                {
                    selectedDotController = dotController;
                    first = false;
                }
            }
            UpdateUI();
        }
    }

    public void Init()
    {
        try
        {
            // If SetReferences has not supplied a manager, _Init throws when it reads the dots,
            // and the catch below handles it.
            m_isInitializing = true;
            _Init();
        }
        catch (System.Exception ex)
        {
            // Only the first caught failure asks Main for a soft reset; every failure is logged
            // with its message.
            if (firstCrash == false)
            {
                firstCrash = true;
                Main.GetInstance().SoftReset();
            }
            DBG.Log(ex.Message, DBG.LogSeverity.ERROR);
        }
        finally
        {
            m_isInitializing = false;
        }
    }

	//---------------------------------------------------------------------------
	// Show
	//---------------------------------------------------------------------------
	public void Show()
	{
	}

    //---------------------------------------------------------------------------
    public void OnEnable()
    {
        Init();
        // Init has already called UpdateUI with the attack window shown. This second call hides
        // it, clears the description and rewards text, and passes onClick false to the dots.
        UpdateUI(false, false);
    }

	//---------------------------------------------------------------------------
	public bool IsInitialized()
	{
		// Checks only that the static manager was set, not that _Init succeeded.
		return m_campaignMgr != null;
	}

	//---------------------------------------------------------------------------
	public bool IsInitializing()
	{
		return m_isInitializing;
	}

	//---------------------------------------------------------------------------
	public void Hide()
	{
		WinMgr.GetInstance().SetActiveAnimated(gameObject, false);
	}

	//---------------------------------------------------------------------------
	// UpdateUI
	//---------------------------------------------------------------------------
	public void UpdateUI(bool showAttackWin = true, bool onClick = true)
    {
        // With no selection nothing is updated, including the dots and the title.
        if (selectedDotController == null) return;
        attackWin.SetActive(showAttackWin);
        // Moves the attack window onto the selected dot's position.
        Vector3 newPosition = selectedDotController.transform.localPosition;
        attackWin.transform.localPosition = newPosition;
        StringBuilder builder = new StringBuilder();

        CampaignDotConfig dot = selectedDotController.GetDot();
        // The attack button appears only for an attackable dot that the manager reports as
        // reachable.
        if (dot.canAttack && m_campaignMgr.CanBeReached(dot))
        {
            attackButton.SetActive(true);
        }
        else
        {
            attackButton.SetActive(false);
        }

        string currCampaignMap = CampaignMgr.GetMapID(m_campaignMgr.GetCurrentCampaign(), dot.id);
        if (dot.descriptionID != LocID.EMPTY)
        {
            descriptionLabel.text = LocMgr.instance.Get(dot.descriptionID);
        }
        else
        {
            descriptionLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("campaign_missing_desc");
        }

        // Three cases: a dot with maximum stars shows the conquered text, a dot with rewards lists
        // each amount with its resource icon, and any other dot hides the rewards block and clears
        // its labels.
        if (dot.HasMaxStars())
        {
            rewardsContainer.SetActive(true);
            rewardsLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("campaign_conquered") + " ";
            rewardsSubLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("campaign_reward_title") + String.Empty;
        }
        else
        if (dot.hasReward)
        {
            rewardsContainer.SetActive(true);

            rewardsSubLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("campaign_reward_title") + String.Empty;

            builder.Clear();
            foreach (var reward in dot.rewards)
            {
                TagEnum tag = reward.tag;
                int amount;
                // Resources saved for this campaign map take precedence over the reward's
                // configured amount.
                if (Main.GetInstance().campaignMgr.HasSavedCampaignResources(currCampaignMap))
                {
                    amount = Main.GetInstance().campaignMgr.GetResourceForCampaign(currCampaignMap, tag);
                }
                else
                {
                    amount = reward.GetAmount();
                }
                builder.Append(NumericFormatter.ToDelimitedString(amount.ToString()))
                    .Append(UIMarkup.GetResourceTextIcon(tag)).Append(" ");
            }

            rewardsLabel.text = builder.ToString();
            attackButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("campaign_attack");
        }
        else
        {
            rewardsLabel.text = String.Empty;
            rewardsSubLabel.text = String.Empty;
            rewardsContainer.SetActive(false);
        }
        foreach (var con in m_campaignDotControllers)
        {
            con.UpdateUI(onClick);
        }

        // The title and the campaign-wide reward line depend only on the current campaign, not on
        // the selected dot.
        titleLabel.text = m_campaignMgr.GetCampaignName(m_campaignMgr.GetCurrentCampaign());

        builder.Clear();
        foreach (var reward in Main.GetInstance().campaignMgr.GetCampaignRewards())
        {
            builder.Append(NumericFormatter.ToDelimitedString(reward.GetAmount()))
                .Append(UIMarkup.GetResourceTextIcon(reward.tag)).Append(" ");
        }
        rewardLabel.text = builder.ToString();

        if (Main.godMode == true)
        {
            // The debug win button requires the same conditions as attacking, plus a dot that does
            // not yet have maximum stars.
            winButton.SetActive(dot.canAttack && m_campaignMgr.CanBeReached(dot) && !dot.HasMaxStars());
        }
        else
        {
            winButton.SetActive(false);
        }

        // When the attack window is hidden, the text filled in above is cleared again, so callers
        // that hide it always see empty labels.
        if (!showAttackWin)
        {
            descriptionLabel.text = string.Empty;
            rewardsLabel.text = string.Empty;
        }
    }

	/// <summary>
	/// Static, so every instance shares the manager passed to SetReferences.
	/// </summary>
	static CampaignMgr m_campaignMgr = null;
}
