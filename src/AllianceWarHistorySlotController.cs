/// <summary>
/// Fills one row of a world-war history list from a WorldWarHistoryData record. Init sets the
/// details button text and click handler, then hands off to LoadData. LoadData can be called again
/// to repaint the same slot with a new record. The glory, XP and level labels are null-checked, so
/// prefab variants without them still load. Special values in the record hide or blank a label
/// instead of showing a number: int.MaxValue for a glory delta, and anything below zero for XP or
/// level.
/// </summary>
public class AllianceWarHistorySlotController : UnityEngine.MonoBehaviour
{
	public UILabel timeSinceBattle;
	public UILabel goodAllianceTitle;
	public UISprite goodAllianceSprite;
	public UILabel badAllianceTitle;
	public UISprite badAllianceSprite;
	public UILabel goodAllianceStars;
	public UILabel badAllianceStars;
	public UILabel goodAllianceMemberCount;
	public UILabel badAllianceMemberCount;
	public UILabel goodGloryDeltaLabel;
	public UILabel badGloryDeltaLabel;
	public UILabel allianceXPLabel;
	public UnityEngine.GameObject detailsButton;
	public UILabel detailsButtonLabel;
	public UILabel goodAllianceLevel;
	public UILabel badAllianceLevel;

	public void Init(WorldWarHistoryData data)
	{
		// The onClick assignment replaces any earlier handler, so calling Init again does not
		// stack click handlers.
		this.detailsButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("worldwar_alliance_details_button");
		UIEventListener.Get(this.detailsButton).onClick = delegate(UnityEngine.GameObject go)
		{
		};
		this.LoadData(data);
	}

	public void LoadData(WorldWarHistoryData data)
	{
		// The localized format string gets the elapsed time from UIMarkup.GetTimeString as its
		// first argument.
		this.timeSinceBattle.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("attack_history_time"), UIMarkup.GetTimeString(data.timeSinceBattle, false));
		this.goodAllianceTitle.text = data.goodAllianceTitle;
		// The sprite id is built by appending the crest number to a fixed prefix, so crest 7 maps
		// to "alliance_crest_7".
		this.goodAllianceSprite.SetUISpriteNameUsingXmlId("alliance_crest_" + data.goodAllianceCrest, false);
		this.badAllianceTitle.text = data.badAllianceTitle;
		this.badAllianceSprite.SetUISpriteNameUsingXmlId("alliance_crest_" + data.badAllianceCrest, false);
		this.goodAllianceStars.text = data.goodAllianceStars.ToString();
		this.badAllianceStars.text = data.badAllianceStars.ToString();
		// The count is followed by a space and the localized member word, so 25 members becomes
		// "25 " plus that label.
		this.goodAllianceMemberCount.text = data.goodAllianceMemberCount.ToString() + " " + Main.GetInstance().miscMessagesMgr.GetWithLoc("leaderboard_member_label");
		this.badAllianceMemberCount.text = data.badAllianceMemberCount.ToString() + " " + Main.GetInstance().miscMessagesMgr.GetWithLoc("leaderboard_member_label");
		if (this.goodGloryDeltaLabel != null)
		{
			// 2147483647 is int.MaxValue and is treated as "no delta", so the label is hidden
			// rather than showing that number.
			if (data.goodGloryDelta < 2147483647)
			{
				this.goodGloryDeltaLabel.gameObject.SetActive(true);
				// The label is red when the delta is negative or when the good side has fewer
				// stars, even if the delta is positive. For example, delta 120 with stars 2
				// against 3 shows 120 in red.
				if (data.goodGloryDelta < 0 || data.goodAllianceStars < data.badAllianceStars)
				{
					this.goodGloryDeltaLabel.text = NumericFormatter.ToDelimitedString(data.goodGloryDelta);
					this.goodGloryDeltaLabel.color = new UnityEngine.Color(1f, 0.34f, 0.23f);
				}
				else if (data.goodGloryDelta == 0)
				{
					this.goodGloryDeltaLabel.text = NumericFormatter.ToDelimitedString(data.goodGloryDelta);
					this.goodGloryDeltaLabel.color = new UnityEngine.Color(0.93f, 0.93f, 0.93f);
				}
				else
				{
					this.goodGloryDeltaLabel.text = NumericFormatter.ToDelimitedString(data.goodGloryDelta);
					this.goodGloryDeltaLabel.color = new UnityEngine.Color(0.38f, 1f, 0.23f);
				}
			}
			else
			{
				this.goodGloryDeltaLabel.gameObject.SetActive(false);
			}
		}
		if (this.badGloryDeltaLabel != null)
		{
			// The bad side uses the same int.MaxValue rule but blanks the text instead of hiding
			// the object, and it gets no colour.
			if (data.badGloryDelta < 2147483647)
			{
				this.badGloryDeltaLabel.text = NumericFormatter.ToDelimitedString(data.badGloryDelta);
			}
			else
			{
				this.badGloryDeltaLabel.text = string.Empty;
			}
		}
		if (this.allianceXPLabel != null)
		{
			// Any XP below zero, such as -1, hides the label.
			if (data.goodAllianceXP > -1)
			{
				this.allianceXPLabel.gameObject.SetActive(true);
				this.allianceXPLabel.text = NumericFormatter.ToDelimitedString(data.goodAllianceXP);
			}
			else
			{
				this.allianceXPLabel.gameObject.SetActive(false);
			}
		}
		if (this.goodAllianceLevel != null)
		{
			// Each alliance level is shown only when it is zero or more, and it is hidden
			// otherwise.
			if (data.goodAllianceLevel > -1)
			{
				this.goodAllianceLevel.gameObject.SetActive(true);
				this.goodAllianceLevel.text = data.goodAllianceLevel.ToString();
			}
			else
			{
				this.goodAllianceLevel.gameObject.SetActive(false);
			}
			if (data.badAllianceLevel > -1)
			{
				this.badAllianceLevel.gameObject.SetActive(true);
				this.badAllianceLevel.text = data.badAllianceLevel.ToString();
				return;
			}
			this.badAllianceLevel.gameObject.SetActive(false);
		}
	}
}
