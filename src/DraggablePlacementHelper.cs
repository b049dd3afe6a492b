/*
 * Lets the player place several copies of a building by dragging a line of them out from an anchor
 * point. Init shows the ghost building with a confirm/cancel overlay and locks selection. The
 * first confirmation places one copy at the ghost and fixes the anchor. Then OnMoving lays pooled
 * preview copies along a line toward the pointer, and each confirmation hands the previews to the
 * OK callback, counts them and moves the anchor to the line's end. Previews are recycled through
 * an object pool. The mode ends when the placed count reaches the requested number or on cancel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DraggablePlacementHelper
{
	private EntityController ec;

	/// <summary>
	/// Total number of copies the session must place.
	/// </summary>
	private int m_numDraggables;

	private bool m_enabled;

	private Main m_main;

	private Action<DraggablePlacementHelper> m_OnOkClick;

	private Action<DraggablePlacementHelper> m_OnCancelClick;

	private List<EntityController> m_objectsToPlace;

	private HashSet<Vector3> m_objectsToPlacePositions;

	/// <summary>
	/// End point of the line last drawn; lines are redrawn only when it moves by half a unit or
	/// more.
	/// </summary>
	private Vector3 m_lastClampedPositon;

	private SelectedInfoWinController m_selectedInfoController;

	/// <summary>
	/// False until the first confirmation; until then OnMoving does nothing.
	/// </summary>
	private bool m_anchorPositionReady;

	private Vector3 m_anchorPosition;

	/// <summary>
	/// Last point visited by DrawObjects, which becomes the anchor on the next confirmation.
	/// </summary>
	private Vector3 m_nextAnchorPosition;

	/// <summary>
	/// Hidden copies ready for reuse; GetObject takes from the front.
	/// </summary>
	private List<EntityController> m_objectPool;

	private int m_totalObjectsPlaced;

	public DraggablePlacementHelper(EntityController ec)
	{
		this.ec = ec;
		m_objectsToPlace = new List<EntityController>();
		m_objectPool = new List<EntityController>();
		m_objectsToPlacePositions = new HashSet<Vector3>();
	}

	public void Init(int numDraggables, Action<DraggablePlacementHelper> OnOkClick, Action<DraggablePlacementHelper> OnCancelClick)
	{
		m_OnOkClick = OnOkClick;
		m_OnCancelClick = OnCancelClick;
		m_main = Main.GetInstance();
		m_enabled = true;
		m_numDraggables = numDraggables;
		ec.gameObject.SetActive(value: true);
		ec.StartPurchaseMode();
		// Adds the overlay only if it is missing, so calling Init again reuses the existing one.
		if (ec.gameObject.GetComponent<SimpleConfirmationOverlay>() == null)
		{
			ec.gameObject.AddComponent<SimpleConfirmationOverlay>();
		}
		ec.gameObject.GetComponent<SimpleConfirmationOverlay>().Init();
		ec.GetComponent<SimpleConfirmationOverlay>().SetConfirmationAction(InternalOnConfirmationClick);
		ec.GetComponent<SimpleConfirmationOverlay>().SetCancelAction(InternalOnCancelClick);
		m_main.inputHandler.LockSelection(ec);
		m_objectsToPlace.Clear();
		m_objectPool.Clear();
		m_lastClampedPositon = Vector3.zero;
		m_totalObjectsPlaced = 0;
		m_anchorPositionReady = false;
		m_selectedInfoController = ec.GetOverlayComponent().selectedInfoWin.GetComponent<SelectedInfoWinController>();
		m_selectedInfoController.levelLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("placement_moveto");
	}

	private void InternalOnConfirmationClick()
	{
		// Before the anchor is set, confirming needs a valid spot for the ghost; after that,
		// confirming on an invalid spot still commits the current previews and keeps the old
		// anchor.
		if (!m_anchorPositionReady && !Util.BuildingPlacementAllowed(ec))
		{
			return;
		}
		if (Util.BuildingPlacementAllowed(ec))
		{
			if (!m_anchorPositionReady)
			{
				EntityController placedObject = GetObject(ec.entityId);
				placedObject.gameObject.SetActive(value: true);
				placedObject.ForcePosition(ec.isobody.position);
				m_objectsToPlace.Add(placedObject);
				m_objectsToPlacePositions.Add(placedObject.isobody.position);
				m_anchorPosition = ec.isobody.position;
			}
			else
			{
				m_anchorPosition = m_nextAnchorPosition;
			}
		}
		m_anchorPositionReady = true;
		// The callback must read GetObjectsToPlace now, because the list is counted and then
		// cleared by ReleaseObjectsToPlace below.
		m_OnOkClick(this);
		m_totalObjectsPlaced += m_objectsToPlace.Count;
		if (m_numDraggables == m_totalObjectsPlaced)
		{
			ExitDraggablePlacementMode();
		}
		OnMoving(m_anchorPosition);
		ec.ForcePosition(m_anchorPosition);
		ReleaseObjectsToPlace();
		ec.display.Show();
		ec.display.SetMoveMode(outline_attackers: true);
		if (Util.BuildingPlacementAllowed(ec))
		{
			ec.display.SetFootprintColor(Color.green);
		}
		else
		{
			ec.display.SetFootprintColor(Color.red);
		}
		m_selectedInfoController.levelLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("placement_drag");
	}

	public void ExitDraggablePlacementMode()
	{
		m_main.inputHandler.UnlockSelection();
		m_main.inputHandler.SetMoveHappened(false);
		ActionWinController.GetInstance().SetOnMove(false);
		ReleaseObjectsToPlace();
		GameObjectFactory.DismissObject(ec, true);
		ec.DestroySimpleConfirmationOverlay();
		m_enabled = false;
	}

	public int GetNumObjectsLeftToPlace()
	{
		// Copies still to place; for example 10 requested with 3 placed gives 7.
		return m_numDraggables - m_totalObjectsPlaced;
	}

	public List<EntityController> GetObjectsToPlace()
	{
		return m_objectsToPlace;
	}

	private void InternalOnCancelClick()
	{
		ExitDraggablePlacementMode();
		m_OnCancelClick(this);
	}

	public bool IsEnabled()
	{
		return m_enabled;
	}

	private void ReleaseObjectsToPlace()
	{
		using (List<EntityController>.Enumerator enumerator = m_objectsToPlace.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				EntityController current = enumerator.Current;
				ReleaseObject(current);
			}
		}
		m_objectsToPlace.Clear();
	}

	private void ReleaseObject(EntityController obj)
	{
		obj.gameObject.SetActive(value: false);
		m_objectPool.Add(obj);
	}

	private EntityController GetObject(TagEnum tag)
	{
		EntityController entityController;
		if (m_objectPool.Count > 0)
		{
			entityController = m_objectPool[0];
			m_objectPool.RemoveAt(0);
		}
		else
		{
			entityController = GameObjectFactory.CreateEntityByConfig(ec.entityId, Main.GetInstance().pm);
			entityController.SetLevel(ec.GetLevel());
			entityController.StartPurchaseMode();
		}
		entityController.gameObject.SetActive(value: true);
		return entityController;
	}

	public void OnMoving(Vector3 endPosition)
	{
		if (!m_anchorPositionReady || !m_enabled)
		{
			return;
		}
		Vector3 offset = endPosition - m_anchorPosition;
		if (offset == Vector3.zero)
		{
			ReleaseObjectsToPlace();
			return;
		}
		Vector3 direction = Vector3.Normalize(offset);
		// Extending by one unit along the drag lets the line reach past the pointer; a pointer 3
		// units from the anchor gives a length of 4. The line starts one unit out from the anchor,
		// so no preview lands on the anchor.
		offset += direction;
		float angle = Mathf.Atan2(offset.y, offset.x);
		float clampedAngle = Util.Clamp(angle);
		Vector3 lineStart = new Vector3(Mathf.Cos(clampedAngle), Mathf.Sin(clampedAngle), 0f) + m_anchorPosition;
		Vector3 lineEnd = new Vector3(Mathf.Cos(clampedAngle), Mathf.Sin(clampedAngle), 0f) * offset.magnitude + m_anchorPosition;
		lineEnd = Util.ClampV3(lineEnd);
		float distance = Vector3.Distance(m_lastClampedPositon, lineEnd);
		// Small pointer moves do not redraw, which avoids rebuilding previews on every frame.
		if (distance >= 0.5f)
		{
			DrawObjects(lineStart, lineEnd);
			m_lastClampedPositon = lineEnd;
		}
	}

	private void DrawObjects(Vector3 from, Vector3 to)
	{
		if (!m_enabled)
		{
			return;
		}
		// Each draw starts from an empty preview list, with old previews returned to the pool.
		ReleaseObjectsToPlace();
		LineHelper line = LineHelper.GetOne(from, to, 1f);
		while (!line.Done())
		{
			// Stops once the previews would cover all remaining copies.
			if (m_objectsToPlace.Count >= m_numDraggables - m_totalObjectsPlaced)
			{
				break;
			}
			Vector3 point = line.Next();
			// Set for every visited point, including rejected ones, so the next anchor is the last
			// point walked.
			m_nextAnchorPosition = point;
			EntityController placedObject = GetObject(ec.entityId);
			placedObject.gameObject.SetActive(value: true);
			placedObject.ForcePosition(point);
			if (Util.BuildingPlacementAllowed(placedObject))
			{
				placedObject.display.StartTintMode(Color.green);
				m_objectsToPlace.Add(placedObject);
				m_objectsToPlacePositions.Add(placedObject.isobody.position);
				// Shows how many would remain if these previews were placed; for example 10
				// requested, 3 placed and 4 previewed shows "[x]3".
				m_selectedInfoController.levelLabel.text = "[x]" + (m_numDraggables - m_totalObjectsPlaced - m_objectsToPlace.Count);
			}
			else
			{
				// A copy that cannot be placed here is hidden and pooled rather than kept as a
				// preview.
				ReleaseObject(placedObject);
			}
		}
		LineHelper.PutOneBack(line);
	}

	public void EndRoadBuffMode()
	{
		ec.EndRoadBuffMode();
	}
}
