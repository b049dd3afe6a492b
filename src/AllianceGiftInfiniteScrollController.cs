/*
 * Shows a long alliance gift list through a fixed window of pooled slot objects. GiftListInit
 * fills the pool and activates the rows from the start index. LoadItemsIntoList moves the window
 * by up to m_BufferSize rows: it returns grid children from the opposite end to the pool, fills
 * new rows, then moves the transform and the panel clip offset so the visible content stays in
 * place. m_TopIndex and m_BottomIndex hold the inclusive data indices of the window.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class AllianceGiftInfiniteScrollController : MonoBehaviour
{
	public GameObject attackHistoryWinController;
	public GameObject allianceGiftSlotPrefab;
	public GameObject allianceGiftSlotContainer;
	public UIScrollView scrollView;
	public UIPanel panel;
	public UIGrid grid;
	
	private List<AllianceGiftData> m_giftData = new List<AllianceGiftData>();
	/// <summary>
	/// Holds slots ready for reuse; rows shifted out by RemoveChildren are pushed back here and
	/// reinitialized when popped.
	/// </summary>
	private Stack<GameObject> m_slotPool = new Stack<GameObject>();

	private int m_TopIndex;
	private int m_BottomIndex;
	private int m_BufferSize;
	private int m_listSize;
	private int m_maxListSize;

	/// <summary>
	/// Empty data returns without changing any state. For example, with 3 items and listSize 10, 10
	/// slots are pooled and 3 are shown, yet m_BottomIndex is still 9.
	/// </summary>
	public void GiftListInit(List<AllianceGiftData> inData, int startIndex, int listSize, int bufferSize)
	{
		if(inData.Count == 0)
			return;

		// startIndex equal to inData.Count is accepted; it activates nothing, since the activation
		// loop skips indices past the data.
		if((startIndex < 0) || (startIndex > inData.Count))
		{
			DBG.Log("Start index out of range", DBG.LogSeverity.ERROR);
			startIndex = 0;
		}

		m_TopIndex = startIndex;
		m_BottomIndex = startIndex + listSize - 1;
		m_BufferSize = bufferSize;
		m_giftData = inData;
		m_maxListSize = listSize;
		if(inData.Count < listSize)
			m_listSize = inData.Count;
		else
			m_listSize = listSize;
		// Clearing only empties the stack, and the loop below then creates m_maxListSize fresh
		// slots.
		m_slotPool.Clear();

		// Initialize our slot pool
		for(int x = m_slotPool.Count; x < m_maxListSize; ++x)
		{
			GameObject slot = NGUITools.AddChild(allianceGiftSlotContainer, allianceGiftSlotPrefab);
			NGUITools.SetActive(slot, false);
			m_slotPool.Push(slot);
		}

		// Activate our visible slots 
		for(int index = startIndex; index < (startIndex + m_listSize); ++index)
		{
			// Only indices that exist in the data are activated, so near the data end the window
			// can show fewer than m_listSize rows.
			if(index < m_giftData.Count)
				ActivateGiftSlot(index);
		}

		grid.repositionNow = true;
	}

	/// <summary>
	/// Pops a slot, names it after the gift's expire time and initializes it with that row. If the
	/// pool is empty it logs an error and creates a slot instead of failing.
	/// </summary>
	private void ActivateGiftSlot(int index)
	{
		if(m_slotPool.Count == 0)
		{
			DBG.Log("Cannot activate attack history slot, chat window slot pool is empty. Adding a new one.", DBG.LogSeverity.ERROR);
			GameObject newSlot = NGUITools.AddChild(allianceGiftSlotContainer, allianceGiftSlotPrefab);
			m_slotPool.Push(newSlot);
		}

		GameObject newActiveSlot = m_slotPool.Pop();

		AllianceGiftSlotController cachedSlot = newActiveSlot.GetComponent<AllianceGiftSlotController>();

		cachedSlot.name = "Slot " + m_giftData[index].expireTime;
		newActiveSlot.GetComponent<AllianceGiftSlotController>().Init(m_giftData[index]);
		NGUITools.SetActive(cachedSlot.gameObject, true);
	}

	/// <summary>
	/// Pushes grid children back to the pool by position. For example, with 10 children and an
	/// increment of 3 from the bottom, children 7 to 9 are pushed.
	/// </summary>
	private void RemoveChildren(bool removeFromBottom, int bufferIncrement)
	{
		int startIndex;
		int endIndex; 

		if(removeFromBottom)
		{
			startIndex = grid.transform.childCount - bufferIncrement;
			endIndex = grid.transform.childCount - 1;	
		}
		else
		{
			startIndex = 0;
			endIndex = bufferIncrement - 1;
		}

		for(int index = startIndex; index <= endIndex; ++index)
		{
			GameObject child = grid.transform.GetChild(index).gameObject;
			m_slotPool.Push(child);
		}
	}

	public void LoadItemsIntoList(bool scrollToTop)
	{
		int bufferIncrement;
		float direction = 1f;

		// Scrolling up takes at most m_TopIndex rows. With top 5 and buffer 3, rows 2 to 4 are
		// filled from bottom slots, and the top index becomes 2.
		if(scrollToTop)
		{
			// Scroll up
			bufferIncrement = m_BufferSize > m_TopIndex ? m_TopIndex : m_BufferSize; 

			if(bufferIncrement <= 0)
				return;

			RemoveChildren(scrollToTop, bufferIncrement);
			for(int index = m_TopIndex - bufferIncrement; index < m_TopIndex ; ++index)
			{
				if(index > m_giftData.Count - 1 || index < 0)
					continue;

				ActivateGiftSlot(index);
			}
			
			m_TopIndex = m_TopIndex - bufferIncrement;
			m_BottomIndex = m_BottomIndex - bufferIncrement;

			direction = -1f;
		}
		else
		{
			// Rows left below the window; with 20 items, bottom 9 and buffer 5, rows 10 to 14 are
			// filled and both indices rise by 5.
			int difToBottom = m_giftData.Count - (m_BottomIndex + 1);
			bufferIncrement = m_BufferSize > difToBottom ? difToBottom : m_BufferSize; 

			if(bufferIncrement <= 0)
				return;
			
			RemoveChildren(scrollToTop, bufferIncrement);
			for(int index = m_BottomIndex + 1; index <= m_BottomIndex + bufferIncrement; ++index)
			{
				if(index > m_giftData.Count - 1 || index < 0)
					continue;

				ActivateGiftSlot(index);
			}

			m_TopIndex = m_TopIndex + bufferIncrement;
			m_BottomIndex = m_BottomIndex + bufferIncrement;
		}

		grid.Reposition();

		// Moves the transform and the clip offset by the same amount in opposite directions, so
		// the view does not jump. For cellHeight 100 and 3 rows down, y drops by 300 and clip.y
		// rises by 300.
		Vector3 pos = new Vector3(0, grid.cellHeight * bufferIncrement * direction, 0);
		transform.localPosition -= pos;
		
		Vector2 clip = panel.clipOffset;
		clip.y += pos.y;
		panel.clipOffset = clip;
	}


}
