/* 
 * FILE: WinMgr.cs	
 * DESC: Class that manages all the windows
 */

using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class manages all the windows used by the player and programmer
/// </summary>
public partial class WinMgr : MonoBehaviour
{
	/// <summary>
	/// Reads the backing field rather than the battlePrep getter, so asking never builds the
	/// window. Unity's overloaded == reports a destroyed object as null, so a window whose object
	/// was destroyed also counts as not loaded.
	/// </summary>
	public	bool 						IsBattlePrepWinLoaded()				{ return m_battlePrep != null; }
	/// <summary>
	/// The window is built on first use. The first read instantiates the "BattlePrepWin" template
	/// through GetOneFromPrefab, takes its BattlePrepWinController, adds it to
	/// m_registeredControllers and calls Init. Every later read returns the cached controller. Most
	/// getters below follow this pattern with their own template name and backing field.
	/// </summary>
	public	BattlePrepWinController		battlePrep
	{
		get
		{
			// The whole lookup, including any first-time build, runs inside a ScopeProfiler that
			// is disposed when the using block ends, under the label given here.
			using (new ScopeProfiler("WinMgr.battlePrep"))
			{
				// Unity's == treats a destroyed controller as null, so a window whose object was
				// destroyed is built and registered again on the next read instead of being handed
				// out dead.
				if (m_battlePrep == null)
				{
					GameObject go = GetOneFromPrefab("BattlePrepWin", true);
					// If the template carries no BattlePrepWinController, GetComponent returns
					// null and the Init call below throws.
					m_battlePrep = go.GetComponent<BattlePrepWinController>();
					// Registration comes before Init, so the controller is already in
					// m_registeredControllers while its Init runs.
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
				// Same build-once pattern; the template name passed to GetOneFromPrefab differs
				// from the property name.
				if (m_worldWarPlansWin == null)
				{
					GameObject go = GetOneFromPrefab("WorldWarPlansWin", true);
					m_worldWarPlansWin = go.GetComponent<WorldWarPlansWinController>();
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

	/// <summary>
	/// Builds and registers its controller like the others, but this getter never calls Init on it.
	/// </summary>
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
				// A first read builds, registers and initialises the market like the other
				// windows.
				if (m_marketWin == null)
				{
					GameObject go = GetOneFromPrefab ("MarketWin", true);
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
		// This is the crown store that ShowPurchaseCrowns opens, and NotEnoughCrowns reaches it
		// from its ok button.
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
		// ShowPurchaseResources sets OnComplete on this controller, and HidePurchaseResources
		// takes it off and runs it.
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
				// Built, registered and initialised on first read. HideNationSelect works on the
				// field only, so hiding never creates it.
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
				// HideNationInfoWin checks the field, so a never-opened info window is left
				// unbuilt.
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
				// The popup getters from here down register their controller but call no Init.
				// Every popup method that uses okPurchaseWin works on this one shared instance.
				if (m_okPurchaseWin == null)
				{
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
				// Shared by ShowYesNoPopup, ShowOkCancelPopup and ShowGenericPopup, and by
				// NotEnoughCrowns through ShowOkCancelPopup. IsOkCancelPopupActive reads its field
				// directly.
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
				// Shared by ShowOkClosePopup and ShowOkOtherPopup; the latter adds its other
				// button to this instance after Show.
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
			using (new ScopeProfiler("WinMgr.onCancelToggleWin"))
			{
				// IsPopupUp and HidePopups both include this field, so an open toggle popup counts
				// as up and is closed with the rest.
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
				// Registered but not initialised here; HouseBuyWinController is used as the
				// template delivers it.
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
				// Built from the "OkConfirmWin" template and used by ShowConfirmPopup.
				if (m_confirmWin == null)
				{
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
				// IsPopupUp counts this popup as open, but HidePopups leaves it alone, so CloseUIs
				// does not close it.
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
				// Here Init runs before the controller is added to m_registeredControllers, the
				// reverse of most getters above.
				if (m_comingSoonAgeWin == null)
				{
					GameObject go = GetOneFromPrefab("AgeComingSoonWin", true);
					m_comingSoonAgeWin = go.GetComponent<ComingSoonAgeWinController>();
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
				// Like banWin, IsPopupUp counts it but HidePopups does not close it.
				if (m_nativeWin == null)
				{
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
				// Built from "OkCancelInputWin". ShowInputPopup and SendTroopRequest show it, and
				// HidePopups closes it.
				if (m_inputWin == null)
				{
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
					// Init runs before registration here, as in comingSoonAgeWin.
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
				// Checked by IsPopupUp but not closed by HidePopups.
				if (m_afkWin == null)
				{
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
					// Built and initialised once. ToggleReplays reads this getter twice per call,
					// so the first toggle also builds the window.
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
			// This getter has no ScopeProfiler scope; otherwise it builds, registers and
			// initialises like the others.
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
				// Kept as a bare GameObject, so it goes into m_registeredWindows, not
				// m_registeredControllers. Init is called on the CustomerSupportWinController
				// found on that object, which must be present.
				if(m_customerSupportWin == null)
				{
					m_customerSupportWin = GetOneFromPrefab("CustomerSupportWin", true);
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
				// A plain C# object made with new, not a template instance, so it is in neither
				// registration list.
				if (m_helpshiftWin == null)
				{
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
				// Kept as a bare GameObject and added to neither m_registeredControllers nor
				// m_registeredWindows. It is built once and then returned as is.
				if(m_terminalWin == null)
				{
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
	/// True once eventWin has been read at least once and its object still exists; it never builds
	/// the window.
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
					GameObject go = GetOneFromPrefab ("PopUpWin", true);
					// WhitelistNewlyCreatedWindow is given the new object before its controller is
					// fetched and registered.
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
					// Built from the "DiscountWin" template. ShowShowMeWin activates it and then
					// calls Show with its flags.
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
					GameObject go = GetOneFromPrefab ("UniversityWin", true);
					m_masteryWin = go.GetComponent<MasteryWinController>();
					m_registeredControllers.Add(m_masteryWin);
					// MasteryTreeController.Reset is called once per built mastery window, after
					// registration and before Init.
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
	
	/// <summary>
	/// The artifact windows from here down are each opened by a matching Show method further on,
	/// which activates the object and then hands it its data.
	/// </summary>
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

	#region Popups
	/// <summary>
	/// Looks a key up in miscMessagesMgr's localised messages. Every popup label in this class is
	/// passed through here.
	/// </summary>
	private static string Loc(string key)
	{
		return Main.GetInstance().miscMessagesMgr.GetWithLoc(key);
	}

	public void ShowYesNoPopup(string title, string body, Action yesAction, Action noAction = null)
	{
		// The yes and no labels come from the localised keys, with the no action optional; a null
		// noAction is passed through to Show.
		okCancelWin.Show(title, body, yesAction, Loc("action_yes"), noAction, Loc("action_no"));
	}

	/// <summary>
	/// The update action follows the game while the popup is open; after seconds it closes as a no.
	/// </summary>
	public void ShowYesNoPopup(string title, string body, float seconds, Action<PopupWinController> updateAction, Action yesAction)
	{
		// The popup is shown first and the update action is attached afterwards to the same shared
		// okCancelWin, so it applies to the popup just opened.
		ShowYesNoPopup(title, body, yesAction);
		okCancelWin.SetUpdateAction(updateAction, seconds);
	}

	/// <summary>
	/// The banner lists what the player pays with, as resource icons.
	/// </summary>
	public void ShowYesNoPopup(string title, string body, List<TagEnum> payoutTags, Action yesAction, Action noAction = null)
	{
		// No defaults the noAction to null, as in the plain overload.
		ShowYesNoPopup(title, body, yesAction, noAction);
		// The banner is built by joining one resource icon markup per tag in order. For example,
		// two tags give two icons side by side, and an empty list gives an empty banner.
		string icons = string.Empty;
		foreach (TagEnum tag in payoutTags)
		{
			icons += UIMarkup.GetResourceTextIcon(tag);
		}
		okCancelWin.SetBannerText(icons);
	}

	/// <summary>
	/// With showTimer the popup counts down the seconds and closes, as a no, when they run out.
	/// </summary>
	public void ShowYesNoPopup(string title, string body, bool showTimer, float seconds, Action yesAction)
	{
		ShowYesNoPopup(title, body, yesAction);
		// Without showTimer, or with zero or negative seconds, no update action is set, and the
		// popup stays until the player answers.
		if (showTimer && seconds > 0f)
		{
			// The deadline is fixed when the popup opens. With seconds 30 at Main.getTime() 100,
			// closeAt is 130. At 112 the label reads 18 seconds, and past 130 Math.Max holds it at
			// zero.
			double closeAt = Main.getTime() + seconds;
			okCancelWin.SetUpdateAction(delegate(PopupWinController popup)
			{
				popup.SetTimeText(UIMarkup.GetTimeString(Math.Max(0.0, closeAt - Main.getTime())));
			}, seconds);
		}
	}

	public void ShowOkCancelPopup(string title, string body, Action okAction, Action cancelAction = null)
	{
		// The same shared okCancelWin as the yes/no popups, with ok and cancel labels instead.
		okCancelWin.Show(title, body, okAction, Loc("action_ok"), cancelAction, Loc("action_cancel"));
	}

	public void ShowOkCancelPopupWithUpdate(string title, string body, Action<PopupWinController> updateAction, Action okAction, Action cancelAction)
	{
		ShowOkCancelPopup(title, body, okAction, cancelAction);
		// This SetUpdateAction call passes no seconds, unlike the timed yes/no overloads.
		okCancelWin.SetUpdateAction(updateAction);
	}

	public void ShowOkClosePopup(string title, string body, Action okAction, string okLabel, Action closeAction = null)
	{
		// The caller supplies the ok label; closeAction may be null.
		okCloseWin.Show(title, body, okAction, okLabel, closeAction);
	}

	/// <summary>
	/// The update action fills the body while the popup is open.
	/// </summary>
	public void ShowOkClosePopupWithUpdate(string title, Action<PopupWinController> updateAction, Action okAction, string okLabel, Action closeAction)
	{
		// The body starts empty because the update action is what fills it.
		ShowOkClosePopup(title, string.Empty, okAction, okLabel, closeAction);
		okCloseWin.SetUpdateAction(updateAction);
	}

	public void ShowOkOtherPopup(string title, string body, Action okAction, string okLabel, Action otherAction, string otherLabel, bool showOther = true)
	{
		// The base close popup is shown with no close action; the optional other button is then
		// added to the same okCloseWin.
		ShowOkClosePopup(title, body, okAction, okLabel);
		if (showOther)
		{
			okCloseWin.SetOtherButton(otherLabel, otherAction);
		}
	}

	public void ShowOkOtherPopupWithUpdate(string title, string body, Action<PopupWinController> updateAction, Action okAction, string okLabel, Action otherAction, string otherLabel, bool showOther = true)
	{
		// The update action is attached last, after the other button, to the popup just shown.
		ShowOkOtherPopup(title, body, okAction, okLabel, otherAction, otherLabel, showOther);
		okCloseWin.SetUpdateAction(updateAction);
	}

	public void ShowConfirmPopup(string title, string body, Action okAction, string okLabel, Action closeAction = null)
	{
		// The confirm popup has its own controller, separate from okCloseWin, though the call
		// shape is the same.
		confirmWin.Show(title, body, okAction, okLabel, closeAction);
	}

	public void ShowInputPopup(string title, string body, Action<string> inputAction)
	{
		// Ok and cancel carry no actions of their own; the typed text reaches the caller only
		// through the input action set next.
		inputWin.Show(title, body, null, Loc("action_ok"), null, Loc("action_cancel"));
		inputWin.SetInputAction(inputAction);
	}

	public void ShowGenericPopup(string title, string body, Action doAction, string doLabel, Action cancelAction, string cancelLabel)
	{
		// Both labels come from the caller, so nothing is localised here.
		okCancelWin.Show(title, body, doAction, doLabel, cancelAction, cancelLabel);
	}

	/// <summary>
	/// Tells the player the crowns are short; ok opens the crown store, and onPurchase runs then.
	/// </summary>
	public void NotEnoughCrowns(Action onPurchase = null, bool fromStore = false, Action onClose = null)
	{
		// Cancel runs onClose. Ok opens the crown store first and then runs onPurchase when one
		// was given.
		ShowOkCancelPopup(Loc("not_enough_crowns_title"), Loc("not_enough_crowns_body"), delegate
		{
			ShowPurchaseCrowns();
			if (onPurchase != null)
			{
				onPurchase();
			}
		}, onClose);
	}

	public bool IsOkCancelPopupActive()
	{
		// Reads the field, so it never builds the popup, and it tests activeSelf, the object's own
		// flag, not whether its parents are active.
		return m_okCancelWin != null && m_okCancelWin.gameObject.activeSelf;
	}

	public bool IsPopupUp()
	{
		// Nine popup fields are checked; any one whose object is active makes this true. Unbuilt
		// ones are skipped.
		foreach (PopupWinController popup in new PopupWinController[] { m_okPurchaseWin, m_okCancelWin, m_okCloseWin, m_okCancelToggleWin, m_confirmWin, m_banWin, m_nativeWin, m_inputWin, m_afkWin })
		{
			if (popup != null && popup.gameObject.activeSelf)
			{
				return true;
			}
		}
		return false;
	}

	public void HidePopups()
	{
		// Only six of the nine popups that IsPopupUp checks are closed here; ban, native and afk
		// stay as they are. Each popup that is active gets CloseAll.
		foreach (PopupWinController popup in new PopupWinController[] { m_okPurchaseWin, m_okCancelWin, m_okCloseWin, m_okCancelToggleWin, m_confirmWin, m_inputWin })
		{
			if (popup != null && popup.gameObject.activeSelf)
			{
				popup.CloseAll();
			}
		}
	}
	#endregion

	#region Opened windows
	public void AddOpenedWindow(GameObject window)
	{
		// The window is recorded with no close action, so CloseUIs will just deactivate it with
		// SetActiveAnimated.
		AddOpenedWindowWithAction(window, null);
	}

	/// <summary>
	/// The action closes the window when the player backs out of it; a window opened again moves
	/// to the top.
	/// </summary>
	public void AddOpenedWindowWithAction(GameObject window, Action closeAction = null)
	{
		// Dropping any earlier entry first keeps at most one entry per window in m_openedWindows.
		RemoveOpenedWindow(window);
		m_openedWindows.Add(new KeyValuePair<GameObject, Action>(window, closeAction));
	}

	public void RemoveOpenedWindow(GameObject window)
	{
		// Matching is by the window object; every entry whose key equals it is removed, and a
		// window not in the list is a no-op.
		m_openedWindows.RemoveAll(delegate(KeyValuePair<GameObject, Action> opened) { return opened.Key == window; });
	}
	#endregion

	#region Screens
	public void SetLoadingWinActive(bool active)
	{
		// Switches the loading window's object directly, with no open or close animation.
		loadingWin.gameObject.SetActive(active);
	}

	public void ShowHomeScreen()
	{
		// The HUD is activated with the same animated call used for every other window.
		SetActiveAnimated(hudWin.gameObject, true);
	}

	public void ShowResearchCompleteAge(EntityController townHall)
	{
		// The age-up data is given to the window before it is activated, so it opens on the town
		// hall's content.
		researchCompleteWin.SetAgeUp(townHall);
		SetActiveAnimated(researchCompleteWin.gameObject, true);
	}

	/// <summary>
	/// The wonder's building time is over: ok finishes its construction.
	/// </summary>
	public void ShowWonderComplete(EntityController wonder)
	{
		// The localised body is formatted with the wonder's display name in its first slot. Close
		// has no action, so dismissing leaves the construction unfinished.
		ShowOkClosePopup(Loc("wonder_complete_title"), string.Format(Loc("wonder_complete_body"), wonder.GetDisplayName()), delegate
		{
			wonder.CompleteResearch(false);
		}, Loc("action_ok"));
	}

	public void ShowTradeWin(EntityController tradeBuilding, bool fromInventory = false, bool fromWorldWar = false, bool isTempleBattlePrep = false)
	{
		// Only the trade building and isTempleBattlePrep reach the collections window.
		collectionsWin.Show(tradeBuilding, isTempleBattlePrep);
		SetActiveAnimated(collectionsWin.gameObject, true);
	}
	#endregion

	#region Window visibility
	/// <summary>
	/// The goals window is the quest window; while a claim's animation plays its close waits for the end of it.
	/// </summary>
	public void HideAchieveGoalsWin()
	{
		// The field, not the questWin getter, is tested, so hiding never builds the quest window.
		if (m_questWin == null)
		{
			return;
		}
		if (!m_questWin.CanClose())
		{
			// The window is asked to close itself later and is left open for now.
			m_questWin.RequestClose();
			return;
		}
		SetActiveAnimated(m_questWin.gameObject, false);
	}
	/// <summary>
	/// Each Hide method below tests its backing field first, so hiding a window that was never
	/// built does nothing and never creates it.
	/// </summary>
	public void HideAdvisor() { if (m_advisorWin != null) SetActiveAnimated(m_advisorWin.gameObject, false); }
	public void HideAllianceBattleResultsWin() { if (m_allianceBattleResultsWin != null) SetActiveAnimated(m_allianceBattleResultsWin.gameObject, false); }
	public void HideAllianceBattleWin() { if (m_allianceBattleWin != null) SetActiveAnimated(m_allianceBattleWin.gameObject, false); }
	public void HideAllianceLevelUpWin() { if (m_allianceLevelUpWin != null) SetActiveAnimated(m_allianceLevelUpWin.gameObject, false); }
	public void HideAlliancePerksWin() { if (m_alliancePerksWin != null) SetActiveAnimated(m_alliancePerksWin.gameObject, false); }
	public void HideArtifactInventoryWin() { if (m_artifactInventoryWin != null) SetActiveAnimated(m_artifactInventoryWin.gameObject, false); }
	public void HideArtifactModLevelUpWin() { if (m_artifactModLevelUpWin != null) SetActiveAnimated(m_artifactModLevelUpWin.gameObject, false); }
	public void HideArtifactSelectWin() { if (m_artifactSelectWin != null) SetActiveAnimated(m_artifactSelectWin.gameObject, false); }
	public void HideArtifactSwapWin() { if (m_artifactSwapWin != null) SetActiveAnimated(m_artifactSwapWin.gameObject, false); }
	public void HideArtifactWin() { if (m_artifactWin != null) SetActiveAnimated(m_artifactWin.gameObject, false); }
	public void HideBattlePrepWin() { if (m_battlePrep != null) SetActiveAnimated(m_battlePrep.gameObject, false); }
	public void HideBuffsWin() { if (m_buffsWin != null) SetActiveAnimated(m_buffsWin.gameObject, false); }
	public void HideChatWin() { if (m_chatWin != null) SetActiveAnimated(m_chatWin.gameObject, false); }
	public void HideChooseRewardWin() { if (m_chooseRewardWin != null) SetActiveAnimated(m_chooseRewardWin.gameObject, false); }
	public void HideClaimRewardWin() { if (m_claimRewardWin != null) SetActiveAnimated(m_claimRewardWin.gameObject, false); }
	public void HideCraftArtifactWin() { if (m_craftArtifactWin != null) SetActiveAnimated(m_craftArtifactWin.gameObject, false); }
	public void HideCrownPassWin() { if (m_crownPassWin != null) SetActiveAnimated(m_crownPassWin.gameObject, false); }
	public void HideDownloadBundleWin() { if (m_downloadBundleWin != null) SetActiveAnimated(m_downloadBundleWin.gameObject, false); }
	public void HideEventWin() { if (m_eventWin != null) SetActiveAnimated(m_eventWin.gameObject, false); }
	public void HideExpeditionRewardWin() { if (m_expeditionRewardWin != null) SetActiveAnimated(m_expeditionRewardWin.gameObject, false); }
	public void HideExpeditionWin() { if (m_expeditionWin != null) SetActiveAnimated(m_expeditionWin.gameObject, false); }
	public void HideInfoWin() { if (m_infoWin != null) SetActiveAnimated(m_infoWin.gameObject, false); }
	public void HideLAYPWin() { if (m_laypWin != null) SetActiveAnimated(m_laypWin.gameObject, false); }
	public void HideLeaderboard() { if (m_leaderboardWin != null) SetActiveAnimated(m_leaderboardWin.gameObject, false); }
	public void HideLinkDeviceWin() { if (m_linkDeviceWin != null) SetActiveAnimated(m_linkDeviceWin.gameObject, false); }
	public void HideMercWin() { if (m_mercWin != null) SetActiveAnimated(m_mercWin.gameObject, false); }
	public void HideNationInfoWin() { if (m_nationInfoWin != null) SetActiveAnimated(m_nationInfoWin.gameObject, false); }
	public void HideNationSelect() { if (m_nationSelectWin != null) SetActiveAnimated(m_nationSelectWin.gameObject, false); }
	public void HidePromoWin() { if (m_promoWin != null) SetActiveAnimated(m_promoWin.gameObject, false); }
	public void HidePurchaseInfoWin() { if (m_purchaseInfoWin != null) SetActiveAnimated(m_purchaseInfoWin.gameObject, false); }
	public void HideResearchClaim() { if (m_researchClaimWin != null) SetActiveAnimated(m_researchClaimWin.gameObject, false); }
	public void HideRetrainArmyWin() { if (m_retrainArmyWin != null) SetActiveAnimated(m_retrainArmyWin.gameObject, false); }
	public void HideSendingBattleResultsWin() { if (m_sendingBattleResultsWin != null) SetActiveAnimated(m_sendingBattleResultsWin.gameObject, false); }
	public void HideSettingsWin() { if (m_settingsWin != null) SetActiveAnimated(m_settingsWin.gameObject, false); }
	public void HideShowMeWin() { if (m_showMeWin != null) SetActiveAnimated(m_showMeWin.gameObject, false); }
	public void HideTrainGeneral() { if (m_trainGeneralWin != null) SetActiveAnimated(m_trainGeneralWin.gameObject, false); }
	public void HideTrainNavWin() { if (m_trainNavWin != null) SetActiveAnimated(m_trainNavWin.gameObject, false); }
	public void HideTrainSpells() { if (m_trainSpellsWin != null) SetActiveAnimated(m_trainSpellsWin.gameObject, false); }
	public void HideTrainTroopSpells() { if (m_trainTroopSpellsWin != null) SetActiveAnimated(m_trainTroopSpellsWin.gameObject, false); }
	public void HideTrainTroops() { if (m_trainTroopsWin != null) SetActiveAnimated(m_trainTroopsWin.gameObject, false); }
	public void HideTravelingMerchantWin() { if (m_travelingMerchantWin != null) SetActiveAnimated(m_travelingMerchantWin.gameObject, false); }
	public void HideUpgradeArtifactWin() { if (m_upgradeArtifactWin != null) SetActiveAnimated(m_upgradeArtifactWin.gameObject, false); }
	public void HideWorldWar() { if (m_worldWarWin != null) SetActiveAnimated(m_worldWarWin.gameObject, false); }
	public void HideWorldWarChooseParticipants() { if (m_worldWarChooseParticipants != null) SetActiveAnimated(m_worldWarChooseParticipants.gameObject, false); }
	public void HideWorldWarDonateTroopsWin() { if (m_worldWarDonateTroopsWin != null) SetActiveAnimated(m_worldWarDonateTroopsWin.gameObject, false); }
	/// <summary>
	/// Each Is...Active check below reads the backing field and the object's activeSelf flag, so it
	/// is false for an unbuilt window and never creates one.
	/// </summary>
	public bool IsAchieveGoalsWinActive() { return m_questWin != null && m_questWin.gameObject.activeSelf; }
	public bool IsArtifactInventoryWinActive() { return m_artifactInventoryWin != null && m_artifactInventoryWin.gameObject.activeSelf; }
	public bool IsArtifactModLevelUpWinActive() { return m_artifactModLevelUpWin != null && m_artifactModLevelUpWin.gameObject.activeSelf; }
	public bool IsArtifactSelectWinActive() { return m_artifactSelectWin != null && m_artifactSelectWin.gameObject.activeSelf; }
	public bool IsArtifactWinActive() { return m_artifactWin != null && m_artifactWin.gameObject.activeSelf; }
	public bool IsBattlePrepWinActive() { return m_battlePrep != null && m_battlePrep.gameObject.activeSelf; }
	public bool IsChatOpen() { return m_chatWin != null && m_chatWin.gameObject.activeSelf; }
	public bool IsCraftArtifactWinActive() { return m_craftArtifactWin != null && m_craftArtifactWin.gameObject.activeSelf; }
	/// <summary>
	/// Tests exactly what IsCraftArtifactWinActive tests: built and active.
	/// </summary>
	public bool IsCraftArtifactWinReady() { return m_craftArtifactWin != null && m_craftArtifactWin.gameObject.activeSelf; }
	public bool IsDownloadBundleWinActive() { return m_downloadBundleWin != null && m_downloadBundleWin.gameObject.activeSelf; }
	public bool IsExpeditionRewardActive() { return m_expeditionRewardWin != null && m_expeditionRewardWin.gameObject.activeSelf; }
	public bool IsMapEditorWinActive() { return m_mapEditorWin != null && m_mapEditorWin.gameObject.activeSelf; }
	public bool IsMasteryWinActive() { return m_masteryWin != null && m_masteryWin.gameObject.activeSelf; }
	public bool IsMercWinActive() { return m_mercWin != null && m_mercWin.gameObject.activeSelf; }
	public bool IsMuseumWinActive() { return m_museumWin != null && m_museumWin.gameObject.activeSelf; }
	public bool IsPromoWinActive() { return m_promoWin != null && m_promoWin.gameObject.activeSelf; }
	/// <summary>
	/// The same test as IsPromoWinActive.
	/// </summary>
	public bool IsPromoWinReady() { return m_promoWin != null && m_promoWin.gameObject.activeSelf; }
	public bool IsResourcePurchaseWinActive() { return m_resourcePurchaseWin != null && m_resourcePurchaseWin.gameObject.activeSelf; }
	public bool IsRetrainArmyWinActive() { return m_retrainArmyWin != null && m_retrainArmyWin.gameObject.activeSelf; }
	public bool IsShowMeActive() { return m_showMeWin != null && m_showMeWin.gameObject.activeSelf; }
	/// <summary>
	/// True as soon as the spell window has been built, whether or not it is showing.
	/// </summary>
	public bool IsTrainSpellsWinInitialized() { return m_trainSpellsWin != null; }
	public bool IsTrainSpellsWinActive() { return m_trainSpellsWin != null && m_trainSpellsWin.gameObject.activeSelf; }
	public bool IsTrainTroopsWinActive() { return m_trainTroopsWin != null && m_trainTroopsWin.gameObject.activeSelf; }
	public bool IsTravelingMerchantWinActive() { return m_travelingMerchantWin != null && m_travelingMerchantWin.gameObject.activeSelf; }
	public bool IsUpgradeActive() { return m_upgradeWin != null && m_upgradeWin.gameObject.activeSelf; }
	public bool IsUpgradeArtifactAnimActive() { return m_upgradeArtifactAnimWin != null && m_upgradeArtifactAnimWin.gameObject.activeSelf; }
	public bool IsWorldWarActive() { return m_worldWarWin != null && m_worldWarWin.gameObject.activeSelf; }
	public bool IsWorldWarDonateTroopsWinActive() { return m_worldWarDonateTroopsWin != null && m_worldWarDonateTroopsWin.gameObject.activeSelf; }
	public bool IsWorldWarPostScreenActive() { return m_worldWarPostScreen != null && m_worldWarPostScreen.gameObject.activeSelf; }
	/// <summary>
	/// Unlike the Hide methods, each Show method reads the public getter, so the first show also
	/// builds the window.
	/// </summary>
	public void ShowAllianceMessageWin() { SetActiveAnimated(allianceMessageWin.gameObject, true); }
	public void ShowBattleWin() { SetActiveAnimated(battleWin.gameObject, true); }
	public void ShowCreditsWin() { SetActiveAnimated(creditsWin, true); }
	public void ShowEventWin() { SetActiveAnimated(eventWin.gameObject, true); }
	public void ShowLAYPWin() { SetActiveAnimated(laypWin.gameObject, true); }
	public void ShowLinkDeviceWin()
	{
		// Activated first, then reset to its first step with ShowBeginning.
		SetActiveAnimated(linkDeviceWin.gameObject, true);
		linkDeviceWin.ShowBeginning();
	}
	public void ShowMarket() { SetActiveAnimated(marketWin.gameObject, true); }
	public void ShowReplayHud() { SetActiveAnimated(replayHud.gameObject, true); }
	/// <summary>
	/// The settings are refreshed with UpdateUI after the window is activated.
	/// </summary>
	public void ShowSettingsWin() { SetActiveAnimated(settingsWin.gameObject, true); settingsWin.UpdateUI(); }
	public void ShowTravelingMerchantWin()
	{
		SetActiveAnimated(TravelingMerchantWin.gameObject, true);
		// The visit is seen: the merchant's pick and off-screen marker go.
		TravelingMerchantWin.CreateUI();
	}
	#endregion

	#region Windows with data
	public AchieveGoalsWinController achieveGoalsWin
	{
		get
		{
			// No ScopeProfiler and no Init: the controller is fetched and registered only.
			// achievementWin returns this same instance.
			if (m_achieveGoalsWin == null)
			{
				GameObject go = GetOneFromPrefab("AchieveGoalsWin", true);
				m_achieveGoalsWin = go.GetComponent<AchieveGoalsWinController>();
				m_registeredControllers.Add(m_achieveGoalsWin);
			}
			return m_achieveGoalsWin;
		}
	}

	/// <summary>
	/// The goals window opened here is the quest window, refreshed with UpdateUI after activation;
	/// fromLayp is not read.
	/// </summary>
	public void ShowAchieveGoalsWin(bool fromLayp = false) { SetActiveAnimated(questWin.gameObject, true); questWin.UpdateUI(); }
	/// <summary>
	/// Only activates the chat window; fromLayp is not read.
	/// </summary>
	public void ShowChatWin(bool fromLayp = false) { SetActiveAnimated(chatWin.gameObject, true); }
	public void ShowAddGeneralOnDefenseWin(EntityController castle) { SetActiveAnimated(addGeneralOnDefenseWin.gameObject, true); }

	public void ShowArtifactModLevelUpAnimWin(Artifact artifact, int index, Action onComplete)
	{
		// The window is activated before Show receives the artifact, index and completion
		// callback.
		SetActiveAnimated(artifactModLevelUpAnimWin.gameObject, true);
		artifactModLevelUpAnimWin.Show(artifact, index, onComplete);
	}

	public void ShowArtifactModLevelUpWin(Artifact artifact, int index, ArtifactModifierSlotController slot)
	{
		// Activation comes first, then the artifact, modifier index and slot are passed in.
		SetActiveAnimated(artifactModLevelUpWin.gameObject, true);
		artifactModLevelUpWin.Show(artifact, index, slot);
	}

	public void ShowArtifactSelectWin(Artifact original, ArtifactCategory category, MuseumWing wing, Action<Artifact> onComplete)
	{
		// The select and swap windows take the same four arguments; onComplete receives the
		// artifact picked.
		SetActiveAnimated(artifactSelectWin.gameObject, true);
		artifactSelectWin.Show(original, category, wing, onComplete);
	}

	public void ShowArtifactSwapWin(Artifact original, ArtifactCategory category, MuseumWing wing, Action<Artifact> onComplete)
	{
		SetActiveAnimated(artifactSwapWin.gameObject, true);
		artifactSwapWin.Show(original, category, wing, onComplete);
	}

	public void ShowArtifactWin(Artifact artifact, bool showPlaceButton = true, bool showUpgradeTimeRuby = false)
	{
		// The artifact is set before activation; the two flags are not passed on.
		artifactWin.SetArtifact(artifact);
		SetActiveAnimated(artifactWin.gameObject, true);
	}

	public void ShowCraftArtifactWin(Action onClose = null)
	{
		SetActiveAnimated(craftArtifactWin.gameObject, true);
		craftArtifactWin.Show(onClose);
	}

	public void ShowExpeditionWin(EntityController port)
	{
		// The port is set before the window opens.
		expeditionWin.SetPort(port);
		SetActiveAnimated(expeditionWin.gameObject, true);
	}

	public void ShowAllianceBattleResultsWin(List<AttackHistoryData> historyData, bool isWorldWar)
	{
		// History data and the world-war flag must both be set before InitBattleResults builds the
		// results, and the window is activated last.
		AllianceBattleResultsWin.SetHistoryData(historyData);
		AllianceBattleResultsWin.SetWorldWar(isWorldWar);
		AllianceBattleResultsWin.InitBattleResults();
		SetActiveAnimated(AllianceBattleResultsWin.gameObject, true);
	}

	/// <summary>
	/// The battle starts from the window's battle button.
	/// </summary>
	public void ShowBattlePrepWin(Action onBattle, string title = null, bool isWorldWar = false, bool isRevenge = false)
	{
		// Only the battle action reaches the window; title, isWorldWar and isRevenge are not
		// passed on.
		battlePrep.SetBattleAction(onBattle);
		SetActiveAnimated(battlePrep.gameObject, true);
	}

	public void ShowCrownPassWin(EntityController crownDock, bool isFinalClaim = false, bool fromRails = false, bool isLoginBonus = false, string bonusId = null, bool showClaim = false, bool fromDock = false)
	{
		crownPassWin.SetCrownDock(crownDock);
		crownPassWin.SetIsFinalClaim(isFinalClaim);
		// The id is set only when a bonusId is given, so a dock opening keeps whatever id the
		// window already had.
		if (bonusId != null)
		{
			crownPassWin.SetId(bonusId, isLoginBonus);
		}
		// SetupWindow runs after all the setters, so it sees the dock, the final-claim flag and
		// any id.
		crownPassWin.SetupWindow();
		SetActiveAnimated(crownPassWin.gameObject, true);
	}

	public void ShowInfoWin()
	{
		SetActiveAnimated(infoWin.gameObject, true);
	}

	public void ShowInfoWin(EntityController entity)
	{
		// The entity is set, then the parameterless overload activates the window.
		infoWin.SetGameObject(entity);
		ShowInfoWin();
	}
	#endregion

	#region Item names and icons
	/// <summary>
	/// An item's name with no icon markup; a level above one is named.
	/// </summary>
	public static string GetDisplayNameTextOnly(string key, int level)
	{
		// The level is marked as shown only above one. Level 1 passes false, and level 3 passes
		// true with 3.
		return Util.GetItemDisplayName(Tag.GetTagFromString(key), level > 1, level);
	}

	public static string GetInventoryIcon(string key, int level = 1)
	{
		// The icon comes from the tag parsed out of key, with the key itself passed along too.
		return Util.GetItemIcon(Tag.GetTagFromString(key), key);
	}

	public static UIImageConfig GetImageConfig(string key)
	{
		// A thin static pass-through to UIImageConfig.Get for the key.
		return UIImageConfig.Get(key);
	}

	/// <summary>
	/// Opens the info window of an inventory item.
	/// </summary>
	public static void ShowInfo(string key, int level)
	{
		// A static entry point: both calls go through GetInstance, the set call first so the
		// window opens on the item.
		GetInstance().infoWin.SetGameObjectSimple(Tag.GetTagFromString(key), level);
		GetInstance().ShowInfoWin();
	}

	public static void MakePixelPerfectTimesPercent(UIWidget widget, float percent = 1f)
	{
		// MakePixelPerfect first snaps the widget to its native size, and the scale is applied to
		// that size. A 64 by 32 sprite at 0.5 becomes 32 by 16. Mathf.RoundToInt sends halves to
		// the even integer, so 33 at 0.5 gives 16.
		widget.MakePixelPerfect();
		widget.SetDimensions(Mathf.RoundToInt(widget.width * percent), Mathf.RoundToInt(widget.height * percent));
	}

	public static void MakeTexturePixelPerfectTimesPercent(UITexture texture, float percent)
	{
		// The same two steps as for widgets: native size first, then each side scaled and rounded
		// with Mathf.RoundToInt.
		texture.MakePixelPerfect();
		texture.SetDimensions(Mathf.RoundToInt(texture.width * percent), Mathf.RoundToInt(texture.height * percent));
	}
	#endregion

	#region Windows made on first use
	/// <summary>
	/// The backing field behind questWin. HideAchieveGoalsWin and IsAchieveGoalsWinActive read it
	/// directly so they never build the window.
	/// </summary>
	private QuestWinController m_questWin = null;

	public QuestWinController questWin
	{
		get
		{
			if (m_questWin == null)
			{
				GameObject go = GetOneFromPrefab("QuestWin", true);
				// If the template has no QuestWinController, one is added to the new object
				// instead.
				m_questWin = go.GetComponent<QuestWinController>() ?? go.AddComponent<QuestWinController>();
				// The rows are filled out before registration and Init, so Init sees arrays with a
				// row for every quest slot.
				GiveQuestRows(m_questWin);
				m_registeredControllers.Add(m_questWin);
				m_questWin.Init();
			}
			return m_questWin;
		}
	}

	/// <summary>
	/// The quest window has a row for each quest offered at once (QuestMgr.MAX_CURRENT_QUESTS); a template
	/// that holds fewer has the rest made as copies of its first row's parts.
	/// </summary>
	private static void GiveQuestRows(QuestWinController quests)
	{
		quests.titleLabels = QuestRows(quests.titleLabels);
		quests.bodyLabels = QuestRows(quests.bodyLabels);
		quests.summaryLabels = QuestRows(quests.summaryLabels);
		quests.summaryOilLabels = QuestRows(quests.summaryOilLabels);
		quests.failureLabels = QuestRows(quests.failureLabels);
		quests.progressLabels = QuestRows(quests.progressLabels);
		quests.rewardLabels = QuestRows(quests.rewardLabels);
		quests.rewardFlyout = QuestRows(quests.rewardFlyout);
		quests.claimLabels = QuestRows(quests.claimLabels);
		quests.claimOilLabels = QuestRows(quests.claimOilLabels);
		quests.dismissLabels = QuestRows(quests.dismissLabels);
		quests.claimButtons = QuestRows(quests.claimButtons);
		quests.claimButtonsOil = QuestRows(quests.claimButtonsOil);
		quests.dismissButtons = QuestRows(quests.dismissButtons);
		quests.cheatButtons = QuestRows(quests.cheatButtons);
	}

	private static T[] QuestRows<T>(T[] row) where T : Component
	{
		// A null or empty array has no row to copy, and one already at QuestMgr.MAX_CURRENT_QUESTS
		// or longer needs none, so all three come back unchanged.
		if (row == null || row.Length == 0 || row.Length >= QuestMgr.MAX_CURRENT_QUESTS)
		{
			return row;
		}
		// The new array always has exactly MAX_CURRENT_QUESTS entries, with the template's own
		// entries kept at the front.
		T[] rows = new T[QuestMgr.MAX_CURRENT_QUESTS];
		for (int i = 0; i < rows.Length; i++)
		{
			// Missing entries are made with NGUITools.AddChild, which instantiates row[0]'s object
			// under row[0]'s parent. With a limit of 3 and one template label, entry 0 is the
			// original and entries 1 and 2 are copies.
			rows[i] = i < row.Length ? row[i] : NGUITools.AddChild(row[0].transform.parent.gameObject, row[0].gameObject).GetComponent<T>();
		}
		return rows;
	}

	private static GameObject[] QuestRows(GameObject[] row)
	{
		// GameObject is not a Component, so the array goes through Transforms to reuse the generic
		// version and comes back as GameObjects. The null check comes first because
		// Array.ConvertAll throws on a null array.
		return row == null ? null : Array.ConvertAll(QuestRows(Array.ConvertAll(row, go => go.transform)), part => part.gameObject);
	}

	public ArtifactInventoryWinController artifactInventoryWin
	{
		get
		{
			if (m_artifactInventoryWin == null)
			{
				GameObject go = GetOneFromPrefab("ArtifactInventoryWin", true);
				// The getters from here on use GetComponent with AddComponent as the fallback, so
				// a template without the controller still yields one, added to the new object.
				m_artifactInventoryWin = go.GetComponent<ArtifactInventoryWinController>() ?? go.AddComponent<ArtifactInventoryWinController>();
				m_registeredControllers.Add(m_artifactInventoryWin);
				m_artifactInventoryWin.Init();
			}
			return m_artifactInventoryWin;
		}
	}

	public TalkingHeadsController genghisTalkingHeadsFlipWin
	{
		get
		{
			if (m_genghisTalkingHeadsFlipWin == null)
			{
				GameObject go = GetOneFromPrefab("GenghisTalkingHeadsFlipWin", true);
				// The six talking-heads windows share TalkingHeadsController but each has its own
				// template and field. HideTalkingHeadsWins closes all six.
				m_genghisTalkingHeadsFlipWin = go.GetComponent<TalkingHeadsController>() ?? go.AddComponent<TalkingHeadsController>();
				m_registeredControllers.Add(m_genghisTalkingHeadsFlipWin);
			}
			return m_genghisTalkingHeadsFlipWin;
		}
	}

	public TalkingHeadsController genghisTalkingHeadsWin
	{
		get
		{
			if (m_genghisTalkingHeadsWin == null)
			{
				GameObject go = GetOneFromPrefab("GenghisTalkingHeadsWin", true);
				m_genghisTalkingHeadsWin = go.GetComponent<TalkingHeadsController>() ?? go.AddComponent<TalkingHeadsController>();
				m_registeredControllers.Add(m_genghisTalkingHeadsWin);
			}
			return m_genghisTalkingHeadsWin;
		}
	}

	public MapEditorWinController mapEditorWin
	{
		get
		{
			if (m_mapEditorWin == null)
			{
				GameObject go = GetOneFromPrefab("MapEditorWin", true);
				// Registered but not initialised; IsMapEditorWinActive reads the field.
				m_mapEditorWin = go.GetComponent<MapEditorWinController>() ?? go.AddComponent<MapEditorWinController>();
				m_registeredControllers.Add(m_mapEditorWin);
			}
			return m_mapEditorWin;
		}
	}

	public TalkingHeadsController talkingHeadsFlipWin
	{
		get
		{
			if (m_talkingHeadsFlipWin == null)
			{
				GameObject go = GetOneFromPrefab("TalkingHeadsFlipWin", true);
				m_talkingHeadsFlipWin = go.GetComponent<TalkingHeadsController>() ?? go.AddComponent<TalkingHeadsController>();
				m_registeredControllers.Add(m_talkingHeadsFlipWin);
			}
			return m_talkingHeadsFlipWin;
		}
	}

	public TalkingHeadsController talkingHeadsHelmetFlipWin
	{
		get
		{
			if (m_talkingHeadsHelmetFlipWin == null)
			{
				GameObject go = GetOneFromPrefab("TalkingHeadsHelmetFlipWin", true);
				m_talkingHeadsHelmetFlipWin = go.GetComponent<TalkingHeadsController>() ?? go.AddComponent<TalkingHeadsController>();
				m_registeredControllers.Add(m_talkingHeadsHelmetFlipWin);
			}
			return m_talkingHeadsHelmetFlipWin;
		}
	}

	public TalkingHeadsController talkingHeadsHelmetWin
	{
		get
		{
			if (m_talkingHeadsHelmetWin == null)
			{
				GameObject go = GetOneFromPrefab("TalkingHeadsHelmetWin", true);
				m_talkingHeadsHelmetWin = go.GetComponent<TalkingHeadsController>() ?? go.AddComponent<TalkingHeadsController>();
				m_registeredControllers.Add(m_talkingHeadsHelmetWin);
			}
			return m_talkingHeadsHelmetWin;
		}
	}

	public TalkingHeadsController talkingHeadsWin
	{
		get
		{
			if (m_talkingHeadsWin == null)
			{
				GameObject go = GetOneFromPrefab("TalkingHeadsWin", true);
				m_talkingHeadsWin = go.GetComponent<TalkingHeadsController>() ?? go.AddComponent<TalkingHeadsController>();
				m_registeredControllers.Add(m_talkingHeadsWin);
			}
			return m_talkingHeadsWin;
		}
	}

	public TrainGeneralWinController trainGeneralWin
	{
		get
		{
			if (m_trainGeneralWin == null)
			{
				GameObject go = GetOneFromPrefab("TrainGeneralWin", true);
				// The general's window gets no Init here, unlike the other training windows.
				m_trainGeneralWin = go.GetComponent<TrainGeneralWinController>() ?? go.AddComponent<TrainGeneralWinController>();
				m_registeredControllers.Add(m_trainGeneralWin);
			}
			return m_trainGeneralWin;
		}
	}

	public TrainNavWinController trainNavWin
	{
		get
		{
			if (m_trainNavWin == null)
			{
				GameObject go = GetOneFromPrefab("TrainNavWin", true);
				m_trainNavWin = go.GetComponent<TrainNavWinController>() ?? go.AddComponent<TrainNavWinController>();
				m_registeredControllers.Add(m_trainNavWin);
				// The navigation window is shown alongside every training building's window by the
				// Show methods further down.
				m_trainNavWin.Init();
			}
			return m_trainNavWin;
		}
	}

	public TrainSpellsWinController trainSpellsWin
	{
		get
		{
			if (m_trainSpellsWin == null)
			{
				GameObject go = GetOneFromPrefab("TrainSpellsWin", true);
				m_trainSpellsWin = go.GetComponent<TrainSpellsWinController>() ?? go.AddComponent<TrainSpellsWinController>();
				m_registeredControllers.Add(m_trainSpellsWin);
				m_trainSpellsWin.Init();
			}
			return m_trainSpellsWin;
		}
	}

	public TrainArmySpellsWinController trainTroopSpellsWin
	{
		get
		{
			if (m_trainTroopSpellsWin == null)
			{
				GameObject go = GetOneFromPrefab("TrainTroopSpellsWin", true);
				m_trainTroopSpellsWin = go.GetComponent<TrainArmySpellsWinController>() ?? go.AddComponent<TrainArmySpellsWinController>();
				m_registeredControllers.Add(m_trainTroopSpellsWin);
				m_trainTroopSpellsWin.Init();
			}
			return m_trainTroopSpellsWin;
		}
	}

	public TrainTroopsWinController trainTroopsWin
	{
		get
		{
			if (m_trainTroopsWin == null)
			{
				GameObject go = GetOneFromPrefab("TrainTroopsWin", true);
				m_trainTroopsWin = go.GetComponent<TrainTroopsWinController>() ?? go.AddComponent<TrainTroopsWinController>();
				m_registeredControllers.Add(m_trainTroopsWin);
				m_trainTroopsWin.Init();
			}
			return m_trainTroopsWin;
		}
	}

	public UpgradeArtifactAnimWinController upgradeArtifactAnimWin
	{
		get
		{
			if (m_upgradeArtifactAnimWin == null)
			{
				GameObject go = GetOneFromPrefab("UpgradeArtifactAnimWin", true);
				m_upgradeArtifactAnimWin = go.GetComponent<UpgradeArtifactAnimWinController>() ?? go.AddComponent<UpgradeArtifactAnimWinController>();
				m_registeredControllers.Add(m_upgradeArtifactAnimWin);
				m_upgradeArtifactAnimWin.Init();
			}
			return m_upgradeArtifactAnimWin;
		}
	}

	public UpgradeWinController upgradeWin
	{
		get
		{
			if (m_upgradeWin == null)
			{
				GameObject go = GetOneFromPrefab("UpgradeWin", true);
				m_upgradeWin = go.GetComponent<UpgradeWinController>() ?? go.AddComponent<UpgradeWinController>();
				m_registeredControllers.Add(m_upgradeWin);
				m_upgradeWin.Init();
			}
			return m_upgradeWin;
		}
	}
	#endregion

	#region Building windows
	public void ShowArtifactInventoryWin() { SetActiveAnimated(artifactInventoryWin.gameObject, true); artifactInventoryWin.Show(); }
	public void ShowTrainTroops(EntityController troopFactory, bool slide = false)
	{
		// The factory is set before activation. The troops window is then told to Show, and the
		// shared navigation window is pointed at the same building.
		trainTroopsWin.SetTroopFactory(troopFactory);
		SetActiveAnimated(trainTroopsWin.gameObject, true);
		trainTroopsWin.Show();
		trainNavWin.Show(troopFactory);
	}

	public void ShowTrainSpells(EntityController spellFactory, bool slide = false)
	{
		// The spells window is not given its own Show call, only its factory and activation.
		trainSpellsWin.SetSpellFactory(spellFactory);
		SetActiveAnimated(trainSpellsWin.gameObject, true);
		// The navigation window is pointed at the spell factory, as with every training window
		// here.
		trainNavWin.Show(spellFactory);
	}

	public void ShowTrainTroopSpells(EntityController troopSpellContainer, bool slide = false)
	{
		trainTroopSpellsWin.SetTroopSpellContainer(troopSpellContainer);
		SetActiveAnimated(trainTroopSpellsWin.gameObject, true);
		trainNavWin.Show(troopSpellContainer);
	}

	public void ShowTrainGeneral(EntityController castle, bool slide = false)
	{
		// The castle is set on the general's window, then the navigation window follows the same
		// castle.
		trainGeneralWin.SetCastle(castle);
		SetActiveAnimated(trainGeneralWin.gameObject, true);
		trainNavWin.Show(castle);
	}

	public void ShowMercWin(EntityController mercCamp, bool slide = false)
	{
		// The merc camp goes to both the merc window and the navigation window.
		mercWin.SetEntity(mercCamp);
		SetActiveAnimated(mercWin.gameObject, true);
		trainNavWin.Show(mercCamp);
	}

	public void ShowLibraryWin(EntityController library, TechConfig tech = null)
	{
		// The library and an optional tech are set before the window opens.
		libraryWin.SetLibrary(library, tech);
		SetActiveAnimated(libraryWin.gameObject, true);
	}

	/// <summary>
	/// These three only activate their window; the entity, wing, onClose and fromBattleResult
	/// arguments are not used.
	/// </summary>
	public void ShowMasteryWin(EntityController university) { SetActiveAnimated(masteryWin.gameObject, true); }
	public void ShowMuseumWin(EntityController museum, MuseumWing wing, Action onClose = null) { SetActiveAnimated(museumWin.gameObject, true); }
	public void ShowRetrainArmyWin(bool fromBattleResult) { SetActiveAnimated(RetrainArmyWin.gameObject, true); }
	public void ShowExpeditionRewardWin(int idx, EntityController port, bool instantFinish = false)
	{
		// The claim is made before the window opens, and UpdateUI refreshes it once it is active.
		expeditionRewardWin.ClaimExpedition(idx, port, instantFinish);
		SetActiveAnimated(expeditionRewardWin.gameObject, true);
		expeditionRewardWin.UpdateUI();
	}

	public void ShowInfoWinTradeItem(TagEnum collectible)
	{
		// The collectible is set before activation.
		infoWinTradeItem.SetTradeItem(collectible);
		SetActiveAnimated(infoWinTradeItem.gameObject, true);
	}

	public void ShowShowMeWin(bool fromAdvisor, bool fromShowMe, bool fromSpeedUp, string promoHash = null)
	{
		// Activation comes first, then Show receives all four flags and the optional promo hash.
		SetActiveAnimated(showMeWin.gameObject, true);
		showMeWin.Show(fromAdvisor, fromShowMe, fromSpeedUp, promoHash);
	}

	public UpgradeArtifactWinController upgradeArtifactWin
	{
		get
		{
			if (m_upgradeArtifactWin == null)
			{
				GameObject go = GetOneFromPrefab("UpgradeArtifactWin", true);
				// Built with the AddComponent fallback and initialised once.
				m_upgradeArtifactWin = go.GetComponent<UpgradeArtifactWinController>() ?? go.AddComponent<UpgradeArtifactWinController>();
				m_registeredControllers.Add(m_upgradeArtifactWin);
				m_upgradeArtifactWin.Init();
			}
			return m_upgradeArtifactWin;
		}
	}

	public void ShowUpgradeArtifactWin(Artifact artifact, Action onComplete)
	{
		SetActiveAnimated(upgradeArtifactWin.gameObject, true);
		upgradeArtifactWin.Show(artifact, onComplete);
	}

	/// <summary>
	/// A single artifact is wrapped in a one-item list with fromInventory false.
	/// </summary>
	public void ShowUpgradeArtifactAnimWin(Artifact artifact) { ShowUpgradeArtifactAnimWin(new List<Artifact>() { artifact }, false); }

	public void ShowUpgradeArtifactAnimWin(List<Artifact> artifacts, bool fromInventory)
	{
		SetActiveAnimated(upgradeArtifactAnimWin.gameObject, true);
		// fromInventory is not passed on, and ShowMultiple gets no completion action.
		upgradeArtifactAnimWin.ShowMultiple(artifacts, null);
	}
	#endregion

	#region HUD parts
	public bool ShowAddButtons
	{
		get { return m_showAddButtons; }
		// A plain stored flag with nothing else happening on set.
		set { m_showAddButtons = value; }
	}

	/// <summary>
	/// Shows or hides a part of the HUD by its name in the HUD's layout.
	/// </summary>
	private void SetHudPartActive(string partName, bool active)
	{
		// Transform.Find looks among the HUD's direct children by name, or follows a path when the
		// name has slashes. A part that is not found is skipped without an error.
		Transform part = hudWin.transform.Find(partName);
		if (part != null)
		{
			part.gameObject.SetActive(active);
		}
	}

	public void ShowBottomLeftAnchor() { SetHudPartActive("BottomLeftAnchor", true); }
	public void ShowBottomRightAnchor() { SetHudPartActive("BottomRightAnchor", true); }

	public void HideBottomRightAndLeftAnchors()
	{
		// The two anchors are hidden together; each can be shown again on its own.
		SetHudPartActive("BottomLeftAnchor", false);
		SetHudPartActive("BottomRightAnchor", false);
	}

	public void ShowInventoryButton() { SetHudPartActive("InventoryButton", true); }
	public void ShowLeaderboardButton() { SetHudPartActive("LeaderboardButton", true); }
	public void ShowMessagesButton() { SetHudPartActive("MessagesButton", true); }
	/// <summary>
	/// The settings button is reached through a field on the HUD, not by name.
	/// </summary>
	public void ShowSettingsButton() { hudWin.settingsButton.SetActive(true); }
	public void ShowWorldWarButton() { SetHudPartActive("WorldWarButton", true); }
	public void ShowTrainingCurrentFood() { SetHudPartActive("TrainingCurrentFood", true); }
	public void ShowTrainingCurrentGold() { SetHudPartActive("TrainingCurrentGold", true); }
	public void ShowTrainingCurrentOil() { SetHudPartActive("TrainingCurrentOil", true); }
	public void HideTrainingCurrentFood() { SetHudPartActive("TrainingCurrentFood", false); }
	public void HideTrainingCurrentGold() { SetHudPartActive("TrainingCurrentGold", false); }
	public void HideTrainingCurrentOil() { SetHudPartActive("TrainingCurrentOil", false); }

	/// <summary>
	/// The saving spinner is built on first need and is kept in neither registration list.
	/// </summary>
	private GameObject m_savingAnimation;
	/// <summary>
	/// The count of shows not yet matched by a hide; it never goes below zero.
	/// </summary>
	private int m_savingCount;

	/// <summary>
	/// The saving spinner stays while any save that showed it is still running.
	/// </summary>
	public void ShowSavingAnimation()
	{
		if (m_savingAnimation == null)
		{
			m_savingAnimation = GetOneFromPrefab("SavingAnimation", true);
			WhitelistNewlyCreatedWindow(m_savingAnimation);
		}
		// Each show adds one, so two overlapping saves need two hides before the spinner goes.
		m_savingCount++;
		m_savingAnimation.SetActive(true);
	}

	public void HideSavingAnimation()
	{
		// With two saves running, the first hide leaves 1 and the spinner stays, and the second
		// hide brings it to 0 and hides it. An extra hide stays at 0.
		m_savingCount = Math.Max(0, m_savingCount - 1);
		if (m_savingAnimation != null && m_savingCount == 0)
		{
			m_savingAnimation.SetActive(false);
		}
	}
	#endregion

	#region Windows without data
	private T MakeWindow<T>(ref T window, string templateName) where T : MonoBehaviour
	{
		// The caller's field is filled through ref, so later reads of that field see the new
		// controller. No Init is called here, so callers that need one call it themselves.
		if (window == null)
		{
			GameObject go = GetOneFromPrefab(templateName, true);
			window = go.GetComponent<T>() ?? go.AddComponent<T>();
			m_registeredControllers.Add(window);
		}
		return window;
	}

	/// <summary>
	/// True once the market has been built, whether or not it is showing.
	/// </summary>
	public bool HasMarketWinBeenOpened() { return m_marketWin != null; }
	public bool IsInWorldWar() { return m_inWorldWar; }
	/// <summary>
	/// Reads the field only, so it never creates the attack history window.
	/// </summary>
	public bool IsAttackHistoryWinInit() { return m_attackHistoryWin != null; }
	public bool IsAttackHistoryOpen() { return m_attackHistoryWin != null && m_attackHistoryWin.gameObject.activeSelf; }
	public void HideAttackHistoryWin() { if (m_attackHistoryWin != null) SetActiveAnimated(m_attackHistoryWin.gameObject, false); }
	public bool IsDonatedTroopsWinActive() { return m_donateTroopsWin != null && m_donateTroopsWin.gameObject.activeSelf; }
	public void HideDonatedTroopsWin() { if (m_donateTroopsWin != null) SetActiveAnimated(m_donateTroopsWin.gameObject, false); }
	public void ShowNotificationsSettingsWin() { SetActiveAnimated(notificationSettingsWin.gameObject, true); }
	public void HideNotificationsSettingsWin() { if (m_notificationSettingsWin != null) SetActiveAnimated(m_notificationSettingsWin.gameObject, false); }
	public void ShowPurchaseInfoWin() { SetActiveAnimated(purchaseInfoWin.gameObject, true); }
	/// <summary>
	/// The resources window closes; what it was opened for (ShowPurchaseResources) goes on.
	/// </summary>
	public void HidePurchaseResources()
	{
		if (m_resourcePurchaseWin == null)
		{
			return;
		}
		// The window is hidden before its callback runs.
		SetActiveAnimated(m_resourcePurchaseWin.gameObject, false);
		Action onComplete = m_resourcePurchaseWin.OnComplete;
		// OnComplete is cleared before it is invoked, so a callback that reopens the window
		// through ShowPurchaseResources keeps its new OnComplete, and a second hide does not fire
		// the old one again.
		m_resourcePurchaseWin.OnComplete = null;
		if (onComplete != null)
		{
			onComplete();
		}
	}
	public void HideSpeedUpUseWin() { if (m_speedUpWin != null) SetActiveAnimated(m_speedUpWin.gameObject, false); }
	public void HideTradeWin() { if (m_collectionsWin != null) SetActiveAnimated(m_collectionsWin.gameObject, false); }
	public bool IsTrainTroopSpellWinActive() { return m_trainTroopSpellsWin != null && m_trainTroopSpellsWin.gameObject.activeSelf; }
	public bool IsWorldWarHudLoaded() { return m_worldWarHud != null; }
	public void ShowWorldWarHud() { SetActiveAnimated(worldWarHud.gameObject, true); }
	public void HideWorldWarHud() { if (m_worldWarHud != null) SetActiveAnimated(m_worldWarHud.gameObject, false); }
	public bool IsWorldWarReportScreenActive() { return m_worldWarReport != null && m_worldWarReport.gameObject.activeSelf; }

	public void HideWorldWarWins()
	{
		// Each world-war part is hidden only if it was built; the report and post screen are
		// tested inline.
		HideWorldWar();
		HideWorldWarHud();
		HideWorldWarChooseParticipants();
		HideWorldWarDonateTroopsWin();
		if (m_worldWarReport != null) SetActiveAnimated(m_worldWarReport.gameObject, false);
		if (m_worldWarPostScreen != null) SetActiveAnimated(m_worldWarPostScreen.gameObject, false);
	}

	public void HideTalkingHeadsWins()
	{
		// All six talking-heads fields are walked, and any built one is hidden.
		foreach (TalkingHeadsController talkingHeads in new TalkingHeadsController[] { m_talkingHeadsWin, m_talkingHeadsFlipWin, m_genghisTalkingHeadsWin, m_genghisTalkingHeadsFlipWin, m_talkingHeadsHelmetWin, m_talkingHeadsHelmetFlipWin })
		{
			if (talkingHeads != null) SetActiveAnimated(talkingHeads.gameObject, false);
		}
	}

	public void ShowPickNameWin()
	{
		// Init runs only on the call that builds the window, since MakeWindow calls none; Show
		// runs every time.
		if (m_pickNameWin == null)
		{
			MakeWindow(ref m_pickNameWin, "PickNameWin").Init();
		}
		m_pickNameWin.Show();
	}

	public void ShowArchiveInventoryWin(EntityController archive)
	{
		// The window is activated before it is given the archive.
		SetActiveAnimated(MakeWindow(ref m_archiveWin, "ArchiveInventoryWin").gameObject, true);
		m_archiveWin.SetArchive(archive);
	}

	public void ToggleDailyVideoWin()
	{
		GameObject window = MakeWindow(ref m_dailyVideoWin, "DailyVideoWin").gameObject;
		// The new state is the opposite of the object's current activeSelf, so a freshly built
		// window opens or closes depending on how its template was saved.
		SetActiveAnimated(window, !window.activeSelf);
	}

	/// <summary>
	/// The getter is read twice, so the first toggle builds the window and then flips it.
	/// </summary>
	public void ToggleReplays() { SetActiveAnimated(replaysWin.gameObject, !replaysWin.gameObject.activeSelf); }

	public DeployTroopsWinController GetDeployTroopsWinController() { return m_deployTroopsWinController; }

	/// <summary>
	/// Closes every window the player opened, newest first, each by its own close action.
	/// </summary>
	public void CloseUIs(bool unselect = true, bool closePopups = true)
	{
		// Windows are closed newest first. The i < Count test keeps the index in range when a
		// close action shrinks the list, and the loop ends as soon as i is no longer below Count.
		for (int i = m_openedWindows.Count - 1; i >= 0 && i < m_openedWindows.Count; i--)
		{
			KeyValuePair<GameObject, Action> opened = m_openedWindows[i];
			// A stored close action takes over the closing; only entries without one are
			// deactivated here, and a null key is skipped.
			if (opened.Value != null) opened.Value();
			else if (opened.Key != null) SetActiveAnimated(opened.Key, false);
			// The entry is removed by value; if the close action already removed it, nothing
			// matches and nothing happens.
			m_openedWindows.Remove(opened);
		}
		// Popups go after the tracked windows, and the unselect happens last.
		if (closePopups) HidePopups();
		if (unselect) Main.GetInstance().GameInput.DoUnselect(false);
	}

	/// <summary>
	/// Keeps the current selection while closing the same windows.
	/// </summary>
	public void CloseUIsWithoutUnselect(bool closePopups = true) { CloseUIs(false, closePopups); }

	/// <summary>
	/// The handler runs when the main HUD shows next.
	/// </summary>
	public void OnShowMainHud(Action handler) { onShowMainHudHandlers.Enqueue(handler); }

	/// <summary>
	/// Back to the plain home view: windows closed, the HUD up, and the queued HUD handlers run.
	/// </summary>
	public void PrepareUIForDefaultPlay()
	{
		// Everything is closed, popups included, before the HUD shows.
		CloseUIs(true, true);
		ShowHomeScreen();
		// Count is checked on each pass, so a handler that queues another during the drain has it
		// run in the same loop.
		while (onShowMainHudHandlers.Count > 0)
		{
			onShowMainHudHandlers.Dequeue()();
		}
	}

	/// <summary>
	/// A tap on home closes windows and unselects but leaves popups open.
	/// </summary>
	public void OnHomeTap() { CloseUIs(true, false); }
	/// <summary>
	/// Reaches the navigation window through its field, so nothing is built just to update it.
	/// </summary>
	public void UpdateNavgrid() { if (m_trainNavWin != null) m_trainNavWin.UpdateNavgrid(); }
	/// <summary>
	/// The UI is refreshed only while the navigation window is both built and active.
	/// </summary>
	public void ForceWinUIUpdate() { if (m_trainNavWin != null && m_trainNavWin.gameObject.activeSelf) m_trainNavWin.UpdateUI(); }
	#endregion

	#region Info windows
	private void OpenInfoWin()
	{
		// Every info-window method below sets its content first and then opens the window through
		// here.
		SetActiveAnimated(infoWin.gameObject, true);
	}

	public void ShowTroopInfoWin(TroopConfig troop, int levelOverride = 0, TagEnum nationOverride = TagEnum.NULL, bool researching = false, TagEnum troopTactic = TagEnum.NULL)
	{
		// All five values go to the window; researching marks a troop still under research.
		infoWin.SetTroopNode(troop, levelOverride, nationOverride, researching, troopTactic);
		OpenInfoWin();
	}

	public void ShowSpellInfoWin(TagEnum spell, int spellLevel = 1)
	{
		infoWin.SetSpell(spell, spellLevel);
		OpenInfoWin();
	}

	public void ShowInfoWinSimple(TagEnum item, int level = 1, GlobalExpirationData expiration = null)
	{
		infoWin.SetGameObjectSimple(item, level, expiration);
		OpenInfoWin();
	}

	public void ShowInfoWinInventory(TagEnum item, int level)
	{
		infoWin.SetInventoryItem(item, level);
		OpenInfoWin();
	}

	public void ShowInfoWinConsumable(TagEnum item, int level)
	{
		infoWin.SetConsumableItem(item, level);
		OpenInfoWin();
	}

	public void ShowInfoWinAllianceGift(int size)
	{
		infoWin.SetAllianceGift(size);
		OpenInfoWin();
	}

	public void ShowGiftInfoWin(int size, Action onClose = null)
	{
		infoWin.SetGift(size, onClose);
		OpenInfoWin();
	}

	public void ShowBlessingInfoWin(TagEnum blessing, int level, bool showBlessingBonus = true)
	{
		infoWin.SetBlessing(blessing, level, showBlessingBonus);
		OpenInfoWin();
	}

	public void ShowArmyMarkerInfoWin(TagEnum marker)
	{
		infoWin.SetArmyMarker(marker);
		OpenInfoWin();
	}

	public void ShowArmyMarkerDonateWin(TagEnum marker, List<TagEnum> tactics, Action<TagEnum> donateAction)
	{
		infoWin.SetDonateArmyMarker(marker, tactics, donateAction);
		OpenInfoWin();
	}

	public void ShowTechInfoWin(EntityController library, TechConfig tech)
	{
		infoWin.SetTech(library, tech);
		OpenInfoWin();
	}

	public void ShowRecipeInfoWin(RecipeConfig recipe)
	{
		infoWin.SetRecipe(recipe);
		OpenInfoWin();
	}

	public void ShowMercInfoWin(TroopConfig merc, int amount)
	{
		// The troop is set with its default level and nation, then the amount is added.
		infoWin.SetTroopNode(merc);
		infoWin.SetMercTroopAmount(amount);
		OpenInfoWin();
	}

	/// <summary>
	/// Where the info window goes back to when it closes: the item, entity or donation it came from.
	/// </summary>
	public void SetInfoWinCloseOverride(TagEnum overrideTag, bool simple = false, int overrideLevel = 0, bool wasDonateWin = false, List<TagEnum> donateTactics = null, Action<TagEnum> donateAction = null)
	{
		// The tag overload passes no entity; the window gets the tag, level, simple flag and the
		// donation details to return to.
		infoWin.SetInfoWinCloseOverride(overrideTag, null, simple, overrideLevel, wasDonateWin, donateTactics, donateAction);
	}

	public void SetInfoWinCloseOverride(EntityController overrideEC, bool wasDonateWin = false, List<TagEnum> donateTactics = null, Action<TagEnum> donateAction = null)
	{
		// The entity overload passes TagEnum.NULL, false and 0 for the tag, simple and level
		// slots.
		infoWin.SetInfoWinCloseOverride(TagEnum.NULL, overrideEC, false, 0, wasDonateWin, donateTactics, donateAction);
	}

	public void ShowSpeedUpUseWin(SpeedableTarget target, Action onSpeedUpApplied = null, Action onSpeedUpSuccess = null)
	{
		// The target and both callbacks go to the window before it opens.
		speedUpWin.SetTarget(target, onSpeedUpApplied, onSpeedUpSuccess);
		SetActiveAnimated(speedUpWin.gameObject, true);
	}
	#endregion

	#region Upgrades and market
	public void ShowSpellUpgradeWin(TagEnum spell, EntityController building, bool displayOnly = false)
	{
		// Spells, coalitions and expansions all share the one upgradeWin, each with its own setter
		// before activation.
		upgradeWin.SetSpell(spell, building, displayOnly);
		SetActiveAnimated(upgradeWin.gameObject, true);
	}

	public void ShowCoalitionUpgradeWin(TagEnum coalition, EntityController building, bool displayOnly = false)
	{
		upgradeWin.SetCoalition(coalition, building, displayOnly);
		SetActiveAnimated(upgradeWin.gameObject, true);
	}

	/// <summary>
	/// The expansion's window is what ShowUpgradeWin opens for any entity with a ramping cost type.
	/// </summary>
	public void ShowClearExpansionWin(EntityController expansion)
	{
		upgradeWin.SetExpansion(expansion);
		SetActiveAnimated(upgradeWin.gameObject, true);
	}

	/// <summary>
	/// Changes the category without opening the market; the getter still builds it if needed.
	/// </summary>
	public void SetMarketCategory(string category) { marketWin.SetCategory(category); }

	public void ShowMarketCategory(string category)
	{
		// Category first, then ShowSlots(true), then activation, so the market opens on that
		// category's slots.
		marketWin.SetCategory(category);
		marketWin.ShowSlots(true);
		SetActiveAnimated(marketWin.gameObject, true);
	}

	/// <summary>
	/// The lock goes to the window's own method here, unlike the market and museum locks further
	/// down.
	/// </summary>
	public void SetBarracksScrollLock(bool locked) { trainTroopsWin.SetScrollLock(locked); }
	public void SetArtifactInventoryScrollLock(bool locked) { artifactInventoryWin.SetScrollLock(locked); }
	public void SetTravelingMerchantScrollLock(bool locked) { TravelingMerchantWin.SetScrollLock(locked); }
	/// <summary>
	/// Only activates the window; the wonder argument is not passed on.
	/// </summary>
	public void ShowWonderReplaceWin(EntityController wonder) { SetActiveAnimated(WonderReplaceWin.gameObject, true); }
	#endregion

	#region Mystery boxes and more
	/// <summary>
	/// The mystery box window; onClaimStart and onClaimFinish run around the claim of its loot.
	/// </summary>
	private void ShowMysteryBox(MysteryBox box, Action onClaimStart, Action onClaimFinish)
	{
		// The box and both callbacks are set before the window opens; either callback may be null.
		MysteryBoxWin.SetBox(box, onClaimStart, onClaimFinish);
		SetActiveAnimated(MysteryBoxWin.gameObject, true);
	}

	/// <summary>
	/// Passes no callbacks; fromBox is not read.
	/// </summary>
	public void ShowMysteryBoxWinInfoOnly(MysteryBox box, MysteryBox fromBox = null) { ShowMysteryBox(box, null, null); }
	public void ShowMysteryBoxWinAsWonderChest(MysteryBox box, Action onClaimFinish) { ShowMysteryBox(box, null, onClaimFinish); }
	/// <summary>
	/// onClose is not passed on; only the start and finish callbacks reach the window.
	/// </summary>
	public void ShowMysteryBoxWinAsPresent(MysteryBox box, Action onClaimStart, Action onClose, Action onClaimFinish) { ShowMysteryBox(box, onClaimStart, onClaimFinish); }

	/// <summary>
	/// The museum's currency box is bought with crowns on its claim (short of them the crowns popup
	/// shows instead); what the server rolls is given and shown before onClaimFinish runs.
	/// </summary>
	public void ShowMysteryBoxWinAsMuseumChest(MysteryBox box, Action onClaimStart, Action onClose, Action onClaimFinish)
	{
		ShowMysteryBox(box, onClaimStart, delegate
		{
			// The crown check uses the configured currencyBoxCost. When short, the crowns popup
			// opens and onClaimFinish still runs, so it must be non-null.
			if (Main.GetInstance().pm.GetTotalStat(TagEnum.GEMS) < Main.gameConfig.artifactCraftingConfig.currencyBoxCost)
			{
				NotEnoughCrowns();
				onClaimFinish();
				return;
			}
			// Otherwise the server claims the chest, and its reply fills the reward window with
			// the rolled loot before onClaimFinish runs.
			Main.GetInstance().pm.sm.ClaimCurrencyChest(delegate(List<LootItem> rewards)
			{
				mysteryBoxRewardWin.SetRewards(box, rewards);
				SetActiveAnimated(mysteryBoxRewardWin.gameObject, true);
				onClaimFinish();
			});
		});
	}

	/// <summary>
	/// An event's drop is claimed on the server, and its loot paid, before onClaimFinish takes it off the map.
	/// </summary>
	public void ShowMysteryBoxWinAsSupplyDropEvent(MysteryBox box, SupplyDropLoot loot, Action onClaimStart, Action onClaimFinish, Action onClose)
	{
		// A drop without an event hash is a plain box, so its callbacks go straight through.
		if (string.IsNullOrEmpty(loot.eventHash))
		{
			ShowMysteryBox(box, onClaimStart, onClaimFinish);
			return;
		}
		ShowMysteryBox(box, onClaimStart, delegate
		{
			// The claim callback waits on the server's answer for this event hash and drop id.
			Main.GetInstance().GetServer().ClaimSupplyDrop(loot.eventHash, loot.id, delegate(bool claimed)
			{
				// On a refused claim nothing runs, so neither loot nor onClaimFinish is given.
				if (claimed)
				{
					foreach (LootItem item in loot.loot)
					{
						// Each loot key is turned into a tag and added to the player's stats by
						// amount.
						Main.GetInstance().pm.SimAdd(Tag.GetTagFromString(item.key), item.amount);
					}
					onClaimFinish();
				}
			});
		});
	}

	/// <summary>
	/// The default tab is the players leaderboard, passed as its int value.
	/// </summary>
	public void ShowLeaderboard() { ShowLeaderboard((int)LeaderboardWinController.leaderboardTypes.PLAYERS); }

	public void ShowLeaderboard(int tab)
	{
		SetActiveAnimated(leaderboardWin.gameObject, true);
		// The tab is picked after activation and rows are loaded last.
		leaderboardWin.ShowTab((LeaderboardWinController.leaderboardTypes)tab);
		leaderboardWin.LoadRows();
	}

	public void ShowAlliancePerksWin(Clan2 clan)
	{
		// The clan's data is applied before the window opens.
		AlliancePerksWin.UpdateUI(clan);
		SetActiveAnimated(AlliancePerksWin.gameObject, true);
	}
	#endregion

	#region Alliance, inventory and world war
	public void ShowAllianceManagerWin()
	{
		SetActiveAnimated(AllianceWin.gameObject, true);
	}

	public void ShowAllianceManagerWin(int allianceId)
	{
		// Opens the window first, then refreshes it for the given alliance id.
		ShowAllianceManagerWin();
		AllianceWin.RefreshAllianceView(allianceId);
	}

	/// <summary>
	/// Tests the field, so closing never builds the alliance window.
	/// </summary>
	public void CloseAllianceManagerWin() { if (m_allianceWin != null) SetActiveAnimated(m_allianceWin.gameObject, false); }
	public void HideArtifactModLevelUpAnimWin() { if (m_artifactModLevelUpAnimWin != null) SetActiveAnimated(m_artifactModLevelUpAnimWin.gameObject, false); }
	public void HideVideoLoading() { if (m_loadingVideoWin != null) SetActiveAnimated(m_loadingVideoWin.gameObject, false); }
	/// <summary>
	/// Only the info boxes are reset; the window's visibility is untouched.
	/// </summary>
	public void HideTradeWinInfoBoxes() { if (m_collectionsWin != null) m_collectionsWin.ResetInfoBoxes(); }
	/// <summary>
	/// Refreshes only while the trade window is built and active.
	/// </summary>
	public void UpdateTradeWin() { if (m_collectionsWin != null && m_collectionsWin.gameObject.activeSelf) m_collectionsWin.UpdateUI(); }
	public void UpdateWorldWarHudRetrainButton() { if (m_worldWarHud != null) m_worldWarHud.UpdateRetrainButton(); }

	public void ShowInventoryWin(AttackHistoryWinController.INVENTORY_SUB_TABS subTab)
	{
		// Activation first, then the inventory sub-tab is picked on the attack history window.
		SetActiveAnimated(attackHistoryWin.gameObject, true);
		attackHistoryWin.ShowInventoryTab(subTab);
	}
	#endregion

	#region Loading bar
	/// <summary>
	/// Opens the loading window with its bar set up for the given total of estimated seconds.
	/// </summary>
	public void RegisterLoadingBar(float totalTime)
	{
		// The loading window is activated before the bar is registered with its total.
		SetLoadingWinActive(true);
		loadingWin.RegisterLoadingBar(totalTime);
	}

	/// <summary>
	/// Steps are matched by their name string: start passes an estimate, and finish must use the
	/// same name.
	/// </summary>
	public void StartLoadingBarStep(string step, float estimatedTime) { loadingWin.StartLoadingStep(step, estimatedTime); }
	public void FinishLoadingBarStep(string step) { loadingWin.FinishLoadingStep(step); }
	#endregion

	#region Battle, league and FTUE
	public void FindNextMatchButtonPress() { Main.GetInstance().battleMgr.matchmaker.FindNextMatchButtonPress(); }

	/// <summary>
	/// Created on first show and added to m_registeredWindows as a bare GameObject.
	/// </summary>
	private GameObject m_ftueDropTroopsWin = null;

	/// <summary>
	/// The tutorial hint that tells the player to drop troops on the battlefield.
	/// </summary>
	public void ShowFTUEDropTroops()
	{
		if (m_ftueDropTroopsWin == null)
		{
			m_ftueDropTroopsWin = GetOneFromPrefab("FTUEDropTroopsWin", true);
			m_registeredWindows.Add(m_ftueDropTroopsWin);
		}
		SetActiveAnimated(m_ftueDropTroopsWin, true);
	}

	public void HideFTUEDropTroops() { if (m_ftueDropTroopsWin != null) SetActiveAnimated(m_ftueDropTroopsWin, false); }

	private LeagueBonusWinController m_leagueBonusWin = null;

	public LeagueBonusWinController leagueBonusWin
	{
		get
		{
			if (m_leagueBonusWin == null)
			{
				GameObject go = GetOneFromPrefab("LeagueBonusWin", true);
				m_leagueBonusWin = go.GetComponent<LeagueBonusWinController>() ?? go.AddComponent<LeagueBonusWinController>();
				m_registeredControllers.Add(m_leagueBonusWin);
				// Built with the AddComponent fallback and initialised once.
				m_leagueBonusWin.Init();
			}
			return m_leagueBonusWin;
		}
	}

	/// <summary>
	/// Outside a league: the entry rating and the battle button.
	/// </summary>
	public void ShowLeagueBonusWin()
	{
		// Refreshed before activation, so it opens with current values.
		leagueBonusWin.UpdateUI();
		SetActiveAnimated(leagueBonusWin.gameObject, true);
	}

	/// <summary>
	/// The league boat's rewards to pick one from; onComplete gets the index of the one picked.
	/// </summary>
	public void ShowLeagueBonusWin(Action<int> onComplete, List<KeyValuePair<string, object>> rewards)
	{
		// This overload opens the choose-reward window, not the league bonus window, handing it
		// the callback and rewards first.
		ChooseRewardWin.UpdateUI(onComplete, rewards);
		SetActiveAnimated(ChooseRewardWin.gameObject, true);
	}

	public void HideLeagueBonusWin() { if (m_leagueBonusWin != null) SetActiveAnimated(m_leagueBonusWin.gameObject, false); }

	/// <summary>
	/// One buff icon per tag, cloned from slot into container, with its level from levels when
	/// the slot has a label; the row hides when there is none.
	/// </summary>
	public void ShowBuffs(GameObject container, GameObject slot, List<TagEnum> tags, Dictionary<TagEnum, int> levels)
	{
		// Walking the children backwards removes every one except the slot template.
		// Object.Destroy is deferred by Unity, so the objects are removed at the end of the frame.
		for (int i = container.transform.childCount - 1; i >= 0; i--)
		{
			GameObject child = container.transform.GetChild(i).gameObject;
			if (child != slot)
			{
				Destroy(child);
			}
		}
		// The template is hidden so only the clones show.
		slot.SetActive(false);
		foreach (TagEnum tag in tags)
		{
			// Each clone is made under the container from the slot and then activated.
			GameObject buff = NGUITools.AddChild(container, slot);
			buff.SetActive(true);
			UISprite sprite = buff.GetComponent<UISprite>();
			if (sprite != null)
			{
				// The sprite name is "buff_" followed by the tag's string, and the sprite is then
				// sized to its native size with the default percent of 1.
				sprite.SetUISpriteNameUsingXmlId("buff_" + Tag.GetStringFromTag(tag));
				MakePixelPerfectTimesPercent(sprite);
			}
			UILabel levelLabel = buff.GetComponentInChildren<UILabel>();
			int level;
			// A level is written only when the clone has a label, a levels map was given and it
			// holds this tag; otherwise the label keeps the template's text.
			if (levelLabel != null && levels != null && levels.TryGetValue(tag, out level))
			{
				levelLabel.text = level.ToString();
			}
		}
		// With no tags the whole container hides.
		container.SetActive(tags.Count > 0);
		// A right-aligned table is flagged to reposition on its own update, while a grid is
		// repositioned at once.
		UITableRightAlign table = container.GetComponent<UITableRightAlign>();
		if (table != null)
		{
			table.repositionNow = true;
		}
		UIGrid grid = container.GetComponent<UIGrid>();
		if (grid != null)
		{
			grid.Reposition();
		}
	}

	/// <summary>
	/// Shows the promotions once the running rail has ended.
	/// </summary>
	public void ShowStepUpPromoAfterRails()
	{
		// The wait runs as a coroutine on this MonoBehaviour, so it stops if the object is
		// disabled or destroyed.
		StartCoroutine(ShowPromoWhenRailsEnd());
	}

	private System.Collections.IEnumerator ShowPromoWhenRailsEnd()
	{
		// The check repeats once per frame, and a missing RailsMgr counts as ended.
		while (RailsMgr.Instance != null && RailsMgr.Instance.IsEnabled())
		{
			yield return null;
		}
		// Every flag is off except isStepUp, with no package or hash and activateSlot false. The
		// promo window opens without a tab chosen and without recording a last-seen time.
		ShowPromoWin(false, -1, false, null, false, null, false, true, null, null, false);
	}
	#endregion

	#region Alliance, buffs and offers
	public void HideAndResetUnseenClanChatNotifcation() { laypWin.HideAndResetUnseenClanChatNotifcation(); }

	/// <summary>
	/// Asks the alliance for troops, with the player's last request text to start from.
	/// </summary>
	public void SendTroopRequest()
	{
		// No callback runs before the send.
		SendTroopRequest(null);
	}

	/// <summary>
	/// beforeSend runs when the player sends the request, not if the text is cancelled.
	/// </summary>
	private void SendTroopRequest(Action beforeSend)
	{
		// The player model is captured when the popup opens, and the send closure uses that same
		// reference.
		PlayerModel pm = Main.GetInstance().pm;
		inputWin.Show(Loc("chat_request_troops_title"), Loc("chat_request_troops_body"), null, Loc("action_ok"), null, Loc("action_cancel"));
		// The order on send is: log the event, run beforeSend, send the text, then post the sent
		// message.
		inputWin.SetInputAction(delegate(string text)
		{
			DBG.AddEventHistory("troop_request_send");
			if (beforeSend != null)
			{
				beforeSend();
			}
			pm.SendOutTroopRequest(text);
			GlobalMessage.Add(Loc("chat_request_troops_sent"));
		}, pm.GetDonateMessage());
	}

	/// <summary>
	/// While the free request cools down, the rest of the cooldown is paid in crowns to ask now;
	/// the crowns go when the request is sent.
	/// </summary>
	public void RushTroopRequest()
	{
		PlayerModel pm = Main.GetInstance().pm;
		// The crown price is taken from the time remaining when the popup opens, so waiting before
		// pressing ok does not lower it.
		int cost = BuyoutCalculator.ConvertTimeToGems(pm.GetTroopRequestTimeRemaining());
		okPurchaseWin.Show(Loc("chat_request_troops_title"), string.Format(Loc("chat_request_troops_rush_body"), UIMarkup.GetTimeString(pm.GetTroopRequestTimeRemaining())), delegate
		{
			// The crown check happens when ok is pressed; when short, the crowns popup opens and
			// no request is sent.
			if (pm.GetTotalStat(TagEnum.GEMS) < cost)
			{
				NotEnoughCrowns();
				return;
			}
			// The spend is logged and the crowns taken inside beforeSend, so cancelling the text
			// window costs nothing.
			SendTroopRequest(delegate
			{
				Analytics.Platform.SpendEvent("rush", "troop_request", string.Empty, TagEnum.GEMS, cost, "troop_request", 0, 1, pm.GetTotalStat(TagEnum.GEMS));
				pm.SimSubtract(TagEnum.GEMS, cost);
			});
		}, NumericFormatter.ToDelimitedString(cost) + UIMarkup.gemsIcon, null, Loc("action_cancel"));
	}

	/// <summary>
	/// The buffs come from the university's masteries and the library's techs: the link closes the
	/// buffs and opens that building's window.
	/// </summary>
	public void LeaveBuffsWin(string buildingName)
	{
		HideBuffsWin();
		// The building is looked up by the tag parsed from its name. If none exists, only the
		// buffs window closes.
		EntityController building = Main.GetInstance().tagQuery.GetOne(Tag.GetTagFromString(buildingName));
		if (building == null)
		{
			return;
		}
		Util.LookAt(building);
		// A university tag opens the mastery window; any other building found opens the library
		// window.
		if (building.GetTagComponent().HasTag(TagEnum.university))
		{
			ShowMasteryWin(building);
		}
		else
		{
			ShowLibraryWin(building);
		}
	}

	/// <summary>
	/// The offer wall opens only while its service is there; otherwise the player is told so.
	/// </summary>
	public void OpenOfferWall()
	{
		// Both the market flag and the ad check must pass for the offer wall to open.
		if (MarketWinController.IsOfferWallEnabled() && AdMgr.CheckForOfferWall())
		{
			Analytics.GetEvent<FyberEvent>().OfferWallClick();
			TapjoyHelper.Instance.showPlacement("OFFER_WALL");
		}
		else
		{
			Analytics.GetEvent<FyberEvent>().OfferWallNotAvailable();
			GlobalMessage.Add(Loc("offer_wall_not_available"));
		}
	}
	#endregion

	#region Scroll locks
	/// <summary>
	/// A locked view keeps the way it scrolled, to get it back when unlocked.
	/// </summary>
	private Dictionary<UIScrollView, UIScrollView.Movement> m_lockedScrollViews = new Dictionary<UIScrollView, UIScrollView.Movement>();

	/// <summary>
	/// A null view, such as a window without a scroll view above it, is ignored.
	/// </summary>
	private void SetScrollViewLock(UIScrollView scrollView, bool locked)
	{
		if (scrollView == null)
		{
			return;
		}
		if (locked)
		{
			// The original movement is stored only on the first lock, so locking twice keeps the
			// real value instead of storing Custom.
			if (!m_lockedScrollViews.ContainsKey(scrollView))
			{
				m_lockedScrollViews[scrollView] = scrollView.movement;
			}
			// Custom movement with a zero vector leaves the view no axis to scroll on.
			scrollView.movement = UIScrollView.Movement.Custom;
			scrollView.customMovement = Vector2.zero;
		}
		else
		{
			UIScrollView.Movement movement;
			// Unlocking restores the stored movement and forgets it. A view that was never locked
			// is left alone. For example, a horizontal view locked twice and unlocked once becomes
			// horizontal again.
			if (m_lockedScrollViews.TryGetValue(scrollView, out movement))
			{
				scrollView.movement = movement;
				m_lockedScrollViews.Remove(scrollView);
			}
		}
	}

	/// <summary>
	/// GetComponentInParent starts with the object itself, so the scroll view may sit on the slot
	/// container or on any parent. Reading marketWin builds the market if needed.
	/// </summary>
	public void SetMarketScrollLock(bool locked) { SetScrollViewLock(marketWin.marketSlotContainer.GetComponentInParent<UIScrollView>(), locked); }
	public void SetExhibitScrollLock(bool locked) { SetScrollViewLock(museumWin.scrollView, locked); }
	public void SetBattlePrepScrollLock(bool locked) { SetScrollViewLock(battlePrep.troopGrid.gameObject.GetComponentInParent<UIScrollView>(), locked); }

	/// <summary>
	/// The market's slots show prices against what the player holds, so they follow a change.
	/// </summary>
	public void RefreshMarketSlots()
	{
		// GetComponentsInChildren skips inactive objects by default, so hidden slots are not
		// refreshed.
		foreach (MarketSlotController slot in marketWin.marketSlotContainer.GetComponentsInChildren<MarketSlotController>())
		{
			slot.UpdateUI();
		}
	}
	#endregion

	#region More windows
	/// <summary>
	/// The same instance as achieveGoalsWin, under a second name.
	/// </summary>
	public AchieveGoalsWinController achievementWin { get { return achieveGoalsWin; } }

	/// <summary>
	/// The troop list of the training window open now: the spells window's, else the barracks'.
	/// </summary>
	public DisplayTroopsWinController GetDisplayTroopsWin()
	{
		// The troop-spells window wins only while it is built and active. Otherwise the barracks
		// window is used, built through its getter if needed.
		if (IsTrainTroopSpellWinActive())
		{
			return m_trainTroopSpellsWin.displayTroopsWin.GetComponent<DisplayTroopsWinController>();
		}
		return trainTroopsWin.displayTroopsWin.GetComponent<DisplayTroopsWinController>();
	}

	public void ShowCraftArtifactAnimWin(Artifact artifact, Action onComplete)
	{
		SetActiveAnimated(craftArtifactAnimWin.gameObject, true);
		// Activation first, then Show with the artifact, its callback and two flags set to true.
		craftArtifactAnimWin.Show(artifact, onComplete, true, true);
	}

	public void ShowCraftArtifactAnimWin(List<Artifact> artifacts, Action onComplete)
	{
		SetActiveAnimated(craftArtifactAnimWin.gameObject, true);
		// Several artifacts go through ShowMultiple with the callback and one flag set to true.
		craftArtifactAnimWin.ShowMultiple(artifacts, onComplete, true);
	}

	/// <summary>
	/// Opens the promotions on the offer asked for: a sale by its package (or conditional sale
	/// hash), the special deal, the age-up offer, the traveling merchant or the supply drop. With
	/// activateSlot false the caller picks the tab itself.
	/// </summary>
	public void ShowPromoWin(bool isSpecialDeal, int specialDealId, bool isAgeUp, Action onClose, bool isTravelingMerchant, string packageId, bool isSupplyDrop, bool isStepUp, string supplyDropId, string promoHash, bool activateSlot)
	{
		SetActiveAnimated(promoWin.gameObject, true);
		// A non-empty promoHash wins over packageId, and a null packageId becomes empty. For
		// example, an empty hash and packageId "x" give "x".
		string package = !string.IsNullOrEmpty(promoHash) ? promoHash : (packageId ?? string.Empty);
		if (package.Length > 0)
		{
			// The last-seen time is recorded only for a non-empty package.
			Main.GetInstance().pm.SetPromoWinLastSeenTime(package, true, false);
		}
		if (activateSlot)
		{
			// The second argument says whether a package was named.
			promoWin.ActivateSlot(package, package.Length > 0, isAgeUp, isTravelingMerchant, isSupplyDrop, isSpecialDeal);
		}
	}

	/// <summary>
	/// Opened from NotEnoughCrowns' ok button, as well as directly.
	/// </summary>
	public void ShowPurchaseCrowns() { SetActiveAnimated(purchaseCrownWin.gameObject, true); }

	/// <summary>
	/// A purchase choice: pay the resource cost (do) or finish at once for crowns (other).
	/// </summary>
	public void ShowPurchasePopup(string title, string body, Action doAction, string doLabel, Action otherAction, string otherLabel, string timeText, string bannerText)
	{
		// The do action and label go through Show; the other button, time text and banner are
		// added afterwards to the same shared okPurchaseWin.
		okPurchaseWin.Show(title, body, doAction, doLabel);
		okPurchaseWin.SetOtherButton(otherLabel, otherAction);
		okPurchaseWin.SetTimeText(timeText);
		okPurchaseWin.SetBannerText(bannerText);
	}

	/// <summary>
	/// The resources window on the packs of the missing resource; onComplete runs when it closes.
	/// </summary>
	public void ShowPurchaseResources(int amount, TagEnum resource, Action onComplete)
	{
		// OnComplete is set before anything else; HidePurchaseResources takes it off and runs it
		// once.
		resourcePurchaseWin.OnComplete = onComplete;
		resourcePurchaseWin.SetBuyRemaining(amount, resource);
		SetActiveAnimated(resourcePurchaseWin.gameObject, true);
		resourcePurchaseWin.UpdateUI();
	}
	#endregion

	#region Buying what is missing
	/// <summary>
	/// Pays gems for the missing resources (and the time, if any), adds the resources and runs
	/// onBought; false, with the crown store offered, when the gems are short.
	/// </summary>
	private bool BuyMissing(TagEnum resource, int amount, int resourceGems, int timeGems, string category, string detail, int level)
	{
		PlayerModel pm = Main.GetInstance().pm;
		// The check covers the resource part and the time part together. For example, 40 gems for
		// resources and 10 for time against 45 held is short, so the crowns popup opens and false
		// is returned.
		int gems = pm.GetTotalStat(TagEnum.GEMS);
		if (gems < resourceGems + timeGems)
		{
			NotEnoughCrowns();
			return false;
		}
		Analytics.Platform.SpendEvent("buy_missing", category, string.Empty, TagEnum.GEMS, resourceGems + timeGems, detail, level, 1, gems);
		// DeductCrowns gets the resource, the amount and both gem parts.
		pm.DeductCrowns(resource, amount, resourceGems, timeGems);
		// With a zero amount, only time is bought, so no resource is added and no earn event is
		// sent.
		if (amount > 0)
		{
			Analytics.Platform.EarnEvent("buy_missing", category, string.Empty, resource, amount, 0, 0, amount, 0, detail, level, resourceGems, 1, pm.GetTotalStat(resource), pm.GetTotalMaxStat(resource));
			pm.SimAdd(resource, amount);
		}
		// The player model is saved on every successful buy. The caller runs its own continuation
		// when this returns true.
		Main.GetInstance().SavePlayerModel();
		return true;
	}

	/// <summary>
	/// More than the storage holds can't be bought.
	/// </summary>
	private static bool CanHoldAfterBuying(TagEnum resource, int amount, string detail, int level)
	{
		PlayerModel pm = Main.GetInstance().pm;
		// For example, holding 900 of a maximum of 1000, buying 150 would reach 1050 and is
		// refused with a message. A zero amount always passes.
		if (amount > 0 && pm.GetTotalStat(resource) + amount > pm.GetMaxResourceQuantity(resource))
		{
			Analytics.GetEvent<DialogEvent>().GlobalMessage("resource_cant_hold", detail, level);
			Util.ShowCantHoldResourceMessage(resource);
			return false;
		}
		return true;
	}

	/// <summary>
	/// The player lacks amount of resource: buy it for crowns, then onBought goes on with what
	/// was asked.
	/// </summary>
	public void ShowResourceBuyPopup(int amount, TagEnum resource, string category, string detail, int level, Action onBought)
	{
		if (!CanHoldAfterBuying(resource, amount, detail, level))
		{
			return;
		}
		// The crown price is fixed when the popup opens.
		int gems = BuyoutCalculator.ConvertResourcesToGems(amount, resource);
		DialogEvent dialog = Analytics.GetEvent<DialogEvent>();
		// The dialog event is viewed on open, confirmed on ok and closed on cancel.
		dialog.View("resource_buy_popup", detail, level);
		okPurchaseWin.Show(Loc("popup_buy_resources_title"), string.Format(Loc("popup_buy_resources_body"), NumericFormatter.ToDelimitedString(amount) + UIMarkup.GetResourceTextIcon(resource)), delegate
		{
			dialog.Confirm();
			// BuyMissing passes zero time gems here, and onBought runs only after a successful
			// buy.
			if (BuyMissing(resource, amount, gems, 0, category, detail, level) && onBought != null)
			{
				onBought();
			}
		}, NumericFormatter.ToDelimitedString(gems) + UIMarkup.gemsIcon, delegate
		{
			dialog.Close();
		}, Loc("action_cancel"));
	}

	/// <summary>
	/// Crowns for the jobs to finish to free citizensRequired workers, the cheapest first.
	/// </summary>
	private static int GetWorkerFinishCost(int citizensShort, out List<EntityController> jobsToFinish)
	{
		jobsToFinish = new List<EntityController>();
		// A shortage of zero or less costs nothing and leaves the job list empty, so
		// citizenManager is not asked.
		return citizensShort > 0 ? Main.GetInstance().citizenManager.GetCostToFreeUpWorkers(citizensShort, out jobsToFinish) : 0;
	}

	private static void FinishJobs(List<EntityController> jobs)
	{
		foreach (EntityController job in jobs)
		{
			// Each job in the list is bought through with DoBuyThrough, in list order.
			job.DoBuyThrough();
		}
	}

	/// <summary>
	/// Too few free workers: finish, for crowns, the jobs that hold the missing ones.
	/// </summary>
	public void ShowWorkerFinishPopup(int citizensAvailable, int citizensRequired, Action onFinished = null)
	{
		List<EntityController> jobs;
		int cost = GetWorkerFinishCost(citizensRequired - citizensAvailable, out jobs);
		// An empty job list covers both no shortage and no jobs able to free workers. A message is
		// shown instead of a popup.
		if (jobs.Count == 0)
		{
			GlobalMessage.Add(string.Format(Loc("citizens_not_enough"), UIMarkup.buildersIcon));
			return;
		}
		okPurchaseWin.Show(Loc("worker_finish_popup_title"), string.Format(Loc("worker_finish_popup_body"), citizensRequired - citizensAvailable), delegate
		{
			// The check uses the cost computed when the popup opened.
			if (Main.GetInstance().pm.GetTotalStat(TagEnum.GEMS) < cost)
			{
				NotEnoughCrowns();
				return;
			}
			FinishJobs(jobs);
			if (onFinished != null)
			{
				onFinished();
			}
		}, NumericFormatter.ToDelimitedString(cost) + UIMarkup.gemsIcon, null, Loc("action_cancel"));
	}

	/// <summary>
	/// Both resources and free workers are short: one price in crowns buys the resources and
	/// finishes the jobs that hold the missing workers.
	/// </summary>
	public void ShowResourceBuyAndWorkerFinishPopup(int citizensRequired, int amount, TagEnum resource, string category, string detail, int level, Action onBought)
	{
		if (!CanHoldAfterBuying(resource, amount, detail, level))
		{
			return;
		}
		List<EntityController> jobs;
		// The worker shortage is measured against the citizens available now; the resource and
		// worker prices are computed separately and shown as one sum.
		int workerGems = GetWorkerFinishCost(citizensRequired - Main.GetInstance().citizenManager.GetNumCitizensAvailable(), out jobs);
		int resourceGems = BuyoutCalculator.ConvertResourcesToGems(amount, resource);
		DialogEvent dialog = Analytics.GetEvent<DialogEvent>();
		dialog.View("resource_buy_worker_finish_popup", detail, level);
		okPurchaseWin.Show(Loc("popup_buy_resources_title"), string.Format(Loc("popup_buy_resources_workers_body"), NumericFormatter.ToDelimitedString(amount) + UIMarkup.GetResourceTextIcon(resource)), delegate
		{
			dialog.Confirm();
			// The combined price is checked when ok is pressed, before any jobs are finished.
			if (Main.GetInstance().pm.GetTotalStat(TagEnum.GEMS) < resourceGems + workerGems)
			{
				NotEnoughCrowns();
				return;
			}
			FinishJobs(jobs);
			// Jobs are finished first. BuyMissing then checks and pays only the resource gems, and
			// onBought runs only if that buy succeeds.
			if (BuyMissing(resource, amount, resourceGems, 0, category, detail, level) && onBought != null)
			{
				onBought();
			}
		}, NumericFormatter.ToDelimitedString(resourceGems + workerGems) + UIMarkup.gemsIcon, delegate
		{
			dialog.Close();
		}, Loc("action_cancel"));
	}

	/// <summary>
	/// An artifact level-up short of blueprints (and maybe of its currency): crowns buy both;
	/// onBuyThroughConfirm runs when the player pays and onDone once the blueprints are in.
	/// </summary>
	public void ShowMuseumResourcePopup(int blueprintCost, int currencyAmount, TagEnum currency, string category, string detail, int level, Action onDone, Action onBuyThroughConfirm)
	{
		PlayerModel pm = Main.GetInstance().pm;
		// Only the blueprints not already held are bought. A cost of 10 with 4 held buys 6, and
		// holding more than the cost buys none.
		int blueprints = Math.Max(0, blueprintCost - pm.GetTotalStat(TagEnum.ARTIFACT_LEVELUP1));
		int blueprintGems = BuyoutCalculator.ConvertResourcesToGems(blueprints, TagEnum.ARTIFACT_LEVELUP1);
		// A zero or negative currency amount adds no gems to the price.
		int currencyGems = currencyAmount > 0 ? BuyoutCalculator.ConvertResourcesToGems(currencyAmount, currency) : 0;
		string needed = NumericFormatter.ToDelimitedString(blueprints) + UIMarkup.GetResourceTextIcon(TagEnum.ARTIFACT_LEVELUP1);
		// The currency is added to the needed text only when some is bought.
		if (currencyAmount > 0)
		{
			needed += " " + NumericFormatter.ToDelimitedString(currencyAmount) + UIMarkup.GetResourceTextIcon(currency);
		}
		DialogEvent dialog = Analytics.GetEvent<DialogEvent>();
		dialog.View("museum_resource_popup", detail, level);
		okPurchaseWin.Show(Loc("popup_buy_resources_title"), string.Format(Loc("popup_buy_resources_body"), needed), delegate
		{
			dialog.Confirm();
			if (pm.GetTotalStat(TagEnum.GEMS) < blueprintGems + currencyGems)
			{
				NotEnoughCrowns();
				return;
			}
			if (onBuyThroughConfirm != null)
			{
				onBuyThroughConfirm();
			}
			Analytics.Platform.SpendEvent("buy_missing", category, string.Empty, TagEnum.GEMS, blueprintGems + currencyGems, detail, level, 1, pm.GetTotalStat(TagEnum.GEMS));
			// The blueprints go to the wallet on the server; the level-up goes on once it answers.
			Action done = delegate
			{
				// The saving spinner is hidden only when a confirm callback was given.
				if (onBuyThroughConfirm != null)
				{
					HideSavingAnimation();
				}
				if (onDone != null)
				{
					onDone();
				}
			};
			// The done callback goes to DeductCrowns only when blueprints are bought; with none,
			// it is left null here.
			pm.DeductCrowns(currency, currencyAmount, currencyGems, 0, blueprints, blueprintGems, blueprints > 0 ? done : null);
			if (currencyAmount > 0)
			{
				pm.SimAdd(currency, currencyAmount);
			}
			pm.SimAdd(TagEnum.ARTIFACT_LEVELUP1, blueprints);
			Main.GetInstance().SavePlayerModel();
			// With no blueprints, nothing waits on the server, so done runs straight after the
			// save.
			if (blueprints == 0)
			{
				done();
			}
		}, NumericFormatter.ToDelimitedString(blueprintGems + currencyGems) + UIMarkup.gemsIcon, delegate
		{
			dialog.Close();
		}, Loc("action_cancel"));
	}
	#endregion

	#region Upgrades
	/// <summary>
	/// A building's next level: pay its cost to start the upgrade (the missing resources can be
	/// bought), or crowns to have it at once. An expansion opens its clearing window.
	/// </summary>
	public void ShowUpgradeWin(EntityController ec, bool useAlternateResource = false)
	{
		// Any entity with a ramping cost type is an expansion, and it goes to its clearing window
		// instead.
		if (ec.GetRampingCostType() != TagEnum.NULL)
		{
			ShowClearExpansionWin(ec);
			return;
		}
		PlayerModel pm = Main.GetInstance().pm;
		TagEnum costType = ec.GetUpgradeType(useAlternateResource);
		int cost = ec.GetUpgradeAmount(useAlternateResource);
		// A NULL cost type means nothing is missing. For example, a 500 cost with 320 held leaves
		// 180 missing.
		int missing = costType != TagEnum.NULL ? Math.Max(0, cost - pm.GetTotalStat(costType)) : 0;
		int nextLevel = ec.GetLevel() + 1;
		// A shortfall wraps the cost in error colour markup. The resource icon follows either way.
		string costText = (missing > 0 ? UIMarkup.errorColor : string.Empty) + NumericFormatter.ToDelimitedString(cost) + (missing > 0 ? UIMarkup.endMarkup : string.Empty) + UIMarkup.GetResourceTextIcon(costType);
		ShowPurchasePopup(string.Format(Loc("upgrade_title"), ec.GetDisplayName(), nextLevel), string.Empty, delegate
		{
			// When resources are short, the buy popup comes first and the upgrade starts only
			// after it succeeds.
			if (missing > 0)
			{
				ShowResourceBuyPopup(missing, costType, "upgrade", Tag.GetStringFromTag(ec.entityId), nextLevel, delegate
				{
					ec.StartUpgrade_WithPay(false, useAlternateResource);
				});
				return;
			}
			ec.StartUpgrade_WithPay(false, useAlternateResource);
		}, costText, delegate
		{
			// The instant price adds the missing resources to the upgrade time, both in gems.
			int resourceGems = BuyoutCalculator.ConvertResourcesToGems(missing, costType);
			int timeGems = BuyoutCalculator.ConvertTimeToGems(ec.GetUpgradeTime());
			// The storage check and the buy must both pass before the upgrade starts as instant.
			if (CanHoldAfterBuying(costType, missing, Tag.GetStringFromTag(ec.entityId), nextLevel) && BuyMissing(costType, missing, resourceGems, timeGems, "instant_upgrade", Tag.GetStringFromTag(ec.entityId), nextLevel))
			{
				ec.StartUpgrade_WithPay(true, useAlternateResource);
			}
		}, NumericFormatter.ToDelimitedString(BuyoutCalculator.ConvertResourcesToGems(missing, costType) + BuyoutCalculator.ConvertTimeToGems(ec.GetUpgradeTime())) + UIMarkup.gemsIcon, UIMarkup.timeIcon + UIMarkup.GetTimeString(ec.GetUpgradeTime()), UIMarkup.timeIcon + Loc("upgrade_instant_label"));
	}

	/// <summary>
	/// The upgrade window has no troop page: the troop's info, with its research state at the
	/// armory, is shown instead.
	/// </summary>
	public void ShowTroopUpgradeWin(TagEnum troop, EntityController armory, bool displayOnly)
	{
		// The troop is shown at its default level and nation. The researching flag is true only
		// when an armory was given and is researching it.
		ShowTroopInfoWin(TroopConfig.Get(troop), 0, TagEnum.NULL, armory != null && armory.IsItemBeingResearched(troop));
	}

	/// <summary>
	/// The wonder's next stage: what it takes in resources and workers; its yes button pays them and
	/// starts the work (a shortfall is offered for crowns).
	/// </summary>
	public void ShowWorkWin(EntityController wonder)
	{
		WonderHelper work = wonder.GetWonderHelper();
		TagEnum costType = work.GetContributionType();
		string cost = NumericFormatter.ToDelimitedString(work.GetContributionAmount()) + UIMarkup.GetResourceTextIcon(costType);
		// The body shows the next stage number, the total stages and the cost. With 2 of 5 stages
		// done it reads stage 3 of 5.
		ShowYesNoPopup(wonder.GetDisplayName(), string.Format(Loc("wonder_work_body"), work.NumStagesComplete() + 1, work.NumStages(), cost), delegate
		{
			// The shortfall is worked out again when yes is pressed, from the stats at that
			// moment.
			int shortfall = work.GetContributionAmount() - Main.GetInstance().pm.GetTotalStat(costType);
			if (shortfall > 0)
			{
				// After buying, the work window reopens so the player confirms the contribution
				// again.
				ShowResourceBuyPopup(shortfall, costType, "wonder", Tag.GetStringFromTag(wonder.entityId), work.NumStagesComplete() + 1, delegate { ShowWorkWin(wonder); });
			}
			else if (!work.CanContribute())
			{
				GlobalMessage.Add(string.Format(Loc("citizens_not_enough"), UIMarkup.buildersIcon));
			}
			else
			{
				// Resources are contributed only when none are short and CanContribute allows it.
				work.ContributeResources();
			}
		});
	}
	#endregion
}
