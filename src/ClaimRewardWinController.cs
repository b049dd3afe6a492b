/*
 * Reveals a set of rewards in a chest window, one item at a time. SetAllianceGift or SetMysteryBox
 * calls Reset, fills the shared rewards list and shows the last entry as currentReward. Each also
 * plays a chest animation, chosen by gift size or by how many rewards remain. Each tap on the
 * input collider drops the shown reward and shows the first remaining one, and the close button
 * appears once a single item is left. Init must run first, because it creates the rewards list and
 * wires both click handlers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ClaimRewardWinController : MonoBehaviour
{
	public GameObject closeButton;
	public UILabel closeButtonLabel;
	public UILabel titleLabel;
	public UILabel subtitleLabel;
	public GameObject inputCollider;

	public GameObject chestRewardWin;
	public UILabel chestRewardLabel;
	public UISprite chestRewardSprite;
	public UISprite chestSprite;

	public GameObject itemCount;
	public UILabel itemCountLabel;

	public Animation chestRewardAnim;

	public GameObject sparkleContainer;

	/// <summary>
	/// Every shown path sets this to true. When it is false, a close click jumps the chest
	/// animation to its end instead of closing the window.
	/// </summary>
	private bool m_canClose;

	/// <summary>
	/// Rewards not yet dismissed. The entry equal to currentReward is the one on screen and is
	/// removed on the next tap.
	/// </summary>
	List<LootItem> rewards = null;
	LootItem currentReward = null;

	/// <summary>
	/// Run when the window closes. Only SetMysteryBox sets it, and Reset clears it.
	/// </summary>
	private Action m_onComplete = null;

	public UIAtlas animAtlas;
	public UIAtlas animAtlas2;

	/// <summary>
	/// Reset, SetAllianceGift, SetMysteryBox and the tap handler all use rewards, so this must run
	/// before any of them or they throw.
	/// </summary>
	public void Init()
	{
		m_canClose = true;
		rewards = new List<LootItem>();
		currentReward = null;

		closeButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_gift_button");
		subtitleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("tap_to_continue");

		UIEventListener.Get(closeButton).onClick = delegate(GameObject go)
		{
			DBG.AddEventHistory("claim_reward_win_close_click");
			if(!m_canClose)
			{
				// Enumerating an Animation yields its AnimationStates. Setting normalizedTime to 1
				// puts every clip on its last frame.
				foreach (AnimationState state in chestRewardAnim)
				{
					state.normalizedTime = 1;
				}
				m_canClose = true;
			}
			else
			{
				// The callback runs before the window is hidden.
				if(m_onComplete != null)
				{
					m_onComplete.Invoke();
				}
				WinMgr.GetInstance().HideClaimRewardWin();
			}
		};

		UIEventListener.Get(inputCollider).onClick = delegate(GameObject go)
		{
			// Taps on an empty list do nothing.
			if(rewards.Count > 0)
			{
				rewards.Remove(currentReward);
				if(rewards.Count > 0)
				{
					// Only the first remaining entry is taken. Example: mystery box rewards A, B,
					// C show C first, then A, then B, and showing B turns on the close button.
					foreach(LootItem item in rewards)
					{
						currentReward = item;
						break;
					}
					chestRewardAnim.Play("ChestBounceAnim");
					// The count excludes the item now shown. Example: three entries left gives "2"
					// plus the items_left text.
					int leftRewardCount = rewards.Count-1;
					chestRewardLabel.text = currentReward.GetDisplayName()+(currentReward.amount > 1 ? " x"+currentReward.amount : string.Empty);
					chestRewardSprite.SetUISpriteNameUsingXmlId(currentReward.GetSpriteName());
					WinMgr.MakePixelPerfectTimesPercent(chestRewardSprite, 1.66f);
					// The shown item is the last one, so the counter, subtitle and sparkles hide
					// and closing becomes possible.
					if(rewards.Count == 1)
					{
						itemCount.SetActive(false);
						closeButton.SetActive(true);
						subtitleLabel.gameObject.SetActive(false);
						sparkleContainer.SetActive(false);
					}
					else
					{
						closeButton.SetActive(false);
						subtitleLabel.gameObject.SetActive(true);
						itemCount.SetActive(true);
						// Exactly one item left after this one takes the singular text.
						if(rewards.Count == 2)
						{
							itemCountLabel.text = leftRewardCount.ToString() + " " + Main.GetInstance().miscMessagesMgr.GetWithLoc("item_left");
						}
						else // rewards.Count > 2
						{
							itemCountLabel.text = leftRewardCount.ToString() + " " + Main.GetInstance().miscMessagesMgr.GetWithLoc("items_left");
						}
					}
				}
			}
		};
	}

	/// <summary>
	/// Rewinds the chest animation to its first frame and restores the default visibility before a
	/// new set of rewards is loaded.
	/// </summary>
	public void Reset()
	{
		m_canClose = true;
		rewards.Clear();
		currentReward = null;
		ResetAnimation(chestRewardAnim);
		m_onComplete = null;
		closeButton.SetActive(false);
		subtitleLabel.gameObject.SetActive(true);
		sparkleContainer.SetActive(true);
	}

	/// <summary>
	/// Merges repeated reward strings into one LootItem when key and level match. Example: strings
	/// naming rewards A, B, A give A with amount 2 and B with amount 1. currentReward ends as A,
	/// shown with " x2".
	/// </summary>
	public void SetAllianceGift(int giftSize, List<string> rewardStrings, bool claimAll)
	{
		Reset();

		if(claimAll)
		{
			titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("gifts_opening_all");
		}
		else
		{
			titleLabel.text = AllianceGiftData.GetNameBySize(giftSize);
		}

		foreach(string rewardStr in rewardStrings)
		{
			bool found = false;
			foreach(LootItem item in rewards)
			{
				string rewardKey;
				int rewardLevel = Util.ParseInventoryKey(rewardStr, out rewardKey);
				if(item.key == rewardKey && item.level == rewardLevel)
				{
					item.amount++;
					found = true;
					currentReward = item;
					break;
				}
			}
			if(!found)
			{
				string rewardKey;
				LootItem newLoot = new LootItem();
				int rewardLevel = Util.ParseInventoryKey(rewardStr, out rewardKey);
				newLoot.key = rewardKey;
				newLoot.level = rewardLevel;
				newLoot.amount = 1;
				rewards.Add(newLoot);
				currentReward = newLoot;
			}
		}

		if(currentReward != null)
		{
			// With a single reward this sets "0" and the plural text, but the counter is hidden
			// further down.
			int leftRewardCount = rewards.Count-1;

			if(rewards.Count == 2)
			{
				itemCountLabel.text = leftRewardCount.ToString() + " " + Main.GetInstance().miscMessagesMgr.GetWithLoc("item_left");
			}
			else
			{
				itemCountLabel.text = leftRewardCount.ToString() + " " + Main.GetInstance().miscMessagesMgr.GetWithLoc("items_left");
			}

			chestRewardLabel.text = currentReward.GetDisplayName()+(currentReward.amount > 1 ? " x"+currentReward.amount : string.Empty);

			chestRewardSprite.SetUISpriteNameUsingXmlId(currentReward.GetSpriteName());
			WinMgr.MakePixelPerfectTimesPercent(chestRewardSprite, 1.66f);

			// Sizes other than medium, large and extra large keep the default animation on
			// animAtlas. Large and extra large switch to animAtlas2.
			string anim = "ChestPlopAnim";
			chestSprite.atlas = animAtlas;
			if (giftSize == (int)AllianceGiftData.GiftSize.MEDIUM)
			{
				chestSprite.atlas = animAtlas;
				anim = "ChestPlopAnim_md";
			}
			else if (giftSize == (int)AllianceGiftData.GiftSize.LARGE)
			{
				chestSprite.atlas = animAtlas2;
				anim = "ChestPlopAnim_lg";
			}
			else if (giftSize == (int)AllianceGiftData.GiftSize.EXTRA_LARGE)
			{
				chestSprite.atlas = animAtlas2;
				anim = "ChestPlopAnim_xl";
			}

			chestRewardAnim.Play(anim);
		}

		// With zero or one reward there is nothing to step through, so the close button shows at
		// once.
		if(rewards.Count <= 1)
		{
			closeButton.SetActive(true);
			subtitleLabel.gameObject.SetActive(false);
			itemCount.SetActive(false);
			sparkleContainer.SetActive(false);
		}
		else
		{
			closeButton.SetActive(false);
			subtitleLabel.gameObject.SetActive(true);
			itemCount.SetActive(true);
		}
	}

	/// <summary>
	/// Unlike alliance gifts, the items are taken as given with no merging. The last item is shown
	/// first.
	/// </summary>
	public void SetMysteryBox(MysteryBox box, List<LootItem> rewardItems, Action onComplete)
	{
		Reset();

		m_onComplete = onComplete;

		titleLabel.text = box.displayName;

		foreach(LootItem reward in rewardItems)
		{
			rewards.Add(reward);
			currentReward = reward;
		}

		if(currentReward != null)
		{
			int leftRewardCount = rewards.Count-1;

			// Here the counter holds only the number, with no localized text.
			itemCountLabel.text = leftRewardCount.ToString();
			
			chestRewardLabel.text = currentReward.GetDisplayName()+(currentReward.amount > 1 ? " x"+currentReward.amount : string.Empty);

			chestRewardSprite.SetUISpriteNameUsingXmlId(currentReward.GetSpriteName());
			WinMgr.MakePixelPerfectTimesPercent(chestRewardSprite, 1.66f);

			string anim = "ChestPlopAnim";
			chestSprite.atlas = animAtlas;
			// The chest grows with the remaining count: 0–3 default, 4–5 medium, 6–7 large, 8 or
			// more extra large. Example: 7 rewards leave 6, which picks the large animation.
			if (leftRewardCount > 7)
			{
				chestSprite.atlas = animAtlas2;
				anim = "ChestPlopAnim_xl";
			}
			else if (leftRewardCount > 5)
			{
				chestSprite.atlas = animAtlas2;
				anim = "ChestPlopAnim_lg";
			}
			else if (leftRewardCount > 3)
			{
				chestSprite.atlas = animAtlas;
				anim = "ChestPlopAnim_md";
			}

			chestRewardAnim.Play(anim);
		}

		if(rewards.Count <= 1)
		{
			closeButton.SetActive(true);
			subtitleLabel.gameObject.SetActive(false);
			itemCount.SetActive(false);
			sparkleContainer.SetActive(false);
		}
		else
		{
			closeButton.SetActive(false);
			subtitleLabel.gameObject.SetActive(true);
			itemCount.SetActive(true);
		}
	}

	/// <summary>
	/// Applies the clip's pose at time 0 to the object, then samples and stops, so the window
	/// starts from the first frame. Requires anim.clip to be set.
	/// </summary>
	public void ResetAnimation(Animation anim)
	{
		anim.clip.SampleAnimation(anim.gameObject, 0.0f);
		anim.Sample();
		anim.Stop();
	}

	/// <summary>
	/// Mystery boxes and artifacts take their sprite from the payload in extraData. Other keys
	/// containing "!" are passed through Util.ParseInventoryKey first. They are then checked as a
	/// spell, then a resource, collectible, gems or rubies, then an entity, and otherwise give an
	/// empty string.
	/// </summary>
	private string GetSpriteName(LootItem reward)
	{
		if(Util.IsMysteryBox(reward.key))
		{
			MysteryBox box = MysteryBox.GetFromPayload(reward.extraData);
			return box.sprite;
		}
		else if (Util.IsArtifact(reward.key))
		{
			Artifact artifact = Artifact.GetFromPayload(reward.extraData);
			return artifact.spriteName;
		}
		string sprite = string.Empty;
		string reward_key = reward.key;
		if(reward_key.IndexOf("!") >= 0)
		{
			Util.ParseInventoryKey(reward.key, out reward_key);
		}
		TagEnum type = Tag.GetTagFromString(reward_key);
		if(SpellConfig.Get(type) != null)
		{
			sprite = Util.GetSpellSpriteName(type, 1);
		}
		else if(Util.IsResource(type) || Util.IsCollectible(type) || type == TagEnum.GEMS || type == TagEnum.RUBIES)
		{
			sprite = type.GetResourceXmlId();
		}
		else if(EntityConfig.Get(type) != null)
		{
			sprite = Tag.GetStringFromTag(type);
		}
		return sprite;
	}

	/// <summary>
	/// Uses the same payload and key handling as GetSpriteName, but the checks run in this order:
	/// resource or rubies, collectible, entity, spell, peace treaty. A treaty reads as its length
	/// as a time string plus a localized label. Anything else gives an empty string.
	/// </summary>
	private string GetRewardStr(LootItem reward)
	{
		if(Util.IsMysteryBox(reward.key))
		{
			MysteryBox box = MysteryBox.GetFromPayload(reward.extraData);
			return box.displayName;
		}
		else if (Util.IsArtifact(reward.key))
		{
			Artifact artifact = Artifact.GetFromPayload(reward.extraData);
			return artifact.displayName;
		}
		string str = string.Empty;
		string reward_key = reward.key;
		if(reward_key.IndexOf("!") >= 0)
		{
			Util.ParseInventoryKey(reward.key, out reward_key);
		}
		TagEnum type = Tag.GetTagFromString(reward_key);
		if(Util.IsResource(type) || type == TagEnum.RUBIES)
		{
			str = type.GetResourceTextName();
		}
		else if(Util.IsCollectible(type))
		{
			str = CollectibleConfig.Get(type).GetDisplayName();
		}
		else if(EntityConfig.Get(type) != null)
		{
			str = EntityConfig.Get(type).GetDisplayName(null);
		}
		else if(SpellConfig.Get(type) != null)
		{
			str = SpellConfig.Get(type).GetDisplayName();
		}
		else if(PeaceTreatyConfig.Get(type) != null)
		{
			str = UIMarkup.GetTimeString(PeaceTreatyConfig.Get(type).GetTreatyLength(Main.GetInstance().pm,true),false) + " " + Main.GetInstance().miscMessagesMgr.GetWithLoc("market_treaty_name_display");
		}
		return str;
	}
}
