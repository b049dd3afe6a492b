using UnityEngine;


public class FlavorTextMgr
{
    public FlavorTextMgr()
    {
    }

    /// <summary>
    /// Find flavor text by id. Returned value is localized;
    /// </summary>
    public string GetWithLoc(string id)
    {
        if (Main.gameConfig.flavorTexts.ContainsKey(id))
        {
            return Main.gameConfig.flavorTexts[id].GetText();
        }
        return string.Empty;
    }
}
