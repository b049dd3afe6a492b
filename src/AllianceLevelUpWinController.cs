/*
 * Drives the alliance level-up popup. Init sets the fixed labels and the close handler. UpdateUI
 * then fills the title, the unlocked perk and the crest for a given level, and previews the next
 * level's perk when there is one.
 */
using UnityEngine;

public class AllianceLevelUpWinController : MonoBehaviour
{
    // Instance variables
    public UILabel titleLabel;
    public GameObject closeButton;
    public UILabel closeButtonLabel;
    public UISprite flagSprite;
    public UILabel perkUnlockedLabel;
    public UILabel perkTitleLabel;
    public UILabel perkDescriptionLabel;
    public UILabel comingNextLabel;
    public UILabel comingNextDescriptionLabel;

	public void Init()
	{
		closeButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_gift_button");
		perkUnlockedLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_perk_unlocked");
        
        UIEventListener.Get(closeButton).onClick = delegate(GameObject go) {
            WinMgr.GetInstance().HideAllianceLevelUpWin();
        };
	}
	
	public void UpdateUI(int level)
	{
        // The perk is looked up by the new level itself, so level 4 shows the perk configured for
        // level 4.
        AlliancePerkConfig unlockedPerk = Main.gameConfig.alliancePerksConfig.GetAlliancePerk(level);
        
        titleLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_level_up_title"), level);
        perkTitleLabel.text = unlockedPerk.GetDisplayName();
        perkDescriptionLabel.text = unlockedPerk.GetDescription();
        
		flagSprite.SetUISpriteNameUsingXmlId(Main.GetInstance().pm.GetAllianceCrestSprite());
		
        // Below the max level, the next perk (level + 1) is previewed, so level 4 with maxLevel 10
        // previews perk 5. At the max level both labels are blanked, so text from an earlier call
        // doesn't remain.
        if (level < Main.gameConfig.allianceLevelsConfig.maxLevel)
        {
            AlliancePerkConfig nextPerk = Main.gameConfig.alliancePerksConfig.GetAlliancePerk(level + 1);
            comingNextLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_level_up_coming_soon");
            comingNextDescriptionLabel.text = nextPerk.GetDescription();
        }
        else {
            comingNextLabel.text = string.Empty;
            comingNextDescriptionLabel.text = string.Empty;
        }
    }
}
