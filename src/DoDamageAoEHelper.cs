/*
 * Drives an area-of-effect defensive entity on each physics tick. It registers the entity with the
 * aoe manager, picks the closest receiver in range, then damages every receiver in range that
 * falls inside the configured arc; healer-tagged entities heal them instead. Lockdown and
 * suppression are timed against m_attackTime, which only advances during FixedUpdate outside
 * peaceful home and upgrades. Entities tagged defensive_flamethrower run a ready, pulsing,
 * cooldown cycle that changes the firing interval and keeps hitting a stored location while
 * pulsing. OnAddedToSimulation needs to run before FixedUpdate, since it sets the cached range and
 * the pulse limits.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections.ObjectModel;

public class DoDamageAoEHelper
{
	/// <summary>
	/// Only caches the owner and its stats; m_range and the pulse timings keep their defaults until
	/// OnAddedToSimulation runs.
	/// </summary>
	public DoDamageAoEHelper(EntityController ec)
	{
		this.ec = ec;
		this.m_stats = this.ec.m_stats;
		this.m_isBoosted = false;
		this.mPlayingAoeParticle = false;
	}
	
	public void OnAddedToSimulation()
	{
		// Registration is what lets GetClosestReceiver and GetReceiversInRange return anything for
		// this entity later; the target flags come from the config's targetType.
		AoeManager.PossibleTargets flags = AoeManager.GetPossibleTargetFlags(this.Config().targetType);
		Main.GetInstance().aoeManager.RegisterAoeSource(this.ec, flags, 0.0f, this.GetRange());
		// FixedUpdate's range checks use this cached value, while the info bars call GetRange each
		// time.
		this.m_range = this.GetRange();

		this.ec.SetEntityColor(Util.GetDefenderColor());
		
		// mPlayingAoeParticle stops the looping particle from being started twice, and it also
		// turns off the targeted particle and projectile block near the end of FixedUpdate.
		if (!Main.GetInstance().IsAtPeacefulHome() && this.Config().aoeParticle != TagEnum.NULL && !this.mPlayingAoeParticle)
		{
			ParticleEffectsMgr.instance.Play(this.Config().aoeParticle, IsoTransform.iso2Screen(this.ec.isobody.position), (int)this.m_range, -1, this.ec, 0);
			this.mPlayingAoeParticle = true;
		}

		// set which rate we use, also set constraints
		m_pulse_duration = Mathf.Max(Config().pulseDuration, MIN_PULSE_DURATION);
		m_pulse_cooldown = Mathf.Max(Config().pulseCooldown, MIN_PULSE_COOLDOWN);
	}

	public bool CanBeSelected()
	{
		return true;
	}

	public bool IsLockdown()
	{
		return this.m_lockdown;
	}

	/// <summary>
	/// The start time is taken from m_attackTime, so lockdown lasts for duration seconds of ticks
	/// that actually advanced that clock. Turning it off leaves the stored duration as it is.
	/// </summary>
	public void SetLockdown(bool onoff, double duration)
	{
		if (onoff)
		{
			this.m_durationLockdown = (float)duration;
			this.m_startLockdownTime = this.m_attackTime;
		}
		
		this.m_lockdown = onoff;
	}
	
	public bool IsSuppressed()
	{
		return this.m_suppressed;
	}
	
	/// <summary>
	/// The amount multiplies the firing interval in FixedUpdate, so 2 halves the fire rate. Calling
	/// this again restarts the timer and plays the particle again.
	/// </summary>
	public void SetSuppressed(double duration, int amount)
	{
		this.m_durationSuppressed = (float)duration;
		this.m_startSuppressedTime = this.m_attackTime;
		this.m_suppressedAmount = amount;
		this.m_suppressed = true;
		this.ec.PlayParticle(TagEnum.building_suppressed);
	}

	// iso game rate.
	float GetPulseFireRate(float sigmaElapsed, float pulseSigmaElapsed)
	{
		if (ec.HasTag (TagEnum.defensive_flamethrower)) {
			switch (m_pulse_state) {
			case EPulseState.ready:
				return 0.0f;
			case EPulseState.pulsing:
				if (pulseSigmaElapsed < m_pulse_duration) {
					return PULSE_RATE;
				} else {
					m_pulse_state = EPulseState.cooldown;
					return 0.0f;
				}
			case EPulseState.cooldown:
				if (sigmaElapsed < m_pulse_cooldown) {
					return m_pulse_cooldown;
				} else {
					m_pulse_state = EPulseState.ready;
					return 0.0f;
				}
			}
		}

		return m_stats.Get(TagEnum.ATTACK_SPEED)/10.0f;
	}

	/// <summary>
	/// The caller has already checked m_currentTarget for null. The stored position lets the pulse
	/// keep aiming there after the target dies or goes out of range.
	/// </summary>
	void StartPulseAttack(float sigmaElapsed)
	{
		if (ec.HasTag (TagEnum.defensive_flamethrower)) {
			m_pulse_sigma_delta = 0.0f;
			m_pulse_state = EPulseState.pulsing;
			m_last_pulse_target_location = m_currentTarget.isobody.position;
		}
	}
	
	public void FixedUpdate()
	{
		// The debug switch returns before the dead-entity cleanup as well.
		if (m_DEBUG_DISABLE_CANNONS)
		{
			return;
		}
		
		// A dead entity only stops its suppression and aoe particles here; no timers advance.
		if (this.ec.IsDead())
		{
			if (this.m_suppressed)
			{
				this.m_suppressed = false;
				this.ec.StopParticle(TagEnum.building_suppressed);
			}
			
			if (this.mPlayingAoeParticle)
			{
				this.ec.StopParticle(this.Config().aoeParticle);
			}
			
			return;
		}
		
		// Returning before m_attackTime advances pauses the lockdown and suppression timers during
		// peaceful home and upgrades.
		if (Main.GetInstance().IsAtPeacefulHome() || this.ec.IsUpgrading())
		{
			return;
		}
		
		this.m_attackTime += Time.fixedDeltaTime;
		
		if (this.m_suppressed && this.m_attackTime - this.m_startSuppressedTime >= this.m_durationSuppressed)
		{
			this.m_suppressed = false;
			this.ec.StopParticle(TagEnum.building_suppressed);
		}
		
		// While lockdown is active the method returns before m_sigmaDelta grows, so the firing
		// timer pauses too.
		if (this.m_lockdown)
		{
			if (this.m_attackTime - this.m_startLockdownTime >= this.m_durationLockdown)
			{
				this.m_lockdown = false;
			}
			else
			{
				return;
			}
		}
	
		// m_sigmaDelta counts seconds since the last pass through the firing branch;
		// GetPulseFireRate may change m_pulse_state on this call.
		this.m_sigmaDelta += Time.fixedDeltaTime;

		float seconds = GetPulseFireRate (this.m_sigmaDelta, this.m_pulse_sigma_delta);

		if (this.m_suppressed)
		{
			seconds *= this.m_suppressedAmount;
		}

		// Zero comes from a ready or just-switched flamethrower, from an ATTACK_SPEED of 0, or
		// from a suppression amount of 0. Example: with a cooldown of 2, the tick where
		// m_sigmaDelta passes 2 switches to ready and gets 1 here, so the ready shot fires on that
		// same tick.
		if (seconds <= 0)
		{
			// will cause an infinite loop, so we'll use a default value
			Debug.Log ("****fire rate zero will cause infinite loop, something's very wrong****");
			seconds = 1;
		}
		
		if (this.m_currentTarget != null && this.m_currentTarget.IsDead())
		{
			this.m_currentTarget = null;
		}

		// While pulsing, each tick replays the tick particle at the stored location and adds to
		// the pulse time. This happens before the firing check, so ticks paused by lockdown do not
		// count.
		if (ec.HasTag (TagEnum.defensive_flamethrower) && m_pulse_state == EPulseState.pulsing) {
			TagEnum target_fx = Tag.GetTagFromString(Config().aoeTickParticle);
			ec.TargetWithParticle(target_fx, m_last_pulse_target_location, 0.0f);
			m_pulse_sigma_delta += Time.fixedDeltaTime;
		}

		if (this.m_sigmaDelta > seconds)
		{
			bool needsTarget = false;

			if (ec.HasTag (TagEnum.defensive_flamethrower)) {
				// A flamethrower only picks a new target when ready, so during a pulse it keeps
				// whatever target it had, even null.
				needsTarget = m_pulse_state == EPulseState.ready && (m_currentTarget == null || !Util.AttackerRangeCheck (m_currentTarget, this.ec, this.m_range));
			} else {
				needsTarget = m_currentTarget == null || !Util.AttackerRangeCheck (m_currentTarget, this.ec, this.m_range);
			}

			if (needsTarget)
			{
				this.m_currentTarget = null;
				// This local ec is the candidate receiver, not the owning entity; it hides the
				// field only inside this block.
				EntityController ec = Main.GetInstance().aoeManager.GetClosestReceiver(this.ec, true);

				// Falling paratroopers are skipped. When no target is found, the targeted particle
				// is stopped.
				if (ec != null && !ec.IsFallingParatrooper() && Util.AttackerRangeCheck(ec, this.ec, this.m_range))
				{
					this.m_currentTarget = ec;
				} else {
					// clear pulse particle if we found no target
					this.ec.StopTargetedParticle();
				}
			}

			bool needsDamage = false;

			if (ec.HasTag (TagEnum.defensive_flamethrower)) {
				// A flamethrower deals damage while ready with a target, or at any point while
				// pulsing, and never during cooldown.
				needsDamage = m_pulse_state != EPulseState.cooldown && (m_currentTarget != null || m_pulse_state == EPulseState.pulsing);
			} else {
				needsDamage = m_currentTarget != null;
			}

			if (needsDamage)
			{
				// Every receiver in range is considered, not just the current target; the arc test
				// below filters them.
				ReadOnlyCollection<EntityController> receivers = Main.GetInstance().aoeManager.GetReceiversInRange(this.ec, true);
				
				foreach (EntityController entityController in Extensions._foreach<EntityController>(receivers))
				{
					// An arcAngle of 360 skips the angle test. Otherwise the radian result is
					// converted to degrees and must be below arcAngle; with 60, a receiver at 45
					// degrees passes. For non-flamethrowers, needsDamage already guarantees
					// m_currentTarget is non-null.
					bool inArc = this.Config().arcAngle == 360;
					if (!inArc)
					{
						Vector3 targetPos;

						if (ec.HasTag (TagEnum.defensive_flamethrower)) {
							targetPos = m_currentTarget != null ? m_currentTarget.isobody.position : m_last_pulse_target_location;
						} else {
							targetPos = m_currentTarget.isobody.position;
						}

						float angle = Util.AngleBetweenPoints(targetPos, this.ec.isobody.position, entityController.isobody.position);
						inArc = (180 / Mathf.PI) * angle < this.Config().arcAngle;
					}
					
					if (inArc)
					{
						// GetDamage runs once per receiver, so boosts and m_isBoosted are
						// recomputed each time.
						float damage = this.GetDamage();
						
						// A matching tag multiplies the damage; for example, 1.5 turns 40 into 60.
						if (this.Config().damageBonusAmount > 0.0f && entityController.HasTag(this.Config().damageBonusTarget))
						{
							damage *= this.Config().damageBonusAmount;
						}
						
						// Measuring the change in clamped health means overkill is not counted.
						// For healers the difference is negative, which lowers m_damageDealt.
						float oldHealth = entityController.GetClampedHealth();
						
						if (ec.IsHealer () || ec.HasTag (TagEnum.healer)) {
							entityController.UpdateHealth(damage);
							Util.ShowHealAnimation (entityController);
						} else {
							entityController.UpdateHealth(-damage);
						}
						
						this.m_damageDealt += oldHealth - entityController.GetClampedHealth();
						
						if (this.mPlayingAoeParticle && !string.IsNullOrEmpty(this.Config().aoeTickParticle))
						{
							Util.ShowAnimation(entityController, this.Config().aoeTickParticle);
						}

						if (ec.HasTag(TagEnum.defensive_flamethrower)) {
							ParticleEffectsMgr.instance.Play(TagEnum.Livens_Hit,IsoTransform.iso2Screen(entityController.isobody.position),3, -1, null, 0);
						}
					}
				}
			}
			
			// The projectile and targeted-particle effects only play when no looping aoe particle
			// is running. Redoubts below garrisonedLevel show the redoubt particle; at or above it
			// they fire a projectile with the garrisoned particle and offset. A flamethrower fires
			// and starts a pulse only when ready.
			if (this.m_currentTarget != null && !this.mPlayingAoeParticle)
			{
				if (ec.HasTag(TagEnum.tower_redoubt))
				{
					if (ec.GetLevel() < Config().garrisonedLevel)
					{
						ec.TargetWithParticle(TagEnum.redoubt, m_currentTarget, 0.0f);
					}
					else
					{
						ec.SetTarget(m_currentTarget);
						this.ec.FireProjectile();
						ec.TargetWithParticle(Config().garrisonedProjectile, m_currentTarget, Config().garrisonedOffset);
					}
				} else if (ec.HasTag(TagEnum.defensive_flamethrower)) {
					if (m_pulse_state == EPulseState.ready) {
						ec.SetTarget(m_currentTarget);
						this.ec.FireProjectile();

						StartPulseAttack (m_sigmaDelta);
					}
				}
			}

			// The interval timer restarts after each pass through this branch, whether or not
			// anything was hit.
			m_sigmaDelta = 0.0f;
		}
	}
	
	/// <summary>
	/// Puts the runtime state back to its starting values. m_range and the pulse limits set in
	/// OnAddedToSimulation are kept.
	/// </summary>
	public void Reset()
	{
		this.ec.SetTarget(null);
		this.m_lockdown = false;
		if (this.m_suppressed)
		{
			this.m_suppressed = false;
			this.ec.StopParticle(TagEnum.building_suppressed);
		}
		this.m_attackTime = 0;
		this.m_sigmaDelta = 0;

		if (ec.HasTag (TagEnum.defensive_flamethrower)) {
			this.m_pulse_state = EPulseState.ready;
			this.m_pulse_sigma_delta = 0;
		}

		this.m_lockdown = false;
		this.m_durationLockdown = 0;
		this.m_startLockdownTime = 0;
		this.m_damageDealt = 0;
		this.m_currentTarget = null;
		this.m_isBoosted = false;
		this.m_isConnectedToTownHall = false;
		this.mPlayingAoeParticle = false;
	}
	
	public float GetTotalDamageDealt()
	{
		return this.m_damageDealt;
	}
	
	/// <summary>
	/// Adds rows in this order: targeting (non-healers only), damage per second, pulse damage (if
	/// any), range. Nothing is added when the direct figure is 0 or less. Calling GetDamage first
	/// also refreshes m_isBoosted, which decides the bonus colour.
	/// </summary>
	public void FillInfoBarDataList(List<InfoBarData> infoBarDataList, bool includeBonuses)
	{
		float damage = this.GetDamage();

		int directDps = 0;
		int pulseDps = 0;

		if (ec.HasTag (TagEnum.defensive_flamethrower)) {
			// This reads the config directly, with the same one-second minimum as
			// OnAddedToSimulation. With a duration of 2 there are 2 / 0.1 = 20 particles, so
			// pulseDps is damage times 20.
			float pulseSeconds = Mathf.Max (Config().pulseDuration, MIN_PULSE_DURATION);
			float pulseParticles = pulseSeconds / PULSE_RATE;

			// don't show if no particles
			if (pulseParticles > 0) {
				pulseDps = (int)(damage * pulseParticles);
			}
		}

		float shotsPerSec = this.m_stats.Get(TagEnum.ATTACK_SPEED) / 10.0f;

		// we have to check for non-zero
		if (shotsPerSec > 0) {
			// Damage 30 with ATTACK_SPEED 15 gives 30 / 1.5 = 20.
			directDps = (int)(damage / shotsPerSec);
		}
		
		if (directDps <= 0) {
			return;
		}
		
		InfoBarData infoBarData = new InfoBarData();
		infoBarData.current = directDps;
		// Setting max one above current shows the bar almost full.
		infoBarData.max = infoBarData.current + 1;
		if (this.m_isBoosted)
		{
			infoBarData.title = UIMarkup.bonusColor + NumericFormatter.ToDelimitedString(infoBarData.current) + UIMarkup.endMarkup;
		}
		else
		{
			infoBarData.title = NumericFormatter.ToDelimitedString(infoBarData.current);
		}
		
		InfoBarData infoBarDataRange = new InfoBarData();
		int range = (int)Mathf.Ceil(this.GetRange());
		infoBarDataRange.current = range;
		infoBarDataRange.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("cannon_info_range");
		infoBarDataRange.title = infoBarDataRange.current.ToString();
		infoBarDataRange.spriteId = "icon_action_radius";
		
		if (this.ec.HasTag(TagEnum.healer))
		{
			infoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_dps_heal");
			infoBarData.spriteId = "icon_action_heals";
		}
		else
		{
			string key = "action_sub_dps";
			
			infoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc(key);
			infoBarData.spriteId = "icon_action_dps";
			
			InfoBarData infoBarDataTargetting = new InfoBarData();
			infoBarDataTargetting.spriteId = "icon_action_favorite_target";
			infoBarDataTargetting.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("cannon_info_damage_type");
			infoBarDataTargetting.title = Main.GetInstance().miscMessagesMgr.GetWithLoc("cannon_info_damage_type_area2");
			infoBarDataList.Add(infoBarDataTargetting);
		}
		
		infoBarDataList.Add(infoBarData);

		if (pulseDps > 0) {
			InfoBarData infoBarData2 = new InfoBarData();
			infoBarData2.current = pulseDps;
			if (this.m_isBoosted)
			{
				infoBarData2.title = UIMarkup.bonusColor + NumericFormatter.ToDelimitedString(infoBarData2.current) + UIMarkup.endMarkup;
			}
			else
			{
				infoBarData2.title = NumericFormatter.ToDelimitedString(infoBarData2.current);
			}
			infoBarData2.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_dot");
			infoBarData2.spriteId = "icon_action_dps";
			infoBarDataList.Add(infoBarData2);
		}

		infoBarDataList.Add(infoBarDataRange);
	}
	
	/// <summary>
	/// Treats GetNextLevelAmount as an increase added to the current damage. Example: damage 30,
	/// increase 6, shotsPerSec 1.5 gives 20 now and 24 next, a difference of 4. damageMax is the
	/// raw max-level amount, not scaled by GetDamageBonus. Nothing is added when the difference is
	/// 0 or less, which includes an ATTACK_SPEED of 0.
	/// </summary>
	public void FillNextLevelDataList(List<InfoBarData> infoBarDataList)
	{
		float damage = this.GetDamage();
		float shotsPerSec = this.m_stats.Get(TagEnum.ATTACK_SPEED) / 10.0f; // arbitrary conversion for human readable value
		int dpsCur = 0;
		if (shotsPerSec > 0)
		{
			dpsCur = (int)(damage / shotsPerSec);
		}
		
		float nextLevelDamage = ec.GetNextLevelAmount(TagEnum.DAMAGE);
		int dpsNextLevel = 0;
		if (shotsPerSec > 0)
		{
			dpsNextLevel = (int)((nextLevelDamage + damage) / shotsPerSec);
		}
		
		float damageMax = this.ec.GetMaxLevelAmount(TagEnum.DAMAGE);
		int dpsMax = 0;
		if (shotsPerSec > 0)
		{
			dpsMax = (int)(damageMax / shotsPerSec);
		}
		
		int dpsDifference = dpsNextLevel - dpsCur;
		
		if (dpsDifference <= 0)
		{
			return;
		}
		
		InfoBarData infoBarData = new InfoBarData();
		infoBarData.current = dpsCur;
		infoBarData.max = dpsMax;
		infoBarData.changedAmount = dpsDifference.ToString();
		infoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_dps");
		infoBarData.title = infoBarData.current.ToString();
		infoBarData.spriteId = "icon_action_dps";
		infoBarDataList.Add(infoBarData);
		
		InfoBarData infoBarDataRange = new InfoBarData();
		int range = (int)Mathf.Ceil(this.GetRange());
		infoBarDataRange.current = range;
		infoBarDataRange.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("cannon_info_range");
		infoBarDataRange.title = infoBarDataRange.current.ToString();
		infoBarDataRange.spriteId = "icon_action_radius";
		infoBarDataList.Add(infoBarDataRange);
		
		InfoBarData infoBarDataTargetting = new InfoBarData();
		infoBarDataTargetting.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("cannon_info_damage_type");
		infoBarDataTargetting.title = Main.GetInstance().miscMessagesMgr.GetWithLoc("cannon_info_damage_type_area2");
		infoBarDataTargetting.spriteId = "icon_action_favorite_target";
		infoBarDataList.Add(infoBarDataTargetting);
		
		return;
	}
	
	public DoDamageAoEHelperConfig Config()
	{
		return this.ec.c.doDamageAoEHelperConfig;
	}
	
	/// <summary>
	/// Picks the entry with the highest level key at or below the current level; for example {1:A,
	/// 5:B} at level 4 gives A. Keys of 0 or less are never chosen, because lvl starts at 0 and
	/// must be exceeded.
	/// </summary>
	private TagEnum GetProjectile()
	{
		int currentLevel = this.ec.GetLevel();
		TagEnum result = TagEnum.NULL;
		int lvl = 0;
		foreach (KeyValuePair<int, TagEnum> kv in Config().projectilesByLevel)
		{
			if (kv.Key <= currentLevel && kv.Key > lvl)
			{
				result = kv.Value;
				lvl = kv.Key;
			}
		}
		
		if (result == TagEnum.NULL)
		{
			DBG.Log("No valid projectile found for: Level " + currentLevel + this.ec.name, DBG.LogSeverity.ERROR, DBG.Category.System);
		}
		
		return result;
	}
	
	/// <summary>
	/// Adds up percentage boosts from boost-tagged entities whose range reaches this entity, with
	/// an air-defence extra. Town halls get nothing from these. It also adds each power plant in
	/// range, using the boosted effect when that plant is boosted and the base effect otherwise.
	/// </summary>
	private int GetDamageBoost()
	{
		int damageBoost = 0;
		
		IList<EntityController> boostEcs = Main.GetInstance().tagQuery.Get(TagEnum.boost);
		foreach (EntityController ecTypeCast in boostEcs)
		{
			//you don't get damage bonus from boosts if you are the town hall.
			if (!this.ec.HasTag(TagEnum.town_hall))
			{
				//making a call to 'AttackerRangeCheck' will ensure the boost calls are bounds intersection
				//sphere range checks.
				if (Util.AttackerRangeCheck(this.ec, ecTypeCast, ecTypeCast.GetRange()))
				{
					damageBoost += ecTypeCast.GetBoostAmount(TagEnum.boost_defensive, TagEnum.NULL);
					if (this.ec.HasTag(TagEnum.air_defense))
					{
						damageBoost += ecTypeCast.GetBoostAmount(TagEnum.boost_air_defense_damage, TagEnum.NULL);
					}
				}
			}
		}
		
		IList<EntityController> powerPlants = Main.GetInstance().tagQuery.Get(TagEnum.power_plant);
		foreach (EntityController powerPlant in powerPlants)
		{
			if (Util.AttackerRangeCheck(this.ec, powerPlant, powerPlant.GetRange()))
			{
				if (powerPlant.IsBoosted())
				{
					damageBoost += powerPlant.GetPowerPlantBoostedEffect(this.ec.entityId, TagEnum.power_plant_damage_boosted);
				}
				else
				{
					damageBoost += powerPlant.GetPowerPlantBaseEffect(this.ec.entityId, TagEnum.power_plant_damage);
				}
			}
		}
		
		return damageBoost;
	}
	
	private int GetDamageBonus()
	{
		return GetDamageBonus(GetDamageBoost());
	}
	
	/// <summary>
	/// Builds a percentage that starts at 100. For example, 100 plus 20 tech plus 10 boost is 130,
	/// which turns damage 50 into 65. The attacker's artifact reduction and the world-war perks
	/// only apply outside peaceful home, and the result is floored at GlobalVars.MAX_DEBUFF_AMOUNT.
	/// </summary>
	private int GetDamageBonus(int boostDamage)
	{
		int techFireTowerDamageBonus = this.ec.GetTagComponent().HasTag(TagEnum.tower_aoe) ? this.ec.pm.GetTotalStat(TagEnum.TECH_FIRE_TOWER_ATTACK_BONUS) : 0;
		int techRedoubtDamageBonus = this.ec.GetTagComponent().HasTag(TagEnum.tower_redoubt) ? this.ec.pm.GetTotalStat(TagEnum.TECH_REDOUBT_ATTACK_BONUS) : 0;
		
		int coalitionAmount = 0;
		if (!Main.GetInstance().IsAtPeacefulHome() && Main.GetInstance().ShouldApplyCoalitions())
		{
			if (this.ec.GetTagComponent().HasTag(TagEnum.defensive))
			{
				coalitionAmount += this.ec.pm.GetTotalStat(TagEnum.boost_coalition_defensive_building_attack);
			}
			
			if (this.ec.GetTagComponent().HasTag(TagEnum.tower_air))
			{
				coalitionAmount += this.ec.pm.GetTotalStat(TagEnum.boost_coalition_air_defense_attack);
			}
		}
		
		int techRadarRedoubtDamageBonus = 0;
		if (this.m_isConnectedToTownHall && this.ec.HasTag(TagEnum.tower_redoubt))
		{
			techRadarRedoubtDamageBonus += this.ec.pm.GetTotalStat(TagEnum.TECH_RADAR_REDOUBT_DAMAGE_BONUS);
		}
		
		int damageBonus = 100 + techFireTowerDamageBonus + techRedoubtDamageBonus + boostDamage + coalitionAmount + techRadarRedoubtDamageBonus;
		damageBonus += (int)Util.GetArtifactDamageBonus(this.ec.pm, this.ec.entityId, this.ec);		
		if (!Main.GetInstance().IsAtPeacefulHome())
		{
			damageBonus -= (int)Util.GetArtifactDamageReduction(Main.GetInstance().battleMgr.GetAttackerModel(), this.ec.entityId, this.ec);
		}
		// if we're in WW, we need to add in the season damage bonus to the defenders as well
		if (!Main.GetInstance().IsAtPeacefulHome() && Main.GetInstance().battleMgr.IsWorldWar ())
		{
			damageBonus += ec.pm.GetTotalStat (TagEnum.alliance_perk_war_building_hp_and_damage);
			damageBonus += ec.pm.GetTotalStat (TagEnum.alliance_perk_war_base_building_damage);
		}

		damageBonus = Mathf.Max(damageBonus, (int)GlobalVars.MAX_DEBUFF_AMOUNT); // stop damage decreasing past the maximum debuff
		return damageBonus;
	}
	
	/// <summary>
	/// The boost is computed once and passed on, so the boost and power-plant queries do not run
	/// twice. As a side effect, m_isBoosted is set.
	/// </summary>
	private float GetDamage()
	{
		float damage = this.m_stats.Get(TagEnum.DAMAGE);
		int boostDamage = this.GetDamageBoost();
		this.m_isBoosted = boostDamage > 0 ? true : false;
		
		int damageBonus = this.GetDamageBonus(boostDamage);
		damage = damage * damageBonus / 100.0f;
		
		return damage;
	}
	
	public bool IsConnectedToTownHall()
	{
		return this.m_isConnectedToTownHall;
	}
	
	/// <summary>
	/// Bounds extents are half the size, so RANGE 8 on an attack box 4 wide gives 10, measured from
	/// the building's edge.
	/// </summary>
	public float GetRange()
	{
		Bounds bounds = this.ec.GetAttackBounds();
		return this.m_stats.Get(TagEnum.RANGE) + bounds.extents.x;
	}
	
	/// <summary>
	/// Clearing the flag removes the radar redoubt bonus in GetDamageBonus. The bubble only appears
	/// for a redoubt with a nonzero tech value, outside the map editor, once the world has finished
	/// populating.
	/// </summary>
	public void OnRoadConnectionBuffRemove(bool showMessage) 
	{
		this.m_isConnectedToTownHall = false;
		if (showMessage && !GlobalVars.inMapEditorMode && GlobalVars.isWorldFinishedPopulating)
		{
			string chatMessage = string.Empty;
			if (this.ec.HasTag(TagEnum.tower_redoubt) && this.ec.pm.GetTotalStat(TagEnum.TECH_RADAR_REDOUBT_DAMAGE_BONUS) > 0)
			{
				chatMessage += UIMarkup.errorColor + "- " + this.ec.pm.GetTotalStat(TagEnum.TECH_RADAR_REDOUBT_DAMAGE_BONUS) + "% ";
			}
			
			if (!string.IsNullOrEmpty(chatMessage))
			{
				this.ec.AddBubbleText(chatMessage + Main.GetInstance().miscMessagesMgr.GetWithLoc("radar_tech_damage_bonus"));
			}
		}
	}
	
	/// <summary>
	/// Sets the flag read by GetDamageBonus; the bubble follows the same conditions as
	/// OnRoadConnectionBuffRemove.
	/// </summary>
	public void OnRoadConnectionBuffAdd(bool showMessage) 
	{
		this.m_isConnectedToTownHall = true;
		if (showMessage && !GlobalVars.inMapEditorMode && GlobalVars.isWorldFinishedPopulating)
		{
			string chatMessage = string.Empty;
			
			if (this.ec.HasTag(TagEnum.tower_redoubt) && this.ec.pm.GetTotalStat(TagEnum.TECH_RADAR_REDOUBT_DAMAGE_BONUS) > 0)
			{
				chatMessage += UIMarkup.greenColor + "+ " + this.ec.pm.GetTotalStat(TagEnum.TECH_RADAR_REDOUBT_DAMAGE_BONUS) + "% ";
			}
			
			if (!string.IsNullOrEmpty(chatMessage))
			{
				this.ec.AddBubbleText(chatMessage + Main.GetInstance().miscMessagesMgr.GetWithLoc("radar_tech_damage_bonus"));
			}
		}
	}

	#region Members

	public bool m_DEBUG_DISABLE_CANNONS;

	private float m_sigmaDelta;

	private float m_range;

	private EntityController ec;
	
	private StatsHelper2 m_stats;
	
	private bool m_lockdown;
	
	private float m_durationLockdown;
	
	private float m_startLockdownTime;
	
	private bool m_suppressed;
	
	private float m_durationSuppressed;
	
	private float m_startSuppressedTime;
	
	private int m_suppressedAmount;
	
	/// <summary>
	/// Runs only while the entity is alive, away from peaceful home, and not upgrading; lockdown
	/// and suppression start times are taken from it.
	/// </summary>
	private float m_attackTime;
	
	private float m_damageDealt;
	
	private bool m_isBoosted;
	
	private bool m_isConnectedToTownHall;
	
	/// <summary>
	/// Cleared when the target dies; for non-flamethrowers it is re-chosen on each firing pass
	/// where it is null or out of range.
	/// </summary>
	private EntityController m_currentTarget;
	
	private bool mPlayingAoeParticle;

	// extra fields for defensive_flamethrower pulses
	float m_pulse_sigma_delta; // seconds elapsed in the current pulse

	/// <summary>
	/// Used both as the firing interval while pulsing and to count particles for the pulse damage
	/// figure.
	/// </summary>
	const float PULSE_RATE = 0.1f; // seconds between each particle
	const float MIN_PULSE_DURATION = 1.0f;
	const float MIN_PULSE_COOLDOWN = 1.0f;

	// duration of attack
	float m_pulse_duration = 2.0f;
	// time between attacks
	float m_pulse_cooldown = 2.0f;

	/// <summary>
	/// StartPulseAttack moves ready to pulsing; GetPulseFireRate moves pulsing to cooldown and
	/// cooldown back to ready.
	/// </summary>
	public enum EPulseState
	{
		ready,
		pulsing,
		cooldown
	}

	EPulseState m_pulse_state;
	/// <summary>
	/// Set when a pulse starts; it is aimed at and used for the arc test whenever the flamethrower
	/// has no live target.
	/// </summary>
	Vector3 m_last_pulse_target_location;
	#endregion
}
