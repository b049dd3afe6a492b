/*
 * Fills one combatant row with the member's name, highlighted for the local player, and an age
 * line that is followed by the nation name when the nation is not DEFAULT.
 */
using System.Text;
using UnityEngine;

public class WorldWarCombatantListSlotController : MonoBehaviour
{
	/// <summary>
	/// Black means the colour has not been captured yet; the first Init stores the label's own
	/// colour so other rows can be restored after the local player's row turns white.
	/// </summary>
	private static Color originalNameColor = Color.black;

	public UILabel playerName;

	public UILabel nationAndAge;

	public void Init(ClanMember clanMember)
	{
		StringBuilder sb = new StringBuilder();
		if (originalNameColor == Color.black)
		{
			originalNameColor = playerName.color;
		}
		sb.Clear();
		if (clanMember.id.id == Main.GetInstance().pm.GetPlayerID().id)
		{
			playerName.color = new Color(1f, 1f, 1f);
			sb.Append(UIMarkup.playerColor).Append(Util.UnicodeUnEscape(clanMember.id.name)).Append(UIMarkup.endMarkup);
		}
		else
		{
			playerName.color = originalNameColor;
			sb.Append(Util.UnicodeUnEscape(clanMember.id.name));
		}
		playerName.text = sb.ToString();
		string ageName = Age.GetAgeName(clanMember.age);
		sb.Clear();
		sb.Append(ageName);
		// A DEFAULT nation shows the age alone; any other nation adds " - " and its display name.
		if (clanMember.nation != TagEnum.DEFAULT)
		{
			string displayName = NationConfig.Get(clanMember.nation).GetDisplayName();
			sb.Append(" - ");
			sb.Append(displayName);
		}
		nationAndAge.text = sb.ToString();
	}
}
