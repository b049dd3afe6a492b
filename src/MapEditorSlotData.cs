/*
 * Groups entity controllers into slots for a map editor list. Each slot is seeded from one entity,
 * copying its display name, tag and level, and then collects further entities that IsEntityMatch
 * accepts. The comparer orders slots by name, then by the level of their first entities.
 */
using System.Collections;
using System.Collections.Generic;

public class MapEditorSlotData
{
    public string   m_name;

    public TagEnum  m_tag;

    public int      m_level;

    /// <summary>
    /// Entities in this slot. The first one stands for the whole slot in matching and sorting.
    /// </summary>
    List<EntityController> m_ecs;

    public MapEditorSlotData(EntityController entity)
    {
        // Name, tag and level are taken once from the seeding entity and are not updated when
        // entities are added or removed.
        m_name  = entity.GetDisplayName();
        m_tag   = entity.entityId;
        m_level = entity.GetLevel();

        m_ecs = new List<EntityController>();
        m_ecs.Add(entity);
    }

    public EntityController GetFirstEntity()
    {
        if (m_ecs.Count > 0)
            return m_ecs[0];
        return null;
    }

    public bool HasEntity(EntityController ec)
    {
        return m_ecs.Contains(ec);
    }

    public void AddEntity(EntityController ec)
    {
        // Adding an entity already in the slot does nothing, so GetQuantity counts distinct
        // entries.
        if (m_ecs.Contains(ec))
        {
            return;
        }

        m_ecs.Add(ec);
    }

    public void RemoveEntity(EntityController ec)
    {
        if (m_ecs.Contains(ec))
        {
            m_ecs.Remove(ec);
        }
        else
        {
            // Removing an absent entity only logs a warning and leaves the list unchanged.
            DBG.Log("Trying to remove element that does not exist", DBG.LogSeverity.WARN);
        }
    }

    public int GetQuantity()
    {
        return m_ecs.Count;
    }

    public string GetQuantityString()
    {
        // A single entity shows no count, while three entities give "x3".
        if (m_ecs.Count > 1)
            return "x" + m_ecs.Count.ToString();
        return string.Empty;
    }

    public bool IsEntityMatch(EntityController ec)
    {
        // Any two goody ruin variants match whatever their levels, and so do the two regular gold
        // mine tags. Otherwise tag and level must both be equal, so level 2 and level 3 of one tag
        // go in separate slots.
        if (IsGoodyRuin(ec) && IsGoodyRuin(GetFirstEntity()))
            return true;

        if (IsRegularGoldMine(ec) && IsRegularGoldMine(GetFirstEntity()))
            return true;

        return GetFirstEntity().entityId == ec.entityId && GetFirstEntity().GetLevel() == ec.GetLevel();
    }

    public bool IsRegularGoldMine(EntityController ec)
    {
        switch (ec.entityId)
        {
        case TagEnum.GoldMine:
        case TagEnum.GoldMine2:
            return true;
        default:
            return false;
        }
    }

    public bool IsGoodyRuin(EntityController ec)
    {
        switch (ec.entityId)
        {
            case TagEnum.GoodyRuins:
            case TagEnum.GoodyRuins2:
            case TagEnum.GoodyRuins3:
            case TagEnum.GoodyRuins4:
            case TagEnum.GoodyRuins5:
            case TagEnum.GoodyRuins6:
                return true;
            default:
                break;
        }

        return false;
    }
}

public class CompareMapEditorSlotsData : IComparer<MapEditorSlotData>
{
    public int Compare(MapEditorSlotData x, MapEditorSlotData y)
    {
        int result = string.Compare(x.m_name, y.m_name);
        if (result == 0)
        {
            // Equal names with different tags compare as less, whichever argument comes first.
            if (x.m_tag != y.m_tag)
                return -1;

            // With equal name and tag, lower first-entity level sorts first.
            if (x.GetFirstEntity().GetLevel() > y.GetFirstEntity().GetLevel())
                return 1;
            else if (x.GetFirstEntity().GetLevel() == y.GetFirstEntity().GetLevel())
                return 0;
            else
                return -1;
        }

        return result;
    }
}
