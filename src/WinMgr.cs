/*
 * Builds the game's UI windows on demand and keeps one instance of each. GetOneFromPrefab loads a
 * template from Resources/UI, attaches the controller type that GetTemplateController resolves
 * from the template name, parents the object under UIRoot or SafeUIRoot and leaves it inactive.
 * Each lazy window property calls it once, keeps the controller in its backing field and adds it
 * to m_registeredControllers; most properties also call Init, so later reads return the same
 * object. Awake must run before GetInstance, uiPrefabFactory or the modal close handlers are used,
 * because it sets the static instance and fills in the two roots.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class WinMgr : MonoBehaviour
{
    /// <summary>
    /// Looks only at the size of m_openedWindows; building or activating a window through the
    /// getters below does not add to that list, so it does not change this value.
    /// </summary>
    public bool IsAnyWindowOpen
    {
        get
        {
            return m_openedWindows.Count > 0;
        }
    }

    /// <summary>
    /// Parent for windows made without the safe-area flag; Awake falls back to this component's own
    /// object when the field is left unset.
    /// </summary>
    public GameObject UIRoot;
    /// <summary>
    /// Parent for windows made with useSafeArea set, such as the loading globe; Awake copies UIRoot
    /// into it when unset, so both roots can be the same object.
    /// </summary>
    public GameObject SafeUIRoot;
    public UIFont iconFont;

    private bool revolutionWindowActive = false;
    private bool m_inWorldWar = false;
    private bool m_initialLogin = true;
    /// <summary>
    /// Controllers built by the lazy getters, each appended once, when its window is first created;
    /// the getters for uiPrefabs and loadinGlobeWin never add to this list.
    /// </summary>
    private List<MonoBehaviour> m_registeredControllers = new List<MonoBehaviour>();
    private List<GameObject> m_registeredWindows = new List<GameObject>();
    /// <summary>
    /// Each entry pairs a window object with an Action; only the entry count is read here, by
    /// IsAnyWindowOpen.
    /// </summary>
    private List<KeyValuePair<GameObject, Action>> m_openedWindows = new List<KeyValuePair<GameObject, Action>>();
    /// <summary>
    /// Every object made by GetOneFromPrefab, in creation order; WhitelistNewlyCreatedWindow is the
    /// method here that takes entries back out.
    /// </summary>
    private List<GameObject> m_newlyCreatedWindows = new List<GameObject>();
    private Queue<Action> onShowMainHudHandlers = new Queue<Action>();

    /// <summary>
    /// Written by Awake, so a second WinMgr that wakes replaces the first; null until the first one
    /// wakes.
    /// </summary>
    private static WinMgr s_instance = null;

    /// <summary>
    /// The WinMgr on the UI root; set when it wakes.
    /// </summary>
    public static WinMgr GetInstance()
    {
        // Creates nothing: before any WinMgr has woken it returns null, and uiPrefabFactory and
        // the close handler set by ModalInitHelper then throw NullReferenceException when they
        // dereference it.
        return s_instance;
    }

    private void Awake()
    {
        // Set before the root fallbacks so GetInstance works as soon as this Awake has run.
        s_instance = this;
        if (UIRoot == null)
        {
            // With no root assigned, windows are parented directly under the object that holds
            // this component.
            UIRoot = gameObject;
        }
        if (SafeUIRoot == null)
        {
            // Must follow the UIRoot fallback above; otherwise an unset UIRoot would be copied
            // here as null, and safe-area windows would end up with no parent.
            SafeUIRoot = UIRoot;
        }
    }

    /// <summary>
    /// Lazily builds the prefab factory object on first read; later reads return the cached
    /// component.
    /// </summary>
    public UIPrefabFactory uiPrefabs
    {
        get
        {
            if (m_uiPrefabs == null)
            {
                // The template map sends "UIPrefabFactory" to the type of the same name, so
                // GetOneFromPrefab attaches that component even when the template does not carry
                // it, and GetComponent finds it here.
                m_uiPrefabs = GetOneFromPrefab("UIPrefabFactory").GetComponent<UIPrefabFactory>();
                // Taken straight back out of m_newlyCreatedWindows. Unlike the window getters,
                // this object is never added to m_registeredControllers and gets no Init call.
                WhitelistNewlyCreatedWindow(m_uiPrefabs.gameObject);
            }
            return m_uiPrefabs;
        }
    }

    public static UIPrefabFactory uiPrefabFactory
    {
        get
        {
            // Goes through the singleton, so reading this before any WinMgr has woken throws
            // instead of returning null.
            return GetInstance().uiPrefabs;
        }
    }

    /// <summary>
    /// Window templates whose controller is not named after the template.
    /// </summary>
    private static readonly Dictionary<string, string> s_templateControllers = new Dictionary<string, string>()
    {
        { "GeneralSelectWin", "AddGeneralOnDefenseWinController" },
        { "AttackLoginWin", "AttackHistoryLoginWinController" },
        { "TrainMercWin", "MercWinController" },
        { "FriendListWin", "FacebookFriendListController" },
        { "TradeItemInfoWin", "InfoWinTradeItemController" },
        { "AgeComingSoonWin", "ComingSoonAgeWinController" },
        { "UIPrefabFactory", "UIPrefabFactory" },
    };

    /// <summary>
    /// Tries the rules in a fixed order: explicit map, then the shared popup controller, then
    /// lookups built from the name. Example: "loading_globe_win" is not in the map and fails the
    /// popup test, so it becomes "loadingglobewinController", and the case-insensitive search
    /// matches LoadingGlobeWinController. When every rule fails the result is null, and
    /// GetOneFromPrefab then adds no component.
    /// </summary>
    private static Type GetTemplateController(string templateName)
    {
        string controllerName;
        // A map entry wins over every rule below, so "GeneralSelectWin" never reaches the popup
        // test or the lookups built from the name.
        if (s_templateControllers.TryGetValue(templateName, out controllerName))
        {
            // If a mapped name matches no type, this returns null at once; the rules below are not
            // tried.
            return FindComponentType(controllerName);
        }
        // The popups share one controller; a few other templates drop the "Win" of their name.
        if (templateName.StartsWith("Ok") || templateName.EndsWith("PopupWin") || templateName.EndsWith("InputWin") || templateName == "BanWin")
        {
            // Example: "OkCancelWin" starts with "Ok" and gets PopupWinController without any
            // search of the assembly. The Ok test is case-sensitive.
            return typeof(PopupWinController);
        }
        // Underscores are dropped before "Controller" is appended: "AllianceWin" gives
        // "AllianceWinController". Letter case does not matter because FindComponentType ignores
        // it.
        Type type = FindComponentType(templateName.Replace("_", "") + "Controller");
        // EndsWith is case-sensitive, so "loading_globe_win" gets no second try. This second try
        // also keeps any underscores, unlike the first.
        if (type == null && templateName.EndsWith("Win"))
        {
            // Cuts the three letters "Win": for a template "FooWin" the first search was
            // "FooWinController" and this one is "FooController".
            type = FindComponentType(templateName.Substring(0, templateName.Length - 3) + "Controller");
        }
        return type;
    }

    /// <summary>
    /// Runs a linear scan over every type in the assembly that declares WinMgr, repeated on each
    /// call, so creating a window costs one or two full scans. Only Component subclasses qualify,
    /// because GetComponent and AddComponent accept only those. If several types match ignoring
    /// case, the first one GetTypes returns wins.
    /// </summary>
    private static Type FindComponentType(string name)
    {
        foreach (Type type in typeof(WinMgr).Assembly.GetTypes())
        {
            if (typeof(Component).IsAssignableFrom(type) && string.Equals(type.Name, name, StringComparison.OrdinalIgnoreCase))
            {
                return type;
            }
        }
        // Null when nothing matches, including any type defined in another assembly.
        return null;
    }

    /// <summary>
    /// Makes a window from its template in Resources/UI, under the UI root (the safe-area root when
    /// asked). A template that is not there gives an empty object; either way the window gets the
    /// controller its template carries, and stands hidden.
    /// </summary>
    public GameObject GetOneFromPrefab(string templateName, bool useSafeArea = false)
    {
        // The path is relative to a Resources folder: "AllianceWin" loads "UI/AllianceWin". Load
        // returns null when no asset of that type exists at the path.
        GameObject prefab = Resources.Load<GameObject>("UI/" + templateName);
        // With no template, the result is an empty object named after it, so the controller lookup
        // below still attaches a component by name.
        GameObject go = prefab != null ? (GameObject)Instantiate(prefab) : new GameObject(templateName);
        // Instantiate adds a "(Clone)" suffix to the copy's name; resetting the name keeps it
        // equal to the template name.
        go.name = templateName;
        // A window stays hidden until it is set up (Init) and shown, so its OnEnable finds it ready.
        go.SetActive(false);
        Type controller = GetTemplateController(templateName);
        // The check keeps a controller the template already carries instead of adding a second
        // one. Because the object is inactive, the added component's OnEnable does not run yet.
        if (controller != null && go.GetComponent(controller) == null)
        {
            go.AddComponent(controller);
        }
        // useSafeArea picks SafeUIRoot, which Awake makes equal to UIRoot when it is unset.
        GameObject parent = useSafeArea ? SafeUIRoot : UIRoot;
        if (parent != null)
        {
            // With no root available the window stays at the top of the scene. Setting
            // transform.parent keeps the world position, rotation and scale, so the local values
            // change to match.
            go.transform.parent = parent.transform;
        }
        // A window starts hidden until it is shown.
        go.SetActive(false);
        m_newlyCreatedWindows.Add(go);
        // Returned inactive. Callers read the controller from it and show it later, for example
        // with SetActiveAnimated.
        return go;
    }

    /// <summary>
    /// A window made outside the registered lists stays out of the newly created ones.
    /// </summary>
    public void WhitelistNewlyCreatedWindow(GameObject window)
    {
        // List.Remove drops only the first occurrence and does nothing when the object is absent,
        // so a repeated call or an unrecorded object has no effect.
        m_newlyCreatedWindows.Remove(window);
    }

    /// <summary>
    /// Shows or hides a window; onComplete runs once that is done (no animation plays here, so at once).
    /// </summary>
    public void SetActiveAnimated(GameObject window, bool active, Action onComplete = null)
    {
        // The change is immediate. Activating runs the controller's OnEnable inside SetActive, so
        // that has finished before onComplete is called.
        window.SetActive(active);
        if (onComplete != null)
        {
            // Runs synchronously within this call, before it returns to the caller.
            onComplete();
        }
    }

    /// <summary>
    /// A modal window catches every touch over the screen so nothing behind it is tapped.
    /// </summary>
    public static void BlockInput(GameObject window)
    {
        // An existing BoxCollider is left unchanged, so calling this again neither resizes the
        // blocker nor adds a second one.
        if (window.GetComponent<BoxCollider>() == null)
        {
            BoxCollider blocker = window.AddComponent<BoxCollider>();
            // Twice the screen size on both axes, read when the collider is added: on a 1920 by
            // 1080 screen the box is 3840 by 2160 by 1 in the window's local units. It is not
            // updated if the screen size changes later.
            blocker.size = new Vector3(Screen.width * 2, Screen.height * 2, 1f);
        }
    }

    /// <summary>
    /// Blocks input behind a modal window and lets its close button hide it, then run onClose.
    /// </summary>
    public static void ModalInitHelper(GameObject window, GameObject closeButton, Action onClose = null)
    {
        // The blocker is added even when there is no close button.
        BlockInput(window);
        if (closeButton != null)
        {
            // Plain assignment, not +=, so any earlier click handler on the button is replaced;
            // calling this twice for one button keeps only the newest onClose.
            UIEventListener.Get(closeButton).onClick = delegate(GameObject go)
            {
                // The singleton is looked up when the button is clicked, not when the handler is
                // set. The window is hidden before onClose runs, so onClose sees it inactive.
                GetInstance().SetActiveAnimated(window, false);
                if (onClose != null)
                {
                    onClose();
                }
            };
        }
    }

    public bool IsLoadingWinActive()
    {
        // Uses activeSelf, so it reports the window's own flag even when a parent is inactive;
        // false until the loading window exists.
        return m_loadingWin != null && m_loadingWin.gameObject.activeSelf;
    }

    public bool IsLoadingGlobeWinActive()
    {
        // Reading this does not create the window, so it stays false until loadinGlobeWin has been
        // read at least once.
        return m_loadingGlobeWin != null && m_loadingGlobeWin.gameObject.activeSelf;
    }

    #region AllianceWin
    private AllianceWinController m_allianceWin = null;
    public AllianceWinController AllianceWin
    {
        get
        {
            // Every lazy getter below follows this pattern. The scope object is disposed when the
            // getter returns, whether or not the window was created on this read.
            using (new ScopeProfiler("WinMgr.AllianceWin"))
            {
                // Created on first read only; every later read returns the cached controller.
                if (m_allianceWin == null)
                {
                    GameObject allianceWin = GetOneFromPrefab("AllianceWin");
                    // Null when the template yields no AllianceWinController; GetOneFromPrefab
                    // adds only a type that GetTemplateController resolves.
                    m_allianceWin = allianceWin.GetComponent<AllianceWinController>();
                    m_registeredControllers.Add(m_allianceWin);
                    // The field is assigned before Init runs, so if Init reads this property again
                    // it gets the same controller and no second window is built.
                    m_allianceWin.Init();
                }
                return m_allianceWin;
            }
        }
    }
    #endregion

    #region AlliancePerksWin
    private AlliancePerksWinController m_alliancePerksWin = null;
    public AlliancePerksWinController AlliancePerksWin
    {
        get
        {
            using (new ScopeProfiler("WinMgr.AlliancePerksWin"))
            {
                if (m_alliancePerksWin == null)
                {
                    GameObject AlliancePerksWin = GetOneFromPrefab("AlliancePerksWin");
                    m_alliancePerksWin = AlliancePerksWin.GetComponent<AlliancePerksWinController>();
                    m_registeredControllers.Add(m_alliancePerksWin);
                    // Registered before Init, the same order as AllianceWin; the local variable
                    // shares the property's name but is a separate object reference.
                    m_alliancePerksWin.Init();
                }
                return m_alliancePerksWin;
            }
        }
    }
    public GameObject addCitizenButton;
    public GameObject addGemButton;
    private int m_promptedFinishWorkerPopupCounter = 0;
    #endregion

    #region AllianceLevelUpWin
    private AllianceLevelUpWinController m_allianceLevelUpWin = null;
    public AllianceLevelUpWinController AllianceLevelUpWin
    {
        get
        {           
                using (new ScopeProfiler("WinMgr.AllianceLevelUpWin"))
               {
                     if (m_allianceLevelUpWin == null)
                     {
                                GameObject AllianceLevelUpWin = GetOneFromPrefab("AllianceLevelUpWin");                                
                                m_allianceLevelUpWin = AllianceLevelUpWin.GetComponent<AllianceLevelUpWinController>();
                                m_registeredControllers.Add(m_allianceLevelUpWin);
                                // Same create, register, then Init order as the getters above;
                                // only the template and controller type differ.
                                m_allianceLevelUpWin.Init();
                      }
               return m_allianceLevelUpWin;
               }
        }
    }
    #endregion

    #region MysteryBoxWin
    private MysteryBoxWinController m_mysteryBoxWin = null;
    public MysteryBoxWinController MysteryBoxWin
    {
        get
        {
            using (new ScopeProfiler("WinMgr.MysteryBoxWin"))
            {
                if (m_mysteryBoxWin == null)
                {
                    GameObject mysteryBoxWin = GetOneFromPrefab("MysteryBoxWin");
                    m_mysteryBoxWin = mysteryBoxWin.GetComponent<MysteryBoxWinController>();
                    m_registeredControllers.Add(m_mysteryBoxWin);
                    // The controller is stored and registered before Init, so anything Init
                    // triggers that reads MysteryBoxWin finds the existing window.
                    m_mysteryBoxWin.Init();
                }
                return m_mysteryBoxWin;
            }
            
        }
    }
    #endregion

    #region ProfileWin
    private ProfileWinController m_profileWin = null;
    public ProfileWinController ProfileWin
    {
        get
        {
            using (new ScopeProfiler("WinMgr.ProfileWin"))
            {
                if (m_profileWin == null)
                {
                    GameObject profileWin = GetOneFromPrefab("ProfileWin");
                    m_profileWin = profileWin.GetComponent<ProfileWinController>();
                    m_registeredControllers.Add(m_profileWin);
                    // Init runs once, on the read that creates the window; later reads skip it.
                    m_profileWin.Init();
                }
                return m_profileWin;
            }
        }
    }
    #endregion

    #region SpecialDealWin
    private SpecialDealWinController m_specialDealWin = null;
    public SpecialDealWinController specialDealWin
    {
        get
        {
            using (new ScopeProfiler("WinMgr.specialDealWin"))
            {
                if (m_specialDealWin == null)
                {
                    GameObject specialDealWin = GetOneFromPrefab("SpecialDealWin");
                    m_specialDealWin = specialDealWin.GetComponent<SpecialDealWinController>();
                    m_registeredControllers.Add(m_specialDealWin);
                    // Unlike most getters, this Init takes an argument, and creation always passes
                    // null.
                    m_specialDealWin.Init(null);
                }
                return m_specialDealWin;
            }
        }
    }
    
    public bool IsSpecialDealWinInited()
    {
        // Reports whether the getter has run, without building the window the way reading
        // specialDealWin would.
        return m_specialDealWin != null;
    }
    #endregion

    #region ChooseRewardWin
    private ChooseRewardWinController m_chooseRewardWin = null;
    public ChooseRewardWinController ChooseRewardWin
    {
        get
        {
            using (new ScopeProfiler("WinMgr.ChooseRewardWin"))
            {
                if (m_chooseRewardWin == null)
                {
                    GameObject chooseRewardWin = GetOneFromPrefab("ChooseRewardWin");
                    m_chooseRewardWin = chooseRewardWin.GetComponent<ChooseRewardWinController>();
                    m_registeredControllers.Add(m_chooseRewardWin);
                    // Registered first, then initialised, as in most getters here.
                    m_chooseRewardWin.Init();
                }
                return m_chooseRewardWin;
            }
        }
    }
    #endregion

    #region TravelingMerchantWin
    private TravelingMerchantWinController m_travelingMerchantWin = null;
    public TravelingMerchantWinController TravelingMerchantWin
    {
        get
        {
            using (new ScopeProfiler("WinMgr.TravelingMerchantWin"))
            {
                if (m_travelingMerchantWin == null)
                {
                    GameObject winObject = GetOneFromPrefab("TravelingMerchantWin");
                    m_travelingMerchantWin = winObject.GetComponent<TravelingMerchantWinController>();
                    m_registeredControllers.Add(m_travelingMerchantWin);
                    // Same lazy pattern; the window exists, inactive, from the first read on.
                    m_travelingMerchantWin.Init();
                }
                return m_travelingMerchantWin;
            }
        }
    }
    #endregion

    #region AdvisorWin
    private AdvisorWinController m_advisorWin = null;
    public AdvisorWinController AdvisorWin
    {
        get
        {
            using (new ScopeProfiler("WinMgr.AdvisorWin"))
            {
                if (m_advisorWin == null)
                {
                    // Not built from a template: the controller comes from the HUD's
                    // buildingRecWin, so m_hudWin must be assigned before the first read or this
                    // throws. This object is not recorded in m_newlyCreatedWindows.
                    m_advisorWin = m_hudWin.buildingRecWin.GetComponent<AdvisorWinController>();
                    m_registeredControllers.Add(m_advisorWin);
                    m_advisorWin.Init();
                }
                return m_advisorWin;
            }
        }
    }
    #endregion

    #region AddGeneralOnDefenseWin
    private AddGeneralOnDefenseWinController m_addGeneralOnDefenseWin = null;
    public AddGeneralOnDefenseWinController addGeneralOnDefenseWin
    {
        get
        {
            using (new ScopeProfiler("WinMgr.addGeneralOnDefenseWin"))
            {
                if (m_addGeneralOnDefenseWin == null)
                {
                    // The template name differs from the controller's; the map routes
                    // "GeneralSelectWin" to AddGeneralOnDefenseWinController, which GetComponent
                    // then finds.
                    GameObject addGeneralOnDefenseWinObject = GetOneFromPrefab("GeneralSelectWin");
                    m_addGeneralOnDefenseWin = addGeneralOnDefenseWinObject.GetComponent<AddGeneralOnDefenseWinController>();
                    m_registeredControllers.Add(m_addGeneralOnDefenseWin);
                    m_addGeneralOnDefenseWin.Init();
                }
                return m_addGeneralOnDefenseWin;
            }
        }
    }
    #endregion

    #region ExpeditionWin
    public bool showCommandPostOverflowFTUE = false;

    private ExpeditionWinController m_expeditionWin = null;
    public ExpeditionWinController expeditionWin
    {
        get
        {
            using (new ScopeProfiler("WinMgr.expeditionWin"))
            {
                if (m_expeditionWin == null)
                {
                    GameObject expeditionWinGameObj = GetOneFromPrefab("ExpeditionWin");
                    m_expeditionWin = expeditionWinGameObj.GetComponent<ExpeditionWinController>();
                    m_registeredControllers.Add(m_expeditionWin);
                    // The field is set before Init, so IsExpeditionWinActive can already see the
                    // window during Init.
                    m_expeditionWin.Init();
                }
                return m_expeditionWin;
            }
        }
    }

    private CrownPassWinController m_crownPassWin = null;
    public CrownPassWinController crownPassWin
    {
        get
        {
            // This scope reuses the label of the expeditionWin getter, so both getters report
            // under one name.
            using (new ScopeProfiler("WinMgr.expeditionWin"))
            {
                if (m_crownPassWin == null)
                {
                    GameObject crownPassWinGameObj = GetOneFromPrefab("CrownPassWin");
                    m_crownPassWin = crownPassWinGameObj.GetComponent<CrownPassWinController>();
                    m_registeredControllers.Add(m_crownPassWin);
                    m_crownPassWin.Init();
                }
                return m_crownPassWin;
            }
        }
    }

    public bool IsExpeditionWinActive()
    {
        bool isOpen = true;
        // isOpen is always true, so this is a plain activeSelf check; it is false before
        // expeditionWin has first been read.
        return m_expeditionWin != null && m_expeditionWin.gameObject.activeSelf == isOpen;
    }

    #endregion

    #region ExpeditionRewardWin
    private ExpeditionClaimWinController m_expeditionRewardWin = null;
    public ExpeditionClaimWinController expeditionRewardWin
    {
        get
        {
            using (new ScopeProfiler("WinMgr.expeditionRewardWin"))
            {
                if (m_expeditionRewardWin == null)
                {
                    GameObject expeditionRewardWinGameObj = GetOneFromPrefab("ExpeditionClaimWin");
                    m_expeditionRewardWin = expeditionRewardWinGameObj.GetComponent<ExpeditionClaimWinController>();
                    // Init runs before the controller joins m_registeredControllers, the reverse
                    // of most getters here, so during Init it is not yet in that list.
                    m_expeditionRewardWin.Init();
                    m_registeredControllers.Add(m_expeditionRewardWin);
                }
                return m_expeditionRewardWin;
            }
        }
    }
    #endregion

    #region ClaimRewardWin
    private ClaimRewardWinController m_claimRewardWin = null;
    public ClaimRewardWinController claimRewardWin
    {
        get
        {
            using (new ScopeProfiler("WinMgr.claimRewardWin"))
            {
                if (m_claimRewardWin == null)
                {
                    GameObject claimRewardWinGameObj = GetOneFromPrefab("ClaimRewardWin");
                    m_claimRewardWin = claimRewardWinGameObj.GetComponent<ClaimRewardWinController>();
                    // Same order as expeditionRewardWin: Init first, then registration.
                    m_claimRewardWin.Init();
                    m_registeredControllers.Add(m_claimRewardWin);
                }
                return m_claimRewardWin;
            }
        }
    }
    #endregion

    #region MysteryBoxRewardWin
    private MysteryBoxRewardWinController m_mysteryBoxRewardWin;

    public MysteryBoxRewardWinController mysteryBoxRewardWin
    {
        get
        {
            using (new ScopeProfiler("WinMgr.MysteryBoxRewardWin"))
            {
                if (m_mysteryBoxRewardWin == null)
                {
                    GameObject MysteryBoxRewardWinGameObj = GetOneFromPrefab("MysteryBoxRewardWin");
                    m_mysteryBoxRewardWin = MysteryBoxRewardWinGameObj.GetComponent<MysteryBoxRewardWinController>();
                    // Also initialised before it is registered.
                    m_mysteryBoxRewardWin.Init();
                    m_registeredControllers.Add(m_mysteryBoxRewardWin);
                }
                return m_mysteryBoxRewardWin;
            }
        }
    }

    /// <summary>
    /// Static, so this one flag is shared by all WinMgr instances, unlike the instance fields
    /// around it.
    /// </summary>
    public static bool m_mysteryBoxRequestInFlight;

    #endregion

    #region Replace Wonder Win
    private WonderReplaceWinController m_wonderReplaceWin;
    public WonderReplaceWinController WonderReplaceWin
    {
        get
        {
            using (new ScopeProfiler("WinMgr.WonderReplaceWin"))
            {
                if (m_wonderReplaceWin == null)
                {
                    GameObject wonderReplaceWinObject = GetOneFromPrefab("WonderReplaceWin");
                    m_wonderReplaceWin = wonderReplaceWinObject.GetComponent<WonderReplaceWinController>();
                    m_registeredControllers.Add(m_wonderReplaceWin);
                    // Registered, then initialised, as in most getters.
                    m_wonderReplaceWin.Init();
                }
                return m_wonderReplaceWin;
            }
        }
    }
    #endregion

    #region RetrainArmyWin
    private RetrainArmyWinController m_retrainArmyWin = null;
    public RetrainArmyWinController RetrainArmyWin
    {
        get
        {
            using (new ScopeProfiler("WinMgr.RetrainArmyWin"))
            {
                if (m_retrainArmyWin == null)
                {
                    GameObject retrainArmyGameObject = GetOneFromPrefab("RetrainArmyWin");
                    m_retrainArmyWin = retrainArmyGameObject.GetComponent<RetrainArmyWinController>();
                    m_registeredControllers.Add(m_retrainArmyWin);
                    m_retrainArmyWin.Init();
                }
                return m_retrainArmyWin;
            }
        }
    }
    #endregion

    #region LoadingGlobeWin
    private LoadingGlobeWinController m_loadingGlobeWin = null;
    public LoadingGlobeWinController loadinGlobeWin
    {
        get
        {
            using (new ScopeProfiler("WinMgr.loadinGlobeWin"))
            {
                if (m_loadingGlobeWin == null)
                {
                    // The only window getter here that asks for SafeUIRoot. The lower-case,
                    // underscored template name still resolves, because underscores are stripped
                    // and the type search ignores case.
                    GameObject loadingGlobeGameObject = GetOneFromPrefab("loading_globe_win", true);
                    m_loadingGlobeWin = loadingGlobeGameObject.GetComponent<LoadingGlobeWinController>();

                    // Neither registered nor given Init, unlike most getters. The label is filled
                    // from Main's pid once, at creation, so Main.GetInstance must already return
                    // an object by then.
                    m_loadingGlobeWin.versionLabel.text = Main.GetInstance().pid;
                    m_loadingGlobeWin.versionLabel.gameObject.SetActive(true);
                }
                return m_loadingGlobeWin;
            }
        }
    }
    #endregion    

    #region AttackHistoryWin

    private AttackHistoryWinController m_attackHistoryWin;
    public AttackHistoryWinController attackHistoryWin
    {
        get
        {
            using (new ScopeProfiler("WinMgr.attackHistoryWin"))
            {
                if (m_attackHistoryWin == null)
                {
                    GameObject attachHistoryGameObject = GetOneFromPrefab("AttackHistoryWin");
                    m_attackHistoryWin = attachHistoryGameObject.GetComponent<AttackHistoryWinController>();
                    m_registeredControllers.Add(m_attackHistoryWin);
                    // Init runs once, on the creating read.
                    m_attackHistoryWin.Init();
                }
                return m_attackHistoryWin;
            }
        }
    }

    public bool IsAttackHistoryWinLoaded()
    {
        // Does not create the window; true once attackHistoryWin has been read.
        return m_attackHistoryWin != null;
    }
    #endregion

    #region AttackHistoryLoginWin
    private AttackHistoryLoginWinController m_attackHistoryLoginWin;
    public AttackHistoryLoginWinController attackHistoryLoginWin
    {
        get
        {
            using (new ScopeProfiler("WinMgr.attackHistoryLoginWin"))
            {
                if (m_attackHistoryLoginWin == null)
                {
                    // "AttackLoginWin" reaches AttackHistoryLoginWinController only through the
                    // template map.
                    GameObject attackHistoryLoginGameObject = GetOneFromPrefab("AttackLoginWin");
                    m_attackHistoryLoginWin = attackHistoryLoginGameObject.GetComponent<AttackHistoryLoginWinController>();
                    m_registeredControllers.Add(m_attackHistoryLoginWin);
                    m_attackHistoryLoginWin.Init();
                }
                return m_attackHistoryLoginWin;
            }
        }
    }
    #endregion
    private bool isChatShown;
    private bool isAttackHistoryShown;

    #region ChatWin
    private ChatWinController m_chatWin = null;
    public bool HasChatWinBeenOpened()
    {
        // True once chatWin has been read, whether or not the window was ever shown; it never
        // builds the window.
        return m_chatWin != null;
    }
    public ChatWinController chatWin
    {
        get
        {
            using (new ScopeProfiler("WinMgr.chatWin"))
            {
                if (m_chatWin == null)
                {
                    GameObject chatGameObject = GetOneFromPrefab("ChatWin");
                    m_chatWin = chatGameObject.GetComponent<ChatWinController>();
                    // Registered but not given Init on creation, unlike most getters.
                    m_registeredControllers.Add(m_chatWin);
                }
                return m_chatWin;
            }
        }
    }
    #endregion

    #region SettingsWin
    private SettingsWinController m_settingsWin = null;
    public SettingsWinController settingsWin
    {
        get
        {
            using (new ScopeProfiler("WinMgr.settingsWin"))
            {
                if (m_settingsWin == null)
                {
                    GameObject settingsWinGameObject = GetOneFromPrefab("SettingsWin");
                    m_settingsWin = settingsWinGameObject.GetComponent<SettingsWinController>();
                    // As with chatWin, creation registers the controller without calling Init.
                    m_registeredControllers.Add(m_settingsWin);
                }
                return m_settingsWin;
            }
        }
    }
    #endregion

    #region NotificationSettings    

    private NotificationSettingsWinController m_notificationSettingsWin;
    public NotificationSettingsWinController notificationSettingsWin
    {
        get
        {
            using (new ScopeProfiler("WinMgr.notificationSettingsWin"))
            {
                if (m_notificationSettingsWin == null)
                {
                    GameObject notificationSettingsGameObject = GetOneFromPrefab("NotificationSettingsWin");
                    m_notificationSettingsWin = notificationSettingsGameObject.GetComponent<NotificationSettingsWinController>();
                    m_registeredControllers.Add(m_notificationSettingsWin);
                    // Init follows registration, as in most getters.
                    m_notificationSettingsWin.Init();
                }
                return m_notificationSettingsWin;
            }
        }
    }
    #endregion

    #region AllianceBattleWin
    private AllianceBattleWinController m_allianceBattleWin = null;
    public AllianceBattleWinController AllianceBattleWin
    {
        get
        {
            using (new ScopeProfiler("WinMgr.AllianceBattleWin"))
            {
                if (m_allianceBattleWin == null)
                {
                    GameObject allianceBattleWinGameObj = GetOneFromPrefab("AllianceBattleWin");
                    m_allianceBattleWin = allianceBattleWinGameObj.GetComponent<AllianceBattleWinController>();
                    m_registeredControllers.Add(m_allianceBattleWin);
                    // Same create, register, Init sequence as the other getters.
                    m_allianceBattleWin.Init();
                }
                return m_allianceBattleWin;
            }
        }
    }
    #endregion

    #region AllianceBattleResultsWin
    private AllianceBattleResultsWinController m_allianceBattleResultsWin = null;
    public AllianceBattleResultsWinController AllianceBattleResultsWin
    {
        get
        {
            using (new ScopeProfiler("WinMgr.AllianceBattleResultsWin"))
            {
                if (m_allianceBattleResultsWin == null)
                {
                    GameObject allianceBattleResultsWinGameObj = GetOneFromPrefab("AllianceBattleResultsWin");
                    m_allianceBattleResultsWin = allianceBattleResultsWinGameObj.GetComponent<AllianceBattleResultsWinController>();
                    m_registeredControllers.Add(m_allianceBattleResultsWin);
                    // Created inactive under UIRoot like the other template windows.
                    m_allianceBattleResultsWin.Init();
                }
                return m_allianceBattleResultsWin;
            }
        }
    }

    #endregion

    #region PurchaseInfoWinController
    private PurchaseInfoWinController m_purchaseInfoWin = null;
    public PurchaseInfoWinController purchaseInfoWin
    {
        get
        {
            // Unlike the other window getters, this one opens no profiler scope; the create,
            // register, Init order is the same.
            if (null == m_purchaseInfoWin)
            {
                GameObject piWinObj = GetOneFromPrefab("PurchaseInfoWin");
                m_purchaseInfoWin = piWinObj.GetComponent<PurchaseInfoWinController>();
                m_registeredControllers.Add(m_purchaseInfoWin);
                m_purchaseInfoWin.Init();
            }
            return m_purchaseInfoWin;
        }
    }
    #endregion

    #region LinkDeviceWin
    private LinkDeviceWinController m_linkDeviceWin = null;
    public LinkDeviceWinController linkDeviceWin
    {
        get
        {
            using (new ScopeProfiler("WinMgr.linkDeviceWin"))
            {
                if (m_linkDeviceWin == null)
                {
                    GameObject linkDeviceWinGameObj = GetOneFromPrefab("LinkDeviceWin");
                    m_linkDeviceWin = linkDeviceWinGameObj.GetComponent<LinkDeviceWinController>();
                    m_registeredControllers.Add(m_linkDeviceWin);
                    // Init runs only on the read that creates the window.
                    m_linkDeviceWin.Init();
                }
                return m_linkDeviceWin;
            }
        }
    }
    #endregion

    private AccountSyncWinController m_accountSyncWin = null;
    private GameObject m_battleLaunchWin = null;
    private GameObject m_battleReplayWin = null;
    private GameObject m_battleResultWin = null;
    private SendingBattleResultsController m_sendingBattleResultsWin = null;
    private BattleWinController m_battleWin = null;
    private ReplayHudController m_replayHud = null;
    private ReplayResultWinController m_replayResultWin = null;
    private CampaignWinController m_combatSelectWin = null;
    private CollectionsWinController m_collectionsWin = null;
    private MercWinController m_mercWin = null;
    private CombatTestWinController m_combatTestWin = null;
    private bool m_hasInitCombatTest = false;
    private CombatTestArmyConfigWinController m_combatTestArmyConfigWin = null;
    private UnitTestWinController m_unitTestWin = null;
    private GameObject m_creditsWin = null;
    private GameObject m_debugMessageWin = null;
    private GameObject m_debugTooltip = null;
    private DonateTroopsWinController m_donateTroopsWin = null;
    private FacebookFriendListController m_facebookFriendListWin = null;
    public GameObject m_ftueHandWin = null;
    private GameObject m_globalMessageWin = null;
    private GameObject m_ageUpWin = null;
    /// <summary>
    /// AdvisorWin takes its controller from this HUD's buildingRecWin, so it must be set before
    /// AdvisorWin is first read.
    /// </summary>
    private HudWinController m_hudWin = null;
    private InfoWinController m_infoWin = null;
    private InfoWinTradeItemController m_infoWinTradeItem = null;
    /// <summary>
    /// Read by IsLoadingWinActive, which treats null as not active.
    /// </summary>
    private LoadingWinController m_loadingWin = null;
    private LoadingSnakeController m_loadingSnakeWin = null;
    private LoadingVideoController m_loadingVideoWin = null;
    private LibraryTreeWinController m_libraryWin = null;
    private LAYPWinController m_laypWin = null;
    private LeaderboardWinController m_leaderboardWin = null;
    private GameObject m_worldWarMap24 = null;
    private GameObject m_worldWarMap50 = null;
    private GameObject m_worldWarMap100 = null;
    private WorldWarWinController m_worldWarWin = null;
    public WorldWarHudController m_worldWarHud = null;
    private WorldWarReportController m_worldWarReport = null;
    private WorldWarPostScreenController m_worldWarPostScreen = null;
    private WorldWarDonateTroopsWinController m_worldWarDonateTroopsWin = null;
    private EncyclopediaWinController m_encyclopediaWin = null;
    private BattlePrepWinController m_battlePrep = null;
    private WorldWarPlansWinController m_worldWarPlansWin = null;
    private WorldWarChooseParticipantsWinController m_worldWarChooseParticipants = null;
    private LevelUpWinController m_levelUpWin = null;
    private MarketWinController m_marketWin = null;
    private CrownPurchaseWinController m_purchaseCrownWin = null;
    private ResourcePurchaseWinController m_resourcePurchaseWin = null;
    private NationSelectWinController m_nationSelectWin = null;
    private NationInfoWinController m_nationInfoWin = null;
    private ClanInfoWinController m_clanInfoWin = null;
    private PopupWinController m_okPurchaseWin = null;
    private PopupWinController m_okCancelWin = null;
    private PopupWinController m_okCloseWin = null;
    private PopupWinController m_okCancelToggleWin = null;
    private HouseBuyWinController m_houseBuyWin = null;
    private PopupWinController m_confirmWin = null;
    private PopupWinController m_banWin = null;
    private ComingSoonAgeWinController m_comingSoonAgeWin = null;
    private PopupWinController m_nativeWin = null;
    private PopupWinController m_inputWin = null;
    private AllianceMessageWinController m_allianceMessageWin = null;
    private PopupWinController m_afkWin = null;
    private ReplaysWinController m_replaysWin = null;
    private ResearchWinController m_researchWin = null;
    private ResearchCompleteWinController m_researchCompleteWin = null;
    private ResearchClaimWinController m_researchClaimWin = null;
    private EventCompleteWinController m_eventCompleteWin = null;
    private GameObject m_customerSupportWin = null;
    private HelpShiftController m_helpshiftWin = null;
    private GameObject m_terminalWin = null;
    private EventWinController m_eventWin = null;
    private PromoWinController m_promoWin = null;
    private ShowMeWinController m_showMeWin = null;
    private SpeedUpUseController m_speedUpWin = null;
    private MasteryWinController m_masteryWin = null;
    private MuseumWinController m_museumWin = null;
    private ArtifactWinController m_artifactWin = null;
    private ArtifactModifierLevelUpWinController m_artifactModLevelUpWin = null;
    private ArtifactLevelUpAnimWinController m_artifactModLevelUpAnimWin = null;
    private CraftArtifactWinController m_craftArtifactWin = null;
    private CraftArtifactAnimWinController m_craftArtifactAnimWin = null;
    private ArtifactSelectWinController m_artifactSelectWin = null;
    private ArtifactSwapWinController m_artifactSwapWin = null;
    private ArtifactInventoryWinController m_artifactInventoryWin = null;
    private UpgradeArtifactWinController m_upgradeArtifactWin = null;
    private UpgradeArtifactAnimWinController m_upgradeArtifactAnimWin = null;
    private TrainGeneralWinController m_trainGeneralWin = null;
    private TrainNavWinController m_trainNavWin = null;
    private TrainTroopsWinController m_trainTroopsWin = null;
    private TrainSpellsWinController m_trainSpellsWin = null;
    private TrainArmySpellsWinController m_trainTroopSpellsWin = null;
    private UpgradeWinController m_upgradeWin = null;
    private TalkingHeadsController m_talkingHeadsWin = null;
    private TalkingHeadsController m_talkingHeadsFlipWin = null;
    private TalkingHeadsController m_genghisTalkingHeadsWin = null;
    private TalkingHeadsController m_genghisTalkingHeadsFlipWin = null;
    private TalkingHeadsController m_talkingHeadsHelmetWin = null;
    private TalkingHeadsController m_talkingHeadsHelmetFlipWin = null;
    private WorldEditorWinController m_worldEditorWin = null;
    private RandomLevelBuilder m_randomLevelBuilderWin = null;
    private GameObject m_wonderSelectWin = null;
    private MapEditorWinController m_mapEditorWin = null;
    private PickNameWinController m_pickNameWin = null;
    private VaultWinController m_vaultWin = null;
    private BuffsListController m_buffsWin = null;
    /// <summary>
    /// Backing field for uiPrefabs; null until that property is first read.
    /// </summary>
    private UIPrefabFactory m_uiPrefabs = null;
    private UIPrefabsHUDController m_uiPrefabsHUD = null;
    private ArchiveInventoryWinController m_archiveWin = null;
    private DailyVideoWinController m_dailyVideoWin = null;
    private AchieveGoalsWinController m_achieveGoalsWin = null;
    private DeployTroopsWinController m_deployTroopsWinController = null;
    private SelectedTroopWinController m_selectedTroopsWinController = null;
    private bool m_showAddButtons = false;
    private DownloadBundleWinController m_downloadBundleWin = null;

    /// <summary>
    /// Pairs of a string and an int. Its declaration leaves it null, unlike the lists near the top,
    /// so it has to be created before use.
    /// </summary>
    private List<KeyValuePair<string, int>> m_tradeGoodMessageQueue;
    private bool m_tradeGoodMessagePlaying = false;

    private bool m_showAllianceLevelUp = false;
    private int m_allianceLevelUp;

    #region Edit Mode
    private static LoggerFunction dlo;
    private static LoggerFunction dlp;
    private static Action<int> dlq;
    private static Action dlr;
    private static Action dls;
    private static Action dlt;
    #endregion
}
