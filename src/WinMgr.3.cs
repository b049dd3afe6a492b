/* 
 * FILE: WinMgr.cs	
 * DESC: Class that manages all the windows
 */

using UnityEngine;

/// <summary>
/// This class manages all the windows used by the player and programmer
/// </summary>
public partial class WinMgr : MonoBehaviour
{
	/// <summary>
	/// Lets callers test for the window without going through the property, which would create it
	/// as a side effect.
	/// </summary>
	public	bool 						IsBattlePrepWinLoaded()				{ return m_battlePrep != null; }
	public	BattlePrepWinController		battlePrep
	{
		get
		{
			// The using block disposes the profiler scope at block exit, including when creation
			// or Init throws. The profiled span therefore covers prefab instantiation and Init on
			// the first call only.
			using (new ScopeProfiler("WinMgr.battlePrep"))
			{
				// Unity's overloaded == also treats a destroyed window as null, so this getter
				// builds a fresh instance if the old one was destroyed. Otherwise every later call
				// returns the cached controller without touching the prefab.
				if (m_battlePrep == null)
				{
					GameObject go = GetOneFromPrefab("BattlePrepWin", true);
					// GetComponent returns null if the prefab lacks this controller. A null would
					// then be added to the list, and the Init call would throw.
					m_battlePrep = go.GetComponent<BattlePrepWinController>();
					// Registration comes before Init here, so the controller is already in the
					// list while its Init runs.
					m_registeredControllers.Add(m_battlePrep);
					m_battlePrep.Init();
				}
				return m_battlePrep;
			}
		}
	}

	public	WorldWarPlansWinController	worldWarPlansWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.worldWarPlansWin"))
			{
				if (m_worldWarPlansWin == null)
				{
					GameObject go = GetOneFromPrefab("WorldWarPlansWin", true);
					m_worldWarPlansWin = go.GetComponent<WorldWarPlansWinController>();
					// Register first, then Init, as with battle prep. Keep this order if code run
					// during Init looks the controller up in the list.
					m_registeredControllers.Add(m_worldWarPlansWin);
					m_worldWarPlansWin.Init();
				}
				return m_worldWarPlansWin;
			}
		}
	}

	public	WorldWarChooseParticipantsWinController		worldWarChooseParticipants
	{
		get
		{
			using (new ScopeProfiler("WinMgr.worldWarChooseParticipants"))
			{
				if (m_worldWarChooseParticipants == null)
				{
					GameObject go = GetOneFromPrefab("WorldWarChooseParticipantsWin", true);
					m_worldWarChooseParticipants = go.GetComponent<WorldWarChooseParticipantsWinController>();
					m_registeredControllers.Add(m_worldWarChooseParticipants);
					m_worldWarChooseParticipants.Init();
				}
				return m_worldWarChooseParticipants;
			}
		}
	}

	public	LevelUpWinController		levelUpWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.levelUpWin"))
			{
				if (m_levelUpWin == null)
				{
					GameObject go = GetOneFromPrefab("LevelUpWin", true);
					m_levelUpWin = go.GetComponent<LevelUpWinController>();
					m_registeredControllers.Add(m_levelUpWin);
				}
				return m_levelUpWin;				
			}
		}
	}
	
	//-- Purchase Windows --//
	public	MarketWinController			marketWin 
	{ 
		get 
		{ 
			using (new ScopeProfiler("WinMgr.marketWin"))
			{
				if (m_marketWin == null)
				{
					GameObject go = GetOneFromPrefab ("MarketWin", true);
					// The market window is also the only getter that can re-run Init on an
					// instance that already exists. See the branch below.
					m_marketWin = go.GetComponent<MarketWinController> ();
					m_registeredControllers.Add(m_marketWin);
					m_marketWin.Init();
				}
				else if (!m_marketWin.IsInitialized() && !m_marketWin.IsInitializing())
				{
					m_marketWin.Init();
				}			
				return m_marketWin; 
			}
		} 
	}

	//not part of the market win, but the ui is the same
	public	CrownPurchaseWinController	purchaseCrownWin 	
	{														
		get													
		{
			using (new ScopeProfiler("WinMgr.purchaseCrownWin"))
			{
				if (m_purchaseCrownWin == null)
				{
					GameObject go = GetOneFromPrefab("CrownPurchaseWin", true);
					m_purchaseCrownWin = go.GetComponent<CrownPurchaseWinController>();
					m_registeredControllers.Add(m_purchaseCrownWin);
					m_purchaseCrownWin.Init();
				}
				return m_purchaseCrownWin; 
			}
		} 
	}

	public	ResourcePurchaseWinController	resourcePurchaseWin 	
	{														
		get													
		{
			using (new ScopeProfiler("WinMgr.resourcePurchaseWin"))
			{
				if (m_resourcePurchaseWin == null)
				{
					GameObject go = GetOneFromPrefab("ResourcePurchaseWin", true);
					m_resourcePurchaseWin = go.GetComponent<ResourcePurchaseWinController>();
					m_registeredControllers.Add(m_resourcePurchaseWin);
					m_resourcePurchaseWin.Init();
				}
				return m_resourcePurchaseWin; 
			}
		} 
	}
	
	public	NationSelectWinController	nationSelectWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.nationSelectWin"))
			{
				if (m_nationSelectWin == null)
				{
					GameObject go = GetOneFromPrefab ("NationSelectWin", true);
					m_nationSelectWin = go.GetComponent<NationSelectWinController>();
					m_registeredControllers.Add(m_nationSelectWin);
					m_nationSelectWin.Init();
				}
				return m_nationSelectWin; 
			}
		}
	}
	
	public	NationInfoWinController		nationInfoWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.nationInfoWin"))
			{
				if (m_nationInfoWin == null)
				{
					GameObject go = GetOneFromPrefab("NationInfoWin", true);
					m_nationInfoWin = go.GetComponent<NationInfoWinController>();
					m_registeredControllers.Add(m_nationInfoWin);
					m_nationInfoWin.Init();
				}
				return m_nationInfoWin;
			}
		}
	}
	
	public	ClanInfoWinController		clanInfoWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.clanInfoWin"))
			{
				if (m_clanInfoWin == null)
				{
					GameObject go = GetOneFromPrefab("ClanInfoWin", true);
					m_clanInfoWin = go.GetComponent<ClanInfoWinController>();
					m_registeredControllers.Add(m_clanInfoWin);
					m_clanInfoWin.Init();
				}
				return m_clanInfoWin;
			}
		}
	}

	//-- Generic windows --//
	public	PopupWinController			okPurchaseWin 
	{ 
		get
		{
			using (new ScopeProfiler("WinMgr.okPurchaseWin"))
			{
				if (m_okPurchaseWin == null)
				{
					// This getter never calls Init. The popup comes back registered but not
					// initialised, and the same holds for the other PopupWinController getters
					// here and for the level-up and house-buy windows.
					GameObject go = GetOneFromPrefab("OkPurchaseWin", true);
					m_okPurchaseWin = go.GetComponent<PopupWinController>();
					m_registeredControllers.Add(m_okPurchaseWin);
				}
				return m_okPurchaseWin; 
			}
		}
	}
	public	PopupWinController			okCancelWin 
	{ 
		get
		{
			using (new ScopeProfiler("WinMgr.okCancelWin"))
			{
				if (m_okCancelWin == null)
				{
					GameObject go = GetOneFromPrefab("OkCancelWin", true);
					m_okCancelWin = go.GetComponent<PopupWinController>();
					m_registeredControllers.Add(m_okCancelWin);
				}
				return m_okCancelWin; 
			}
		}
	}
	public	PopupWinController			okCloseWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.okCloseWin"))
			{
				if (m_okCloseWin == null)
				{
					GameObject go = GetOneFromPrefab("OkCloseWin", true);
					m_okCloseWin = go.GetComponent<PopupWinController>();
					m_registeredControllers.Add(m_okCloseWin);
				}
				return m_okCloseWin;
			}
		}
	}
	
	public	PopupWinController			okCancelToggleWin
	{
		get
		{
			// The profiler label spells the name differently from the property. Searching profiler
			// output needs this exact string.
			using (new ScopeProfiler("WinMgr.onCancelToggleWin"))
			{
				if (m_okCancelToggleWin == null)
				{
					GameObject go = GetOneFromPrefab("OkCancelToggleWin", true);
					m_okCancelToggleWin = go.GetComponent<PopupWinController>();
					m_registeredControllers.Add(m_okCancelToggleWin);
				}
				return m_okCancelToggleWin;
			}
		}
	}
	
	public	HouseBuyWinController		houseBuyWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.houseBuyWin"))
			{
				if (m_houseBuyWin == null)
				{
					GameObject go = GetOneFromPrefab("HouseBuyWin", true);
					m_houseBuyWin = go.GetComponent<HouseBuyWinController>();
					m_registeredControllers.Add(m_houseBuyWin);
				}
				return m_houseBuyWin;
			}
		}
	}
	
	public	PopupWinController			confirmWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.confirmWin"))
			{
				if (m_confirmWin == null)
				{
					// The confirm property loads the OkConfirm prefab. The property name alone
					// does not give the asset name.
					GameObject go = GetOneFromPrefab("OkConfirmWin", true);
					m_confirmWin = go.GetComponent<PopupWinController>();
					m_registeredControllers.Add(m_confirmWin);
				}
				return m_confirmWin;
			}		
		}
	}
	
	public	PopupWinController			banWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.banWin"))
			{
				if (m_banWin == null)
				{
					GameObject go = GetOneFromPrefab("BanWin", true);
					m_banWin = go.GetComponent<PopupWinController>();
					m_registeredControllers.Add(m_banWin);
				}
				return m_banWin;
			}		
		}
	}

	public ComingSoonAgeWinController comingSoonAgeWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.comingSoonAgeWin"))
			{
				if (m_comingSoonAgeWin == null)
				{
					// The prefab name's word order differs from the property's. Match the asset
					// exactly.
					GameObject go = GetOneFromPrefab("AgeComingSoonWin", true);
					m_comingSoonAgeWin = go.GetComponent<ComingSoonAgeWinController>();
					// Here Init runs before the controller is registered, the reverse of most
					// getters. If Init throws, the controller is cached but never added to the
					// list.
					m_comingSoonAgeWin.Init();
					m_registeredControllers.Add(m_comingSoonAgeWin);
				}
				return m_comingSoonAgeWin;
			}		
		}
	}

	public	PopupWinController			nativeWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.nativeWin"))
			{
				if (m_nativeWin == null)
				{
					// The native popup uses the NativePopup prefab.
					GameObject go = GetOneFromPrefab("NativePopupWin", true);
					m_nativeWin = go.GetComponent<PopupWinController>();
					m_registeredControllers.Add(m_nativeWin);
				}
				return m_nativeWin;
			}		
		}
	}
	
	public	PopupWinController			inputWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.inputWin"))
			{
				if (m_inputWin == null)
				{
					// The input popup is built from the OkCancelInput prefab, not from a prefab
					// named after the property.
					GameObject go = GetOneFromPrefab("OkCancelInputWin", true);
					m_inputWin = go.GetComponent<PopupWinController>();
					m_registeredControllers.Add(m_inputWin);
				}
				return m_inputWin;
			}		
		}
	}

	//--Alliance Win --//
	public	AllianceMessageWinController	allianceMessageWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.allianceMessageWin"))
			{
				if (m_allianceMessageWin == null)
				{
					GameObject go = GetOneFromPrefab("AllianceMessageWin", true);
					m_allianceMessageWin = go.GetComponent<AllianceMessageWinController>();
					// As with the coming-soon window, Init comes before registration. A failure in
					// Init leaves the cached controller out of the controller list.
					m_allianceMessageWin.Init();
					m_registeredControllers.Add(m_allianceMessageWin);
				}
				return m_allianceMessageWin;
			}		
		}
	}		

	//--Afk Win --//
	public	PopupWinController			afkWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.afkWin"))
			{
				if (m_afkWin == null)
				{
					// The afk popup uses the AfkInput prefab.
					GameObject go = GetOneFromPrefab("AfkInputWin", true);
					m_afkWin = go.GetComponent<PopupWinController>();
					m_registeredControllers.Add(m_afkWin);
				}
				return m_afkWin;
			}		
		}
	}	
	
	//--Replays Win --//	
	public	ReplaysWinController		replaysWin
	{
		get 
		{
			using (new ScopeProfiler("WinMgr.replaysWin"))
			{
				if (m_replaysWin == null)
				{
					GameObject go = GetOneFromPrefab ("ReplaysWin", true);
					m_replaysWin = go.GetComponent<ReplaysWinController>();
					m_registeredControllers.Add(m_replaysWin);
					m_replaysWin.Init();
				}
				return m_replaysWin;
			}
		}
	}
	
	//--Research Win --//
	public	ResearchWinController		researchWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.researchWin"))
			{
				if (m_researchWin == null)
				{
					GameObject go = GetOneFromPrefab("ResearchWin", true);
					m_researchWin = go.GetComponent<ResearchWinController>();
					m_registeredControllers.Add(m_researchWin);
					m_researchWin.Init();
				}
				return m_researchWin;
			}		
		}
	}	
	
	public	ResearchCompleteWinController		researchCompleteWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.researchCompleteWin"))
			{
				if (m_researchCompleteWin == null)
				{
					GameObject go = GetOneFromPrefab("ResearchCompleteWin", true);
					m_researchCompleteWin = go.GetComponent<ResearchCompleteWinController>();
					m_registeredControllers.Add(m_researchCompleteWin);
					m_researchCompleteWin.Init();
				}
				return m_researchCompleteWin;
			}
		}
	}
	
	public	ResearchClaimWinController	researchClaimWin
	{
		get 
		{
			// This getter has no profiler scope. Creation cost for this window will not appear
			// under a WinMgr label.
			if (m_researchClaimWin == null)
			{
				GameObject go = GetOneFromPrefab("ResearchClaimWin", true);
				m_researchClaimWin = go.GetComponent<ResearchClaimWinController>();
				m_registeredControllers.Add(m_researchClaimWin);
				m_researchClaimWin.Init();
			}
			return m_researchClaimWin;
		}
	}

	//--Event Win --//
	public	EventCompleteWinController		eventCompleteWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.eventCompleteWin"))
			{
				if (m_eventCompleteWin == null)
				{
					GameObject go = GetOneFromPrefab("EventCompleteWin", true);
					m_eventCompleteWin = go.GetComponent<EventCompleteWinController>();
					m_registeredControllers.Add(m_eventCompleteWin);
					m_eventCompleteWin.Init();
				}
				return m_eventCompleteWin;
			}		
		}
	}	

	// CUSTOMER SUPPORT
	public GameObject customerSupportWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.customerSupportWin"))
			{
				if(m_customerSupportWin == null)
				{
					m_customerSupportWin = GetOneFromPrefab("CustomerSupportWin", true);
					// This window is cached and returned as a GameObject, not a controller, so it
					// goes into the window list rather than the controller list. Its controller is
					// looked up only to call Init and is not kept.
					m_registeredWindows.Add(m_customerSupportWin);				
					m_customerSupportWin.GetComponent<CustomerSupportWinController>().Init();
				}
				return m_customerSupportWin;
			}
		}
	}
	
	// HELPSHIFT
	public HelpShiftController helpshiftWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.helpshiftWin"))
			{
				if (m_helpshiftWin == null)
				{
					// Helpshift is a plain object built with new, not a prefab instance. It is
					// never registered, and it has no GameObject of its own for Unity to destroy.
					m_helpshiftWin = new HelpShiftController();
				}
				return m_helpshiftWin;
			}
		}
	}

	// TERMINAL
	public GameObject terminalWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.terminalWin"))
			{
				if(m_terminalWin == null)
				{
					// The terminal is created and cached but never added to either registry, so
					// anything that walks the registered lists will not see it.
					m_terminalWin = GetOneFromPrefab("TerminalWin", true);
				}
				return m_terminalWin;
			}
		}
	}
	
	//-- EVENT WINDOWS --//
	
	public EventWinController eventWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.eventWin"))
			{
				if (m_eventWin == null)
				{
					GameObject go = GetOneFromPrefab ("EventWin", true);
					m_eventWin = go.GetComponent<EventWinController> ();
					m_registeredControllers.Add(m_eventWin);
					m_eventWin.Init();
				}
				return m_eventWin; 
			}
		}
	}

	/// <summary>
	/// Like the battle-prep check, this reports whether the window already exists without creating
	/// it.
	/// </summary>
	public bool IsEventWinReady()
	{
		return (m_eventWin != null);
	}
	
	public PromoWinController promoWin
	{	
		get
		{
			using (new ScopeProfiler("WinMgr.promoWin"))
			{
				if (m_promoWin == null)
				{
					// The prefab name differs from the property name. Renaming either the prefab
					// or this string will stop the window from being found.
					GameObject go = GetOneFromPrefab ("PopUpWin", true);
					// The new GameObject is passed on straight after creation, before its
					// controller is fetched, registered or initialised. No other window getter in
					// this class does this step.
					WhitelistNewlyCreatedWindow(go);
					m_promoWin = go.GetComponent<PromoWinController> ();
					m_registeredControllers.Add(m_promoWin);
					m_promoWin.Init();
				}
				return m_promoWin; 
			}
		}
	}

	public ShowMeWinController showMeWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.showMeWin"))
			{
				if (m_showMeWin == null)
				{
					// The prefab is loaded under a different name from the property. Keep this
					// string in step with the prefab asset.
					GameObject go = GetOneFromPrefab ("DiscountWin", true);
					m_showMeWin = go.GetComponent<ShowMeWinController> ();
					m_registeredControllers.Add(m_showMeWin);
					m_showMeWin.Init();
				}

				return m_showMeWin; 
			}
		}
	}

	public SpeedUpUseController speedUpWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.speedUpWin"))
			{
				if (m_speedUpWin == null)
				{
					GameObject go = GetOneFromPrefab ("SpeedUpWin", true);
					m_speedUpWin = go.GetComponent<SpeedUpUseController>();
					m_registeredControllers.Add(m_speedUpWin);
					m_speedUpWin.Init();
				}
				return m_speedUpWin; 
			}
		}
	}

	public MasteryWinController masteryWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.masteryWin"))
			{
				if (m_masteryWin == null)
				{
					// The prefab is named differently from the property. The string must match the
					// asset name, not the C# member.
					GameObject go = GetOneFromPrefab ("UniversityWin", true);
					m_masteryWin = go.GetComponent<MasteryWinController>();
					m_registeredControllers.Add(m_masteryWin);
					// The static tree reset runs before the window's Init, so Init works from
					// reset tree state. Swapping these two lines would let Init read whatever
					// state was left from before.
					MasteryTreeController.Reset ();
					m_masteryWin.Init();						
				}
				return m_masteryWin; 				
			}
		}
	}

	public MuseumWinController museumWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.museumWin"))
			{
				if (m_museumWin == null)
				{
					GameObject go = GetOneFromPrefab ("MuseumWin", true);
					m_museumWin = go.GetComponent<MuseumWinController>();
					m_registeredControllers.Add(m_museumWin);
					m_museumWin.Init();						
				}
				return m_museumWin; 				
			}
		}
	}
	
	public ArtifactWinController artifactWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.artifactWin"))
			{
				if (m_artifactWin == null)
				{
					GameObject go = GetOneFromPrefab ("ArtifactInfoWin", true);
					m_artifactWin = go.GetComponent<ArtifactWinController>();
					m_registeredControllers.Add(m_artifactWin);
					m_artifactWin.Init();						
				}
				return m_artifactWin; 				
			}
		}
	}
	
	public ArtifactModifierLevelUpWinController artifactModLevelUpWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.artifactModLevelUpWin"))
			{
				if (m_artifactModLevelUpWin == null)
				{
					GameObject go = GetOneFromPrefab ("ArtifactLevelUpWin", true);
					m_artifactModLevelUpWin = go.GetComponent<ArtifactModifierLevelUpWinController>();
					m_registeredControllers.Add(m_artifactModLevelUpWin);
					m_artifactModLevelUpWin.Init();						
				}
				return m_artifactModLevelUpWin; 				
			}
		}
	}
	
	public ArtifactLevelUpAnimWinController artifactModLevelUpAnimWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.artifactModLevelUpAnimWin"))
			{
				if (m_artifactModLevelUpAnimWin == null)
				{
					GameObject go = GetOneFromPrefab ("ArtifactLevelUpAnimWin", true);
					m_artifactModLevelUpAnimWin = go.GetComponent<ArtifactLevelUpAnimWinController>();
					m_registeredControllers.Add(m_artifactModLevelUpAnimWin);
					m_artifactModLevelUpAnimWin.Init();						
				}
				return m_artifactModLevelUpAnimWin; 				
			}
		}
	}
	
	public CraftArtifactWinController craftArtifactWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.craftArtifactWin"))
			{
				if (m_craftArtifactWin == null)
				{
					GameObject go = GetOneFromPrefab ("CraftArtifactWin", true);
					m_craftArtifactWin = go.GetComponent<CraftArtifactWinController>();
					m_registeredControllers.Add(m_craftArtifactWin);
					m_craftArtifactWin.Init();						
				}
				return m_craftArtifactWin; 				
			}
		}
	}

	public CraftArtifactAnimWinController craftArtifactAnimWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.craftArtifactAnimWin"))
			{
				if (m_craftArtifactAnimWin == null)
				{
					GameObject go = GetOneFromPrefab ("CraftArtifactAnimWin", true);
					m_craftArtifactAnimWin = go.GetComponent<CraftArtifactAnimWinController>();
					m_registeredControllers.Add(m_craftArtifactAnimWin);
					m_craftArtifactAnimWin.Init();						
				}
				return m_craftArtifactAnimWin; 				
			}
		}
	}
	
	public ArtifactSelectWinController artifactSelectWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.artifactSelectWin"))
			{
				if (m_artifactSelectWin == null)
				{
					// The select window is built from the assign prefab. The two names are not
					// interchangeable, so do not align one with the other.
					GameObject go = GetOneFromPrefab ("ArtifactAssignWin", true);
					m_artifactSelectWin = go.GetComponent<ArtifactSelectWinController>();
					m_registeredControllers.Add(m_artifactSelectWin);
					m_artifactSelectWin.Init();						
				}
				return m_artifactSelectWin; 				
			}
		}
	}
	
	public ArtifactSwapWinController artifactSwapWin
	{
		get
		{
			using (new ScopeProfiler("WinMgr.artifactSwapWin"))
			{
				if (m_artifactSwapWin == null)
				{
					GameObject go = GetOneFromPrefab ("ArtifactSwapWin", true);
					m_artifactSwapWin = go.GetComponent<ArtifactSwapWinController>();
					m_registeredControllers.Add(m_artifactSwapWin);
					m_artifactSwapWin.Init();						
				}
				return m_artifactSwapWin; 				
			}
		}
	}
}
