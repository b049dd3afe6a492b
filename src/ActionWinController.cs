/*
 * Shows a row of action icons and a title for one selected entity, rebuilt from the list of icon
 * data that entity reports. Init must run first: it registers the singleton, finds the HUD and
 * title tweens and creates the icon list. SetEntity starts the polling. Each fixed step,
 * FixedUpdate reads the entity's icon data and does one of three things: it refreshes matching
 * icons in place, calls UpdateUI to rebuild, or calls HideActionWin when no actions remain.
 * UpdateUI destroys the current icons and defers the rebuild to a coroutine that runs at the end
 * of the frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ActionWinController : MonoBehaviour
{
	/// <summary>
	/// Wraps one icon instance with its controller, button and alpha tween, each looked up once in
	/// the constructor; a property is null if the prefab lacks that component.
	/// </summary>
	private class ActionIcon
	{
		private ActionIconController m_controller;

		private UIImageButton m_imageButton;

		private TweenAlpha m_alphaTween;

		private GameObject m_gameObject;

		public ActionIconController Controller
		{
			get
			{
				return this.m_controller;
			}
		}

		public UIImageButton ImageButton
		{
			get
			{
				return this.m_imageButton;
			}
		}

		public TweenAlpha AlphaTween
		{
			get
			{
				return this.m_alphaTween;
			}
		}

		public GameObject gameObject
		{
			get
			{
				return this.m_gameObject;
			}
		}

		public ActionIcon(GameObject go)
		{
			this.m_gameObject = go;
			this.m_controller = go.GetComponent<ActionIconController>();
			this.m_imageButton = go.GetComponent<UIImageButton>();
			this.m_alphaTween = go.GetComponent<TweenAlpha>();
		}
	}

	/// <summary>
	/// Seconds between the starts of successive icons' appear animations; the icon at index i
	/// starts after i * tweenDelay, so index 3 starts at 0.003 s.
	/// </summary>
	public float tweenDelay = 0.001f;

	public GameObject actionIcon;

	public GameObject titleLabelBacking;

	public UIGrid grid;

	public UILabel titleLabel;

	private EntityController m_entity;

	private int m_level;

	private static ActionWinController m_instance;

	/// <summary>
	/// Number of icons built by the last completed rebuild; FixedUpdate compares the new data count
	/// against it to choose between refreshing in place and rebuilding.
	/// </summary>
	private int m_lastNumIcons;

	private TweenPosition hud;

	private bool m_onMove;

	private List<ActionWinController.ActionIcon> m_currentChildren;

	private TweenAlpha titleTween;

	private TweenAlpha titleBackingTween;

	/// <summary>
	/// Frame number of the last rebuild that DelayUpdateUI accepted, used to drop repeat requests
	/// made in the same frame.
	/// </summary>
	private int m_lastUpdateFrame;

	public static ActionWinController GetInstance()
	{
		return ActionWinController.m_instance;
	}

	/// <summary>
	/// Every icon created here is tracked in m_currentChildren, which is how Reset, UpdateUI and
	/// HideActionWin find it later.
	/// </summary>
	private ActionWinController.ActionIcon GetObject()
	{
		GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.actionIcon);
		Util.Parent(gameObject, this.grid.gameObject);
		ActionWinController.ActionIcon actionIcon = new ActionWinController.ActionIcon(gameObject);
		this.m_currentChildren.Add(actionIcon);
		return actionIcon;
	}

	public void Init()
	{
		this.m_lastUpdateFrame = 0;
		ActionWinController.m_instance = this;
		// Transform.Find returns null for a missing child, so a HUD without these children makes
		// this line throw.
		this.hud = WinMgr.GetInstance().hudWin.transform.Find("anchor_bottom").Find("hudFrameCenter").GetComponent<TweenPosition>();
		WinMgr.GetInstance().hudWin.transform.Find("anchor_bottom").gameObject.SetActive(true);
		this.titleTween = this.titleLabel.GetComponent<TweenAlpha>();
		this.titleBackingTween = this.titleLabelBacking.GetComponent<TweenAlpha>();
		this.m_currentChildren = new List<ActionWinController.ActionIcon>();
		// With no entity set yet, this hides the title label and its backing.
		this.UpdateTitle(true);
	}

	public void SetEntity(EntityController entity)
	{
		this.m_entity = entity;
		// UpdateTitle skips its rebuild only when this value equals the entity's level, so -1
		// forces a fresh title unless the entity reports level -1.
		this.m_level = -1;
		base.gameObject.SetActive(true);
	}

	public void UpdateUI(List<ActionIconData> iconData)
	{
		this.UpdateTitle(true);
		foreach (ActionWinController.ActionIcon icon in this.m_currentChildren)
		{
			UnityEngine.Object.Destroy(icon.gameObject);
		}
		this.m_currentChildren.Clear();
		// The rebuild coroutine runs on Main's instance rather than on this window's object.
		Main.GetInstance().StartCoroutine(this.DelayUpdateUI(iconData));
	}

	private IEnumerator DelayUpdateUI(List<ActionIconData> iconData)
	{
		// Only the first rebuild in a rendered frame goes ahead; others requested in the same
		// frame are dropped.
		int frame = Time.frameCount;
		if (this.m_lastUpdateFrame == frame)
		{
			yield break;
		}
		this.m_lastUpdateFrame = frame;
        // The entity may have been cleared by HideActionWin before the end of the frame, and the
        // check below then skips the build.
        yield return new WaitForEndOfFrame();
		if (!(this.m_entity == null))
		{
			int iconIndex = 0;
			List<ActionIconData> dataList = iconData;
			for (int i = 0; i < dataList.Count; i++)
			{
				ActionIconData actionIconData = dataList[i];
				ActionWinController.ActionIcon icon = this.GetObject();
				icon.gameObject.SetActive(true);
				ActionIconController controller = icon.Controller;
				UIImageButton imageButton = icon.ImageButton;
				controller.SetData(actionIconData, imageButton);
				icon.gameObject.name = actionIconData.title;
				TweenAlpha alphaTween = icon.AlphaTween;
				// Icons are centred on the grid origin: with 3 icons and cellWidth 100, indices 0,
				// 1 and 2 get x = -100, 0 and 100.
				Vector3 pos = new Vector3((-(float)(iconData.Count - 1) / 2f + (float)iconIndex) * this.grid.cellWidth, 0f, -1f);
				this.DelayPosition(icon.gameObject.transform, pos);
				this.DelayAnimation(controller.appearAnimation, (float)iconIndex * this.tweenDelay);
				icon.gameObject.SetActive(true);
				// The age-up icon's panel is given depth 1, which sets its draw order among the
				// icons.
				if (actionIconData.id == "action_ageup")
				{
					UIPanel panel = icon.gameObject.GetComponent<UIPanel>();
					panel.depth = 1;
				}
				alphaTween.Play(true);
				alphaTween.Reset();
				iconIndex++;
			}
			// If two rebuilds are requested in one frame, only the first request's data reaches
			// this loop.
			this.m_lastNumIcons = iconIndex;
			this.titleTween.enabled = true;
			this.titleTween.Play(true);
			this.titleBackingTween.enabled = true;
			this.titleBackingTween.Play(true);
			base.gameObject.SetActive(true);
			this.hud.gameObject.SetActive(true);
			this.hud.Play(true);
		}
	}

	private void DelayPosition(Transform trans, Vector3 pos)
	{
		trans.localPosition = pos;
	}

	/// <summary>
	/// After the delay the animation is restarted from its beginning; the null check also covers an
	/// icon destroyed during the wait.
	/// </summary>
	private void DelayAnimation(Animation anim, float delay)
	{
		Util.WaitSeconds(delay, delegate
		{
			if (anim != null)
			{
				anim.Stop();
				anim.Rewind();
				anim.Play();
			}
		}, null);
	}

	/// <summary>
	/// Destroys icons immediately, with no fade, and leaves the entity, the title and
	/// m_lastNumIcons unchanged.
	/// </summary>
	public void Reset()
	{
		foreach (ActionWinController.ActionIcon icon in this.m_currentChildren)
		{
			UnityEngine.Object.Destroy(icon.gameObject);
		}
		this.m_currentChildren.Clear();
	}

	public void HideActionWin()
	{
		// Clearing the entity stops FixedUpdate from polling and makes later UpdateTitle calls
		// hide the title.
		this.m_entity = null;
		foreach (ActionWinController.ActionIcon icon in this.m_currentChildren)
		{
			icon.Controller.IsHiding = true;
			icon.AlphaTween.Play(false);
			// DisableAfterHide destroys the icon when its controller is marked hiding, which the
			// line above has just set.
			this.DisableAfterHide(icon, icon.AlphaTween.duration);
		}
		this.m_currentChildren.Clear();
		this.titleTween.enabled = true;
		this.titleTween.Play(false);
		this.titleBackingTween.enabled = true;
		this.titleBackingTween.Play(false);
		this.hud.Play(false);
	}

	public void SetOnMove(bool onMove)
	{
		this.m_onMove = onMove;
	}

	private void DisableAfterHide(ActionWinController.ActionIcon action, float wait)
	{
		if (action.Controller.IsHiding)
		{
			UnityEngine.Object.Destroy(action.gameObject);
		}
	}

	private void FixedUpdate()
	{
		if (this.m_entity == null)
		{
			return;
		}
		// While the entity is moving, only actions marked showOnMove whose canDo check is absent
		// or true are kept.
		List<ActionIconData> dataList = this.m_entity.GetActionIconDataList();
		if (this.m_onMove)
		{
			List<ActionIconData> movableList = new List<ActionIconData>();
			foreach (ActionIconData data in dataList)
			{
				if (data.showOnMove && (data.canDo == null || data.canDo()))
				{
					movableList.Add(data);
				}
			}
			dataList = movableList;
		}
		// With an unchanged count, each data entry looks for a live, non-hiding icon with the same
		// id. For data [a, b] and icons [a, c], matched is 1, so the whole row is rebuilt.
		if (dataList.Count == this.m_lastNumIcons)
		{
			int matched = 0;
			for (int i = 0; i < dataList.Count; i++)
			{
				foreach (ActionWinController.ActionIcon icon in this.m_currentChildren)
				{
					bool sameId = icon.Controller.GetId() == dataList[i].id;
					if (sameId && !icon.Controller.IsHiding && icon.gameObject.activeSelf)
					{
						matched++;
						icon.Controller.SetData(dataList[i], icon.ImageButton);
						break;
					}
				}
			}
			if (matched < dataList.Count)
			{
				this.UpdateUI(dataList);
			}
		}
		else
		{
			// An empty list hides the window and clears the entity, so polling stops until
			// SetEntity is called again.
			if (dataList.Count <= 0)
			{
				this.HideActionWin();
			}
			else
			{
				this.UpdateUI(dataList);
			}
		}
		this.UpdateTitle((dataList.Count > 0));
	}

	private void UpdateTitle(bool show = true)
	{
		if (this.m_entity == null)
		{
			this.titleLabel.gameObject.SetActive(false);
			this.titleLabelBacking.SetActive(false);
			return;
		}
		// A title is only rebuilt when the entity's level differs from m_level.
		if (this.m_level == this.m_entity.GetLevel())
		{
			return;
		}
		this.titleLabel.gameObject.SetActive(show);
		this.titleLabelBacking.SetActive(show);
		string title = this.m_entity.GetDisplayName();
		// Supply-drop entities take the event config's title instead of their display name, when
		// that config exists.
		if (this.m_entity.HasTag(TagEnum.supplydrop) && Main.gameConfig.supplyDropEventConfig != null)
		{
			title = Main.gameConfig.supplyDropEventConfig.title;
		}
		if (this.m_entity.IsUpgradable())
		{
			if (this.m_entity.GetTagComponent().HasTag(TagEnum.town_hall))
			{
				// Town halls above age 1 get their age name appended, as "Name (AgeName)".
				if (this.m_entity.GetAge() > 1)
				{
					string prefix = title;
					title = string.Concat(new string[]
					{
						prefix,
						" (",
						Age.GetAgeName(this.m_entity.GetAge()),
						")"
					});
				}
			}
			else
			{
				// Other upgradable entities with a level above 0 and a max level above 1 get the
				// localized level word and the number, as "Name (<word> 3)" for level 3.
				if (this.m_entity.GetLevel() > 0 && this.m_entity.GetMaxLevel() > 1)
				{
					string prefix = title;
					title = string.Concat(new object[]
					{
						prefix,
						" (",
						Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_level"),
						" ",
						this.m_entity.GetLevel(),
						")"
					});
				}
			}
		}
		this.titleLabel.text = title;
	}
}
