using System.Linq;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class is used to manage off-screen notifications. It currently supports two types.
///   1. One marks objects that need attention, like Chow or super-damaged Heavy War Machines. Its specific config is handled within the controllers.
///   2. One marks objects of the highest priority when they are off-screen and the player is not at max zoom.
/// EntityControllers register and deregister with this class, which instantiates a UI element for any eligible object. Objects deregister and
///   destroy its notifications through this class as well.
/// </summary>
public sealed class OffScreenNotifMgr
{
    // Static class constants.
    const string NOTIF_PREFAB_NAME = "OffScreenNotif";  // The name of the notification we're using. This is added to UI Asset Mgr.
    const string NOTIF_PARENT_NAME = "Off-Screen Notifications";
    const string DEFAULT_BOUNDS_NAME = "DefaultBounds";
    const string SELECTED_BOUNDS_NAME = "SelectedBounds";   // Only used if the selected building is classified as high priority.

    // Singleton pattern, so this class creates its own instance (thread-safe) and has a public accessor for it.
    static readonly OffScreenNotifMgr m_instance = new OffScreenNotifMgr();
    public static OffScreenNotifMgr Instance
    {
        get { return m_instance; }
    }

    // Fields + Properties
    GameObject m_notifPrefab;   // The off-screen notification prefab, if it has been loaded.
    /// <summary>
    /// The first access also adds a reference tied to m_parent, so it must not be read before Init.
    /// </summary>
    GameObject NotifPrefab      // Pseudo-lazy-loading this fella.
    {
        get
        {
            if(m_notifPrefab == null)
            {
                m_notifPrefab = UIAssetMgr.LoadPrefab(NOTIF_PREFAB_NAME);
                UIAssetMgr.AddRef(NOTIF_PREFAB_NAME, UIAssetConfig.AssetType.prefab, m_parent.gameObject);
            }
            return m_notifPrefab;
        }
    }
    readonly object m_syncRoot = new object();   // Used to synchronize locks in multi-threaded code for m_registered.
    readonly Dictionary<EntityController, OffScreenNotifController> m_registered = new Dictionary<EntityController, OffScreenNotifController>();  // Holds all objects that are registered.
    GameObject m_parent;    // The off-screen notifications parent. At the moment, its direct child is a sprite scroll list without clipping.
    UIPanel m_defaultPanel; // The anchored UI Panel that contains the clipped bounds of the screen for on-screen detection.
    UIPanel m_selectedPanel;    // If the player's selected building has a very high priority, we want this panel to appear in a different bounds for its minimap displayed.
    bool m_areNotifsForceDeactivated;   // Used to make sure we don't call SetActive(false) for every notif in every frame when a window is opened.
    bool m_initialized;     // Used to verify that Init() has been called; if it hasn't, none of our methods should be executed since m_parent will be null.

    bool ShouldNotifsBeVisible
    {
        get
        {
            return m_initialized &&
				!RailsMgr.Instance.IsEnabled() &&
                !GlobalVars.inMapEditorMode &&
                Main.GetInstance().IsAtPeacefulHome() && 
                !WinMgr.GetInstance().IsAnyWindowOpen;
        }
    }

    // Parameterless constructor.
    OffScreenNotifMgr()
    {
    }

    // Methods
    /// <summary>
    /// Grabs all references to UI Elements we need. This should be called within the UiMgr, before anything needs to register itself.
    /// </summary>
    public void Init()
    {
        m_parent = Main.GetInstance().uiRoot.transform.Find(NOTIF_PARENT_NAME).gameObject;
        m_defaultPanel = m_parent.transform.Find(DEFAULT_BOUNDS_NAME).GetComponent<UIPanel>();
        m_selectedPanel = m_parent.transform.Find(SELECTED_BOUNDS_NAME).GetComponent<UIPanel>();
        m_initialized = true;
    }

    /// <summary>
    /// Destroys all notifications being managed by this class. Should be called when resetting Main or whenever all live objects have been destroyed.
    /// </summary>
    public void Reset()
    {
        if(!m_initialized)
            return;

        List<EntityController> targetsToKill;
        lock(m_syncRoot)
        {
            // Keys are copied under the lock so Deregister can change the dictionary while
            // looping.
            targetsToKill = new List<EntityController>(m_registered.Keys);
        }

        foreach(EntityController target in targetsToKill._foreach())
        {
            Deregister(target);
        }

        // Cleared after deregistering, since Deregister returns early when not initialised. Init
        // must run again before anything registers.
        m_initialized = false;
    }

    /// <summary>
    /// Registers a game object for off-screen notifications, adding them from the list of managed objects and instantiating the UI element for the required notification.
    /// </summary>
    /// <remarks>
    /// This should only be called from EntityController, so we can guarantee that the object's mesh renderer has been instantiated before it can be deregistered to avoid bugs.
    /// </remarks>
    /// <param name="targetToRegister">The entity we want to register.</param>
    public void Register(EntityController targetToRegister)
    {
        if(!m_initialized || targetToRegister == null || NotifPrefab == null)
            return;

        lock(m_syncRoot)
        {
			// Entity kinds switched off in OffScreenNotifSwitches are never registered.
			if (!GlobalVars.OffScreenNotifSwitches.GetValue(targetToRegister.entityId))
			{
				return;
			}

            if(!m_registered.ContainsKey(targetToRegister))
            {
                OffScreenNotifController notif = CreateNotificationForGameObject(targetToRegister.gameObject);

                // A failed creation leaves the target unregistered, so a later Register retries.
                if(notif == null)
                    return;
                m_registered.Add(targetToRegister, notif);

                SetNotificationActive(notif, true);
            }
        }
    }

    /// <summary>
    /// Deregisters an object tracked by OffScreenNotifMgr so it no longer generates notifications, and removes and destroys its notification if necessary.
    /// </summary>
    /// <param name="targetToDeregister">The entity to deregister from OffScreenNotifMgr.</param>
    public void Deregister(EntityController targetToDeregister)
    {
        if(targetToDeregister == null || !m_initialized)
            return;

        lock(m_syncRoot)
        {
            if(!m_registered.ContainsKey(targetToDeregister))
                return;

            // Destroy the entity's notification
            OffScreenNotifController entityNotif = m_registered[targetToDeregister];
            // Returns the notif to the factory pool rather than destroying it. It is skipped if
            // the prefab is gone.
            entityNotif.PrepareToDeregister();
            if(NotifPrefab != null)
                GameObjectFactory.PutOneBackFromPrefab(NotifPrefab, entityNotif.gameObject);

            // Remove it from the dictionary
            m_registered.Remove(targetToDeregister);
        }
    }

    public void FixedUpdate()
    {
        if(!m_initialized)
            return;

        // The flag makes the deactivate and activate passes run only when visibility changes, not
        // every frame.
        if (!ShouldNotifsBeVisible && !m_areNotifsForceDeactivated)
            DeactivateAll();
        else if (ShouldNotifsBeVisible && m_areNotifsForceDeactivated)
            ActivateAll();
    }

    /// <summary>
    /// Marks all off-screen notifications as inactive and sets a flag to make sure we don't do this every time FixedUpdate() is called while a window is open.
    /// </summary>
    void DeactivateAll()
    {
        m_areNotifsForceDeactivated = true;

        lock(m_syncRoot)
        {
            foreach(OffScreenNotifController notif in m_registered.Values._foreach())
            {
                SetNotificationActive(notif, false);
            }
        }
    }

    /// <summary>
    /// Clears the flag and marks all off-screen notifications as active.
    /// </summary>
    void ActivateAll()
    {
        m_areNotifsForceDeactivated = false;

        lock(m_syncRoot)
        {
            foreach(OffScreenNotifController notif in m_registered.Values._foreach())
            {
                SetNotificationActive(notif, true);
            }
        }
    }

    /// <summary>
    /// Marks an off-screen notification according to the state of m_areNotifsForceDeactivated, staving off needless calls.
    /// </summary>
    /// <param name="notif">The notification's OffScreenNotifController.</param>
    /// <param name="setToActive">True to activate, false to deactivate. Activation is supressed if m_areNotifsForceDeactivated is true and false if a supression check is needed.</param>
    void SetNotificationActive(OffScreenNotifController notif, bool setToActive)
    {
        // Activation is refused while notifs are hidden. Deactivation always goes through.
        if(!notif || (m_areNotifsForceDeactivated && setToActive) || (!ShouldNotifsBeVisible && setToActive))
            return;

        notif.gameObject.SetActive(setToActive);
    }

    /// <summary>
    /// Prepares the given GameObject for off-screen notifications, setting up a clone of the notification prefab and initializing it.
    /// </summary>
    /// <param name="target">The GameObject to notify.</param>
    /// <returns>The created OffScreenNotifController for the given game object, or null if the operation failed.</returns>
    OffScreenNotifController CreateNotificationForGameObject(GameObject target)
    {
        if(target == null)
        {
            DBG.Log("Attempted to make an off-screen notification for a null target.", DBG.LogSeverity.ERROR);
            return null;
        }
        if(NotifPrefab == null)
        {
            DBG.Log("Attempted to make an off-screen notification with a null prefab. Bundles may not have loaded yet.");
            return null;
        }

        // Get a notification from the prefab (so it includes any textures we may wish to modify) and initialize it, which sets it up to monitor the target.
        GameObject playerObject = GameObjectFactory.GetOneFromPrefab(NotifPrefab);
        OffScreenNotifController controller = playerObject.GetComponent<OffScreenNotifController>();
        controller.Init(target, m_defaultPanel, m_selectedPanel);

        return controller;
    }
}
