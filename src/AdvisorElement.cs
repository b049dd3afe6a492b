/// <summary>
/// Describes one advisor suggestion, either an entity tag or, when the tag is none, a tech string
/// ID, with its category, priority, level and crown, resource and citizen costs. Each instance,
/// copies included, takes a fresh sequence number from a shared static counter, which
/// AdvisorElementComparer uses as its last tie-breaker.
/// </summary>
public class AdvisorElement
{
    /// <summary>
    /// Shared by all instances and incremented before it is assigned, so if nothing else sets it,
    /// the first element built gets ID 1.
    /// </summary>
    public static int UNIQUE_COUNTER;
    public bool m_bIsUpgrade;
    public bool m_bHasRampingCost;
    public EAdvisorCategory m_category;
    public short m_priority;
    public TagEnum m_entityID;
    public TagEnum m_resourceCostType;
    public int m_uniqueID;
    public int m_level;
    public int m_crownCost;
    public int m_resourceCost;
    public int m_citizenCost;
    public int m_ageReq;
    public int m_numInstances;
    public string m_stringID;

    public AdvisorElement(
      TagEnum tag,
      EAdvisorCategory category,
      EAdvisorPriority priority,
      int levelsUpgradeCost = -1,
      int levelsRampingCost = -1)
    {
        this.m_entityID = tag;
        this.m_resourceCostType = TagEnum.none;
        this.m_category = category;
        this.m_priority = (short)priority;
        this.m_level = 0;
        // An upgrade level takes precedence over a ramping level. For example, (3, 5) gives level
        // 3, (-1, 5) gives 5, and (-1, -1) leaves 0. Neither argument sets the upgrade or ramping
        // flags.
        if (levelsUpgradeCost > -1)
            this.m_level = levelsUpgradeCost;
        else if (levelsRampingCost > -1)
            this.m_level = levelsRampingCost;
        this.m_crownCost = 0;
        this.m_resourceCost = 0;
        this.m_citizenCost = 0;
        this.m_ageReq = 0;
        this.m_numInstances = 1;
        this.m_uniqueID = AdvisorElement.UNIQUE_COUNTER = AdvisorElement.UNIQUE_COUNTER + 1;
        this.m_stringID = string.Empty;
        this.m_bIsUpgrade = false;
        this.m_bHasRampingCost = false;
    }

    public AdvisorElement(AdvisorElement toDeepCopy)
    {
        this.m_entityID = toDeepCopy.m_entityID;
        this.m_resourceCostType = toDeepCopy.m_resourceCostType;
        this.m_category = toDeepCopy.m_category;
        this.m_priority = toDeepCopy.m_priority;
        this.m_level = toDeepCopy.m_level;
        this.m_ageReq = toDeepCopy.m_ageReq;
        this.m_numInstances = toDeepCopy.m_numInstances;
        // The copy gets a new ID rather than the source's, so the comparer can still order a copy
        // and its source by ID.
        this.m_uniqueID = AdvisorElement.UNIQUE_COUNTER = AdvisorElement.UNIQUE_COUNTER + 1;
        this.m_crownCost = toDeepCopy.m_crownCost;
        this.m_resourceCost = toDeepCopy.m_resourceCost;
        this.m_citizenCost = toDeepCopy.m_citizenCost;
        this.m_stringID = toDeepCopy.m_stringID;
        this.m_bIsUpgrade = toDeepCopy.m_bIsUpgrade;
        this.m_bHasRampingCost = toDeepCopy.m_bHasRampingCost;
    }

    public string GetDisplayName()
    {
        string str = string.Empty;
        // Entity elements take their name from the entity config, and the rest from the tech
        // config keyed by m_stringID.
        if (this.m_entityID != TagEnum.none)
        {
            str = EntityConfig.Get(this.m_entityID).GetDisplayName((EntityController)null);
        }
        else
        {
            TechConfig techConfig = TechConfig.Get(this.m_stringID);
            str = techConfig.GetDisplayName();
        }
        return str;
    }
}
