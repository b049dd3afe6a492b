/*
 * Shows one perk row. Init fills the labels from its config and keeps the perk's level, and
 * UpdateUI turns the title green once the clan's level reaches it.
 */
using UnityEngine;

public class AlliancePerksWinSlotController : MonoBehaviour
{
    // Instance variables
    public UILabel titleLabel;
	public UILabel descriptionLabel;
    public UILabel levelTitleLabel;
    public UILabel levelLabel;

    int m_level;
    Color m_orignialTitleColor;

    public void Init(AlliancePerkConfig config)
    {
        titleLabel.text = config.GetDisplayName();
        descriptionLabel.text = config.GetDescription();
        levelTitleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("leaderboard_level_label");
        m_level = config.level;
        levelLabel.text = m_level.ToString();
        // The prefab's title colour is saved so UpdateUI can restore it for perks still above the
        // clan's level, for example when a lower-level clan is shown after a higher one.
        m_orignialTitleColor = titleLabel.color;
    }
    
    public void UpdateUI(Clan2 clan)
    {
        if (clan.level >= m_level)
        {            
            titleLabel.color = new Color(0.45f, 1.0f, 0.5f, 1.0f);
        }
        else {
            titleLabel.color = m_orignialTitleColor;
        }
    }

    public int GetLevel() {
        return m_level;
    }
}
