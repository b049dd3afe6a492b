using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The war map: one marker per war participant at its territory, friends and enemies. Tapping a
/// marker selects it; on planning day the HUD shows the selected friend, on battle day this window
/// shows the selected enemy and whether it can be attacked.
/// </summary>
public class WorldWarWinController : MonoBehaviour
{
	/// <summary>
	/// Marker info objects made when the window is first built, one per territory of the map.
	/// </summary>
	public static Stack<GameObject> dotInfoPool = new Stack<GameObject>();

	public GameObject dotInfo;
	public GameObject recommendedContainer;
	public WorldWarDotController recommendedDotController;

	public UILabel titleLabel;
	public GameObject attackWin;
	public UILabel attackNameLabel;
	public UILabel attackInfoLabel;

	private WorldWarMgr m_worldWarMgr;
	private GameObject m_map;
	private List<WorldWarDotController> m_dots = new List<WorldWarDotController>();
	private WorldWarDotController m_selectedDot;
	private bool m_showGoodGuys = true;
	/// <summary>
	/// How visible the far-zoom details are; the map shows at its full size.
	/// </summary>
	private float m_alpha = 1f;

	public void Init()
	{
		m_worldWarMgr = Main.GetInstance().worldWarMgr;
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("world_war_title");
		recommendedContainer.SetActive(false);
		attackWin.SetActive(false);
	}

	void OnEnable()
	{
		UpdateUI();
	}

	/// <summary>
	/// Puts a marker on the map for every participant, reusing the markers already placed.
	/// </summary>
	public void UpdateUI()
	{
		if (m_worldWarMgr == null)
		{
			return;
		}
		WinMgr winMgr = WinMgr.GetInstance();
		WorldWarMap map = m_worldWarMgr.GetMap();
		m_map = map == WorldWarMap.TWENTYTHREE ? winMgr.worldWarMap24 : (map == WorldWarMap.FIFTY ? winMgr.worldWarMap50 : winMgr.worldWarMap100);

		recommendedDotController = null;
		List<WorldWarDotData> dots = new List<WorldWarDotData>(m_worldWarMgr.GetGoodGuys());
		dots.AddRange(m_worldWarMgr.GetBadGuys());
		foreach (WorldWarDotData dotData in dots)
		{
			Transform territory = m_map.transform.Find(dotData.position);
			if (territory == null)
			{
				continue;
			}
			WorldWarDotController controller = territory.GetComponent<WorldWarDotController>();
			if (controller == null)
			{
				controller = territory.gameObject.AddComponent<WorldWarDotController>();
			}
			if (!m_dots.Contains(controller))
			{
				controller.Init(dotInfoPool.Count > 0 ? dotInfoPool.Pop() : (GameObject)Object.Instantiate(dotInfo));
				m_dots.Add(controller);
			}
			controller.SetPlayer(dotData);
			if (recommendedDotController == null && controller.IsRecommended())
			{
				recommendedDotController = controller;
			}
		}
		UpdateZoomVisibility();
	}

	public WorldWarDotController GetDotController(int playerId)
	{
		foreach (WorldWarDotController controller in m_dots)
		{
			WorldWarDotData dot = controller.GetDot();
			if (dot != null && dot.clanMember.id.id == playerId)
			{
				return controller;
			}
		}
		return null;
	}

	public WorldWarDotController GetDotController(WorldWarDotData dotData)
	{
		foreach (WorldWarDotController controller in m_dots)
		{
			if (controller.GetDot() == dotData)
			{
				return controller;
			}
		}
		return null;
	}

	public WorldWarDotController GetSelectedDotController()
	{
		return m_selectedDot;
	}

	public void SetSelectedDotController(WorldWarDotController dot)
	{
		m_selectedDot = dot;
	}

	public bool ShouldShowGoodGuys()
	{
		return m_showGoodGuys;
	}

	public void SetShouldShowGoodGuys(bool showGoodGuys)
	{
		m_showGoodGuys = showGoodGuys;
	}

	public float GetAlpha()
	{
		return m_alpha;
	}

	public void UpdateZoomVisibility()
	{
		foreach (WorldWarDotController controller in m_dots)
		{
			controller.UpdateZoomVisibility(m_alpha);
		}
	}

	/// <summary>
	/// Slides the map so the territory of dotData sits at the middle of the window.
	/// </summary>
	public void ZoomToDot(WorldWarDotData dotData)
	{
		WorldWarDotController controller = GetDotController(dotData);
		if (controller == null || m_map == null)
		{
			return;
		}
		Vector3 offset = controller.transform.localPosition;
		m_map.transform.localPosition = new Vector3(-offset.x, -offset.y, m_map.transform.localPosition.z);
	}

	/// <summary>
	/// Only on battle day, as a participant with attacks left.
	/// </summary>
	public bool CanAttack()
	{
		return !m_worldWarMgr.IsObserver()
			&& m_worldWarMgr.GetState() == WorldWarState.BATTLE_DAY
			&& !m_worldWarMgr.IsWarDayOver()
			&& m_worldWarMgr.GetConfig().PlayerAttackCount - m_worldWarMgr.GetAttackCount() > 0;
	}

	/// <summary>
	/// The HUD's swap window follows the selected friendly marker.
	/// </summary>
	public void UpdateSwapWin()
	{
		WorldWarHudController hud = WinMgr.GetInstance().worldWarHud;
		if (m_selectedDot != null && m_selectedDot.GetDot().IsGoodGuy())
		{
			hud.UpdateSwapWin(m_selectedDot);
		}
		else
		{
			hud.HideSwapWin();
		}
	}

	/// <summary>
	/// Shows the selected enemy and the attacks the player has left.
	/// </summary>
	public void UpdateAttackWin()
	{
		if (m_selectedDot == null || m_selectedDot.GetDot().IsGoodGuy())
		{
			attackWin.SetActive(false);
			return;
		}
		WorldWarDotData dot = m_selectedDot.GetDot();
		attackWin.SetActive(true);
		attackNameLabel.text = Util.UnicodeUnEscape(dot.clanMember.id.name);
		int attacksLeft = m_worldWarMgr.GetConfig().PlayerAttackCount - m_worldWarMgr.GetAttackCount();
		attackInfoLabel.text = CanAttack()
			? string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("world_war_attacks_left"), attacksLeft)
			: Main.GetInstance().miscMessagesMgr.GetWithLoc("world_war_cannot_attack");
	}

	/// <summary>
	/// Refreshes the marker of a territory after its donations changed.
	/// </summary>
	public void UpdateSlot(string territoryName)
	{
		foreach (WorldWarDotController controller in m_dots)
		{
			WorldWarDotData dot = controller.GetDot();
			if (dot != null && dot.position == territoryName)
			{
				controller.SetPlayer(m_worldWarMgr.GetDot(territoryName));
				controller.UpdateUI();
			}
		}
	}
}
