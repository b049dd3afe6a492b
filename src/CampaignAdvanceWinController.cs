/*
 * Runs the campaign victory popup: it lists the campaign rewards and either offers the next
 * campaign, names the age it needs, or reports all campaigns conquered. UpdateUI runs on every
 * enable, so the text follows the player's current age and campaign state each time the popup
 * opens. The dismiss button only hides the popup; the advance button acts only when the player's
 * age meets the next campaign's requirement, then grants rewards, moves to and loads the next
 * campaign, and refreshes the combat select window.
 */
using System.Text;
using UnityEngine;

public class CampaignAdvanceWinController : MonoBehaviour
{
	public GameObject advanceButton;
	public UISprite advanceSprite;
	public GameObject choice1Button;
	public UILabel choice1Label;
	public GameObject choice2Button;
	public UILabel choice2Label;
	public GameObject dontButton;
	public UILabel advanceButtonLabel;
	
	public UILabel titleLabel;
	public UILabel bodyLabel;
	public UILabel rewardLabel;
	
	public void Start() {
		InputHandler dontIH = dontButton.AddComponent<InputHandler>();
		dontIH.OnClickEventCallback += () => {
			DBG.AddEventHistory("campaign_advance_dontih_click");
			NGUITools.SetActive(this.gameObject, false);
		};
		
		InputHandler advanceIH = advanceButton.AddComponent<InputHandler>();
		advanceIH.OnClickEventCallback += () => {
			// Below the required age the click does nothing and the popup stays open with its grey
			// advance sprite.
			if(Main.GetInstance().pm.GetAge() >= GetCampaignMgr().GetNextCampaignAgeRequirement()) {
				DBG.AddEventHistory("campaign_advance_click");
				NGUITools.SetActive(this.gameObject, false);
				AdvanceToNextCampaign();
			}
		};
	}
	
	public void OnEnable() {
		UpdateUI();
	}
	
	public void CloseAll() {
		WinMgr.GetInstance().SetActiveAnimated(this.gameObject, false);
	}
	
	public void UpdateUI() {
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("campaign_victory");

		StringBuilder rewardString = new StringBuilder();
		rewardString.Append(Main.GetInstance().miscMessagesMgr.GetWithLoc("campaign_rewards")).Append(": ");
		
		// Each reward appends its formatted amount, its resource icon and a space after the
		// localized heading and colon; with no rewards only the heading shows.
		foreach(DeltaConfig deltaConfig in GetCampaignMgr().GetCampaignRewards()) {
			rewardString
				.Append(NumericFormatter.ToDelimitedString(deltaConfig.GetAmount()))
				.Append(UIMarkup.GetResourceTextIcon(deltaConfig.tag))
				.Append(" ");
		}

		rewardLabel.text = rewardString.ToString();
		if(GetCampaignMgr().HasNextCampaign()) {			
			if(Main.GetInstance().pm.GetAge() < GetCampaignMgr().GetNextCampaignAgeRequirement()) {
				bodyLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("campaign_advance_unlock"), Age.GetAgeName(GetCampaignMgr().GetNextCampaignAgeRequirement()));
				advanceSprite.color = Color.grey;
			}
			else {
				bodyLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("campaign_advance"), GetCampaignMgr().GetCampaignName(GetCampaignMgr().GetNextCampaign()));
				advanceSprite.color = Color.green;
			}
			advanceButton.SetActive(true);
		}
		else {
			bodyLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("campaign_all_conquered");
			advanceButton.SetActive(true);
		}
	}
	
	/// <summary>
	/// Rewards are granted before the current campaign changes, and LoadCampaign runs before the
	/// combat select window is redrawn.
	/// </summary>
	public void AdvanceToNextCampaign() {
		GetCampaignMgr().GiveCampaignRewards();
		GetCampaignMgr().AdvanceToNextCampaign();
		GetCampaignMgr().LoadCampaign();
		
		WinMgr.GetInstance().combatSelectWin.UpdateUI(true);
	}
	
	public CampaignMgr GetCampaignMgr() {
		return Main.GetInstance().campaignMgr;
	}
}
