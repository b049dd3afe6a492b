/*
 * Runs the expedition window. Init builds one slot per GlobalVars.maxExpeditionSlots and wires the
 * close buttons, SetPort hands the port to every slot, and FixedUpdate refreshes the resource
 * labels and slot timers. Slots report through ShouldSendBoat and ResetSendBoat into a per-index
 * flag array. On disable, those flags decide whether an expedition boat is launched or any
 * existing one is removed. Init must run before any flag call or OnDisable, and SetPort before the
 * window closes, because OnDisable reads m_port.
 */
using System.Collections.Generic;
using UnityEngine;

public class ExpeditionWinController : MonoBehaviour
{
	public GameObject closeButton;
	public UILabel goldLabel;
	public UILabel foodLabel;
	public UILabel oilLabel;
	public UILabel gemLabel;
	public UILabel citizenLabel;
	public UILabel helperTextLabel;
	public UISprite gemIcon;
	public Transform foodChild;
	public Transform oilChild;
	public GameObject oilContainer;
	public AddGeneralWinController addGeneralWin;
	public GameObject flavorWin;
	public UILabel flavorTextTitle;
	public UILabel flavorTextBody;
	[SerializeField]
	private UIScrollView flavorTextScrollView;
	public GameObject flavorWinCloseButton;
	public GameObject expeditionsGrid;
	public GameObject expeditionSlotPrefab;
	public List<ExpeditionSlotController> expeditions = new List<ExpeditionSlotController>();

	/// <summary>
	/// One flag per slot index, matching the expeditions list. A flag is set by ShouldSendBoat and
	/// cleared together with the others after a send in OnDisable.
	/// </summary>
	private bool[] m_shouldSendBoat;
	public EntityController m_port;

	public void Init()
	{
		WinMgr.BlockInput(gameObject);
		// The array is only allocated here, so flag calls made before Init fail, and an index
		// outside 0..maxExpeditionSlots-1 throws.
		m_shouldSendBoat = new bool[GlobalVars.maxExpeditionSlots];
		helperTextLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_helper_text");

		for(int i = 0; i < GlobalVars.maxExpeditionSlots; i++)
		{
			GameObject slot = NGUITools.AddChild(expeditionsGrid,expeditionSlotPrefab);
			slot.name = i.ToString();
			ExpeditionSlotController slotController = slot.GetComponent<ExpeditionSlotController>();
			slotController.Init(i, addGeneralWin);
			slotController.SetSpriteColor(i);
			slot.gameObject.SetActive(true);
			expeditions.Add(slotController);
		}

		UIEventListener.Get(closeButton).onClick = delegate( GameObject go )
		{
			// The close click does nothing while RailsMgr disallows expedition-window actions.
			if(!RailsMgr.Instance.ShouldAllowExpeditionWinAction())
			{
				return;
			}
			DBG.AddEventHistory("expedition_win_close");
			WinMgr.GetInstance().HideExpeditionWin();
		};
		UIEventListener.Get(flavorWinCloseButton).onClick = delegate( GameObject go)
		{
			HideFlavorWin();
		};
	}

	public void OnEnable()
	{
		WinMgr.GetInstance().AddOpenedWindow(gameObject);
	}
	
	public void OnDisable()
	{
		WinMgr.GetInstance().RemoveOpenedWindow(gameObject);
		// General assignments are reset on every close, before the boat decision.
		m_port.pm.sm.ResetGeneralAssignments(m_port,false);

		// A single set flag keeps the boat. For example, flags {false, true, false} make
		// shouldClearBoat false.
		bool shouldClearBoat = true;
		foreach( bool shouldSend in m_shouldSendBoat)
		{
			if(shouldSend)
			{
				shouldClearBoat = false;
				break;
			}
		}

		if(!shouldClearBoat)
		{
			// A boat departs only when no leagueBoat-tagged entity exists. It reuses an existing
			// expeditionBoat or creates one at the port's level and inserts it into the
			// simulation.
			if(Main.GetInstance().tagQuery.Get(TagEnum.leagueBoat).Count<1)
			{
				EntityController pathfinder = Main.GetInstance().tagQuery.GetOne(TagEnum.expeditionBoat);
				if(pathfinder == null)
				{
					pathfinder = GameObjectFactory.CreateEntityByConfig(TagEnum.expeditionBoat, m_port.pm);
					pathfinder.SetLevel(m_port.GetLevel());
					Main.GetInstance().AddToSimulation(pathfinder);
					Main.GetInstance().InsertEntity(pathfinder);
				}
				pathfinder.ForcePosition(GlobalVars.LeagueBoatTargetLoc);
				pathfinder.isobody.MarkPositionSafeForPersistence();
				pathfinder.StartDepart();
				Main.GetInstance().UpdateEntity(pathfinder, null);
			}
			// Flags are cleared even when a league boat blocked the launch, so the next close
			// starts from no requests.
			for(int i = 0; i < m_shouldSendBoat.Length; i++)
			{
				m_shouldSendBoat[i] = false;
			}
		}
		else
		{
			// When no slot asked for a boat, the port's pick is dismissed and any expedition boat
			// is removed and deleted.
			m_port.DismissGuitarPick();
			EntityController pathfinder = Main.GetInstance().tagQuery.GetOne(TagEnum.expeditionBoat);
			if(pathfinder!=null)
			{
				Main.GetInstance().RemoveFromSimulation(pathfinder);
				Main.GetInstance().DeleteGameObject(pathfinder);
			}
		}
	}

	public void SetPort(EntityController port)
	{
		foreach(ExpeditionSlotController expeditionSlot in expeditions)
		{
			expeditionSlot.SetPort(port);
		}
		m_port = port;
	}
	
	public void ShouldSendBoat(int idx)
	{
		m_shouldSendBoat[idx] = true;
	}
	
	public void ResetSendBoat(int idx)
	{
		m_shouldSendBoat[idx] = false;
	}
	
	public void UpdateUI()
	{
		UpdateSlots();
	}

	public void RefreshSlots()
	{
		for(int i = 0; i < expeditions.Count; i++)
		{
			expeditions[i].RefreshSlot();
		}
	}
	
	public void UpdateSlots()
	{
		foreach(ExpeditionSlotController expeditionSlot in expeditions)
		{
			expeditionSlot.UpdateUI();
		}
	}
	
	public void FixedUpdate()
	{
		PlayerModel pm = Main.GetInstance().pm;
		
		goldLabel.text = NumericFormatter.ToDelimitedString(pm.GetTotalStat(TagEnum.GOLD));
		foodLabel.text = NumericFormatter.ToDelimitedString(pm.GetTotalStat(TagEnum.FOOD));
		// The oil row is toggled only when its state changes. The gem icon is re-anchored to
		// oilChild or foodChild so it follows the last visible resource.
		if(Util.ShouldShowOil())
		{
			if(!oilContainer.activeSelf)
			{
				oilContainer.SetActive(true);
				gemIcon.SetAnchor(oilChild);
			}
			oilLabel.text = NumericFormatter.ToDelimitedString(pm.GetTotalStat(TagEnum.OIL));
		}
		else if(oilContainer.activeSelf)
		{
			oilContainer.SetActive(false);
			gemIcon.SetAnchor(foodChild);
		}
		gemLabel.text = NumericFormatter.ToDelimitedString(pm.GetTotalStat(TagEnum.GEMS));
		// Citizen text reads available/housed, for example "3/5", and is prefixed with bonus-color
		// markup while a villa is active.
		string labelColor = string.Empty;
		if(Util.HasActiveVilla())
		{
			labelColor = UIMarkup.bonusColor;
		}
		citizenLabel.text = string.Concat(labelColor,Main.GetInstance().citizenManager.GetNumCitizensAvailable(),"/",Main.GetInstance().citizenManager.GetNumHousedCitizens());

		foreach( ExpeditionSlotController expeditionSlot in expeditions)
		{
			expeditionSlot.UpdateTimeUI();
		}
	}

	public void ShowFlavorWin(int m_idx)
	{
		ExpeditionInfo expInfo = m_port.pm.sm.GetExpeditionInfo(m_idx);
		// With no info for the index, the title and body keep their previous text, but the window
		// still opens.
		if(expInfo != null)
		{
			ExpeditionConfig expConfig = ExpeditionConfig.Get(expInfo.id);
			flavorTextTitle.text = expConfig.GetDisplayName();
			flavorTextBody.text = expConfig.GetDescription();
		}
		flavorWin.SetActive(true);
	}

	public void HideFlavorWin()
	{
		// Resetting the scroll makes the next opening start at the top of the text.
		flavorTextScrollView.ResetPosition();
		flavorWin.SetActive(false);
	}

	public bool IsSlotUnlocked(int idx)
	{
		// An index outside the slot list counts as locked instead of throwing.
		if(idx >= 0 && idx < expeditions.Count)
		{
			return expeditions[idx].IsUnlocked();
		}
		return false;
	}
}
