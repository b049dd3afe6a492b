/*
 * Fills one consumable inventory slot for the archive, either from a consumable entry via Setup or
 * as the video-reward speed-up slot via SetupForVideoRewards. Both methods write the title, amount
 * and icon, rebind the info button's click to open the consumable info window, then pick between
 * an active look and a grayed look with the dead background. The tints come from the readonly
 * color fields at the end.
 */
using UnityEngine;

public class ConsumableSlotController : MonoBehaviour
{
	public void Setup(ArchiveInventoryWinController.ConsumableData data, EntityController archive)
	{
		// The config's display name is used as a format string, and its placeholder receives the
		// level's amount rendered as a time string.
		titleLabel.text = string.Format(data.config.displayName, UIMarkup.GetTimeString(data.config.GetLevelAmount(data.level), false));

		iconSprite.SetUISpriteNameUsingXmlId(data.config.GetLevelSpriteName(data.level), false);
		backingSprite.gameObject.SetActive(true);
		videoBackingSprite.SetActive(false);
		
		// Manual upgrades are scaled to 100% of pixel size and every other category to 120%.
		if(data.config.category == TagEnum.upgrade_manual) WinMgr.MakePixelPerfectTimesPercent(iconSprite, 1f);
		else WinMgr.MakePixelPerfectTimesPercent(iconSprite, 1.2f);
		
		infoPanel.gameObject.SetActive(false);

		// Assigning onClick replaces any handler from an earlier call, so setting up a reused slot
		// again does not stack clicks.
		UIEventListener.Get(infoButton).onClick = delegate
		{
			DBG.AddEventHistory("consumableSlotController_infoButton_click_" + data.config.displayName);
			WinMgr.GetInstance().ShowInfoWinConsumable(data.config.id, data.level);
		};

		// A missing consumable shows zero whatever count holds.
		int amount = data.consumable == null ? 0 : data.count;

		// Counts above the limit are capped on screen: for example, with a limit of 999 a count of
		// 1500 shows "999+", with no "x" prefix.
		if(amount > GlobalVars.CurrencyOverflowLimit)
		{
			amountLabel.text = NumericFormatter.ToDelimitedString(GlobalVars.CurrencyOverflowLimit) + "+";
		}
		else
		{
			amountLabel.text = "x" + NumericFormatter.ToDelimitedString(amount);
		}

		// The locked check comes before the count check, so even an owned item is grayed out and
		// shows the archive level it requires.
		if(archive.CanUseConsumable(data.config.id, data.level) == false)
		{
			requiresLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("requires_archive_level"), ArchiveHelper.GetLevelRequiredForConsumable(data.config.id, data.level));
			requiresLabel.gameObject.SetActive(true);

			// Only locked manual upgrades release the anchor and move the title to the fixed
			// offset; other locked categories keep the anchor.
			if(data.config.category == TagEnum.upgrade_manual)
			{
				titleAnchor.enabled = false;
				titleLabel.transform.localPosition = new Vector2(0, -120);
			}
			else
			{
				titleAnchor.enabled = true;
			}

			amountLabel.color = amountLabelInactiveColor;
			infoButtonSprite.color = infoButtonSpriteInactiveColor;

			iconSprite.color = iconSpriteInactiveColor;			
			backingSprite.spriteName = "buildingBackgroundDEAD";
		}
		else
		{
			// Unlocked but not owned uses the same gray scheme as locked, without the requires
			// label.
			if(data.consumable == null || data.count == 0)
			{			
				requiresLabel.gameObject.SetActive(false);

				titleAnchor.enabled = false;
				titleLabel.transform.localPosition = new Vector2(0, -120);

				amountLabel.color = amountLabelInactiveColor;				
				infoButtonSprite.color = infoButtonSpriteInactiveColor;				

				iconSprite.color = iconSpriteInactiveColor;	
				backingSprite.spriteName = "buildingBackgroundDEAD";
			}
			else
			{			
				requiresLabel.gameObject.SetActive(false);

				titleAnchor.enabled = false;
				titleLabel.transform.localPosition = new Vector2(0, -120);
				
				amountLabel.color = amountLabelActiveColor;				
				infoButtonSprite.color = infoButtonSpriteActiveColor;				

				iconSprite.color = iconSpriteActiveColor;
				backingSprite.spriteName = "buildingBackground";
			}
		}
	}

	public void SetupForVideoRewards(EntityController archive)
	{
		string itemKey;
		// The configured reward string is split into an item key and a level; the key becomes a
		// tag, which selects the consumable config.
		int itemLevel = Util.ParseInventoryKey(GlobalVars.VideoRewardSpeedUpItem, out itemKey);
		TagEnum itemEnum = Tag.GetTagFromString(itemKey);
		ConsumableConfig consumableConfig = ConsumableConfig.Get(itemEnum);
		
		titleLabel.text = string.Format(consumableConfig.displayName, UIMarkup.GetTimeString(consumableConfig.GetLevelAmount(itemLevel), false));
		amountLabel.text = "x" + Main.GetInstance().pm.GetSpeedupVideosRemaining();
		
		iconSprite.SetUISpriteNameUsingXmlId("video", false);
		WinMgr.MakePixelPerfectTimesPercent(iconSprite, 1.3f);
		
		UIEventListener.Get(infoButton).onClick = delegate
		{
			DBG.AddEventHistory("consumableSlotController_infoButton_click_" + consumableConfig.displayName);
			WinMgr.GetInstance().ShowInfoWinConsumable(consumableConfig.id, itemLevel);
		};
		
		// With videos remaining, the video backing replaces the normal one and the info button
		// takes the video tint; otherwise the normal backing returns with the dead sprite.
		if(Main.GetInstance().pm.GetSpeedupVideosRemaining() > 0)
		{
			backingSprite.gameObject.SetActive(false);
			videoBackingSprite.SetActive(true);
			
			amountLabel.color = amountLabelActiveColor;				
			infoButtonSprite.color = infoButtonSpriteVideoColor;				
			iconSprite.color = iconSpriteActiveColor;
		}
		else
		{
			backingSprite.gameObject.SetActive(true);
			videoBackingSprite.SetActive(false);
			
			amountLabel.color = amountLabelInactiveColor;				
			infoButtonSprite.color = infoButtonSpriteInactiveColor;				
			iconSprite.color = iconSpriteInactiveColor;
			backingSprite.spriteName = "buildingBackgroundDEAD";
		}
	}

	public UILabel titleLabel;
	public UIAnchor titleAnchor;
	public UILabel amountLabel;
	public UISprite iconSprite;
	public UILabel requiresLabel;
	public GameObject infoButton;
	public UISprite infoButtonSprite;
	public GameObject infoPanel;
	public UILabel infoPanelLabel;
	public GameObject loadingWin;
	public UISprite backingSprite;
	public GameObject videoBackingSprite;
	private readonly Color amountLabelInactiveColor = new Color(0.63f, 0.63f, 0.63f, 1.0f);
	private readonly Color amountLabelActiveColor = new Color(1f, 0.99f, 0.84f, 1.0f);
	private readonly Color infoButtonSpriteInactiveColor = new Color(0.71f, 0.71f, 0.71f, 1.0f);
	private readonly Color infoButtonSpriteActiveColor = new Color(1f, 1f, 0.73f, 1.0f);
	private readonly Color infoButtonSpriteVideoColor = new Color(0.62f, 0.67f, 1f, 1.0f);
	private readonly Color iconSpriteInactiveColor = new Color(0.65f, 0.65f, 0.65f, 1.0f);
	private readonly Color iconSpriteActiveColor = new Color(1f, 1f, 1f, 1.0f);
}
