using UnityEngine;

/// <summary>
/// One row of the alliance chat: sender, text and age, plus the parts a message kind turns on
/// (donate button and progress for requests, replay, join buttons, challenge panel).
/// </summary>
public class ChatSlotController : MonoBehaviour
{
	public UILabel nameLabel;
	public UILabel messageLabel;
	public UILabel timeLabel;

	public UIButton donateButton;
	public UISlider progressBar;
	public UIWidget replayContainer;
	public UIButton acceptJoinButton;
	public UIButton declineJoinButton;

	public GameObject challengeContainer;
	public UILabel challengeTitle;
	public UILabel challengeDuration;
	public UILabel challengeInfoWinLabel;
	public UILabel challengeDamageLabel;
	public UILabel challengeYouEarnedLabel;
	public UILabel challengeSameBuildLabel;
	public GameObject challengeAttackButton;
	public UILabel challengeAttackButtonLabel;
	public GameObject challengeCancelButton;
	public UILabel challengeCancelButtonLabel;
	public GameObject challengeResultsButton;
	public UILabel challengeResultsButtonLabel;
	public GameObject challengeStarContainer;
	public UISprite challengeStarSprite1;
	public UISprite challengeStarSprite2;
	public UISprite challengeStarSprite3;
	public UISprite challengeStarSprite4;
	public UISprite challengeStarSprite5;

	/// <summary>
	/// Server time of the message shown, used for sorting and its age text.
	/// </summary>
	public double time;

	/// <summary>
	/// The player's own messages show their name in the player colour.
	/// </summary>
	public void SetMessage(string messangerName, string message, int userId)
	{
		string name = Util.TotallyUnEscape(messangerName);
		nameLabel.text = userId == Main.GetInstance().pm.id.id ? UIMarkup.playerColor + name + UIMarkup.endMarkup : name;
		messageLabel.text = Util.TotallyUnEscape(message);
		challengeContainer.SetActive(false);
	}

	public void SetTime(string text)
	{
		timeLabel.text = text;
	}
}
