/*
 * Binds a click handler that, unless world-war actions are disallowed or a replay is initializing,
 * opens the coalitions window for coalition_none and a simple info window otherwise.
 */
using UnityEngine;

public class InfoWinSimpleCoalitionController : MonoBehaviour
{
	TagEnum m_type;
	int m_level;

	public InfoWinSimpleCoalitionController()
	{
	}

	public void Init(TagEnum type, int level)
	{
		m_type = type;
		m_level = level;
		UIEventListener.Get(gameObject).onClick = delegate(GameObject go)
		{
			if (!RailsMgr.Instance.ShouldAllowWorldWarAction() || GlobalVars.isInReplayInitialization) {
				return;
			}
			if (m_type == TagEnum.coalition_none) {
				WinMgr.GetInstance().worldWarHud.OpenCoalitionsWin();
			} else {
				WinMgr.GetInstance().ShowInfoWinSimple(m_type, m_level);
			}
		};
	}
}
