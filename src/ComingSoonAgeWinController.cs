using UnityEngine;

/// <summary>
/// Notice that the next age, named here, is not in the game yet.
/// </summary>
public class ComingSoonAgeWinController : PopupWinController
{
	public UILabel ageLabel;

	public void Init()
	{
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("age_coming_soon_title");
		ageLabel.text = Age.GetAgeName(Main.GetInstance().pm.GetAge() + 1);
	}
}
