/*
 * Runs the window shown after an expedition is claimed. It fills reward labels and sprites, plays
 * reveal animations, and queues messages that are posted when the window closes. Init wires the
 * close button. ClaimExpedition stores the slot index and entity and claims through the entity.
 * UpdateUI then reads that slot's ExpeditionInfo, calls Reset, fills the base rewards and, when
 * the info's general is nonzero, the chest rewards. The reward fillers append to rewardStrs and
 * the close handler posts it. The animation helpers clear m_canClose and restore it later, so a
 * click during the animations skips them instead of closing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ExpeditionClaimWinController : MonoBehaviour
{
    private const int REWARD_ONE_INDEX = 0;
    private const int REWARD_TWO_INDEX = 1;
    
    public GameObject			closeButton;
    public UILabel 				closeButtonLabel;
    public UILabel 				expeditionTitleLabel;
    public UILabel 				expeditionSubtitleLabel;
    
    public UILabel				expRewardOneLabel;
    public UILabel				expRewardTwoLabel;
    public UISprite 		    expRewardOneSprite;
    public UISprite 		    expRewardTwoSprite;
    
    public GameObject			noGeneralWin;
    public UILabel 				noGeneralTitle;
    public UILabel 				addGeneralLabel;
    
    public GameObject			chestRewardWin;
    public UILabel 				chestTitleLabel;
    public UILabel				chestRewardOneLabel;
	public UILabel				chestRewardTwoLabel;
	public UILabel				chestRewardThreeLabel;
    public UISprite			    chestRewardOneSprite;
	public UISprite			    chestRewardTwoSprite;
	public UISprite			    chestRewardThreeSprite;

    public Animation            expRewardAnim;
    public Animation            chestRewardAnim;
    
    /// <summary>
    /// Set by UpdateUI; the close handler reads it to decide whether the chest animation must also
    /// be jumped to its end.
    /// </summary>
    private bool                m_shouldPlayChestAnim;
    /// <summary>
    /// Set by ClaimExpedition and read by UpdateUI and by the treaty branch of GetRewardStr, so
    /// ClaimExpedition must run before UpdateUI.
    /// </summary>
    private EntityController    m_ec;
    private int                 m_idx;
    /// <summary>
    /// False while the reveal animations play: a click then fast-forwards them and sets this true,
    /// and only the next click closes the window.
    /// </summary>
    private bool                m_canClose;
    /// <summary>
    /// Created in Init and cleared in Reset, so Init must run before Reset or UpdateUI; each entry
    /// becomes one GlobalMessage on close.
    /// </summary>
    private List<string>        rewardStrs;

	/// <summary>
	/// Sets the fixed localized texts and the close-button handler; it is the only place rewardStrs
	/// is created.
	/// </summary>
	public void Init()
	{
		rewardStrs = new List<string>();
        m_canClose = true;

        chestTitleLabel.text           = Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_bonus_reward");
        closeButtonLabel.text          = Main.GetInstance().miscMessagesMgr.GetWithLoc("inventory_button");
        expeditionSubtitleLabel.text   = Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_complete_label");
        noGeneralTitle.text            = Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_general_no_bonus_reward");
        addGeneralLabel.text           = Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_add_general_label");
        
        UIEventListener.Get(closeButton).onClick = (go) => {
            DBG.AddEventHistory("expedition_claim_win_close_click");
            if (!m_canClose)
            {
                // Setting normalizedTime to 1 puts each state at its last frame. The WaitSeconds
                // callback started by Animate still fires later and only sets m_canClose to true
                // again.
                foreach (AnimationState state in expRewardAnim)
                {
                    state.normalizedTime = 1.0f;
                }
                
                if (m_shouldPlayChestAnim)
                {
                    foreach (AnimationState state in chestRewardAnim)
                    {
                        state.normalizedTime = 1.0f;
                    }
                }
                
                m_canClose = true;
            }
            else
            {
                // The closing branch posts every queued reward message, then one wait message,
                // then asks WinMgr to hide the window.
                foreach (string str in rewardStrs)
                {
                    GlobalMessage.Add(str);
                }
                GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("reward_wait_message"));
                WinMgr.GetInstance().HideExpeditionRewardWin();
            }
        };
	}
	
	/// <summary>
	/// The claim itself happens in the entity; this method only remembers idx and ec so UpdateUI
	/// can look up the same expedition afterwards.
	/// </summary>
	public void ClaimExpedition(int idx, EntityController ec, bool instantFinish)
	{
        m_idx = idx;
        m_ec = ec;
        m_ec.ClaimExpedition(m_idx, instantFinish);
	}
        
    /// <summary>
    /// Returns the window to its no-chest state and rewinds both animations. Clearing rewardStrs
    /// keeps a second UpdateUI from posting the previous rewards twice.
    /// </summary>
    public void Reset()
    {
        rewardStrs.Clear();
        m_canClose = true;
        chestTitleLabel.gameObject.SetActive(false);
        chestRewardOneSprite.gameObject.SetActive(false);
        chestRewardTwoSprite.gameObject.SetActive(false);
        chestRewardThreeSprite.gameObject.SetActive(false);
        chestRewardWin.SetActive(false);
        noGeneralWin.SetActive(true);
        ResetAnimation(expRewardAnim);
        ResetAnimation(chestRewardAnim);
    }
    
    /// <summary>
    /// Copies the dictionary values into a list so rewards can be addressed by position; the order
    /// is the dictionary's enumeration order. Only the first two rewards get a label and sprite,
    /// but every reward adds a message.
    /// </summary>
    public void GetExpeditionRewards(ExpeditionInfo exp)
    {
        List<ExpeditionReward> exrList = new List<ExpeditionReward>(exp.rewards.Values);
        for (int i = 0; i < exp.rewards.Count; i++)
        {
            TagEnum reward = exrList[i].Key;
            int rewardLevel = exrList[i].Level;
            string rewardStr = GetRewardStr(exp, reward, false, rewardLevel);
            
            switch (i)
            {
                case 0:
                    expRewardOneLabel.text = rewardStr;
                    expRewardOneSprite.SetUISpriteNameUsingXmlId(GetSpriteName(reward, rewardLevel), false);
                    // Sets the sprite to its pixel-perfect size scaled by 1.25; the other reward
                    // sprites use the same factor.
                    WinMgr.MakePixelPerfectTimesPercent(expRewardOneSprite, 1.25f);
                    break;
                case 1:
                    expRewardTwoLabel.text = rewardStr;
                    expRewardTwoSprite.SetUISpriteNameUsingXmlId(GetSpriteName(reward, rewardLevel), false);
                    WinMgr.MakePixelPerfectTimesPercent(expRewardTwoSprite, 1.25f);
                    break;
                default:
                    break;
            }
            
            // For archive items the raw amount is checked against capacity. When it is over, the
            // message names the item instead of repeating the reward line.
            if (Util.IsArchiveItem(Tag.GetStringFromTag(reward)))
            {
                int amount = exp.rewards[reward].Amount.Get(ref ExpeditionRewardConfig.erCoefficients);
                Consumable item;
                if (Util.ArchiveOverCapacityCheck(reward, rewardLevel, amount, out item))
                {
                    rewardStrs.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("collectible_capacity_reached"), item.GetDisplayName()));
                }
                else
                {
                    rewardStrs.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("achievement_reward_label") + " " + rewardStr);
                }
            }
            else
            {
                rewardStrs.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("achievement_reward_label") + " " + rewardStr);
            }
        }

        // The title comes from the expedition's config, looked up by exp.id, rather than from the
        // reward entries.
        expeditionTitleLabel.text = ExpeditionConfig.Get(exp.id).GetDisplayName();
    }

    /// <summary>
    /// Mirrors GetExpeditionRewards for generalRewards with up to three chest slots. Each filled
    /// sprite is re-activated because Reset hid all three. Messages use the general bonus label
    /// instead of the achievement label.
    /// </summary>
    public void GetGeneralRewards(ExpeditionInfo exp)
    {
        List<ExpeditionReward> exrList = new List<ExpeditionReward>(exp.generalRewards.Values);

        for (int i = 0; i < exp.generalRewards.Count; i++)
        {
            TagEnum reward = exrList[i].Key;
            int rewardLevel = exrList[i].Level;
            string rewardStr = GetRewardStr(exp, reward, true, rewardLevel);
            
            switch (i)
            {
                case 0:
                    chestRewardOneLabel.text = rewardStr;
                    chestRewardOneSprite.gameObject.SetActive(true);
                    chestRewardOneSprite.SetUISpriteNameUsingXmlId(GetSpriteName(reward, rewardLevel), false);
                    WinMgr.MakePixelPerfectTimesPercent(chestRewardOneSprite, 1.25f);
                    break;
                case 1:
                    chestRewardTwoLabel.text = rewardStr;
                    chestRewardTwoSprite.gameObject.SetActive(true);
                    chestRewardTwoSprite.SetUISpriteNameUsingXmlId(GetSpriteName(reward, rewardLevel), false);
                    WinMgr.MakePixelPerfectTimesPercent(chestRewardTwoSprite, 1.25f);
                    break;
                case 2:
                    chestRewardThreeLabel.text = rewardStr;
                    chestRewardThreeSprite.gameObject.SetActive(true);
                    chestRewardThreeSprite.SetUISpriteNameUsingXmlId(GetSpriteName(reward, rewardLevel), false);
                    WinMgr.MakePixelPerfectTimesPercent(chestRewardThreeSprite, 1.25f);
                    break;
                default:
                    break;
            }
            
            if (Util.IsArchiveItem(Tag.GetStringFromTag(reward)))
            {
                int amount = exp.generalRewards[reward].Amount.Get(ref ExpeditionRewardConfig.erCoefficients);
                Consumable item;
                if (Util.ArchiveOverCapacityCheck(reward, rewardLevel, amount, out item))
                {
                    rewardStrs.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("collectible_capacity_reached"), item.GetDisplayName()));
                }
                else
                {
                    rewardStrs.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_general_bonus_reward_claim") + " " + rewardStr);
                }
            }
            else
            {
                rewardStrs.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_general_bonus_reward_claim") + " " + rewardStr);
            }
        }
    }
    
    public void UpdateUI()
    {
        // m_idx and m_ec come from ClaimExpedition; if it was not called first, m_ec is null here.
        ExpeditionInfo expInfo = m_ec.pm.sm.GetExpeditionInfo(m_idx);
        
        Reset();
        GetExpeditionRewards(expInfo);
        
        // A nonzero general shows the chest panel and plays both animations; zero keeps the
        // no-general panel from Reset.
        if (expInfo.general != 0)
        {
            m_shouldPlayChestAnim = true;
            GetGeneralRewards(expInfo);
            chestTitleLabel.gameObject.SetActive(true);
            chestRewardWin.SetActive(true);
            noGeneralWin.SetActive(false);
            // Both clips start together, but input stays locked for the base clip length plus the
            // chest clip length; for example, clips of 1.5 s and 2 s lock it for 3.5 s.
            PlayAnimationWithoutInput(expRewardAnim, (chestRewardAnim.clip.length));
            chestRewardAnim.Play();
        }
        else
        {
            m_shouldPlayChestAnim = false;
            chestTitleLabel.gameObject.SetActive(false);
            chestRewardWin.SetActive(false);
            noGeneralWin.SetActive(true);
            PlayAnimationWithoutInput(expRewardAnim, 0.0f);
        }
    }
    
    public void PlayAnimationWithoutInput(Animation anim, float time)
    {
        // Input is locked before the animation starts so a click in the same frame already takes
        // the fast-forward branch.
        m_canClose = false;
        Animate(anim, time, () => { m_canClose = true; } );
    }
    
    public void Animate(Animation anim, float time, Action OnComplete)
    {
        anim.Play();
        // The callback fires after the clip length plus the extra time, whether or not the clip
        // was fast-forwarded.
        Util.WaitSeconds(anim.clip.length + time, OnComplete, null);
    }
    
    public void ResetAnimation(Animation anim)
    {
        // Samples the clip at time 0 onto the object so it shows the first frame, then stops
        // playback so nothing runs until the next Play.
        anim.clip.SampleAnimation(anim.gameObject, 0.0f);
        anim.Sample();
        anim.Stop();
    }
    
    #region Reward Helpers
    /// <summary>
    /// The first matching category wins: spell, then resource, collectible, museum currency or
    /// GEMS, then entity, then consumable. Spells always use their level-1 sprite. A tag matching
    /// none yields an empty name.
    /// </summary>
    private string GetSpriteName(TagEnum tag, int level)
    {
        string spriteStr = string.Empty;
        
        if (SpellConfig.Get(tag) != null)
        {
            spriteStr = Util.GetSpellSpriteName(tag, 1);
        }
        else if (Util.IsResource(tag) || Util.IsCollectible (tag) || Util.IsMuseumCurrency(Tag.GetStringFromTag(tag)) || tag == TagEnum.GEMS)
        {
            spriteStr = UIMarkup.GetResourceXmlId(tag);
        }
        else if (EntityConfig.Get(tag) != null)
        {
            spriteStr = Tag.GetStringFromTag(tag);
        }
        else if (Util.IsConsumable(tag))
        {
            spriteStr = ConsumableConfig.Get(tag).GetLevelSpriteName(level);
        }
        
        return spriteStr;
    }
    
    /// <summary>
    /// Builds the display name by first match, as GetSpriteName does but in a different order, then
    /// prefixes the amount. isGeneral picks which dictionary supplies the amount, and the tag must
    /// be a key there.
    /// </summary>
    private string GetRewardStr(ExpeditionInfo exp, TagEnum tag, bool isGeneral, int level)
    {
        string rewardName = string.Empty;
        
        if (EntityConfig.Get(tag) != null)
        {
            rewardName = EntityConfig.Get(tag).GetDisplayName(null);
        }
        else if (SpellConfig.Get(tag) != null)
        {
            rewardName = SpellConfig.Get(tag).GetDisplayName();
        }
        else if (PeaceTreatyConfig.Get(tag) != null)
        {
            // A treaty's text is its length, formatted as time, followed by a localized treaty
            // label; the length is computed against m_ec's pm.
            rewardName = UIMarkup.GetTimeString(PeaceTreatyConfig.Get(tag).GetTreatyLength(m_ec.pm, true), false) + " " + Main.GetInstance().miscMessagesMgr.GetWithLoc("market_treaty_name_display");
        }
        else if (Util.IsResource(tag) || Util.IsCollectible(tag) || Util.IsMuseumCurrency(Tag.GetStringFromTag(tag)))
        {
            rewardName = UIMarkup.GetResourceTextIcon(tag);
        }
        else if (Util.IsConsumable(tag))
        {
            rewardName = ConsumableConfig.Get(tag).GetLevelDisplayName(level);
        }
        
        string rewardStr = string.Empty;
        
        // Treaties show only their duration; every other kind gets an amount in front.
        if (PeaceTreatyConfig.Get(tag) != null)
        {
            rewardStr = rewardName;
        }
        else if (isGeneral)
        {
            int amount = exp.generalRewards[tag].Amount.Get(ref ExpeditionRewardConfig.erCoefficients);
            if (Util.IsResource(tag))
            {
                // Resource amounts are scaled by (100 + bonus) / 100 and truncated. For example,
                // 333 with a bonus of 10 gives 366.3, shown as 366. The archive capacity check in
                // the callers uses the unscaled amount.
                amount = (int)(amount * ((100f + Main.GetInstance().pm.GetTotalStat(TagEnum.TECH_SHIPPING_EXPEDITION_RESOURCE_REWARD_BONUS)) / 100f));
            }
            
            rewardStr = amount.ToDelimitedString() + " " + rewardName;
        }
		else
        {
			int amount = exp.rewards[tag].Amount.Get(ref ExpeditionRewardConfig.erCoefficients);
			if (Util.IsResource(tag))
			{
                // Same bonus scaling as for general rewards, applied to the base reward amount.
                amount = (int)(amount * ((100f + Main.GetInstance().pm.GetTotalStat(TagEnum.TECH_SHIPPING_EXPEDITION_RESOURCE_REWARD_BONUS)) / 100f));
			}
			
            rewardStr = amount.ToDelimitedString() + " " + rewardName;
        }
        return rewardStr;
    }
    #endregion
}
