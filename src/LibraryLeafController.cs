/*
 * Drives one node of the library research tree UI. It binds to a library entity and a base tech,
 * draws link sprites toward that tech's prerequisites in the previous branch, and shows the tech's
 * current level, state, cost and research or finish buttons. Callers must run Init before SetData,
 * because SetData fills the link map that Init creates, and SetData before UpdateUI. UpdateUI
 * steps m_tech through the tech's numbered levels while each one is researched, then picks a
 * button state. Button clicks run TryBeginResearch, then BeginResearch and a purchase popup, which
 * ends in AttemptResearchTech or, through ConfirmInstant, in AttemptInstant.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;


public class LibraryLeafController : MonoBehaviour
{
		/// <summary>
		/// Button state codes. They are stored in buttonState and passed to SetButtonState.
		/// UpdateUI picks among them, and FixedUpdate refreshes the finish cost only while the
		/// value is RESEARCHING.
		/// </summary>
		public const int RESEARCHED = 0;
		public const int ACTIVE = 1;
		public const int LEVEL_LOCKED = 2;
		public const int LOCKED = 3;
		public const int RESEARCHING = 4;
		public const int RESEARCH_LOCKED = 5;
		/// <summary>
		/// Used only by IsCompleted, which counts level from 0, so completion means level has
		/// reached 5. It shares its value with RESEARCH_LOCKED but has nothing to do with the state
		/// codes.
		/// </summary>
		public const int MAX_LEVEL = 5; // Hard level cap no matter what level the library is at
		
		/// <summary>
		/// Config for the current level. SetData sets it to the base tech, and UpdateUI replaces it
		/// with the _02 to _05 configs as it finds each level researched.
		/// </summary>
		private TechConfig m_tech;
		/// <summary>
		/// The base (level zero) tech, which stays fixed after SetData. Links, prerequisites, the
		/// info window and StartLibraryResearch use it instead of the current level's config.
		/// </summary>
		private TechConfig m_levelZeroTech;
		/// <summary>
		/// Tree window that is refreshed after research starts or is bought out instantly.
		/// </summary>
		private LibraryTreeWinController m_libraryWin;
		/// <summary>
		/// Library entity whose research slots, researched techs and player stats every check in
		/// this class queries.
		/// </summary>
		private EntityController m_library;
	/*
	 * Nodes
	 */
	public UIMultistateImageButton image;
	/// <summary>
	/// Last state applied by SetButtonState. BeginResearch shows its popup only while this is
	/// ACTIVE.
	/// </summary>
	public int buttonState;

	/*
	 * Library Level Node items
	 */
	//iconSprite - the sprite for the tech in the library
	public UISprite iconSprite;
	public UISprite backgroundSprite;
	public UISprite branchSpriteUp;
	public UISprite branchSpriteStraightUp;
	public UISprite branchSpriteStraightDown;
	public UISprite branchSpriteDown;
	public UISprite branchSpriteXDown;
	public UISprite branchSpriteXUp;
	/// <summary>
	/// Maps each TECH requirement id of the base tech to the link sprite drawn for it. SetUpLinks
	/// fills it and UpdateBranchSprites reads it. Only Init creates it, so Init must run before
	/// SetData.
	/// </summary>
	private Dictionary<string, UISprite> m_branchSprites;
	/*
	 * Library Leaf Items - Word Content
	 */
	public UILabel titleLabel;
	public UILabel levelLabel;
	public UILabel reqLabel;
	public UILabel descriptionLabel;
	public UILabel costLabel;
	/// <summary>
	/// Count of researched levels, from 0 to 5. Init resets it to 0, UpdateUI raises it, SetLevel
	/// turns it into lit pips and IsCompleted tests it.
	/// </summary>
	public int level;
	
	//Simple color values for all the library leaf colors
	//
	private Color32 branchColor = new Color32(0, 0, 0, 0); //Set to 0,0,0,0 since these will be overriden anyway
	/// <summary>
	/// Link colors for each branch kind. SetData copies one into branchColor based on the first
	/// letter of the tech id, and a link whose prerequisite is not researched uses branchInactive.
	/// </summary>
	private Color32 branchEconomic = new Color32(251, 177, 64, 255);
	private Color32 branchDefensive = new Color32(110, 154, 238, 255);
	private Color32 branchMilitary = new Color32(236, 75, 75, 255);
	private Color32 branchInactive = new Color32(130, 130, 130, 255);
	/// <summary>
	/// Column index of this node's branch in the tree config. 0 means no incoming links are drawn;
	/// any other value makes the links point at branch m_branch - 1.
	/// </summary>
	private int m_branch;
	/// <summary>
	/// Level pip tints chosen by SetLevelSpriteColors; economic is the default for any id not
	/// starting with d or m.
	/// </summary>
	private Color32 levelEconomic = new Color32(234, 184, 184, 255);
	private Color32 levelDefensive = new Color32(221, 173, 251, 255);
	private Color32 levelMilitary = new Color32(199, 218, 249, 255);
	
	/*
	 * Library Leaf Items - Buttons
	 */
	public GameObject infoButton;
	public GameObject researchButton;
	public GameObject finishButton;
	
	/*
	 * Library Leaf Items - Upgrade Level Stuff
	 */
	public GameObject[] levelSprites;
	
	/*
	 * Library Leaf Items - Other Windows
	 */
	public GameObject upgradingWin;
	public GameObject loadingWin;
	
	/*
	 * Library Leaf Items - Finish Button stuff
	 */
	public UILabel finishButtonTitleLabel;
	public UILabel finishButtonAmountLabel;
	public UILabel speedUpLabel;
	
	/// <summary>
	/// Ensures the button wiring in Init happens only once per component.
	/// </summary>
	private bool m_inited = false;
	
	/// <summary>
	/// Resets level on every call, but sets the finish button skin and the three click handlers
	/// only on the first call. The handlers read m_library and m_tech, so SetData must run before
	/// any click.
	/// </summary>
	public void Init(LibraryTreeWinController win)
	{
		level = 0;
		if (!m_inited)
		{
            m_inited = true;
    		m_libraryWin = win;
			m_branchSprites = new Dictionary<string, UISprite>();

            gameObject.SetActive(true);
			finishButton.transform.Find("Frame").GetComponent<UISprite>().spriteName = "ButtonAqua";
			finishButtonTitleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("library_finish_now");
			speedUpLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_speed_up");
			finishButton.GetComponent<UIButton>().tweenTarget = finishButton.transform.Find("Frame").gameObject;
			finishButton.GetComponent<UIButton>().pressedSprite = "ButtonAquaDOWN";
			finishButton.GetComponent<UIButton>().normalSprite = "ButtonAqua";
			
			// Handlers are assigned with '=' on the UIEventListener, so each one replaces any
			// earlier handler on the same button instead of adding to it.
			UIEventListener.Get(researchButton).onClick = delegate ( GameObject go) {
                DBG.AddEventHistory("library_tree_research_click");
				TryBeginResearch();
			};

			UIEventListener.Get(infoButton).onClick = delegate ( GameObject go) {
                DBG.AddEventHistory("library_tree_info_click");
				ShowInfoWindow();
			};
			
			UIEventListener.Get(finishButton).onClick = delegate(GameObject go) {
				DBG.AddEventHistory("library_tree_finish_click");
                // The library has two research slots, selected by the bool passed to its methods.
                // instant is true only when this leaf's tech is the one in the slot queried with
                // true, and false otherwise, so the finish action targets the slot that holds this
                // tech.
                bool instant = false;
                if (m_library.IsLibraryResearching(true))
                {
                    instant = m_tech.id == m_library.GetTechBeingResearched(true).id;
                }
                // A pending speed-up request blocks another one. Otherwise, if the speed-up
                // override is on, an archive is active and the cost is nonzero, it opens the
                // speed-up item window and refreshes this leaf on either outcome. Failing that, it
                // buys out the research with gems if affordable, or shows the not-enough-currency
                // window.
                if (m_library.IsSpeedUpInFlightResearch(instant))
                {
                    GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("speed_up_item_wait"));
                } else if (GlobalVars.InstantToSpeedUpOverride && Util.HasActiveArchive() && m_library.GetLibraryBuyThroughCost(instant) > 0)
                {
                    LibraryTech library = m_library.GetTechBeingResearched(instant);
                    SpeedableTarget target = new SpeedableTarget();
                    target.tech = library;
                    target.Init();
                    WinMgr.GetInstance().ShowSpeedUpUseWin(target, UpdateUI, UpdateUI);
                }
                else if (m_library.CanBuyThroughLibrary(instant))
				{
					m_library.DoBuyThroughLibrary(instant);
                }
                else
                {
                    WinMgr.GetInstance().NotEnoughCrowns(null, false);
                }
			};
		}
	}
	
	/// <summary>
	/// Binds this leaf to a library and a base tech id, and resets m_tech to the base config. The
	/// first letter of the id sets the branch color: e, d and m map to economic, defensive and
	/// military; any other letter leaves branchColor unchanged. The dictionary lookup throws if the
	/// id is missing from gameConfig.techs. It rebuilds links and pip colors but does not refresh
	/// labels or state; UpdateUI does that.
	/// </summary>
	public void SetData(EntityController lib, string techName, int branch)
	{
		m_library = lib;
		m_tech = Main.gameConfig.techs[techName];
		m_levelZeroTech = m_tech;
		m_branch = branch;
		if(m_tech.id[0] == 'e')
		{
			branchColor = branchEconomic;
		}
		else if(m_tech.id[0] == 'd')
		{
			branchColor = branchDefensive;
		}
		else if(m_tech.id[0] == 'm')
		{
			branchColor = branchMilitary;
		}
 		SetUpLinks();
		SetLevelSpriteColors();
	}
	
	/// <summary>
	/// Lights one pip per researched level and hides the rest; for example, level 3 shows pips 0 to
	/// 2 and hides pips 3 and 4. A level outside 0 to 5 changes nothing, and levelSprites needs at
	/// least five entries.
	/// </summary>
	public void SetLevel()
	{
		if( level == 0 )
		{
			levelSprites[0].SetActive(false);
			levelSprites[1].SetActive(false);
			levelSprites[2].SetActive(false);
			levelSprites[3].SetActive(false);
			levelSprites[4].SetActive(false);
		}
		if( level == 1 )
		{
			levelSprites[0].SetActive(true);
			levelSprites[1].SetActive(false);
			levelSprites[2].SetActive(false);
			levelSprites[3].SetActive(false);
			levelSprites[4].SetActive(false);
		}
		if( level == 2 )
		{
			levelSprites[0].SetActive(true);
			levelSprites[1].SetActive(true);
			levelSprites[2].SetActive(false);
			levelSprites[3].SetActive(false);
			levelSprites[4].SetActive(false);
		}
		if( level == 3 )
		{
			levelSprites[0].SetActive(true);
			levelSprites[1].SetActive(true);
			levelSprites[2].SetActive(true);
			levelSprites[3].SetActive(false);
			levelSprites[4].SetActive(false);
		}
		if( level == 4 )
		{
			levelSprites[0].SetActive(true);
			levelSprites[1].SetActive(true);
			levelSprites[2].SetActive(true);
			levelSprites[3].SetActive(true);
			levelSprites[4].SetActive(false);
		}
		if( level == 5 )
		{
			levelSprites[0].SetActive(true);
			levelSprites[1].SetActive(true);
			levelSprites[2].SetActive(true);
			levelSprites[3].SetActive(true);
			levelSprites[4].SetActive(true);
		}
	}
	
	/// <summary>
	/// Runs every physics step but only does work in the RESEARCHING state, so the finish button's
	/// gem cost keeps up with the shrinking time left.
	/// </summary>
	void FixedUpdate()
	{
		if(buttonState == RESEARCHING)
		{
			SetFinish();
		}
	}
	
	/// <summary>
	/// Prices finishing the research by converting the remaining time in this tech's slot into
	/// gems. It chooses the slot the same way the finish click handler does.
	/// </summary>
	public void SetFinish()
	{
        bool instant;
        if (m_library.IsLibraryResearching(true))
        {
            instant = m_tech.id == m_library.GetTechBeingResearched(true).id;
        }
        else
        {
            instant = false;
        }
        int gems = BuyoutCalculator.ConvertTimeToGems(m_library.GetLibraryResearchTimeLeft(instant));
		string finishCost = NumericFormatter.ToDelimitedString(gems) + UIMarkup.GetResourceTextIcon(TagEnum.GEMS);
		// With the speed-up override on, an archive active and a cost to pay, only the speed-up
		// label shows. Otherwise the title and amount show, and the amount reads free when the
		// cost is below one gem. The amount text is written in both cases, even while it is
		// hidden.
		if(GlobalVars.InstantToSpeedUpOverride && Util.HasActiveArchive() && gems > 0)
		{
			finishButtonTitleLabel.gameObject.SetActive(false);
			finishButtonAmountLabel.gameObject.SetActive(false);
			speedUpLabel.gameObject.SetActive(true);
		} else {
			finishButtonTitleLabel.gameObject.SetActive(true);
			finishButtonAmountLabel.gameObject.SetActive(true);
			speedUpLabel.gameObject.SetActive(false);
			if(gems < 1)
			{
				finishCost = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_free");
			}
		}
		finishButtonAmountLabel.text = finishCost;
	}
	/// <summary>
	/// Recomputes the whole leaf from game state. It is recursive: while the current level's config
	/// is researched, it steps m_tech to the next numbered config and calls itself, so the last
	/// pass sets the final labels, pips and state. It assumes m_tech starts at the base config with
	/// level 0, as Init and SetData leave them.
	/// </summary>
	public void UpdateUI()
	{
		loadingWin.SetActive(false);

        // Techs in the two research slots. They are compared by id below to detect that this
        // leaf's current level is being researched.
        LibraryTech libraryResearch = m_library.GetTechBeingResearched(true);
        LibraryTech libraryGemResearch = m_library.GetTechBeingResearched(false);
        // Set to true once the player's library has reached the LEVEL requirement; for example, a
        // requirement of 3 with library level 4 sets it. When research cannot start, false selects
        // LEVEL_LOCKED and true selects LOCKED. Requirement keys other than LEVEL are ignored
        // here.
        bool lockedByReq = false;
		foreach(KeyValuePair<string, string> entry in m_tech.requirements)
		{
			if(entry.Key == "LEVEL")
			{
				// Uses the first entity tagged library. int.Parse throws on a level value that is
				// not a number.
				EntityController playerLibrary = Main.GetInstance().tagQuery.Get(TagEnum.library)[0];
				if(playerLibrary.GetLevel() >= int.Parse(entry.Value) && lockedByReq == false)
				{
					lockedByReq = true;
				}
			}
		}
		iconSprite.SetUISpriteNameUsingXmlId(m_tech.GetName());
		WinMgr.MakePixelPerfectTimesPercent(iconSprite, 1.5f);
		titleLabel.text = m_tech.GetDisplayName();		
		
		if(level >= 5)
		{
			levelLabel.text = string.Empty;
		}
		else
		{
			// Shows the level after the researched ones, so level 2 displays as level 3. At level
			// 5 or above the level text is cleared.
			levelLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("library_info_bar_title"), level + 1);
		}
		
		descriptionLabel.text = m_tech.GetFormattedDescriptionText();
		//If researched enable
		if(m_library.HasResearchedTech(m_tech))
		{		
			// Level ids are the base id plus the suffixes _02 to _05. A researched base e_x moves
			// to e_x_02, and each later step strips the last three characters and appends the next
			// suffix, so e_x_02 becomes e_x_03. Each step returns right after recursing, so the
			// rest of this pass never runs with stale values.
			if(level == 0)
			{
				string nextLevel = m_tech.id + "_02";
				m_tech = TechConfig.Get(nextLevel);
				level=level+1;
				UpdateUI();
				return;				
			}
			
			if(level == 1)
			{
				string temp = m_tech.id.Remove(m_tech.id.Length - 3); //removes _02
				string nextLevel = temp +"_03";
				m_tech = TechConfig.Get(nextLevel);
				level=level+1;
				UpdateUI();
				return;					
			}
			
			if(level == 2)
			{
				string temp = m_tech.id.Remove(m_tech.id.Length - 3); //removes _03
				string nextLevel = temp +"_04";
				m_tech = TechConfig.Get(nextLevel);
				level=level+1;
				UpdateUI();
				return;					
			}
			
			if(level == 3)
			{			
				string temp = m_tech.id.Remove(m_tech.id.Length - 3); //removes _04
				string nextLevel = temp +"_05";
				m_tech = TechConfig.Get(nextLevel);
				level=level+1;
				UpdateUI();
				return;					
			}
		
			// The _05 config is the last one, so at level 4 the count only rises to 5 and m_tech
			// stays the same. The next pass reaches the level 5 case, which does not recurse, so
			// the walk ends there.
			if(level == 4)
			{				
				level=level+1;				
				UpdateUI();
				return;					
			}
			
			if(level == 5)
			{
				level = 5;
			}
			
		// Levels 0 to 4 all return above, so this runs only at level 5 or with an out-of-range
		// value set from outside. At level 5 the state is RESEARCHED, which the slot checks below
		// can still override.
		SetLevel();
		if( level > 3 )
		{
			SetButtonState(RESEARCHED);
		} else if(m_library.CanStartLibraryResearch(m_tech))
		{
			SetButtonState(ACTIVE);
		} else if (lockedByReq == false)
		{
			SetButtonState(LEVEL_LOCKED);
		} else
		{
			SetButtonState(LOCKED);
		}
			// A slot holding this tech overrides the state with RESEARCHING. The loading overlay
			// shows while a speed-up for that slot is still pending.
			if (libraryResearch != null && libraryResearch.id == m_tech.id)
			{
				SetButtonState(RESEARCHING);
                loadingWin.SetActive(m_library.IsSpeedUpInFlightResearch(true));
            }
            else if (libraryGemResearch != null && libraryGemResearch.id == m_tech.id)
			{
				SetButtonState(RESEARCHING);
                loadingWin.SetActive(m_library.IsSpeedUpInFlightResearch(false));
            }
		} 
		else 
		{	// Hasn't Researched Tech
			// State order: above level 4 the tech is done. Otherwise it is ACTIVE if the library
			// can start it, LEVEL_LOCKED if the level requirement is unmet, and LOCKED otherwise.
			// Either slot holding the tech then overrides the state with RESEARCHING.
			if( level > 4 )
			{
				SetButtonState(RESEARCHED);
			} else if(m_library.CanStartLibraryResearch(m_tech))
			{
				SetButtonState(ACTIVE);
			} else if (lockedByReq == false)
			{
				SetButtonState(LEVEL_LOCKED);
			} else
			{
				SetButtonState(LOCKED);
			}
			if (libraryResearch != null && libraryResearch.id == m_tech.id)
			{
				SetButtonState(RESEARCHING);
                loadingWin.SetActive(m_library.IsSpeedUpInFlightResearch(true));
			}
            if (libraryGemResearch != null && libraryGemResearch.id == m_tech.id)
			{
				SetButtonState(RESEARCHING);
                loadingWin.SetActive(m_library.IsSpeedUpInFlightResearch(false));
			}
			SetLevel();
		}
		//Write which resource the library tech costs
		string costText = "";
		// This runs after SetButtonState, so it replaces any cost text set there. The cost takes
		// the error color when the player holds less than the discounted cost; for example, a cost
		// of 500 with 300 held shows in the error color.
		if(Main.GetInstance().pm.GetTotalStat(m_tech.GetCostWithBonus().Key) < m_tech.GetCostWithBonus().Value)		
		{
			costText += UIMarkup.errorColor;
		} else {
			costText += UIMarkup.baseColor;
		}
		costText += NumericFormatter.ToDelimitedString(m_tech.GetCostWithBonus().Value) 
			+ UIMarkup.GetResourceTextIcon(m_tech.GetCostWithBonus().Key);
		costLabel.text = costText;
			
			
	}
	/// <summary>
	/// With a free slot it goes straight to BeginResearch. With both slots busy and no second slot
	/// yet, it opens a popup offering to finish the current research with gems or to unlock a
	/// second slot. With the second slot already owned and busy, it does nothing.
	/// </summary>
	public void TryBeginResearch()
	{
		if(!m_library.HasOpenResearchSlot())
		{
			if(!m_library.HasSecondLibrarySlotUnlocked()) 
			{
				// Can purchase second slot
				string okLabel = NumericFormatter.ToDelimitedString(m_library.GetBuyThroughCost())+ UIMarkup.GetResourceTextIcon(TagEnum.GEMS);
				// okLabel is priced once here for the body text. The update callback below
				// recomputes the cost for the button label.
				WinMgr.GetInstance().ShowOkOtherPopupWithUpdate(Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_upgrade_no_second_slot_title"),
					string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_upgrade_no_second_slot_body"), okLabel),
					(popupWinController) =>
					{
						// Update callback. While research runs, it prices the buy-through: free
						// below one gem, in the error color when the player has too few gems,
						// plain otherwise. Once research has finished, it switches the body to a
						// finished message and the button to OK.
						if(m_library.IsResearching())
						{
							popupWinController.bodyLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_upgrade_no_second_slot_body"), okLabel);
							int candyCost = m_library.GetBuyThroughCost();
							if(candyCost < 1)
							{
								popupWinController.doButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_free");
							} else if(candyCost > m_library.pm.GetTotalStat(TagEnum.GEMS))
							{
								popupWinController.doButtonLabel.text = UIMarkup.errorColor + NumericFormatter.ToDelimitedString(m_library.GetBuyThroughCost()) + UIMarkup.endMarkup + UIMarkup.GetResourceTextIcon(TagEnum.GEMS);
							} else
							{
								popupWinController.doButtonLabel.text = NumericFormatter.ToDelimitedString(m_library.GetBuyThroughCost()) + UIMarkup.GetResourceTextIcon(TagEnum.GEMS);
							}
						} else
						{
							popupWinController.bodyLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("upgrade_one_upgrade_body_finished");
							popupWinController.doButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_ok"); 
						}
					}, () =>
					{
                        // Do action. A pending speed-up blocks it; otherwise it buys through the
                        // running research if the player has enough gems, or shows the
                        // not-enough-currency window.
                        if (m_library.IsSpeedUpInFlightResearch(true))
                        {
                            GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("speed_up_wait_research"));
                        }
                        else if (m_library.CanBuyThrough())
						{	
							m_library.DoBuyThrough();
						}
                        else
                        {
                            WinMgr.GetInstance().NotEnoughCrowns(null, false);
                        }
					}, okLabel,
                    () => 
                    {
                        // Other action. A positive return value is the second slot's price and
                        // opens a confirmation; choosing yes buys the slot and refreshes the
                        // library window's slots and resources. Zero or less shows the
                        // not-enough-currency window.
                        int cost = m_library.CanBuySecondLibrarySlot();
                        TagEnum costType = m_library.GetSecondLibrarySlotCostType();
                        if (cost > 0)
                        {
                            string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_unlock_second_slot_title");
                            string body = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_unlock_second_slot_body"),
                                                        m_library.GetDisplayName(),
                                                        NumericFormatter.ToDelimitedString(cost),
                                                        UIMarkup.GetResourceTextIcon(costType));
                            WinMgr.GetInstance().ShowYesNoPopup(title, body, () =>
                            {
                                m_library.DoBuySecondLibrarySlot();
                                WinMgr.GetInstance().libraryWin.SetupSecondLibrarySlot();
                                WinMgr.GetInstance().libraryWin.UpdateResources();
                            });
                        }
                        else
                        {
                            WinMgr.GetInstance().NotEnoughCrowns(null, false);
                        }
                    },
                    Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_upgrade_no_second_slot_other"), false);
			} // Else can't purchase, can't do anything ("slot in use" is displayed on button)
		} else {
			BeginResearch();
		}											
	}
	/// <summary>
	/// Prices both ways to research and shows the purchase popup, but only while the leaf is
	/// ACTIVE. The instant price is the gems for the missing resource plus the gems for the full
	/// research time.
	/// </summary>
	public void BeginResearch()
	{
		double time = m_tech.GetTime();		
		// Negative when the player holds more than the cost.
		int lackOfResource = m_tech.GetCostWithBonus().Value - Main.GetInstance().pm.GetTotalStat(m_tech.GetCostWithBonus().Key);
		int gemsForResource = BuyoutCalculator.ConvertResourcesToGems(lackOfResource, m_tech.GetCostWithBonus().Key);
		int gemsForTime = BuyoutCalculator.ConvertTimeToGems(time);
		int freeBuyoutCost = gemsForResource + gemsForTime;
		// The instant button shows the held amount when the player is short and the full cost
		// otherwise. For example, a cost of 1000 with 400 held shows 400 plus gems; with 1500 held
		// it shows 1000.
		int currentResourceAmount = lackOfResource > 0 ? m_library.pm.GetTotalStat(m_tech.GetCostWithBonus().Key) : m_tech.GetCostWithBonus().Value;
		string freeBuyoutBannerText = "[time]" + Main.GetInstance().miscMessagesMgr.GetWithLoc("upgrade_instant_label");
		string freeBuyoutButtonText = Util.GetCostButtonText(m_tech.GetCostWithBonus().Key, currentResourceAmount, TagEnum.GEMS, freeBuyoutCost, false);
		
		string timeString = "[time]" + UIMarkup.GetTimeString(time);
		string costString = NumericFormatter.ToDelimitedString(m_tech.GetCostWithBonus().Value) + UIMarkup.GetResourceTextIcon(m_tech.GetCostWithBonus().Key);
		if(lackOfResource > 0)
		{
			costString = UIMarkup.errorColor + NumericFormatter.ToDelimitedString(m_tech.GetCostWithBonus().Value) + UIMarkup.endMarkup + UIMarkup.GetResourceTextIcon(m_tech.GetCostWithBonus().Key);
		}

        if (buttonState == ACTIVE)
		{
			string popupTitle = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_research"), m_tech.GetDisplayName());
			string descBasic = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("library_tech_XP"), NumericFormatter.ToDelimitedString(m_tech.GetXP()));
			//deeper info on the effect like "Locating a donkey"
			string descDeep = m_tech.GetFormattedDescriptionText() + "\n" + UIMarkup.bonusColor
				+ descBasic + UIMarkup.endMarkup;
			
			DBG.AddEventHistory("library_leaf_click: " + m_tech.GetDisplayName());

			// The normal confirm runs AttemptResearchTech; the instant button runs ConfirmInstant.
			WinMgr.GetInstance().ShowPurchasePopup(popupTitle, descDeep,                                  
													AttemptResearchTech,
													costString,
													ConfirmInstant,
													freeBuyoutButtonText, timeString, freeBuyoutBannerText);
	
		}
	}
	
	/// <summary>
	/// Recomputes the instant price, checks storage, then asks a yes or no question whose yes runs
	/// AttemptInstant. The body names the held amount when the player is short and the full cost
	/// otherwise, or shows a free message when the gem total is below one.
	/// </summary>
	private void ConfirmInstant()	
	{	
		double researchTime = m_tech.GetTime();
		TagEnum researchCurrency = m_tech.GetCostWithBonus().Key;
		int researchCost = m_tech.GetCostWithBonus().Value;
		int libraryResearchLack = researchCost - m_library.pm.GetTotalStat(researchCurrency);
		int gemsToSpendToTimeSkip = BuyoutCalculator.ConvertResourcesToGems(libraryResearchLack, researchCurrency);
		int gemsToTimeSkip = BuyoutCalculator.ConvertTimeToGems(researchTime);
		int totalGemCostToBuyout = gemsToSpendToTimeSkip + gemsToTimeSkip;
		// lack is cost minus held, so held plus lack always equals the cost. StorageCheck
		// therefore fails exactly when the cost exceeds the storage cap for that resource: a cost
		// of 1000 against a cap of 800 fails no matter how much is held.
		if(!StorageCheck(libraryResearchLack, researchCurrency))
		{
			return;
		} 
		else 
		{
			string confirmContent = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_finish_instant_title");
			string confirmBody = "";
			if(totalGemCostToBuyout < 1)
			{
				confirmBody = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_finish_instant_body_free");
			}
			else if (libraryResearchLack > 0)
			{
				confirmBody = Util.GetInstantBuyoutConfirmText(researchCurrency, m_library.pm.GetTotalStat(researchCurrency), 
					TagEnum.GEMS, totalGemCostToBuyout);
			} else {
				confirmBody = Util.GetInstantBuyoutConfirmText(researchCurrency, researchCost, 
					TagEnum.GEMS, totalGemCostToBuyout);
			}
			WinMgr.GetInstance().ShowYesNoPopup(confirmContent, confirmBody,false,0f,AttemptInstant);
		}
	}
	
	/// <summary>
	/// Returns false when the held amount plus needAmount would exceed the max quantity; in that
	/// case it also logs an analytics event and shows the cannot-hold message.
	/// </summary>
	private bool StorageCheck (int needAmount, TagEnum resourceKey)
	{
		int resourceTotalStat = m_library.pm.GetTotalStat(resourceKey);
		if(m_library.pm.GetMaxResourceQuantity(resourceKey) < resourceTotalStat + needAmount)
		{
			Analytics.GetEvent<DialogEvent>().GlobalMessage("resource_cant_hold", m_tech.id, (int)BIGEnums.HardOrSoft.Soft);
			Util.ShowCantHoldResourceMessage(resourceKey);
			return false;
		}
		return true;
	}	
	
	/// <summary>
	/// Recomputes the price instead of reusing ConfirmInstant's, because stats can change while the
	/// confirmation is open. If the player has enough gems, it takes the held resource portion and
	/// the gems, logs a spend event for each, completes the tech at once and refreshes the tree
	/// window.
	/// </summary>
	public void AttemptInstant()
	{
		double researchTime = m_tech.GetTime();
		TagEnum researchCurrency = m_tech.GetCostWithBonus().Key;
		int researchCost = m_tech.GetCostWithBonus().Value;
		int libraryResearchLack = researchCost - m_library.pm.GetTotalStat(researchCurrency);
		int gemsToSpendToTimeSkip = BuyoutCalculator.ConvertResourcesToGems(libraryResearchLack, researchCurrency);
		int gemsToTimeSkip = BuyoutCalculator.ConvertTimeToGems(researchTime);
		int totalGemCostToBuyout = gemsToSpendToTimeSkip + gemsToTimeSkip;
		if(totalGemCostToBuyout <= m_library.pm.GetTotalStat (TagEnum.GEMS))	
		{	
			//remove the resources first -- kinda hackish but need to remove resources
			//first so that they can remove the tech after.  should just have a bit
			//method that has no precondition then we could pre-empt it....
			
			int tempResourceAmount = (libraryResearchLack>0)?(researchCost - libraryResearchLack):(researchCost);
			int tempResStat = m_library.pm.GetTotalStat(researchCurrency);
			if (tempResourceAmount > 0)			
			{	
				int tempResStatMax = m_library.pm.GetTotalMaxStat(researchCurrency);
				
				// Each spend event logs the stat as it was before the subtraction.
				Analytics.Platform.SpendEvent(BIGEnums.GetString(BIGDB.SpentReasons.instant),
							BIGEnums.GetString(BIGDB.PurchaseTypes.tech_track), string.Empty, researchCurrency, tempResourceAmount,
							m_tech.id, (int)BIGEnums.HardOrSoft.Hard, (int)BIGEnums.HardOrSoft.Soft
							,tempResStat, tempResStatMax);
				m_library.pm.SimSubtract(researchCurrency, tempResourceAmount);
			}
			tempResStat = m_library.pm.GetTotalStat (TagEnum.GEMS);

			Analytics.Platform.SpendEvent(BIGEnums.GetString(BIGDB.SpentReasons.instant),
				BIGEnums.GetString(BIGDB.PurchaseTypes.tech_track),string.Empty, TagEnum.GEMS, totalGemCostToBuyout,
				m_tech.id, (int)BIGEnums.HardOrSoft.Hard, (int)BIGEnums.HardOrSoft.Soft
				,tempResStat, 0);
			m_library.pm.SimSubtract(TagEnum.GEMS, totalGemCostToBuyout);		
		
			m_library.InstantResearch(m_tech);	
			
			m_libraryWin.UpdateUI();
		}
		else
		{
            WinMgr.GetInstance().NotEnoughCrowns(null, false);
		}		
	}
	
	/// <summary>
	/// Checks in order that a slot is open, the library can start the tech and the library is not
	/// upgrading; each failure shows a message and stops. If the tech is not yet researched,
	/// CheckPurchaseRequirements then gates the start. The start passes both the current level
	/// config and the base tech.
	/// </summary>
	public void AttemptResearchTech()
	{
		if (m_library != null)
		{
			if(!m_library.HasOpenResearchSlot())
			{
				GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("library_already_researching"));
				return;
			}

			if (!m_library.CanStartLibraryResearch(m_tech)) {
				GlobalMessage.Add (Main.GetInstance().miscMessagesMgr.GetWithLoc ("library_must_upgrade"));
				return;
			}
			if( m_library.IsUpgrading() == true )
			{
				GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("library_finish_upgrading"));
				return;
			}
			if (!m_library.HasResearchedTech(m_tech))
			{
				if (CheckPurchaseRequirements())
				{
					m_library.StartLibraryResearch(m_tech, m_levelZeroTech);
					m_libraryWin.UpdateUI();
				}
			}
		}
	}
	
	/// <summary>
	/// Callback for the resource buy popup. It starts research without any of the checks in
	/// AttemptResearchTech.
	/// </summary>
	public void ResearchTech()
	{
		// Bypass the resource check
		m_library.StartLibraryResearch(m_tech, m_levelZeroTech);
		m_libraryWin.UpdateUI();
	}
	
	/// <summary>
	/// Restyles the leaf for one state and records it in buttonState; an unknown code leaves both
	/// styling and buttonState unchanged. It looks up the UpgradingWin child on every call,
	/// overwriting the public field, and always ends with UpdateBranchSprites, so SetUpLinks must
	/// have run first.
	/// </summary>
	public void SetButtonState(int state)
	{
		upgradingWin = gameObject.transform.Find("UpgradingWin").gameObject;
		researchButton.transform.GetComponent<UIButton>().tweenTarget = researchButton.transform.Find("Frame").gameObject;

		if( state == LOCKED )
		{
			
			titleLabel.color = new Color( 1,1,1,0.5f );
			levelLabel.color = new Color32(255,252,213,127);
			descriptionLabel.color = new Color( 1,1,1,0.5f );
			reqLabel.color = new Color32(255, 252, 213, 127);
			
			levelLabel.effectColor = new Color32(40,40,40,128);
			descriptionLabel.effectColor = new Color32(40,40,40,128);
			titleLabel.effectColor = new Color32(40,40,40,128);
			
			backgroundSprite.color = new Color( 1,1,1,1 ); 
			infoButton.transform.Find("InfoButtonSprite").GetComponent<UISprite>().color = new Color32(180,180,180,225);
			infoButton.transform.GetComponent<UIButton>().pressed = new Color32(180,180,180,225);
			infoButton.transform.GetComponent<UIButton>().defaultColor = new Color32(180,180,180,225);
			
			upgradingWin.SetActive(false);
			iconSprite.color = new Color( 1,1,1,0.25f );
			backgroundSprite.spriteName = "libraryDeadBook";
			// Prefixes the error color to the current cost text. When called from UpdateUI, the
			// cost label is rewritten after this call returns.
			costLabel.text = UIMarkup.errorColor + costLabel.text;
			
			researchButton.SetActive(false);
			finishButton.SetActive(false);
			var reqString = string.Empty;
			// Lists every TECH requirement by display name: the first after the requires text,
			// each later one after the or text.
			foreach(KeyValuePair<string, string> entry in m_tech.requirements)
			{
				if(entry.Key == "TECH")
				{
					if(reqString == string.Empty)
					{
						reqString = reqString + Main.GetInstance().miscMessagesMgr.GetWithLoc("library_requires") + TechConfig.Get(entry.Value).GetDisplayName();
					} else	{
						reqString = reqString + Main.GetInstance().miscMessagesMgr.GetWithLoc("info_or") + TechConfig.Get(entry.Value).GetDisplayName();		
					}
				}
			}
			reqLabel.text = reqString;
			reqLabel.gameObject.SetActive(true);
			buttonState = LOCKED;

		} else if( state == ACTIVE ) {
			titleLabel.color = new Color( 1,1,1,1 );
			levelLabel.color = new Color32(255,252,213,255);
			descriptionLabel.color = new Color32(218,184,133,255);
			reqLabel.color = new Color32(255, 252, 213, 255);
			backgroundSprite.color = new Color( 1,1,1,1 ); 
			iconSprite.color = new Color( 1,1,1,1 );
			
			if(m_tech.id[0] == 'e')
			{
				backgroundSprite.spriteName = "libraryYellowBook";
				levelLabel.effectColor = new Color32(62,38,20,128);
				descriptionLabel.effectColor = new Color32(62,38,20,128);
				titleLabel.effectColor = new Color32(62,38,20,128);
			} else if(m_tech.id[0] == 'd')
			{
				backgroundSprite.spriteName = "libraryBlueBook";				
				levelLabel.effectColor = new Color32(0,26,56,128);			
				descriptionLabel.effectColor = new Color32(0,26,56,128);
				titleLabel.effectColor = new Color32(0,26,56,128);
			}else if(m_tech.id[0] == 'm')
			{
				backgroundSprite.spriteName = "libraryRedBook";
				levelLabel.effectColor = new Color32(56,0,0,128);
				descriptionLabel.effectColor = new Color32(56,0,0,128);
				titleLabel.effectColor = new Color32(56,0,0,128);
			}
			infoButton.transform.Find("InfoButtonSprite").GetComponent<UISprite>().color = new Color32(240,200,120,225);
			infoButton.transform.GetComponent<UIButton>().pressed = new Color32(240,200,120,225);
			infoButton.transform.GetComponent<UIButton>().defaultColor = new Color32(240,200,120,225);
			upgradingWin.SetActive(false);

			researchButton.transform.Find("Frame").GetComponent<UISprite>().spriteName = "ButtonGreen";
			researchButton.transform.GetComponent<UIButton>().normalSprite = "ButtonGreen";
			researchButton.transform.GetComponent<UIButton>().pressedSprite = "ButtonGreenDOWN";
			researchButton.transform.Find("Label").GetComponent<UILabel>().color = new Color32(255,255,255,255);
			costLabel.text = costLabel.text; //GOLD
            // The button also shows when both slots are busy but a second slot can still be
            // bought, so that TryBeginResearch can offer it.
            researchButton.SetActive(m_library.HasOpenResearchSlot() || (!m_library.HasSecondLibrarySlotUnlocked() && GlobalVars.library_second_slot_enabled));
			finishButton.SetActive(false);
			reqLabel.gameObject.SetActive(false);
			buttonState = ACTIVE;

		} else if ( state == RESEARCHING ) {
			titleLabel.color = new Color( 1,1,1,1 );
			levelLabel.color = new Color32(255,252,213,255);
			descriptionLabel.color = new Color32(218,184,133,255);
			reqLabel.color = new Color32(255, 252, 213, 255);
			backgroundSprite.color = new Color( 1,1,1,1 ); 
			iconSprite.color = new Color( 1,1,1,1 );


			infoButton.transform.Find("InfoButtonSprite").GetComponent<UISprite>().color = new Color32(240,200,120,225);
			infoButton.transform.GetComponent<UIButton>().pressed = new Color32(240,200,120,225);
			infoButton.transform.GetComponent<UIButton>().defaultColor = new Color32(240,200,120,225);
			upgradingWin.SetActive(true);
			
			if(m_tech.id[0] == 'e')
			{
				backgroundSprite.spriteName = "libraryYellowBook";
				levelLabel.effectColor = new Color32(62,38,20,128);
				descriptionLabel.effectColor = new Color32(62,38,20,128);
				titleLabel.effectColor = new Color32(62,38,20,128);
			} else if(m_tech.id[0] == 'd')
			{
				backgroundSprite.spriteName = "libraryBlueBook";				
				levelLabel.effectColor = new Color32(0,26,56,128);
				descriptionLabel.effectColor = new Color32(0,26,56,128);
				titleLabel.effectColor = new Color32(0,26,56,128);
			}else if(m_tech.id[0] == 'm')
			{
				backgroundSprite.spriteName = "libraryRedBook";				
				levelLabel.effectColor = new Color32(56,0,0,128);
				descriptionLabel.effectColor = new Color32(56,0,0,128);
				titleLabel.effectColor = new Color32(56,0,0,128);
			}
			researchButton.SetActive(false);
			reqLabel.gameObject.SetActive(false);
			// Prices the finish button before it is shown, so it never appears with stale text.
			SetFinish();
			
			finishButton.SetActive(true);

			buttonState = RESEARCHING;
		} else if ( state == RESEARCHED ) {
			titleLabel.color = new Color( 1,1,1,1 );
			levelLabel.color = new Color32(255,252,213,255);
			descriptionLabel.color = new Color32(218,184,133,255);
			reqLabel.color = new Color32(255, 252, 213, 255);
			backgroundSprite.color = new Color( 1,1,1,1 ); 
			iconSprite.color = new Color( 1,1,1,1 );
			infoButton.transform.Find("InfoButtonSprite").GetComponent<UISprite>().color = new Color32(240,200,120,225);
			infoButton.transform.GetComponent<UIButton>().pressed = new Color32(240,200,120,225);
			infoButton.transform.GetComponent<UIButton>().defaultColor = new Color32(240,200,120,225);
			upgradingWin.SetActive(false);

			if(m_tech.id[0] == 'e')
			{
				backgroundSprite.spriteName = "libraryYellowBook";
				levelLabel.effectColor = new Color32(62,38,20,128);
				descriptionLabel.effectColor = new Color32(62,38,20,128);
				titleLabel.effectColor = new Color32(62,38,20,128);
			} else if(m_tech.id[0] == 'd')
			{
				backgroundSprite.spriteName = "libraryBlueBook";				
				levelLabel.effectColor = new Color32(0,26,56,128);
				descriptionLabel.effectColor = new Color32(0,26,56,128);
				titleLabel.effectColor = new Color32(0,26,56,128);
			}else if(m_tech.id[0] == 'm')
			{
				backgroundSprite.spriteName = "libraryRedBook";				
				levelLabel.effectColor = new Color32(56,0,0,128);
				descriptionLabel.effectColor = new Color32(56,0,0,128);
				titleLabel.effectColor = new Color32(56,0,0,128);
			}

			researchButton.SetActive(false);
			reqLabel.gameObject.SetActive(false);
			finishButton.SetActive(false);
			// Completed leaves replace the description with the completed text.
			descriptionLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("library_slot_completed");
			buttonState = RESEARCHED;

		} else if ( state == RESEARCH_LOCKED ) {	// Shows a dead book image "level locked"
			// Same dead book look as LOCKED, but with no requirement text and with the completed
			// description.
			titleLabel.color = new Color( 1,1,1,0.5f );
			levelLabel.color = new Color32(255,252,213,127);
			descriptionLabel.color = new Color32(218,184,133,127);
			reqLabel.color = new Color32(255, 252, 213, 127);
			
			levelLabel.effectColor = new Color32(40,40,40,128);
			descriptionLabel.effectColor = new Color32(40,40,40,128);
			titleLabel.effectColor = new Color32(40,40,40,128);

			backgroundSprite.color = new Color( 1,1,1,1 ); 
			iconSprite.color = new Color( 1,1,1,0.25f );
			infoButton.transform.Find("InfoButtonSprite").GetComponent<UISprite>().color = new Color32(180,180,180,225);
			infoButton.transform.GetComponent<UIButton>().pressed = new Color32(180,180,180,225);
			infoButton.transform.GetComponent<UIButton>().defaultColor = new Color32(180,180,180,225);
			upgradingWin.SetActive(false);
			backgroundSprite.spriteName = "libraryDeadBook";
			researchButton.SetActive(false);
			finishButton.SetActive(false);
			reqLabel.gameObject.SetActive(false);
			descriptionLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("library_slot_completed");
			buttonState = RESEARCH_LOCKED;
	
		}else if(state == LEVEL_LOCKED) {
			titleLabel.color = new Color( 1,1,1,0.5f );
			levelLabel.color = new Color32(255,252,213,127);
			descriptionLabel.color = new Color32(218,184,133,127);
			reqLabel.color = new Color32(255, 252, 213, 127);
			levelLabel.effectColor = new Color32(40,40,40,128);
			descriptionLabel.effectColor = new Color32(40,40,40,128);
			titleLabel.effectColor = new Color32(40,40,40,128);

			infoButton.transform.Find("InfoButtonSprite").GetComponent<UISprite>().color = new Color32(180,180,180,225);
			infoButton.transform.GetComponent<UIButton>().pressed = new Color32(180,180,180,225);
			infoButton.transform.GetComponent<UIButton>().defaultColor = new Color32(180,180,180,225);
			upgradingWin.SetActive(false);
			iconSprite.color = new Color( 1,1,1,0.25f );
			backgroundSprite.spriteName = "libraryDeadBook";
			
			researchButton.SetActive(false);
			finishButton.SetActive(false);
			// Shows the LEVEL requirement. With several LEVEL entries the last one wins; with none
			// the label keeps its earlier text.
			foreach(KeyValuePair<string, string> entry in m_tech.requirements)
			{
				if(entry.Key == "LEVEL")
				{
					reqLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("library_requires_level"), entry.Value);
				}
			}
			reqLabel.gameObject.SetActive(true);
			buttonState = LEVEL_LOCKED;
		}
		UpdateBranchSprites();
	}
	
	/// <summary>
	/// Always passes in god mode. Otherwise, if the player is short, it opens a resource buy popup
	/// for the difference whose success callback is ResearchTech, and returns false so the caller
	/// does not also start research. For example, a cost of 800 with 500 held offers 300.
	/// </summary>
	private bool CheckPurchaseRequirements()
	{
		Main main = Main.GetInstance();
	
		// Server sends GODMODE event so no need to do the resource check when in this mod
		if(!Main.godMode)
		{
			int currentResourceAmount = main.pm.GetTotalStat(m_tech.GetCostWithBonus().Key);
			var resourceRequirement = m_tech.GetCostWithBonus().Value;
	
			if(currentResourceAmount < resourceRequirement) 
			{
				WinMgr.GetInstance().ShowResourceBuyPopup(resourceRequirement - currentResourceAmount,
						m_tech.GetCostWithBonus().Key, "tech_track", m_tech.id, (int)BIGEnums.HardOrSoft.Hard, ResearchTech);

				return false;
			}
		}
		
		return true;
	}
	
	public void ShowInfoWindow()
	{
		// Passes the base tech, not the current level's config.
		WinMgr.GetInstance().ShowTechInfoWin(m_library, m_levelZeroTech);
	}
	
	/// <summary>
	/// True when either research slot holds this leaf's current level config, compared by id.
	/// </summary>
	public bool IsResearching()
	{
		return (m_library.GetTechBeingResearched(true) != null && m_library.GetTechBeingResearched(true).id == m_tech.id) ||
               (m_library.GetTechBeingResearched(false) != null && m_library.GetTechBeingResearched(false).id == m_tech.id);
	}
	
	/// <summary>
	/// Colors each incoming link with the branch color when its prerequisite is researched, and
	/// grey otherwise. The map lookup throws for any requirement SetUpLinks did not register; at
	/// branch 0 nothing is registered.
	/// </summary>
	public void UpdateBranchSprites()
	{
		TechConfig techToCheck = null;
		
		foreach(KeyValuePair<string, string> entry in m_levelZeroTech.requirements)
		{
			if(entry.Key == "TECH")
			{
				TechConfig req = Main.gameConfig.techs[entry.Value];
				UISprite spr = m_branchSprites[entry.Value];
				bool researched = m_library.HasResearchedTech(req);
				// A crossing sprite is shared by two requirements and gets colored once per
				// requirement, so the last write wins. Folding in the first requirement's result
				// lights it when either prerequisite is researched.
				if(spr.name.Contains("X"))
				{
					if(techToCheck == null)
					{
						techToCheck = req;
					}
					else
					{
						if(req != techToCheck)
						{
							researched |= m_library.HasResearchedTech(techToCheck);
						}
					}
				}
				if(researched)
				{
					spr.color = branchColor;
				}
				else
				{
					spr.color = branchInactive;
				}
			}
		}
	}

    /// <summary>
    /// True only at level 5 or above, since MAX_LEVEL - 1 is 4.
    /// </summary>
    public bool IsCompleted()
    {
        return level > MAX_LEVEL - 1; //level start at 0 so this works
    }

    /// <summary>
    /// Chooses which of the six link sprites to show toward the previous branch and maps each TECH
    /// requirement to its sprite. With two or more requirements it first tries a crossing: XUp when
    /// every requirement is also required by the tech one index lower in this branch, otherwise
    /// XDown when all are required by the tech one index higher. Otherwise each requirement gets a
    /// diagonal or straight link based on its index in the previous branch. Dictionary.Add throws
    /// on a repeated requirement id.
    /// </summary>
    private void SetUpLinks()
    {
		m_branchSprites.Clear();
		branchSpriteUp.gameObject.SetActive(false);
		branchSpriteStraightUp.gameObject.SetActive(false);
		branchSpriteStraightDown.gameObject.SetActive(false);
		branchSpriteDown.gameObject.SetActive(false);
		branchSpriteXDown.gameObject.SetActive(false);
		branchSpriteXUp.gameObject.SetActive(false);
		if(m_branch == 0)
		{
			//Don't need to set the links up, branch is zero.
			return;
		}
		List<string> myReqs = new List<string>();
		foreach(KeyValuePair<string, string> entry in m_levelZeroTech.requirements)
		{
			if(entry.Key == "TECH")
			{
				myReqs.Add(entry.Value);
			}
		}
		if(myReqs.Count > 0)
		{
			LibraryBranchConfig myBranch = Main.gameConfig.libraryTreeConfig.GetById(m_branch);
			int myLocation = myBranch.techs.IndexOf(m_levelZeroTech.id);
			// IndexOf returns -1 for a requirement that is not in the previous branch, and the
			// comparisons below treat that as a lower index.
			LibraryBranchConfig prevBranch = Main.gameConfig.libraryTreeConfig.GetById(m_branch - 1);
			bool xSetup = myReqs.Count > 1;
			if(xSetup)
			{
				int prev = myLocation - 1;
				List<string> prevReqs = new List<string>();
				int next = myLocation + 1;
				List<string> nextReqs = new List<string>();
				if(prev >= 0)
				{
					TechConfig prevConfig = TechConfig.Get(myBranch.techs[prev]);
					foreach(KeyValuePair<string, string> entry in prevConfig.requirements)
					{
						if(entry.Key == "TECH")
						{
							prevReqs.Add(entry.Value);
						}
					}
				}
				if(next < myBranch.techs.Count)
				{
					TechConfig nextConfig = TechConfig.Get(myBranch.techs[next]);
					foreach(KeyValuePair<string, string> entry in nextConfig.requirements)
					{
						if(entry.Key == "TECH")
						{
							nextReqs.Add(entry.Value);
						}
					}
				}
				//now run the compare
				foreach(string req in myReqs)
				{
					bool found = false;
					foreach(string reqPrev in prevReqs)
					{
						if(req == reqPrev)
						{
							found = true;
							break;
						}
					}
					if(!found)
					{
						xSetup = false;
						break;
					}
				}
				// A crossing maps only the first two requirements, both to the same sprite.
				if(xSetup)
				{
					branchSpriteXUp.gameObject.SetActive(true);
					m_branchSprites.Add(myReqs[0], branchSpriteXUp);
					m_branchSprites.Add(myReqs[1], branchSpriteXUp);
				}
				else
				{
					//Try the below req comparison
					xSetup = true;
					foreach(string req in myReqs)
					{
						bool found = false;
						foreach(string reqPrev in nextReqs)
						{
							if(req == reqPrev)
							{
								found = true;
								break;
							}
						}
						if(!found)
						{
							xSetup = false;
							break;
						}
					}
					if(xSetup)
					{
						branchSpriteXDown.gameObject.SetActive(true);
						m_branchSprites.Add(myReqs[0], branchSpriteXDown);
						m_branchSprites.Add(myReqs[1], branchSpriteXDown);
					}					
				}
			}
            if (!xSetup)
            {
    			for(int i = 0; i < myReqs.Count; ++i)
    			{
    				int reqLocation = prevBranch.techs.IndexOf(myReqs[i]);
    				// A lower index in the previous branch gets the Down diagonal, a higher one
    				// gets Up, and an equal one gets a straight link. For example, this tech at
    				// index 2 with a requirement at index 1 uses branchSpriteDown.
    				if(reqLocation < myLocation)
    				{
    					// Is below
    					branchSpriteDown.gameObject.SetActive(true);
    					m_branchSprites.Add(myReqs[i], branchSpriteDown);
    				}
    				else if(reqLocation > myLocation)
    				{
    					//Is above..
    					branchSpriteUp.gameObject.SetActive(true);
    					m_branchSprites.Add(myReqs[i], branchSpriteUp);
    				}
    				else
    				{
    					// Is on the same level
    					if(myReqs.Count > 1) 
    					{
    						//This tech has more than one requirement
    						//We need to see if this straight line is from the one that is 
    						//above or below and not it's other requirement.
    						if(HasAbovePrereq(myLocation, myReqs, prevBranch))
    						{
    							branchSpriteStraightUp.gameObject.SetActive(true);
    							m_branchSprites.Add(myReqs[i], branchSpriteStraightUp);
    						}
    						else
    						{
    							branchSpriteStraightDown.gameObject.SetActive(true);
    							m_branchSprites.Add(myReqs[i], branchSpriteStraightDown);
    						}
    					}
    					else
    					{
    						//Single pre-req check first to avoid intersects!
    						//Is my pre-req simply behind me..
    						string nextUp = string.Empty;
    						string nextDown = string.Empty;
    						// Neighbors within this branch: index + 1 is read only while the index
    						// is below 3, and index - 1 only above 0. A straight link bends toward
    						// a neighbor that shares this prerequisite. With no such neighbor it
    						// picks a side at random, so the layout can differ between calls.
    						if(myLocation < 3)
    						{
    							nextUp = myBranch.techs[myLocation + 1];
    						}
    						if(myLocation > 0)
    						{
    							nextDown = myBranch.techs[myLocation - 1];
    						}
    						if(HasPreReq(nextUp, myReqs[i]))
    						{
    							branchSpriteStraightUp.gameObject.SetActive(true);
    							m_branchSprites.Add(myReqs[i], branchSpriteStraightUp);
    						}
    						else if(HasPreReq(nextDown, myReqs[i]))
    						{
    							branchSpriteStraightDown.gameObject.SetActive(true);
    							m_branchSprites.Add(myReqs[i], branchSpriteStraightDown);
    						}
    						else if(Util.RandomRange(0, 100) < 50)
    						{
    							branchSpriteStraightUp.gameObject.SetActive(true);
    							m_branchSprites.Add(myReqs[i], branchSpriteStraightUp);
    						}
    						else
    						{
    							branchSpriteStraightDown.gameObject.SetActive(true);
    							m_branchSprites.Add(myReqs[i], branchSpriteStraightDown);
    						}
    					}
    				}
    			}
            }
		}
    }
	
	/// <summary>
	/// True if any requirement's index in the previous branch is below myPosition, including -1 for
	/// a requirement not found there.
	/// </summary>
	private bool HasAbovePrereq(int myPosition, List<string> reqs, LibraryBranchConfig prevBranch)
	{
		for(int i = 0; i < reqs.Count; ++i)
		{
			int location = prevBranch.techs.IndexOf(reqs[i]);
			if(location < myPosition)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// True when techName lists prereq among its requirement values under any key. A null or empty
	/// name returns false; an unknown name throws from the dictionary lookup.
	/// </summary>
	private bool HasPreReq(string techName, string prereq)
	{
		if(!string.IsNullOrEmpty(techName))
		{
			TechConfig config = Main.gameConfig.techs[techName];
			foreach(KeyValuePair<string, string> entry in config.requirements)
			{
				if(entry.Value == prereq)
				{
					return true;
				}
			}
		}
		return false;
	}
	
	/// <summary>
	/// Tints and skins every level pip by branch kind: blue for ids starting with d, red for m, and
	/// gold for any other letter.
	/// </summary>
	private void SetLevelSpriteColors()
	{
		Color32 levelColor = levelEconomic;
		string spriteName = "fillGold";
		if(m_tech.id[0] == 'd')
		{
			levelColor = levelDefensive;
			spriteName = "fillBlue";
		}
		else if(m_tech.id[0] == 'm')
		{
			levelColor = levelMilitary;
			spriteName = "fillRed";
		}
		foreach(GameObject go in levelSprites)
		{
			go.GetComponent<UISprite>().color = levelColor;
			go.GetComponent<UISprite>().spriteName = spriteName;
		}
	}
	
}
