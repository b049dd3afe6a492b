/*
 * Fills the labels of one account-sync slot panel. SetSelectSlot takes raw save values, picks a
 * load or overwrite title and formats each value for display, while SetConfirmSlot writes strings
 * that are already formatted under a fixed title.
 */
using UnityEngine;

public class AccountSyncSlotController : MonoBehaviour {
	public UILabel titleLabel;
	public UILabel nameLabel;
	public UILabel allianceLabel;
	public UILabel ageLabel;
	public UILabel nationLabel;
	public UILabel levelLabel;
	public UILabel medalLabel;
	public UILabel crownsLabel;
	
	//Different ways to update the labels based on if we load / overwrite / view the save confirmation modal
	public void SetSelectSlot(bool load, string name, string nation, int age, int crowns, int xp)
	{
		// The load flag picks only the title key; every other label is filled the same way for
		// load and overwrite.
		if(load)
		{
			this.titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("account_sync_load_title");
		}
		else
		{
			this.titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("account_sync_overwrite_title");
		}
		// The name is unescaped before it goes into the localized template.
		this.nameLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("account_sync_slot_name"), Util.TotallyUnEscape(name));
		this.nationLabel.text = nation;
		this.ageLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("account_sync_slot_age"), Age.GetAgeName(age));
		this.crownsLabel.text = NumericFormatter.ToDelimitedString(crowns);
		// The level is worked out from xp through GetLevel, so the raw xp is never shown.
		this.levelLabel.text = Main.GetInstance().pm.GetLevel(xp).ToString();
	}
	
	/// <summary>
	/// Values are written as-is with no localization or formatting, so callers must pass
	/// display-ready text.
	/// </summary>
	public void SetConfirmSlot(string name, string nation, string age, string crowns, string level)
	{
		this.titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("account_sync_selected_title");
		this.nameLabel.text = name;
		this.nationLabel.text = nation;
		this.ageLabel.text = age;
		this.crownsLabel.text = crowns;
		this.levelLabel.text = level;
	}
}
