/*
 * Gives read access to the special-deal settings on the controller's config. Each getter reads
 * ec.c.specialDealHelperConfig afresh on every call, so it reflects whichever config object is
 * current at that moment. The list getters return the config's own List instances, so a caller
 * that edits a returned list changes the config itself.
 */
using System.Collections.Generic;

public class SpecialDealHelper
{
    private EntityController ec;

    public SpecialDealHelper(EntityController ec)
    {
        this.ec = ec;
    }

    public int GetStoreId()
    {
        return ec.c.specialDealHelperConfig.GetStoreId();
    }

    public List<KeyValuePair<TagEnum, FuzzedInt>> GetResources()
    {
        return ec.c.specialDealHelperConfig.resources;
    }

    public List<KeyValuePair<TagEnum, FuzzedInt>> GetTroops()
    {
        return ec.c.specialDealHelperConfig.troops;
    }

    public List<KeyValuePair<TagEnum, FuzzedInt>> GetSpells()
    {
        return ec.c.specialDealHelperConfig.spells;
    }

    public List<KeyValuePair<TagEnum, FuzzedInt>> GetStats()
    {
        return ec.c.specialDealHelperConfig.stats;
    }

    public List<KeyValuePair<TagEnum, FuzzedInt>> GetEntities()
    {
        return ec.c.specialDealHelperConfig.entities;
    }

    public List<string> GetTechs()
    {
        return ec.c.specialDealHelperConfig.techs;
    }

    public string GetFTUE()
    {
        return ec.c.specialDealHelperConfig.ftue;
    }

    public void OnCompletePurchase()
    {
    }
}
