/*
 * Fills the inherited popup's title and the current player's unescaped name and digit-grouped
 * level, read from the main game instance.
 */
using UnityEngine;

/// <summary>
/// The player's profile: name and level.
/// </summary>
public class ProfileWinController : PopupWinController
{
	public UILabel nameLabel;
	public UILabel levelLabel;

	public void Init()
	{
		// A later Show call rewrites this title through SetLabel, so Init should run after Show.
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("profile_title");
		nameLabel.text = Util.TotallyUnEscape(Main.GetInstance().pm.id.name);
		levelLabel.text = NumericFormatter.ToDelimitedString(Main.GetInstance().pm.GetLevel());
	}
}
