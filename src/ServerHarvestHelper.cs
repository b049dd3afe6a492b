/*
 * Computes how much of a configured resource an entity has built up since the player's last museum
 * harvest, capped at the entity's maximum, and collects it. Accrual is elapsed hours times the
 * rate stat, measured from a shared last-harvest time on the player's sm that DoHarvest and
 * OnLevelUp reset. FixedUpdate runs each tick to show or hide a guitar-pick harvest icon, which
 * EnsureGuitarPick creates lazily and OnRemovedFromSimulation drops. DoHarvest credits the capped
 * amount through a server callback, then reports analytics, particles and bubble text, while the
 * Fill methods turn the same figures into UI data.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class ServerHarvestHelper
{
	private GuitarPickController m_guitarPick;
	private EntityController ec;
	/// <summary>
	/// Set through SetHideDisabledPick; while true the icon stays hidden, and FixedUpdate clears it
	/// once the player can hold more of the resource.
	/// </summary>
	private bool m_hideDisabledPick;
	private bool m_hideGuitarPick;


    /// <summary>
    /// Read fresh from the player's sm on every access, so a reset by DoHarvest or OnLevelUp shows
    /// up at once in every calculation.
    /// </summary>
    private double m_lastTimeHarvested { get { return ec.pm.sm.GetLastMuseumHarvestedTime(); } }

	public ServerHarvestHelper(EntityController ec)
	{
		this.ec = ec;
	}
	
	public ServerHarvestHelperConfig Config()
	{
		return ec.c.serverHarvestHelperConfig;
	}

	public void FixedUpdate()
	{

        // The icon shows only at home in the peaceful state, with accrual at the cap, no upgrade
        // running, the disabled-pick flag clear and no upgraded artifacts.
        if (Main.GetInstance().IsAtPeacefulHome()
            && AtHarvestIconThreshold()
			&& !ec.IsUpgrading()
            && !m_hideDisabledPick
            && !ec.HasUpgradedArtifacts())
		{
            EnsureGuitarPick();

			if(m_hideGuitarPick)
			{
				Util.DisableGameObject(m_guitarPick.gameObject);
			}		
			else
			{
				Util.EnableGameObject(m_guitarPick.gameObject);

				if(!CanHarvest())
				{
					m_guitarPick.ShowDisabledBackground();
				}
				else
				{
					m_guitarPick.ShowEnabledBackground();
				}
			}
		}
		else
		{
            // Clearing the flag here lets the icon reappear after storage space frees up.
            if (this.m_hideDisabledPick
                && ec.pm.CanHoldMoreResource(this.Config().resourceKey))
            {
                this.m_hideDisabledPick = false;
            }

            if (this.m_guitarPick != null)
			{
                this.EnsureGuitarPick();
				Util.DisableGameObject(m_guitarPick.gameObject);
			}

		}
	}


	public void SetHideGuitarPick(bool yesno)
	{
		m_hideGuitarPick = yesno; 
	}
	

    private void EnsureGuitarPick()
    {
        // Picks the icon from the resource key, falling back to Food for any key not matched, and
        // attaches a pick only while no reference is held.
        if (this.m_guitarPick == null)
        {
            GuitarPick.Icon icon;

            if (this.Config().resourceKey == TagEnum.MYSTERIOUS_FRAGMENT)
            {
                icon = GuitarPick.Icon.Mysterious_Fragment;
            }
            else if (this.Config().resourceKey == TagEnum.GOLD)
            {
                icon = GuitarPick.Icon.Gold;
            }
            else if (this.Config().resourceKey == TagEnum.OIL)
            {
                icon = GuitarPick.Icon.Oil;
            }
            else
            {
                icon = GuitarPick.Icon.Food;
            }

            this.m_guitarPick = Util.AttachGuitarpickToGameObject(this.ec, icon);
        }
    }
	
	public void OnRemovedFromSimulation()
	{
		// Dropping the reference makes the next EnsureGuitarPick attach a new pick.
		m_guitarPick = null;
	}


	public void SetHideDisabledPick(bool active)
	{
		m_hideDisabledPick = active;
	}
	
	public TagEnum GetHarvestResourceType()
	{
		return Config().resourceKey;
	}

    private double GetHarvestDeltaTime()
    {
        double deltaT = Main.getUnwarpedTime() - this.m_lastTimeHarvested;

        // During an attack or a replay the span ends at the original battle start, so the accrued
        // amount stays fixed for the whole battle.
        if (Main.GetInstance().IsInAttackState() || Main.GetInstance().IsInReplay())
        {
            deltaT = Main.GetOriginalBattleStartTime() - this.m_lastTimeHarvested;
        }
        return deltaT;
    }

    public int GetHarvestResourceAvailable()
	{
		if(ec.IsUpgrading())
		{
			return 0;
		}

        double deltaT = this.GetHarvestDeltaTime();

        // Example: 5400 s is 1.5 h; at a rate of 100 that yields 150, which is then clamped to a
        // cap of 120. A last-harvest time later than now gives a negative span, which is clamped
        // to 0.
        float hoursPassed = (float)deltaT / 3600f;
        float max = hoursPassed * GetMaxResourceRate();
        float avail = Mathf.Max(0, max);

        return (int)Mathf.Min(Mathf.Floor(avail), GetMaxResourceAmount());
	}

	public double GetTimeUntilCap()
	{
        double deltaT = this.GetHarvestDeltaTime();

		float max = GetMaxResourceAmount();
		float rate = GetMaxResourceRate();

		// Seconds needed to fill from empty, minus the time already elapsed. With cap 120 and rate
		// 100 that is 4320 s less the span, and the result goes negative once the cap is passed.
		double timeUntilSeconds = max / rate * 3600f;
        double timeRemainging = timeUntilSeconds - deltaT;

        return timeRemainging;

	}

	/// <summary>
	/// Same formula as GetHarvestResourceAvailable, but with the rate from GetBaseMaxResourceRate;
	/// DoHarvest uses it only to split the harvested amount for analytics.
	/// </summary>
	private float GetBaseHarvestResourceAvailable()
	{
		if(ec.IsUpgrading())
		{
			return 0;
		}

        double deltaT = this.GetHarvestDeltaTime();

        float hoursPassed = (float)deltaT / 3600f;
        float max = hoursPassed * GetBaseMaxResourceRate();
        float avail = Mathf.Max(0, max);

        return Mathf.Min(Mathf.Floor(avail), GetMaxResourceAmount());
	}

	private float GetTechHarvestResourceAvailable()
	{
		return 0f;
	}

	private float GetArtifactHarvestResourceAvailable()
	{
		return 0f;
	}

	private float GetBoostHarvestResourceAvailable()
	{
		return 0f;
	}

	public void OnLevelUp()
	{
		// Only museum-tagged entities restart the shared harvest clock on level up.
		if (ec.HasTag(TagEnum.museum))
		{
            ec.pm.sm.ResetLastMuseumHarvestTime();
		}
	}
	
	public bool CanHarvest()
	{
		if(ec.IsUpgrading())
		{
			return false;
		}

		if(GetHarvestResourceAvailable() > 0)
		{
			return true;
		}
		else
		{
			return false;
		}
	}


	public bool ShouldHarvestOnTap()
	{
		if(ec.IsUpgrading())
		{
			return false;
		}

		// A tap harvests only when accrual has reached the cap, not merely when something is
		// available.
		if(AtHarvestIconThreshold())
		{
			return true;
		}
		
		return false;
	}

	
	public void DoHarvest()
	{
		using (new ScopeProfiler("ServerHarvestHelper.DoHarvest", ProfileCategory.General, true))
		{
			int avail = GetHarvestResourceAvailable();
            if(avail < 0)
            {
                DBG.Log("Trying to harvest negative resources", DBG.LogSeverity.SEVERE);
            }
			int oldStat = ec.pm.GetTotalStat(Config().resourceKey);
			int oldMaxStat = ec.pm.GetTotalMaxStat(Config().resourceKey);

            // The transfer is limited by the headroom below GlobalVars.CurrencyOverflowLimit. With
            // avail 150, a limit of 1000 and currency at 900, only 100 is transferred.
            int transferred = Math.Min(avail, GlobalVars.CurrencyOverflowLimit - ec.pm.sm.GetCurrency(Config().resourceKey));

            // The shared clock is reset before the server request is made, while the resource
            // itself is added only inside the callback.
            ec.pm.sm.ResetLastMuseumHarvestTime();


            Main.GetInstance().GetServer().HarvestMuseumFragments(          
                () =>
                {
					// A full currency can make the transferred amount zero or below, and then
					// nothing is added.
					if(transferred > 0)
					{
						ec.pm.sm.SimAdd(Config().resourceKey, transferred);
					}
                }
			);
		
            
            // Because the tech, artifact and boost helpers return 0, base_res is the smaller of
            // base and transferred, and each other share is base minus transferred when base
            // exceeds transferred, or else 0. For base 80 and transferred 80, every share except
            // base_res is 0.
            int base_res = (int)GetBaseHarvestResourceAvailable() > transferred ? transferred : (int)GetBaseHarvestResourceAvailable();
            int tech_res = (int)GetBaseHarvestResourceAvailable() + (int)GetTechHarvestResourceAvailable() > transferred ? ((int)GetBaseHarvestResourceAvailable() + (int)GetTechHarvestResourceAvailable()) - transferred : (int)GetTechHarvestResourceAvailable();
            int art_res = (int)GetBaseHarvestResourceAvailable() + (int)GetTechHarvestResourceAvailable() + (int)GetArtifactHarvestResourceAvailable() > transferred ? ((int)GetBaseHarvestResourceAvailable() + (int)GetTechHarvestResourceAvailable() + (int)GetArtifactHarvestResourceAvailable()) - transferred : (int)GetArtifactHarvestResourceAvailable();
            int boost_res = (int)GetBaseHarvestResourceAvailable() + (int)GetTechHarvestResourceAvailable() + (int)GetArtifactHarvestResourceAvailable() + (int)GetBoostHarvestResourceAvailable() > transferred ? ((int)GetBaseHarvestResourceAvailable() + (int)GetTechHarvestResourceAvailable() + (int)GetArtifactHarvestResourceAvailable() + (int)GetBoostHarvestResourceAvailable()) - transferred : (int)GetBoostHarvestResourceAvailable();

            Analytics.Platform.EarnEvent("harvest", "building", "economy", Config().resourceKey,
				base_res + tech_res +  art_res + boost_res,
				base_res,
				tech_res,
				art_res,
				boost_res,
				Tag.GetStringFromTag(ec.entityId),
				ec.GetLevel(), 0, 1, oldStat, oldMaxStat);

			using(new ScopeProfiler("AddLifetimeStat"))
			{
			}


			using(new ScopeProfiler("FireParticles"))
			{
				if(Config().resourceKey == TagEnum.MYSTERIOUS_FRAGMENT)
				{
					Util.fireFragmentParticles(ec, transferred);
				}
			}

			using(new ScopeProfiler("AddBubbleText"))
			{
				string text = "";
				
				// HasBonus returns false, so the text never takes the bonus colour; endMarkup is
				// appended either way.
				if(HasBonus())
				{
					text += UIMarkup.bonusColor;
				}
				
				text += NumericFormatter.ToDelimitedString(transferred)
						+ UIMarkup.endMarkup
						+ UIMarkup.GetResourceTextIcon(Config().resourceKey);
				
				ec.AddBubbleText(text);
			}
			ec.UpdateOffScreenNotifications();
		}
	}

	private bool AtHarvestIconThreshold()
	{
		int harvestAmount = GetHarvestResourceAvailable();
		int maxAmount = GetMaxResourceAmount();
		
		// With a cap of zero any amount would count as full, so it is treated as not at the
		// threshold.
		if(maxAmount == 0) return false;
		
		// The available amount is clamped to the cap, so this is true exactly when accrual has
		// reached it.
		return harvestAmount >= maxAmount;
	}
	

	public float GetMaxResourceRate()
	{
		float amt = ec.GetMaxStats().Get(Config().resourceRate);
		return amt;
	}

	public float GetBaseMaxResourceRate()
	{
		int amt = ec.GetMaxStats().Get(Config().resourceRate);
		return amt;
	}



	
	private bool HasBonus()
	{
		return false;
	}
	
	
	public int GetMaxResourceAmountUnBoosted()
	{
		return ec.GetMaxStats().Get(Config().maxResourceKey);
	}
	
	
	public int GetMaxResourceAmount()
	{
		TagEnum maxResourceKey = Config().maxResourceKey;
		int amt = ec.GetMaxStats().Get(maxResourceKey);

        // Museum-fragment caps are raised by a percentage tech stat. A stat of 25 with a base cap
        // of 200 gives factor 1.25 and a cap of 250, truncated toward zero.
        if (maxResourceKey == TagEnum.MUSEUM_FRAGMENT)
        {
            float factor = (100 + ec.pm.GetTotalStat(TagEnum.TECH_MYSTERIOUS_FRAGMENTS_PRODUCTION_CAP)) / 100.0F;
            return (int)(amt * factor);
        }
        else
        {
            return amt;
        }
	}
	
	public void Reset(){ 
		// Only the two hide flags are cleared; the pick and the harvest clock are left as they
		// are.
		m_hideDisabledPick = false;
		m_hideGuitarPick = false;
	}
	
	
	public void StartUpgrade()
	{
		// Collects pending resource first, since accrual reads as zero once the upgrade is
		// running.
		if(GetHarvestResourceAvailable() > 0)
		{
			DoHarvest();
		}
	}
	

	public void FillActionIconDataList(List<ActionIconData> actionIconDataList)
	{
		// No collect action is offered while upgrading or at level 0.
		if(ec.IsUpgrading() || ec.GetLevel() == 0) return;
		
		ActionIconData d = new ActionIconData();
		d.id = "action_collect";
		d.title = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_collect");
		d.icon = "mysterious_fragment";
		d.action = () => {
			// Each tap checks availability again; with nothing accrued a message names the
			// resource, and harvesting happens only when both checks pass.
			if(GetHarvestResourceAvailable() < 1)
			{
				GlobalMessage.Add(String.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("harvest_nothing_collect"), UIMarkup.GetResourceTextIcon(Config().resourceKey)));
			}
			else if(!CanHarvest()){
				GlobalMessage.Add(String.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("global_resource_limit"), UIMarkup.GetResourceTextIcon(Config().resourceKey)));
			}

			if(CanHarvest() && GetHarvestResourceAvailable() > 0)
			{
				DoHarvest();
			}
		};
		actionIconDataList.Add(d);
	}
	
	public void FillInfoBarDataList(List<InfoBarData> infoBarDataList)
	{
		InfoBarData d;
		
		d = new InfoBarData();
		d.max = GetMaxResourceAmount();
		d.current = GetHarvestResourceAvailable();
		if (ec.HasTag(TagEnum.museum))
		{
			d.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_production_capacity");
		}
		else
		{
			d.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_storage_capacity");
		}
		// Comparing the formatted strings shows the title in yellow when current equals the cap.
		if (NumericFormatter.ToDelimitedString(d.current) == NumericFormatter.ToDelimitedString(d.max))
		{
			d.title = UIMarkup.yellowColor + NumericFormatter.ToDelimitedString(d.current) + " / " + NumericFormatter.ToDelimitedString(d.max) + UIMarkup.endMarkup;
		}
		else
		{
			d.title = NumericFormatter.ToDelimitedString(d.current) + " / " + NumericFormatter.ToDelimitedString(d.max);
		}
		d.spriteId = "icon_action_storage_capacity";
		infoBarDataList.Add(d);
		
		d = new InfoBarData();
		d.max = 1;
		d.current = GetMaxResourceRate();
		d.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_production_rate");
		string reportText = NumericFormatter.ToDelimitedString(d.current) 
							+ " "
							+ Main.GetInstance().miscMessagesMgr.GetWithLoc("action_per_hour");
		d.title = reportText;
		d.spriteId = "icon_action_" + Config().resourceKey;
		infoBarDataList.Add(d);
	}
	
	public void FillNextLevelDataList(List<InfoBarData> infoBarDataList)
	{
		InfoBarData d;
		
		d = new InfoBarData();
		d.max = ec.GetMaxLevelAmount(Config().maxResourceKey);
		d.current = GetMaxResourceAmount();
		d.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_production_capacity");
		d.title = NumericFormatter.ToDelimitedString(d.current);
		int changedAmount = ec.GetNextLevelAmount(Config().maxResourceKey);
		if (changedAmount > 0)
		{
			d.changedAmount = NumericFormatter.ToDelimitedString(changedAmount);
		}
		d.spriteId = "icon_action_storage_capacity";
		infoBarDataList.Add(d);
		
		d = new InfoBarData();
		d.max = ec.GetMaxLevelAmount(Config().resourceRate);
		d.current = GetMaxResourceRate();
		d.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_production_rate");
		d.title = NumericFormatter.ToDelimitedString(d.current);
		changedAmount = ec.GetNextLevelAmount(Config().resourceRate);
		if (changedAmount > 0)
		{
			d.changedAmount = NumericFormatter.ToDelimitedString(changedAmount) + " " + Main.GetInstance().miscMessagesMgr.GetWithLoc("action_per_hour");
		}
		d.spriteId = "icon_action_" + Config().resourceKey;
		infoBarDataList.Add(d);
	}



    public bool HasLocalNotification()
    {

        // Notifications are allowed only after STAT_FTUE_INITIAL_FINISHED reaches at least 1.
        if (this.ec.pm.GetTotalStat(TagEnum.STAT_FTUE_INITIAL_FINISHED) < 1)
        {
            return false;
        }

        return true;
    }




	public LocalNotif GetFragmentCapNotification()
	{
        

        // The notification is timed by GetTimeUntilCap, the seconds left until accrual fills.
        return LocalNotificationFactory.Instance.CreateNotification(
            Main.GetInstance().miscMessagesMgr.GetWithLoc("notification_max_farm_title"),
            string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("notification_max_farm_body"), ec.GetDisplayName()),
            GetTimeUntilCap());
	}

}
