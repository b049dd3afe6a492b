using UnityEngine;

/// <summary>
/// Something with a running timer the player can speed up: an entity's job, a library tech, an
/// armory research, a university skill, an expedition or an artifact upgrade. Exactly one of the
/// fields is set before Init; the rest is read from where that thing runs.
/// </summary>
public class SpeedableTarget
{
	public EntityController ec;
	public LibraryTech tech;
	public TagEnum research = TagEnum.NULL;
	public MasterySkillConfig mastery;
	public int expedition = -1;
	public Artifact artifact;

	private double m_timeLeft;

	/// <summary>
	/// Finds the entity the research runs in and reads the time left.
	/// </summary>
	public void Init()
	{
		if (ec == null)
		{
			if (IsTech())
			{
				ec = Main.GetInstance().tagQuery.GetOne(TagEnum.library);
			}
			else if (IsResearch())
			{
				ec = Main.GetInstance().tagQuery.GetOne(TagEnum.armory);
			}
			else if (IsMastery())
			{
				ec = Main.GetInstance().tagQuery.GetOne(TagEnum.university);
			}
			else if (IsExpedition())
			{
				ec = Main.GetInstance().tagQuery.GetOne(TagEnum.port);
			}
		}
		SetTime();
	}

	public bool IsEntity() { return tech == null && research == TagEnum.NULL && mastery == null && expedition < 0 && artifact == null && ec != null; }
	public bool IsTech() { return tech != null; }
	public bool IsResearch() { return research != TagEnum.NULL; }
	public bool IsMastery() { return mastery != null; }
	public bool IsExpedition() { return expedition >= 0; }
	public bool IsArtifact() { return artifact != null; }

	public bool IsSpeedUpInFlight()
	{
		return GlobalVars.SpeedUpInFlight > 0;
	}

	/// <summary>
	/// Reads the time left again (called each frame the timer is shown).
	/// </summary>
	public void SetTime()
	{
		PlayerModel pm = Main.GetInstance().pm;
		if (IsArtifact())
		{
			m_timeLeft = artifact.upgradeEndTimeSeconds - Main.getTime();
		}
		else if (IsExpedition())
		{
			m_timeLeft = pm.sm.GetExpeditionRemainingTime(pm.sm.GetExpeditionIdxById(expedition));
		}
		else if (ec == null)
		{
			m_timeLeft = 0.0;
		}
		else if (IsTech())
		{
			LibraryTech second = ec.GetTechBeingResearched(false);
			bool firstSlot = second == null || second.id != tech.id;
			m_timeLeft = ec.GetLibraryResearchTimeLeft(firstSlot);
		}
		else if (IsResearch())
		{
			m_timeLeft = ec.GetArmoryResearchTimeLeft(ec.GetItemBeingResearched(true) == research);
		}
		else if (IsMastery())
		{
			m_timeLeft = ec.GetMasteryResearchTimeLeft(mastery);
		}
		else
		{
			m_timeLeft = ec.GetJobTimeLeft();
		}
		m_timeLeft = System.Math.Max(0.0, m_timeLeft);
	}

	public double GetTimeLeft()
	{
		return m_timeLeft;
	}

	/// <summary>
	/// Gems to finish now: the time left at the usual rate.
	/// </summary>
	public int GetGemsCost()
	{
		return BuyoutCalculator.ConvertTimeToGems(m_timeLeft);
	}

	/// <summary>
	/// The citizens the job holds, with the player's bonuses.
	/// </summary>
	public int GetCitizenCost()
	{
		PlayerModel pm = Main.GetInstance().pm;
		if (IsMastery())
		{
			return mastery.GetCitizenCostWithBonus(pm);
		}
		if (IsExpedition())
		{
			return ExpeditionConfig.Get(expedition).GetCitizensWithBonus(pm);
		}
		if (IsEntity())
		{
			return ec.NumCitizensConsumed();
		}
		return 0;
	}

	/// <summary>
	/// The citizens the job holds before bonuses.
	/// </summary>
	public int GetCitizenCostOriginal()
	{
		if (IsMastery())
		{
			return mastery.civilianCost;
		}
		if (IsExpedition())
		{
			return ExpeditionConfig.Get(expedition).citizens;
		}
		return GetCitizenCost();
	}

	public string GetDisplayName()
	{
		if (IsArtifact()) return artifact.displayName;
		if (IsTech()) return TechConfig.Get(tech.id).GetDisplayName();
		if (IsMastery()) return mastery.GetDisplayName();
		if (IsExpedition()) return ExpeditionConfig.Get(expedition).GetDisplayName();
		if (IsResearch()) return Util.GetDisplayName(research);
		return ec != null ? Util.GetDisplayName(ec.entityId) : string.Empty;
	}

	/// <summary>
	/// The level the job brings the thing to.
	/// </summary>
	public int GetLevel()
	{
		PlayerModel pm = Main.GetInstance().pm;
		if (IsArtifact()) return artifact.level + 1;
		if (IsMastery()) return pm.sm.GetMasterySkillLevel(mastery.id) + 1;
		if (IsResearch()) return pm.GetTroopLevel(research) + 1;
		if (IsEntity()) return ec.GetLevel() + 1;
		return 0;
	}

	/// <summary>
	/// The ui image id of the thing.
	/// </summary>
	public string GetSpriteId()
	{
		if (IsArtifact()) return artifact.spriteName;
		if (IsTech()) return TechConfig.Get(tech.id).GetName();
		if (IsMastery()) return mastery.spriteA;
		if (IsExpedition()) return ExpeditionConfig.Get(expedition).spriteName;
		if (IsResearch()) return Tag.GetStringFromTag(research);
		return ec != null ? Tag.GetStringFromTag(ec.entityId) : string.Empty;
	}

	/// <summary>
	/// Whether a speed-up item may be used on this: an item with no type works on anything, else
	/// its types name a tag of the building the job runs in (library, armory, university, port,
	/// or the entity itself), which must also pass the item's include and exclude lists.
	/// </summary>
	public bool IsConsumableValid(ConsumableConfig config)
	{
		if (config == null)
		{
			return false;
		}
		if (IsArtifact())
		{
			// An artifact is in no building: only general speed-ups (no type) work on it.
			return config.types.Contains(TagEnum.NULL);
		}
		if (ec == null)
		{
			return false;
		}
		bool typeMatches = config.types.Contains(TagEnum.NULL);
		foreach (TagEnum type in config.types)
		{
			if (ec.HasTag(type))
			{
				typeMatches = true;
			}
		}
		return typeMatches && config.IsEntityIncluded(ec);
	}
}
