/*
 * Shows one alliance member's name in a list slot. Init activates the slot, stores the member and
 * fills the label. UpdateUI can refill it later from the stored member.
 */
using System;
using UnityEngine;

public class ClanInfoSlotController : MonoBehaviour
{
	[SerializeField]
	UILabel m_label = null;
	[SerializeField]
	UIButton m_button = null;

	[SerializeField]
	ClanMember m_clanMember = null;

	public void Init(ClanMember clanMember)
	{
		gameObject.SetActive(true);
		m_clanMember = clanMember;

		UIEventListener.Get(m_button.gameObject).onClick += (GameObject go) =>
		{

		};
		UpdateUI();
	}

	public void UpdateUI()
	{
		m_label.text = string.Format("{0}", GetFormattedPlayerName(m_clanMember.id.name, true));
	}

	static UIEventListener.VoidDelegate ciu = null;
	/// <summary>
	/// The local player's own name is replaced by "you". Example: "bob" with shouldCapitalize gives
	/// "Bob", and the player's own entry gives "You".
	/// </summary>
	static string GetFormattedPlayerName(string name, bool shouldCapitalize = false)
	{
		string output = (name == Main.GetInstance().player.id.name)
			? "you"
			: name;
		if(!shouldCapitalize || String.IsNullOrEmpty(output))
		{
			return output;
		}
		if(output.Length == 1)
		{
			output = Char.ToUpper(output[0]).ToString();
		}
		else if(output.Length > 1)
		{
			output = Char.ToUpper(output[0]) + output.Substring(1,output.Length-1);
		}
		return output;
	}
}
