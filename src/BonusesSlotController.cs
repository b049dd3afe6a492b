/*
 * Fills one reward slot in a reward-choice or league bonus window: title, amount and icon, a claim
 * click on the whole slot, an info button click and a delayed scale-in. Both public Init overloads
 * turn their reward into a string key plus value and give InitSlot a claim action that hides their
 * own window and passes count to the window's OnComplete. InitSlot sorts the key into mystery box,
 * artifact, museum currency or plain item; the first two carry a MysteryBox or Artifact as value,
 * the rest a number. Oil and museum-currency claims are refused with a message when
 * Util.ShouldShowOil or Util.HasActiveMuseum fails, and the slot then shows DEAD sprites.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BonusesSlotController : MonoBehaviour
{
	public UILabel titleLabel;
	public UILabel amountLabel;
	public UILabel claimButtonLabel;
	public UISprite claimButtonSprite;
	public UISprite iconSprite;
	public tkUISprite iconSpriteTK;
	public UISprite backgroundSprite;
	public GameObject flagTroopContainer;
	public UISprite troopSprite;
	private List<tkUISprite> iconSprites;
	private GameObject iconParent;
	public UILabel videoRewardTitleLabel;
	public GameObject infoButton;
	
	/// <summary>
	/// The reward is passed on as given; count is both the value given to OnComplete and the slot
	/// position that picks the reveal delay.
	/// </summary>
	public void Init(ChooseRewardWinController Lb, KeyValuePair<string, object> reward, int count) {
		InitSlot(reward, count, () => {
			WinMgr.GetInstance().HideChooseRewardWin();
			if(Lb.OnComplete != null) {
				Lb.OnComplete(count);
			}
		});
	}

	/// <summary>
	/// A league reward: the tag and amount shown as an inventory reward; claiming it closes the
	/// league bonus window and hands the slot's position to its OnComplete.
	/// </summary>
	public void Init(LeagueBonusWinController Lb, KeyValuePair<TagEnum, int> reward, int count) {
		InitSlot(new KeyValuePair<string, object>(Tag.GetStringFromTag(reward.Key), reward.Value), count, () => {
			WinMgr.GetInstance().HideLeagueBonusWin();
			if(Lb.OnComplete != null) {
				Lb.OnComplete(count);
			}
		});
	}

	/// <summary>
	/// Can run again on the same slot: the cloned icon parent and sprite list are kept between
	/// calls, and each call replaces both click handlers rather than adding to them.
	/// </summary>
	private void InitSlot(KeyValuePair<string, object> reward, int count, Action onClaim) {
		if(iconSpriteTK != null) {
			if(iconSprites == null) {
				iconSprites = new List<tkUISprite>();
			}
			
			if(iconParent == null) {
				// Made only once: a copy of iconSpriteTK under the same parent and at its local
				// position, later handed to Util.SetUISprite as the holder for image-config icons.
				iconParent = NGUITools.AddChild(iconSpriteTK.transform.parent.gameObject, iconSpriteTK.gameObject);
				iconParent.transform.localPosition = iconSpriteTK.transform.localPosition;
			}
			NGUITools.SetActive(iconSprite.gameObject, true);
			NGUITools.SetActive(iconParent, false);
			NGUITools.SetActive(iconSpriteTK.gameObject, false);
		}
		
		UIEventListener.Get(this.gameObject).onClick = go => {
			DBG.AddEventHistory("league_bonustwo_click");
			// Mystery boxes and artifacts skip these checks; other keys are parsed to a tag to
			// test whether that feature is available.
			if(!Util.IsMysteryBox(reward.Key) && !Util.IsArtifact(reward.Key)) {
				string rewardKey;
				int rewardAmt = Util.ParseInventoryKey(reward.Key, out rewardKey);
				TagEnum tag = Tag.GetTagFromString(rewardKey);
				// Returning here skips onClaim, so the window stays open and OnComplete is not
				// called.
				if (tag == TagEnum.OIL && ! Util.ShouldShowOil()) {
                   GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("refinery_required"));
                   return;
				}
				else if(Util.IsMuseumCurrency(rewardKey) && !Util.HasActiveMuseum()){
					GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("requires_museum"));
					return;
				}
			}

			onClaim();
		};
		
		// The casts below rely on reward.Value being a MysteryBox or Artifact for those key kinds;
		// any other key shows info for its parsed key and amount.
		UIEventListener.Get(infoButton).onClick = go =>{
			
			DBG.AddEventHistory("bonus_slot_infoButton");
			
			if(Util.IsMysteryBox(reward.Key)){
				MysteryBox box = (MysteryBox)reward.Value;
				WinMgr.GetInstance().ShowMysteryBoxWinInfoOnly(box);
			}
			else if(Util.IsArtifact(reward.Key)){
				Artifact artifact = (Artifact)reward.Value;
				WinMgr.GetInstance().ShowArtifactWin(artifact, true, false);		
			}
			else 
			{
				string rewardKey;
				int rewardAmt = Util.ParseInventoryKey(reward.Key, out rewardKey);
				WinMgr.ShowInfo(rewardKey, rewardAmt);				
			}	
			
		};		
		
		// "SETTING UP REWARDS REVEAL ANIMATION"
		
		this.gameObject.transform.localScale = Vector3.zero;
		
		// Count 2 waits 0.3 s, count 1 waits 0.2 s, any other count, including 0 or 3, waits 0.1
		// s; the zero scale set above hides the slot until the TweenScale enabled at the end of
		// this method grows it.
		if(count == 2) {
			this.gameObject.GetComponent<TweenScale>().delay = 0.3f;
		}	
		else
		if(count == 1) {
			this.gameObject.GetComponent<TweenScale>().delay = 0.2f;
		}		
		else {
			this.gameObject.GetComponent<TweenScale>().delay = 0.1f;
		}

		string rewardKeyString;
		int rewardAmount = Util.ParseInventoryKey(reward.Key, out rewardKeyString);
		
		bool isMysteryBox = Util.IsMysteryBox(rewardKeyString);		
		bool isArtifact = Util.IsArtifact(rewardKeyString);
		bool isMuseumCurrency = Util.IsMuseumCurrency(rewardKeyString);
		
		// Title and amount come from the box object; an empty box sprite name leaves the icon
		// untouched.
		if(isMysteryBox) {
			MysteryBox box = (MysteryBox)reward.Value;
			titleLabel.text = box.displayName;
			amountLabel.text = NumericFormatter.ToDelimitedString(box.amount);
			
			string rewardAssetName = box.sprite;
			if(!String.IsNullOrEmpty(rewardAssetName)) {
				iconSprite.SetUISpriteNameUsingXmlId(rewardAssetName);
				WinMgr.MakePixelPerfectTimesPercent(iconSprite, 1.0f);
			}	
		} 
		else if(isArtifact) {
			Artifact artifact = (Artifact)reward.Value;
			titleLabel.text = artifact.displayName;
			amountLabel.text = "";
			
			string rewardAssetName = artifact.spriteName;
			iconSprite.SetUISpriteNameUsingXmlId(rewardAssetName);
			WinMgr.MakePixelPerfectTimesPercent(iconSprite, 1.0f);
		}
		else if(isMuseumCurrency) {			
			TagEnum tagEnum = Tag.GetTagFromString(rewardKeyString);
			titleLabel.text = UIMarkup.GetResourceTextName(tagEnum);
			int amt = Convert.ToInt32(reward.Value);
			amountLabel.text = NumericFormatter.ToDelimitedString(amt);
			
			string rewardAssetName = rewardKeyString.ToLower();
			iconSprite.SetUISpriteNameUsingXmlId(rewardAssetName);
			WinMgr.MakePixelPerfectTimesPercent(iconSprite, 1.0f);
			
			if(!Util.HasActiveMuseum()){
				claimButtonSprite.spriteName = "ButtonDEAD";
				backgroundSprite.spriteName = "buildingBackgroundDEAD";
			}
		}
		else {			
			// The title is the display name plus the localized shipment word, and the amount is
			// reward.Value, which Convert.ToInt32 must be able to convert.
			string displayName = WinMgr.GetDisplayNameTextOnly(rewardKeyString, rewardAmount);
			int amt = Convert.ToInt32(reward.Value);
			titleLabel.text = displayName + " " + Main.GetInstance().miscMessagesMgr.GetWithLoc("leaderboard_bonuses_shipment");
			amountLabel.text = NumericFormatter.ToDelimitedString(amt);
			
			UIImageConfig uiImageConfig = WinMgr.GetImageConfig(rewardKeyString);
			
			string rewardAssetName = WinMgr.GetInventoryIcon(rewardKeyString, rewardAmount);
			if(!String.IsNullOrEmpty(rewardAssetName)) {
				
				TagEnum tagEnum = Tag.GetTagFromString(rewardKeyString);			
				float textureScaleFactor = TKUIScaleHelperConfig.GetInventoryScale(tagEnum);
				
				// An image config takes priority over the troop and plain icon paths: the plain
				// sprite is hidden and the icon is built through the TK sprite and its cloned
				// parent.
				if(uiImageConfig != null){
					NGUITools.SetActive(iconSprite.gameObject, false);
					Util.SetUISprite(tagEnum, rewardAmount, iconSpriteTK, iconParent, iconSprites, uiImageConfig, textureScaleFactor);
				}
				else if (Util.IsTroopSpell(tagEnum) && flagTroopContainer != null && troopSprite != null) {
					// Shows the spell's first summoned troop, by key, level and nation, inside the
					// flag container instead of the spell icon.
					if (Util.ShouldShowTroopFlagContainer(tagEnum)) {
						NGUITools.SetActive(flagTroopContainer, true);
						NGUITools.SetActive(iconSprite.gameObject, false);
						
						SpellEffectConfig summonEffect = SpellConfig.GetSummonTroopEffect(tagEnum);
						rewardAssetName = Util.GetUnitSpriteName(summonEffect.summonedTroopKeys[0], summonEffect.summonedTroopLevels[0].Get(ref SpellEffectConfig.spellEffectConfigCoefficients), Tag.GetStringFromTag(summonEffect.summonedTroopNations[0]));
						
						troopSprite.SetUISpriteNameUsingXmlId(rewardAssetName);
						WinMgr.MakePixelPerfectTimesPercent(troopSprite, textureScaleFactor);
					}
					else {
						NGUITools.SetActive(flagTroopContainer, false);
						NGUITools.SetActive(iconSprite.gameObject, true);
						iconSprite.SetUISpriteNameUsingXmlId(rewardAssetName);
						WinMgr.MakePixelPerfectTimesPercent(iconSprite, textureScaleFactor);
					}
				}
				else {
					iconSprite.SetUISpriteNameUsingXmlId(rewardAssetName);
					WinMgr.MakePixelPerfectTimesPercent(iconSprite, textureScaleFactor);
				}
				
				if (tagEnum == TagEnum.OIL && !Util.ShouldShowOil()) {
					claimButtonSprite.spriteName = "ButtonDEAD";
					backgroundSprite.spriteName = "buildingBackgroundDEAD";
				}
			}
			// Set only in this branch: resources hide the info button, while other reward kinds
			// keep the button's previous state.
			infoButton.SetActive(!Util.IsResource(Tag.GetTagFromString(rewardKeyString)));
		}	
		
		claimButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("leaderboard_bonuses_claim");
		
		(base.GetComponent<TweenScale>()).enabled = true;
	}
}
