/*
 * Runs a camp that, once its cooldown has elapsed, lets the player collect a configured number of
 * event troops into an open troop factory. m_spawnStartTime, set on Reset and after each
 * successful collection, drives both the cooldown check and the overlay progress bar. While at the
 * peaceful home, FixedUpdate shows a guitar-pick marker whose background signals whether a factory
 * has room, and both harvest checks follow that marker's visibility. InitOnceOnCreateNew must run
 * before Select, Unselect or Update, since they use the overlay it fetches.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class NinjaCampHelper
{
	public static FuzzingCoefficients ninjaCoefficients = new FuzzingCoefficients()
	{ 
		random = 123456789,
		xor1 = 3518483508,
		xor2 = 529214023,
	};

	private const int FAKE_RANDOM = 123456789;
	private const uint CAMP_XOR1 = 3518483508u;
	private const uint CAMP_XOR2 = 529214023u;
	
	private EntityController ec;

	private double m_spawnStartTime; // Time that the player harvested last

	private Overlay m_overlay;
	private GuitarPickController m_guitarPick;
	private bool m_hideDisabledPick = false;

	public NinjaCampHelper(EntityController ec)
	{
		this.ec = ec;
		m_spawnStartTime = 0;
	}

	public void Reset()
	{
		m_hideDisabledPick = false;
		m_spawnStartTime = Main.getTime();
	}

	public NinjaCampHelperConfig Config()
	{
		return ec.c.ninjaCampHelperConfig;
	}

	public void Select()
	{
		if (OnCooldown()) 
		{
			m_overlay.SetProgressBarActive(true, TagEnum.progress_bar_cooldown);
			m_overlay.SetProgressBarIcon("Time_194", "isSpriteSmall");
		}
	}

	bool OnCooldown()
	{
		// A start time of 0, as after construction, is off cooldown once getTime exceeds the
		// configured duration.
		return Main.getTime() < m_spawnStartTime + Config().duration;
	}

	void UpdateCooldownBar() 
	{
		double timeSinceSpawn = Main.getTime() - m_spawnStartTime;
		double duration = Config().duration;

		// Progress is clamped at 1: e.g. duration 3600 with 900 elapsed gives 0.25 and a remaining
		// time of 2700.
		m_overlay.UpdateProgressBarSlider((float)(Mathf.Min((float)timeSinceSpawn, (float)duration) / duration));
		m_overlay.UpdateProgressBarText(UIMarkup.GetTimeString(Mathf.Round((float)(duration - timeSinceSpawn)), false));
	}

	public void Unselect()
	{
		if (OnCooldown()) 
		{
			m_overlay.SetProgressBarActive(false, TagEnum.progress_bar_cooldown);
		}
	}

	public void FixedUpdate()
	{
		if (Main.GetInstance().IsAtPeacefulHome())
		{
			ProcessHireTroop();
		}
	}

	public void EnsureGuitarPick()
	{
		if (m_guitarPick == null) 
		{
			m_guitarPick = Util.AttachGuitarpickToGameObject(ec, GuitarPick.Icon.Event_Ninja_Camp);
		}
	}

	public void Update()
	{
		UpdateCooldownBar();
	}

	public void OnAddedToSimulation()
	{
		// HACK: When going to the peaceful home view or to a new server version, the guitar pick isn't attached.
		EnsureGuitarPick();

		if (Util.GetCurrentWorldTownHall() != null)
		{
			Util.GetCurrentWorldTownHall().CheckTownHallConnections(true);
		}

		// Fix the visual issue when entering a snipe/guild hall and returning that there is both a Town Hall and an Emissary guitarpick
		if (!Main.GetInstance().IsAtPeacefulHome() && m_guitarPick && m_guitarPick.gameObject.activeSelf)
 		{
			Util.DisableGameObject(m_guitarPick.gameObject);
 		}
	}

	public void OnRemovedFromSimulation()
	{
		if (Util.GetCurrentWorldTownHall() != null)
		{
			Util.GetCurrentWorldTownHall().CheckTownHallConnections(true);
		}
		// Dropping the reference lets EnsureGuitarPick attach a fresh marker when this entity next
		// enters the simulation.
		m_guitarPick = null;
	}

	public void ProcessHireTroop()
	{
		// After CollectHireTroop hides the marker, the first call past the cooldown enables it
		// again.
		if (m_guitarPick != null && !OnCooldown())
		{
			bool hasOpenTroopFactory = false;
			
			EntityController factory = GetOpenTroopFactory(TagEnum.event_ninja);
			if (factory != null) {
				if (HasSpaceToSpawn(factory)){
					hasOpenTroopFactory = true;
				}
			} else {
				hasOpenTroopFactory = false;
			}
			
			if (!m_hideDisabledPick) 
			{
				EnsureGuitarPick();
				Util.EnableGameObject(m_guitarPick.gameObject);
				
				if (hasOpenTroopFactory)
				{
					m_guitarPick.ShowEnabledBackground();
				}
				else
				{
					m_guitarPick.ShowDisabledBackground();
				}
			}
			else if(hasOpenTroopFactory)
			{
				m_hideDisabledPick = false;
			}
			else if (m_guitarPick != null) //Dissapear the disabled pick
			{
				Util.DisableGameObject(m_guitarPick.gameObject);
			}
		}
	}
	
	/// <summary>
	/// Returns the first factory with a free slot, else the last one checked, and null only when
	/// there are none; e.g. with factories at 10/10 and 8/10 the second is returned, and with both
	/// full the second is still returned.
	/// </summary>
	private EntityController GetOpenTroopFactory(TagEnum troopType)
	{
		IList<EntityController> factories = Main.GetInstance().tagQuery.Get(TagEnum.troop_factory);
		
		EntityController factory = null;
		foreach (EntityController fac in factories) {
			factory = fac;
			
			if (factory.GetTroopCapacity() >= factory.GetTroopCount() + 1) 
			{
				break;
			}
		}
		return factory;
	}

	public void CollectHireTroop()
	{
		// Show error if trying to collect while no space available
		string msg = string.Empty;
		bool getAction = false;
		
		// With no factory nothing spawns, no message shows and the cooldown is not restarted,
		// though the marker is still hidden below.
		EntityController factory = GetOpenTroopFactory(TagEnum.event_ninja);
		if (factory != null) {
			if (!HasSpaceToSpawn(factory))
			{
				// The message shows the space the batch needs, amount times queue cost, e.g. 5
				// troops at cost 2 shows 10.
				msg = string.Format(UIMarkup.errorColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("event_troop_cap_error") + UIMarkup.endMarkup, 
				                    Config().amount*TroopConfig.GetQueueCost(TagEnum.event_ninja,ec.pm.GetTroopLevel(TagEnum.event_ninja)));
				GlobalMessage.Add(msg);
			}
			else
			{
				for (int i = 0; i < Config().amount; i++)
				{
					// Troops head to the camp entity if one exists, otherwise to the emissary
					// spawn point; the lookup repeats for every troop.
					EntityController campOrEmissary = Main.GetInstance().tagQuery.GetOne(TagEnum.event_ninja_camp);

					if (campOrEmissary == null) 
					{
						campOrEmissary = Main.GetInstance().tagQuery.GetOne(TagEnum.emissary_spawn_point); 
					}
					Util.AddTroopToSimulation(factory, TagEnum.event_ninja, TroopCampHelper.MethodToFormation.MOVE, true, campOrEmissary);
					Main.GetInstance().UpdateEntity(factory);
				}
				
				msg = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("wonder_received_bonus"), Config().amount, EntityConfig.Get(TagEnum.event_ninja).GetDisplayName());
				ec.AddBubbleText(msg);
				getAction = true;
			}
		}

		if (m_guitarPick != null)
		{
			Util.DisableGameObject(m_guitarPick.gameObject);
		}
		
		if (getAction) 
		{
			// Only a successful collection restarts the cooldown and saves, so a failed attempt
			// can be retried at once.
			m_spawnStartTime = Main.getTime();
			Main.GetInstance().UpdateEntity(ec);
			Main.GetInstance().SavePlayerState();
		}
	}

	private bool HasSpaceToSpawn(EntityController factory)
	{
		IList<EntityController> factories = Main.GetInstance().tagQuery.Get(factory.entityId);
		int enqueued = 0;
		// Count the troop souls of all troops in queue
		foreach (EntityController fac in factories) {
			enqueued += fac.GetEnqueuedTroopPopulation();
		}
		// Add the troops already spawned
		int spawned = enqueued + Main.GetInstance().troopMgr.GetTotalTroopPopulation(factory.CapStat());

		// E.g. 12 counted against a capacity of 20 with 5 troops at cost 2 needs 22, so the batch
		// does not fit; equality counts as fitting.
		return  spawned + Config().amount*TroopConfig.GetQueueCost ( TagEnum.event_ninja ,ec.pm.GetTroopLevel(TagEnum.event_ninja) )
			<= Main.GetInstance().troopMgr.GetTroopCapacity(factory.CapStat());
	}

	public bool CanHarvest()
	{
		if (m_guitarPick && m_guitarPick.gameObject.activeSelf)
		{
			return true;
		}

		return false;
	}

	public bool ShouldHarvestOnTap()
	{
		if (m_guitarPick && m_guitarPick.gameObject.activeSelf)
		{
			return true;
		}

		return false;
	}

	public void InitOnceOnCreateNew()
	{
		m_overlay = ec.GetOverlayComponent();
	}

	public void FillInfoBarDataList(List<InfoBarData> infoBarDataList)
	{
		InfoBarData duration;
		duration = new InfoBarData();
		duration.subtitle = Config().description;
		duration.title = UIMarkup.GetTimeString(Config().duration);
		duration.spriteId = "icon_action_duration";
		infoBarDataList.Add(duration);
	}
    
    /// <summary>
    /// Saved as a string so the double round-trips through the save dictionary. LoadObject parses
    /// it back whichever decimal separator, comma or point, the saving device's culture wrote.
    /// </summary>
    public object GetSaveObject()
    {
        return new Dictionary<string, object> {
            { "m_spawnStartTime", m_spawnStartTime.ToString() },
        };
    }

    public void LoadObject(object obj)
    {
        // obj must be a Dictionary<string, object> holding a string value; a missing key leaves
        // the current start time unchanged.
        Dictionary<string, object> dict = obj as Dictionary<string, object>;
        
        if (dict.ContainsKey("m_spawnStartTime"))
            this.m_spawnStartTime = Double.Parse(((string)dict["m_spawnStartTime"]).Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
    }
}
