/*
 * Draws one node of the campaign map from its config and the campaign manager's state. Init stores
 * both, sets the localized name and collects star and star-slot sprites; it must run before
 * UpdateUI. UpdateUI picks one of four looks in order: not attackable, conquered with star slots
 * and earned stars, reachable with large label and ping, or locked with lock icon and faint
 * backing. It then resets and rescales the node sprite, at once or one frame later.
 */
using System.Collections.Generic;
using UnityEngine;

public class CampaignDotController : MonoBehaviour
{
	public UILabel label;
	public UISprite sprite;
	public UISprite lockSprite;
	public UISprite backingSprite;
	public UISprite pingSprite;
	public GameObject starSlotsContainer;
	public GameObject starsContainer;
	
	private List<UISprite> starSlots;
	private List<UISprite> stars;
	
	private string m_spritename;
	private CampaignDotConfig m_dot;
	private CampaignMgr m_campaignMgr;
	private bool isScaling = false;
	
	public void Init(CampaignMgr campaignMgr, CampaignDotConfig dot) {
		this.m_campaignMgr = campaignMgr;
		this.m_dot = dot;
		this.m_spritename = this.m_dot.spriteName;
		this.label.text = LocMgr.instance.Get(this.m_dot.displayNameID);
		
		starSlots = new List<UISprite>();
		stars = new List<UISprite>();

		// Only direct children carrying a UISprite are collected, in child order; a missing
		// container leaves its list empty, so later star loops do nothing.
		if(starsContainer != null) {
			for(int i = 0; i < starsContainer.transform.childCount; i ++) {
				GameObject obj = starsContainer.transform.GetChild(i).gameObject;
				UISprite sprite = obj.GetComponent<UISprite>();
				if(sprite != null) {
					stars.Add(sprite);
				}
			}
		}
		
		if(starSlotsContainer != null) {
			for(int i = 0; i < starSlotsContainer.transform.childCount; i ++) {
				GameObject obj = starSlotsContainer.transform.GetChild(i).gameObject;
				UISprite sprite = obj.GetComponent<UISprite>();
				if(sprite != null) {
					starSlots.Add(sprite);
				}
			}
		}
		
		// The pulse tween starts off; UpdateUI never turns it on, and the reachable branch is the
		// only one that leaves it as it is.
		this.sprite.GetComponent<TweenScale>().enabled = false;
	}
	
	public CampaignDotConfig GetDot() {
		return this.m_dot;
	}
	
	public void UpdateUI(bool onClick = true) {
		// Branches are checked in this order, so a dot with canAttack false takes this look even
		// if it is conquered or reachable.
		if(!this.m_dot.canAttack) {
			this.sprite.spriteName = this.m_spritename;
			this.sprite.color = new Color32(152, 197, 255, 255);
			this.pingSprite.enabled = false;
			this.sprite.GetComponent<TweenScale>().enabled = false;
			this.label.color = new Color32(150, 190, 255, 255);
			this.label.fontSize = 48;
			this.label.effectStyle = UILabel.Effect.ShadowAndOutline;
			this.lockSprite.gameObject.SetActive(false);
			
			foreach(UISprite star in starSlots) {
				star.gameObject.SetActive(false);
			}
						
			foreach(UISprite star in stars) {
				star.gameObject.SetActive(false);
			}
			
		}
		else if(this.m_campaignMgr.IsConquered(this.m_dot.id)) {
			this.sprite.spriteName = this.m_spritename;
			this.sprite.color = new Color32(152, 197, 255, 255);
			this.sprite.GetComponent<TweenScale>().enabled = false;
			this.pingSprite.enabled = false;
			this.label.color = new Color32(150, 190, 255, 255);
			this.label.fontSize = 48;
			this.label.effectStyle = UILabel.Effect.ShadowAndOutline;
			this.lockSprite.gameObject.SetActive(false);
			
			foreach(UISprite star in starSlots) {
				star.gameObject.SetActive(true);
			}
			
			int ctr = 0;
			// Stars earned are read as a STARS resource under the current campaign, an underscore
			// and the dot id; that many stars are shown in child order, so progress 2 with three
			// stars shows the first two and hides the third.
			string test = Main.GetInstance().campaignMgr.GetCurrentCampaign() + "_" + this.m_dot.id;
			int progress = Main.GetInstance().campaignMgr.GetResourceForCampaign(test, TagEnum.STARS);
			foreach(UISprite star in stars) {
				if(ctr < progress){
					star.gameObject.SetActive(true);
				}
				else{
					star.gameObject.SetActive(false);
				}

				ctr++;
			}
		}
		else if(this.m_campaignMgr.CanBeReached(this.m_dot)) {
			this.sprite.spriteName = this.m_spritename;
			this.sprite.color = new Color32(255, 255, 255, 255);
			this.label.color = new Color32(255, 252, 213, 255);
			this.label.fontSize = 64;
			this.pingSprite.enabled = true;
			this.label.effectStyle = UILabel.Effect.ShadowAndOutline;
			this.lockSprite.gameObject.SetActive(false);
			
			foreach(UISprite star in starSlots) {
				star.gameObject.SetActive(false);
			}
			
			foreach(UISprite star in stars) {
				star.gameObject.SetActive(false);	
			}
		}
		else {
			this.sprite.spriteName = this.m_spritename;
			this.sprite.color = new Color32(255, 165, 140, 255);
			this.sprite.GetComponent<TweenScale>().enabled = false;
			// Only this branch sets the backing sprite, to white at 12% alpha.
			this.backingSprite.color = new Color(1.0f, 1.0f, 1.0f, 0.12f);
			this.pingSprite.enabled = false;
			this.label.color = new Color32(255, 204, 128, 255);
			this.label.effectStyle = UILabel.Effect.None;
			this.label.fontSize = 48;
			this.lockSprite.gameObject.SetActive(true);
			
			
			foreach(UISprite star in starSlots) {
				star.gameObject.SetActive(false);
			}
			
			foreach(UISprite star in stars) {
				star.gameObject.SetActive(false);
			}
		}
		
		// With onClick false the rescale waits a frame, and isScaling keeps calls made during that
		// wait from queuing another rescale; they skip it entirely.
		if(!isScaling) {
			if(onClick) {
				this.sprite.transform.localScale = Vector3.one;				
				WinMgr.MakePixelPerfectTimesPercent(sprite, 1.8f);
			}
			else {
				isScaling = true;
				Util.WaitForNextFrame( ()=> {
					this.sprite.transform.localScale = Vector3.one;				
					WinMgr.MakePixelPerfectTimesPercent(sprite, 1.8f);
					isScaling = false;
				});	
			}
		}
	}
}
