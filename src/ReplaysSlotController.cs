/*
 * Shows one replay entry: Init activates the slot, keeps the replay, hooks the button to toggle
 * the replays window and play that replay, then UpdateUI builds the localized title from both
 * player names and the damage percent.
 */
using UnityEngine;

public class ReplaysSlotController : MonoBehaviour {
	[SerializeField] private UILabel m_label;
	[SerializeField] private UIButton m_button;
	[SerializeField] private Replay m_replay;



	public ReplaysSlotController() {
	}

	public void Init(Replay replay) {
		gameObject.SetActive(true);
		m_replay = replay;

		// The handler reads m_replay when clicked, not when it is added.
		UIEventListener.Get(m_button.gameObject).onClick += delegate(GameObject go) {
			WinMgr.GetInstance().ToggleReplays();
			Main.GetInstance().StartReplay(m_replay, null, null, false, false);
		};
		UpdateUI();
	}

	public void UpdateUI() {
		m_label.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("replay_title"), Util.GetFormattedPlayerName(m_replay.attacker.name, true), Util.GetFormattedPlayerName(m_replay.defender.name, false), m_replay.summary.percentDamage);
	}
}
