/*
 * Fills one attack-history row: attacker name and level, a rating change coloured by its sign, and
 * how long ago the attack happened.
 */
using UnityEngine;


public class AttackHistoryLoginSlotController: MonoBehaviour 
{
	public UILabel attackerNameLabel;
	public UILabel attackerLevelLabel;
	public UILabel timeLabel;
	public UILabel trophyLabel;

	public void init(AttackHistoryData ahd)
	{
		attackerNameLabel.text 		= ahd.attacker.name;
		attackerLevelLabel.text 	= ahd.attackerLevel+"";
		
		// Zero counts as a gain; a negative delta already carries its own minus sign.
		if (ahd.ratingDelta >= 0){
			trophyLabel.text  =  UIMarkup.successColor + ahd.ratingDelta+"[trophy]";
		}else {
			trophyLabel.text  =  UIMarkup.errorColor +  ahd.ratingDelta+ "[trophy]";
		}

		string timeStr = Main.GetInstance().miscMessagesMgr.GetWithLoc("attack_history_time");
		double lastBattledTime = Main.getUnwarpedTime() - ahd.attackTime;
		// Zero or future times are logged as errors and leave the label blank.
		if(lastBattledTime > 0)
		{
			timeLabel.text = string.Format(timeStr, UIMarkup.GetTimeString(lastBattledTime, false));
		}
		else
		{
			DBG.Log("Negative attack time detected", DBG.LogSeverity.ERROR);
			timeLabel.text = string.Empty;
		}
	}
}
