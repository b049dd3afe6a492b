/// <summary>
/// Shows a long horizontal list in an NGUI scroll view by recycling a fixed set of instantiated
/// slot objects. Init creates the left padding, buffered and end padding slots, lays them out side
/// by side and installs two scroll-view callbacks. For each drag step, allowScroll clamps the delta
/// against gridActiveLeft and gridActiveEnd and stores it in m_allowedDelta. OnMove then applies
/// that stored value, walking m_curCellNode across cell boundaries and moving a slot from one end
/// of the buffer to the other at each crossing. UpdateBuffer re-lays every slot around
/// m_curCellIndex, calling OnCellActivated for valid indexes, and lockFlag blocks both callbacks
/// while state is rebuilt.
/// </summary>
public class InfiniteHorizontalScrollingGridHelper {
    /// <summary>
    /// Added to the panel width wherever the visible end of the view is computed, so the view
    /// counts as reaching 40 units past the panel's right side.
    /// </summary>
    public double END_PADDING = 40d;
    /// <summary>
    /// Number of recycled slots kept before the current item; Init sets it to a quarter of the
    /// buffered count, at least 2, so 12 buffered gives 3.
    /// </summary>
    public int NUM_LEFT_PADDING_CELLS;
    public int NUM_END_PADDING_CELLS;
    public double LEFT_PADDING;
    /// <summary>
    /// Called with an item index and a slot object whenever a slot is shown for a valid index. It
    /// is invoked without a null check, so it must be assigned before Init; Reset(true) keeps it.
    /// </summary>
    public System.Action<int, UnityEngine.GameObject> OnCellActivated;
    /// <summary>
    /// Slot objects in screen order; this list and m_bufferedCells keep the same length and
    /// matching positions, since every insert or removal is mirrored in both.
    /// </summary>
    private System.Collections.Generic.LinkedList<UnityEngine.GameObject> m_bufferedObjs = new System.Collections.Generic.LinkedList<UnityEngine.GameObject>();
    private System.Collections.Generic.LinkedList<InfiniteHorizontalScrollingGridHelper.Cell> m_bufferedCells = new System.Collections.Generic.LinkedList<InfiniteHorizontalScrollingGridHelper.Cell>();
    private string name;
    public UnityEngine.GameObject cellParent;
    public UnityEngine.GameObject cellPrefab;
    private int numBufferedCells;
    public int numTotalCells;
    /// <summary>
    /// Length of both buffer lists; after a recycle adds a cell record, the record at the far end
    /// is dropped to return to this count.
    /// </summary>
    private int numBufferedCellsIncludingPadded;
    private UIScrollView m_scrollView;
    /// <summary>
    /// Chain anchors: new cells are placed left of curValidLeftCellNode or right of
    /// curValidEndCellNode. When either is null, the next cell is measured from its own widget
    /// bounds instead.
    /// </summary>
    private System.Collections.Generic.LinkedListNode<InfiniteHorizontalScrollingGridHelper.Cell> curValidLeftCellNode;
    private System.Collections.Generic.LinkedListNode<InfiniteHorizontalScrollingGridHelper.Cell> curValidEndCellNode;
    /// <summary>
    /// Offset of the view inside the current cell, measured from the cell's left edge; OnMove keeps
    /// it between 0 and the cell's width.
    /// </summary>
    private double m_curX;
    /// <summary>
    /// Content coordinate of the view's left edge; a positive drag delta lowers it and a negative
    /// one raises it.
    /// </summary>
    private double m_curXAbs;
    /// <summary>
    /// Scroll limits used by allowScroll and CheckToClampLeft; the disp pair spans the scroll bar
    /// instead. A gridActiveEnd of -1 means no end is known yet and blocks all scrolling.
    /// </summary>
    private double gridActiveLeft;
    private double dispGridActiveLeft;
    private double gridActiveEnd = -1d;
    private double dispGridActiveEnd = -1d;
    private System.Collections.Generic.LinkedListNode<InfiniteHorizontalScrollingGridHelper.Cell> m_curCellNode;
    private int m_curCellIndex;
    /// <summary>
    /// True while the matching limit is only an estimate. UpdateBufferBounds clears it once item 0
    /// or the last item is laid out, so later estimates skip that side.
    /// </summary>
    private bool needToEstimateLeft = true;
    private bool needToEstimateEnd = true;
    /// <summary>
    /// Delta accepted by allowScroll for the current drag step; OnMove applies this value rather
    /// than the delta it receives, so allowScroll must run first.
    /// </summary>
    private UnityEngine.Vector3 m_allowedDelta = UnityEngine.Vector3.zero;
    /// <summary>
    /// Fixed cell width, or -1 to measure each cell's widgets.
    /// </summary>
    private double m_cellWidthOverride;
    public bool initialized;
    /// <summary>
    /// Re-entrancy guard: while it is set, allowScroll refuses to scroll and OnMove does nothing.
    /// The rebuild methods hold it for their whole body.
    /// </summary>
    private bool lockFlag;
    /// <summary>
    /// Builds the slots for indexes -NUM_LEFT_PADDING_CELLS upward, each chained to the right of
    /// the previous one, and hides slots outside 0..numberTotalCells-1. Reset(true) first clears
    /// earlier slots, so the chain starts from the first slot's measured bounds.
    /// </summary>
    public void Init(UnityEngine.GameObject cellParent, UnityEngine.GameObject cellPrefab, int numberBufferedCells, int numberTotalCells, string name, double cellWidthOverride = -1) {
        Reset(true);
        NUM_LEFT_PADDING_CELLS = System.Math.Max(2, numberBufferedCells / 4);
        NUM_END_PADDING_CELLS = 2;
        this.cellParent = cellParent;
        this.cellPrefab = cellPrefab;
        this.cellPrefab.transform.localRotation = UnityEngine.Quaternion.Euler(UnityEngine.Vector3.zero);
        numBufferedCells = numberBufferedCells;
        numTotalCells = numberTotalCells;
        numBufferedCellsIncludingPadded = NUM_LEFT_PADDING_CELLS + numberBufferedCells + NUM_END_PADDING_CELLS;
        this.name = name;
        // The parent must carry a UIScrollView; its allowScroll and OnMove callbacks are replaced
        // below.
        m_scrollView = cellParent.GetComponent<UIScrollView>();
        m_scrollView.restrictWithinPanel = false;
        m_scrollView.disableDragIfFits = true;
        m_scrollView.smoothDragStart = true;
        m_scrollView.Awake();
        m_scrollView.disableScrollbarUpdate = true;
        m_cellWidthOverride = cellWidthOverride;
        // Example: 12 buffered cells gives indexes -3 to 13, which is 17 slots named Cell0 to
        // Cell16.
        for (int i = -NUM_LEFT_PADDING_CELLS; i < numberBufferedCells + NUM_END_PADDING_CELLS; i++) {
            UnityEngine.GameObject cellObj = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(cellPrefab);
            Util.Parent(cellObj, cellParent);
            cellObj.name = "Cell" + (i + NUM_LEFT_PADDING_CELLS).ToString();
            Cell cell;
            if (ValidIndex(i)) {
                NGUITools.SetActive(cellObj, true);
                OnCellActivated(i, cellObj);
                // Placed right after the current last cell, because curValidEndCellNode still
                // points at it at this step.
                cell = ComputeNewCellForBufferEnd(cellObj);
            } else {
                NGUITools.SetActive(cellObj, false);
                cell = ComputeNewCellForBufferEnd(cellObj);
            }
            m_bufferedCells.AddLast(cell);
            if (i == -NUM_LEFT_PADDING_CELLS) {
                curValidLeftCellNode = m_bufferedCells.First;
            }
            curValidEndCellNode = m_bufferedCells.Last;
            // The slot for index 0, just after the left padding, becomes the current cell even
            // when the list is empty; the scroll position is only set when item 0 exists.
            if (i == 0) {
                m_curCellNode = m_bufferedCells.Last;
            }
            if (i == 0 && ValidIndex(i)) {
                m_curCellIndex = i;
                m_curX = 0d;
                m_curXAbs = m_bufferedCells.Last.Value.maxX;
            }
            // Sets exact limits if this slot holds item 0 or the last item.
            UpdateBufferBounds(cell, i);
            // The object is placed at minX, which the Cell constructors make the left edge plus
            // the width.
            cellObj.transform.localPosition = new UnityEngine.Vector3((float)cell.minX, 0f, 0f);
            m_bufferedObjs.AddLast(cellObj);
        }
        // A limit the loop did not find, because the first or last item lies beyond the buffer, is
        // extrapolated from the current cell's width.
        if (needToEstimateLeft) {
            EstimateGridActiveLeft();
        }
        if (needToEstimateEnd) {
            EstimateGridActiveEnd();
        }
        // Decides how far a drag step may move. Example at the left limit: with m_curXAbs -30 and
        // gridActiveLeft -20, a positive delta is replaced by -10, which brings m_curXAbs back to
        // -20. If the view was still inside the limit, the step is dropped entirely instead.
        m_scrollView.allowScroll = (UnityEngine.Vector3 delta) => {
            UIScrollView.ScrollStruct result = new UIScrollView.ScrollStruct();
            // Refused while a rebuild holds the lock, when there are no items, or before an end
            // limit exists.
            if (lockFlag || numTotalCells == 0 || gridActiveEnd == -1d) {
                result.canScroll = false;
                return result;
            }
            lockFlag = true;
            // Each step is capped at 600 units in either direction.
            if (delta.x > 0f) {
                delta.x = System.Math.Min(600f, delta.x);
            } else if (delta.x < 0f) {
                delta.x = System.Math.Max(-600f, delta.x);
            }
            m_allowedDelta.x = delta.x;
            result.delta = delta;
            double newXAbs = m_curXAbs - delta.x;
            bool pastLeft = newXAbs < gridActiveLeft;
            bool pastEnd = newXAbs + m_scrollView.panel.width + (float)END_PADDING > gridActiveEnd;
            if (pastLeft && delta.x > 0f) {
                float curX = (float)m_curXAbs;
                float left = (float)gridActiveLeft;
                if (curX > left) {
                    m_allowedDelta.x = 0f;
                } else {
                    m_allowedDelta.x = curX - left;
                    if (m_allowedDelta.x > 0f) {
                        m_allowedDelta.x = -m_allowedDelta.x;
                    }
                }
            } else if (pastEnd && delta.x < 0f) {
                // At the right limit the reverse applies: with the view end at 1050 and
                // gridActiveEnd at 1000, the step becomes +50 and pulls the view end back to 1000.
                // If the view was still short of the limit, the step is zero.
                float viewEnd = ComputeCurViewableBufferEnd();
                float end = (float)gridActiveEnd;
                if (viewEnd < end) {
                    m_allowedDelta.x = 0f;
                } else {
                    m_allowedDelta.x = viewEnd - end;
                    if (m_allowedDelta.x < 0f) {
                        m_allowedDelta.x = -m_allowedDelta.x;
                    }
                }
            }
            result.canScroll = true;
            result.delta.x = m_allowedDelta.x;
            lockFlag = false;
            return result;
        };
        // Applies the stored allowed delta and walks the current cell across boundaries, recycling
        // one slot per crossing so the buffer follows the current index.
        m_scrollView.OnMove = (UnityEngine.Vector3 delta) => {
            if (m_curCellNode == null) {
                return;
            }
            if (lockFlag) {
                return;
            }
            lockFlag = true;
            if (m_allowedDelta.x == 0f) {
                lockFlag = false;
                return;
            }
            delta.x = m_allowedDelta.x;
            m_curXAbs = m_curXAbs - delta.x;
            // Moving toward earlier items: the distance left in this cell is m_curX. Each time the
            // step exceeds it, the last slot moves to the front for the new leftmost index, and
            // the current node steps back into the previous cell at its right edge.
            if (delta.x > 0f) {
                Cell cell = m_curCellNode.Value;
                double remaining = System.Math.Abs(m_curX);
                double moveAmount = System.Math.Abs(delta.x);
                while (remaining < moveAmount) {
                    MoveEndCellToBufferLeft();
                    m_curCellNode = m_curCellNode.Previous;
                    if (m_curCellNode == null) {
                        UnityEngine.Debug.LogError("m_curSlotBoundMode is NULL here inside m_scroll.OnMove()");
                    }
                    cell = m_curCellNode.Value;
                    m_curCellIndex--;
                    m_curX = cell.width;
                    moveAmount -= remaining;
                    remaining = m_curX;
                }
                m_curX -= moveAmount;
            } else if (delta.x < 0f) {
                Cell cell = m_curCellNode.Value;
                double remaining = System.Math.Abs(cell.width) - System.Math.Abs(m_curX);
                double moveAmount = System.Math.Abs(delta.x);
                while (remaining < moveAmount) {
                    MoveTopCellToBufferEnd();
                    m_curCellNode = m_curCellNode.Next;
                    if (m_curCellNode == null) {
                        UnityEngine.Debug.LogError("m_curSlotBoundMode is NULL here inside m_scroll.OnMove()");
                    }
                    cell = m_curCellNode.Value;
                    m_curCellIndex++;
                    m_curX = 0d;
                    moveAmount -= remaining;
                    remaining = cell.width - m_curX;
                }
                m_curX += moveAmount;
            }
            UpdateScrollBar();
            lockFlag = false;
        };
        UpdateScrollBar();
        // One frame later the buffer is rebuilt around the current index and the view is clamped.
        Util.WaitForNextFrame(() => {
            Update_(false);
            CheckToClampLeft();
        });
        // Update_ does nothing until this is set.
        initialized = true;
    }
    /// <summary>
    /// Content coordinate of the view's right edge, END_PADDING included.
    /// </summary>
    private double GetCurScrollViewEnd() {
        return m_curXAbs + m_scrollView.panel.width + (float)END_PADDING;
    }
    /// <summary>
    /// Sizes the bar as the visible width over the disp span. Example: a panel of 460 plus 40
    /// padding over a span of 2000 gives 0.25, and a left edge 750 past dispGridActiveLeft gives a
    /// value of 750 / 1500 = 0.5.
    /// </summary>
    private void UpdateScrollBar() {
        UIScrollBar scrollBar = m_scrollView.horizontalScrollBar as UIScrollBar;
        if (scrollBar != null) {
            // With no items the bar fills the track at position 0.
            if (numTotalCells <= 0) {
                scrollBar.barSize = 1f;
                scrollBar.value = 0f;
                return;
            }
            m_scrollView.mIgnoreCallbacks = true;
            float totalViewableSize = m_scrollView.panel.width + (float)END_PADDING;
            float endDiff = (float)System.Math.Abs(dispGridActiveEnd - dispGridActiveLeft);
            float barSize = totalViewableSize / endDiff;
            scrollBar.barSize = barSize;
            scrollBar.value = (float)System.Math.Abs(m_curXAbs - dispGridActiveLeft) / (endDiff - totalViewableSize);
            m_scrollView.mIgnoreCallbacks = false;
        }
    }
    public System.Collections.Generic.LinkedList<UnityEngine.GameObject> GetCellGameObjects() {
        return m_bufferedObjs;
    }
    /// <summary>
    /// Rebuilds the buffer with elementNum as the current item and aligns the view's left edge with
    /// that item's left edge. Left padding slots are hidden, and both limits are re-estimated even
    /// when exact ones were just found.
    /// </summary>
    public void GoToElement(int elementNum) {
        m_curCellIndex = elementNum;
        lockFlag = true;
        bool deactivateAllCells = true;
        UpdateBuffer(deactivateAllCells);
        EstimateGridActiveLeft();
        EstimateGridActiveEnd();
        m_curX = 0d;
        m_curXAbs = (float)m_curCellNode.Value.maxX;
        ResetScrollView();
        UpdateScrollBar();
        lockFlag = false;
        Util.WaitForNextFrame(() => {
            Update_(false);
            CheckToClampLeft();
        });
    }
    /// <summary>
    /// Keeps the same item current when one is inserted at or before it; inserting at 2 while on 5
    /// makes the current index 6. resetOnFirst is judged before that shift.
    /// </summary>
    public void OnAdd(int index, bool resetToOriginOnFirst = false) {
        lockFlag = true;
        bool resetOnFirst = resetToOriginOnFirst && OnFirstCell();
        if (index <= m_curCellIndex) {
            m_curCellIndex++;
        }
        numTotalCells++;
        needToEstimateLeft = true;
        needToEstimateEnd = true;
        // Rebuilt now and again next frame, each time with the same reset choice.
        Update_(resetOnFirst);
        lockFlag = false;
        Util.WaitForNextFrame(() => {
            Update_(resetOnFirst);
            CheckToClampLeft();
        });
    }
    public void OnRemove(int index, bool resetToOriginOnFirst = false) {
        lockFlag = true;
        // Removing an earlier item, or the current item when it is the last, moves the current
        // item one place left. The index is then kept at 0 or above for an empty or one-item list.
        if (index < m_curCellIndex) {
            m_curCellIndex--;
        } else if (index == m_curCellIndex && index == numTotalCells - 1) {
            m_curCellIndex--;
        }
        m_curCellIndex = System.Math.Max(m_curCellIndex, 0);
        // Judged after the index adjustment, so removing item 0 while on item 1 counts as being on
        // the first cell.
        bool resetOnFirst = resetToOriginOnFirst && OnFirstCell();
        numTotalCells--;
        needToEstimateLeft = true;
        needToEstimateEnd = true;
        Update_(resetOnFirst);
        lockFlag = false;
        Util.WaitForNextFrame(() => {
            Update_(resetOnFirst);
            CheckToClampLeft();
        });
    }
    /// <summary>
    /// Replaces every slot object in place with a fresh instance of prefab, keeping both buffer
    /// lists the same length. It then rebuilds from item 0 with the left limit at item 0's left
    /// edge. The new objects keep their instantiated names.
    /// </summary>
    public void Repopulate(UnityEngine.GameObject prefab, int numberTotalcells) {
        lockFlag = true;
        cellPrefab = prefab;
        if (m_bufferedObjs != null) {
            for (System.Collections.Generic.LinkedListNode<UnityEngine.GameObject> node = m_bufferedObjs.First; node != null; node = node.Next) {
                // DestroyImmediate removes the old object at once rather than at the end of the
                // frame.
                UnityEngine.Object.DestroyImmediate(node.Value);
                UnityEngine.GameObject newObj = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(prefab);
                Util.Parent(newObj, cellParent);
                node.Value = newObj;
            }
        }
        numTotalCells = numberTotalcells;
        m_curCellIndex = 0;
        needToEstimateLeft = true;
        needToEstimateEnd = true;
        UpdateBuffer(false);
        m_curX = 0d;
        m_curXAbs = (float)m_curCellNode.Value.maxX;
        // This overrides the margin that UpdateBufferBounds put before item 0.
        gridActiveLeft = m_curXAbs;
        dispGridActiveLeft = m_curXAbs;
        if (needToEstimateLeft) {
            EstimateGridActiveLeft();
        }
        if (needToEstimateEnd) {
            EstimateGridActiveEnd();
        }
        ResetScrollView();
        lockFlag = false;
        Util.WaitForNextFrame(() => {
            // The next-frame Update also resets to item 0 and schedules one more pass.
            Update();
        });
    }
    /// <summary>
    /// Runs on every slot in screen order, hidden ones included.
    /// </summary>
    public void CallOnAll(System.Action<UnityEngine.GameObject> cellAction) {
        for (System.Collections.Generic.LinkedListNode<UnityEngine.GameObject> node = m_bufferedObjs.First; node != null; node = node.Next) {
            cellAction(node.Value);
        }
    }
    /// <summary>
    /// activeSelf checks only the slot's own flag, not its parents'.
    /// </summary>
    public void CallOnActive(System.Action<UnityEngine.GameObject> cellAction) {
        for (System.Collections.Generic.LinkedListNode<UnityEngine.GameObject> node = m_bufferedObjs.First; node != null; node = node.Next) {
            if (node.Value.activeSelf) {
                cellAction(node.Value);
            }
        }
    }
    /// <summary>
    /// Resets to item 0 now and again next frame.
    /// </summary>
    public void Update() {
        Update_(true);
        Util.WaitForNextFrame(() => {
            Update_(true);
            CheckToClampLeft();
        });
    }
    public void Update(bool resetToOrigin) {
        Update_(resetToOrigin);
        Util.WaitForNextFrame(() => {
            Update_(resetToOrigin);
            CheckToClampLeft();
        });
    }
    /// <summary>
    /// Rebuilds the buffer around m_curCellIndex and re-derives the limits. With resetToOrigin, the
    /// index is zeroed before the rebuild so the buffer is laid around item 0. Afterwards the view
    /// returns to item 0's left edge, which also becomes the left limit.
    /// </summary>
    private void Update_(bool resetToOrigin) {
        if (!initialized) {
            return;
        }
        lockFlag = true;
        if (resetToOrigin) {
            m_curCellIndex = 0;
            needToEstimateLeft = true;
            needToEstimateEnd = true;
        }
        UpdateBuffer(false);
        if (needToEstimateLeft) {
            EstimateGridActiveLeft();
        }
        if (needToEstimateEnd) {
            EstimateGridActiveEnd();
        }
        if (resetToOrigin) {
            m_curCellIndex = 0;
            m_curX = 0d;
            m_curXAbs = (float)m_curCellNode.Value.maxX;
            gridActiveLeft = m_curXAbs;
            dispGridActiveLeft = m_curXAbs;
            ResetScrollView();
        }
        UpdateScrollBar();
        lockFlag = false;
    }
    /// <summary>
    /// When the view end falls short of gridActiveEnd by d, and moving the view right by d keeps
    /// its left edge at or before gridActiveLeft, a move of -d is offered to allowScroll and made
    /// if accepted. Example: view end 900, end limit 1000, m_curXAbs -150, left limit -10: -150 +
    /// 100 = -50 is not past -10, so a move of -100 is tried.
    /// </summary>
    private void CheckToClampLeft() {
        if (m_scrollView == null) {
            return;
        }
        double overshoot = GetCurScrollViewEnd() - gridActiveEnd;
        if (overshoot < 0d && !(m_curXAbs - overshoot > gridActiveLeft)) {
            UnityEngine.Vector3 move = new UnityEngine.Vector3((float)overshoot, 0f, 0f);
            if (m_scrollView.allowScroll(move).canScroll) {
                m_scrollView.MoveRelative(move);
            }
        }
    }
    /// <summary>
    /// Keeps the current slot's existing left edge and re-measures its width.
    /// </summary>
    private InfiniteHorizontalScrollingGridHelper.Cell ComputeCurCell(UnityEngine.GameObject slot) {
        double a = m_curCellNode.Value.maxX;
        double cellWidth = ComputeCellWidth(slot);
        double num = a + cellWidth;
        return new Cell(a, num, cellWidth);
    }
    private bool ValidIndex(int index) {
        return index >= 0 && index < numTotalCells;
    }
    /// <summary>
    /// Re-lays all slots around m_curCellIndex without recycling. The slot after the left padding
    /// becomes the current cell. The left loop then chains NUM_LEFT_PADDING_CELLS cells leftward
    /// and the end loop chains the rest rightward, calling OnCellActivated for each valid index.
    /// </summary>
    private void UpdateBuffer(bool deactivateLeftCells = false) {
        int start = -NUM_LEFT_PADDING_CELLS;
        int end = numBufferedCells + NUM_END_PADDING_CELLS;
        int i = 0;
        System.Collections.Generic.LinkedListNode<UnityEngine.GameObject> curObjNode = m_bufferedObjs.First;
        System.Collections.Generic.LinkedListNode<InfiniteHorizontalScrollingGridHelper.Cell> curCellNode = m_bufferedCells.First;
        for (; i < NUM_LEFT_PADDING_CELLS; i++) {
            curObjNode = curObjNode.Next;
            curCellNode = curCellNode.Next;
        }
        if (ValidIndex(m_curCellIndex)) {
            NGUITools.SetActive(curObjNode.Value, true);
            OnCellActivated(m_curCellIndex, curObjNode.Value);
        } else {
            NGUITools.SetActive(curObjNode.Value, false);
        }
        // Must be assigned before ComputeCurCell, which reads the left edge from m_curCellNode.
        m_curCellNode = curCellNode;
        m_curCellNode.Value = ComputeCurCell(curObjNode.Value);
        UpdateBufferBounds(m_curCellNode.Value, m_curCellIndex);
        curObjNode.Value.transform.localPosition = new UnityEngine.Vector3((float)m_curCellNode.Value.minX, 0f, 0f);
        // Both anchors start at the current cell so each loop extends outward from it.
        curValidLeftCellNode = m_curCellNode;
        curValidEndCellNode = m_curCellNode;
        System.Collections.Generic.LinkedListNode<UnityEngine.GameObject> leftObjNode = curObjNode.Previous;
        System.Collections.Generic.LinkedListNode<InfiniteHorizontalScrollingGridHelper.Cell> leftCellNode = m_curCellNode.Previous;
        int leftIndex = m_curCellIndex - 1;
        for (int offset = -1; offset >= start; offset--) {
            // deactivateLeftCells hides every left slot, but those slots are still laid out and
            // can still set limits.
            if (!deactivateLeftCells && ValidIndex(leftIndex)) {
                NGUITools.SetActive(leftObjNode.Value, true);
                OnCellActivated(leftIndex, leftObjNode.Value);
            } else {
                NGUITools.SetActive(leftObjNode.Value, false);
            }
            leftCellNode.Value = ComputeNewCellForBufferLeft(leftObjNode.Value);
            UpdateBufferBounds(leftCellNode.Value, leftIndex);
            leftObjNode.Value.transform.localPosition = new UnityEngine.Vector3((float)leftCellNode.Value.minX, 0f, 0f);
            curValidLeftCellNode = leftCellNode;
            leftObjNode = leftObjNode.Previous;
            leftCellNode = leftCellNode.Previous;
            leftIndex--;
        }
        System.Collections.Generic.LinkedListNode<UnityEngine.GameObject> endObjNode = curObjNode.Next;
        System.Collections.Generic.LinkedListNode<InfiniteHorizontalScrollingGridHelper.Cell> endCellNode = m_curCellNode.Next;
        int endIndex = m_curCellIndex + 1;
        for (int offset = 1; offset < end; offset++) {
            if (ValidIndex(endIndex)) {
                NGUITools.SetActive(endObjNode.Value, true);
                OnCellActivated(endIndex, endObjNode.Value);
            } else {
                NGUITools.SetActive(endObjNode.Value, false);
            }
            endCellNode.Value = ComputeNewCellForBufferEnd(endObjNode.Value);
            UpdateBufferBounds(endCellNode.Value, endIndex);
            endObjNode.Value.transform.localPosition = new UnityEngine.Vector3((float)endCellNode.Value.minX, 0f, 0f);
            curValidEndCellNode = endCellNode;
            endObjNode = endObjNode.Next;
            endCellNode = endCellNode.Next;
            endIndex++;
        }
    }
    /// <summary>
    /// Extrapolates from the current cell, assuming every cell shares its width; the scroll limit
    /// lies ten times farther out than the scroll bar's. Example: left edge 0, index 5, width 100
    /// gives gridActiveLeft -5000 and dispGridActiveLeft -500.
    /// </summary>
    private void EstimateGridActiveLeft() {
        gridActiveLeft = m_curCellNode.Value.maxX - m_curCellIndex * m_curCellNode.Value.width * 10d;
        dispGridActiveLeft = m_curCellNode.Value.maxX - m_curCellIndex * m_curCellNode.Value.width;
    }
    /// <summary>
    /// Example: 20 items, index 5, width 100 and left edge 0 give gridActiveEnd 15000 and
    /// dispGridActiveEnd 1500.
    /// </summary>
    private void EstimateGridActiveEnd() {
        gridActiveEnd = m_curCellNode.Value.maxX + (numTotalCells - m_curCellIndex) * m_curCellNode.Value.width * 10d;
        dispGridActiveEnd = m_curCellNode.Value.maxX + (numTotalCells - m_curCellIndex) * m_curCellNode.Value.width;
    }
    /// <summary>
    /// Changes only the count; no slots, limits or scroll bar are updated until a later rebuild.
    /// </summary>
    public void SetNumTotalCells(int count) {
        numTotalCells = count;
    }
    public void ResetScrollView() {
        m_scrollView.ResetPosition();
    }
    /// <summary>
    /// Returns to the pre-Init state. It destroys every slot object, drops both buffers, the
    /// parent, prefab, scroll view and counts, and clears OnCellActivated unless called from Init.
    /// </summary>
    public void Reset(bool calledInInit = false) {
        lockFlag = true;
        initialized = false;
        m_curX = 0d;
        m_curXAbs = 0d;
        m_curCellIndex = 0;
        gridActiveLeft = 0d;
        gridActiveEnd = -1d;
        dispGridActiveLeft = 0d;
        dispGridActiveEnd = -1d;
        needToEstimateLeft = true;
        needToEstimateEnd = true;
        m_allowedDelta = UnityEngine.Vector3.zero;
        for (System.Collections.Generic.LinkedListNode<UnityEngine.GameObject> node = m_bufferedObjs.First; node != null; node = node.Next) {
            // Unity's Destroy takes effect at the end of the frame, so the objects briefly outlive
            // the cleared lists.
            UnityEngine.Object.Destroy(node.Value);
        }
        m_bufferedObjs.Clear();
        m_bufferedCells.Clear();
        m_bufferedObjs = new System.Collections.Generic.LinkedList<UnityEngine.GameObject>();
        m_bufferedCells = new System.Collections.Generic.LinkedList<InfiniteHorizontalScrollingGridHelper.Cell>();
        m_curCellNode = null;
        curValidLeftCellNode = null;
        curValidEndCellNode = null;
        if (!calledInInit) {
            OnCellActivated = null;
        }
        cellParent = null;
        cellPrefab = null;
        numBufferedCells = 0;
        numTotalCells = 0;
        numBufferedCellsIncludingPadded = 0;
        NUM_LEFT_PADDING_CELLS = 0;
        NUM_END_PADDING_CELLS = 0;
        m_scrollView = null;
        lockFlag = false;
    }
    private bool OnFirstCell() {
        return m_curCellIndex == 0;
    }
    private float ComputeCurViewableBufferEnd() {
        return (float)(m_curXAbs + m_scrollView.panel.width + (float)END_PADDING);
    }
    /// <summary>
    /// Any override above -1, including 0, is used unchanged. Otherwise the width is twice the x
    /// extent of the object's widget bounds relative to itself.
    /// </summary>
    private double ComputeCellWidth(UnityEngine.GameObject obj) {
        if (m_cellWidthOverride > -1d) {
            return m_cellWidthOverride;
        }
        UnityEngine.Transform t = obj.transform;
        UnityEngine.Bounds worldBounds = NGUIMath.CalculateRelativeWidgetBounds(t, false);
        double width = worldBounds.extents.x * 2f;
        return width;
    }
    /// <summary>
    /// Starts a chain from the object's own bounds: the left edge is the bounds centre minus the
    /// extent, and the right edge is that plus the width.
    /// </summary>
    private InfiniteHorizontalScrollingGridHelper.Cell ComputeTheFirstCell(UnityEngine.GameObject obj) {
        UnityEngine.Transform t = obj.transform;
        UnityEngine.Bounds worldBounds = NGUIMath.CalculateRelativeWidgetBounds(t, false);
        double width = ComputeCellWidth(obj);
        double leftBound = worldBounds.center.x - worldBounds.extents.x;
        double rightBound = leftBound + width;
        Cell newCell = new Cell(leftBound, rightBound, width);
        return newCell;
    }
    /// <summary>
    /// Places the new cell directly left of the leftmost anchor, using the anchor's left edge as
    /// its right edge.
    /// </summary>
    private InfiniteHorizontalScrollingGridHelper.Cell ComputeNewCellForBufferLeft(UnityEngine.GameObject obj) {
        if (curValidLeftCellNode == null || curValidEndCellNode == null) {
            return ComputeTheFirstCell(obj);
        }
        Cell parentCell = curValidLeftCellNode.Value;
        double parentTop = parentCell.maxX;
        double width = ComputeCellWidth(obj);
        double leftBound = parentTop - width;
        Cell newCell = new Cell(leftBound, parentTop, width);
        return newCell;
    }
    /// <summary>
    /// Places the new cell directly right of the rightmost anchor, using the anchor's right edge as
    /// its left edge.
    /// </summary>
    private InfiniteHorizontalScrollingGridHelper.Cell ComputeNewCellForBufferEnd(UnityEngine.GameObject obj) {
        if (curValidLeftCellNode == null || curValidEndCellNode == null) {
            return ComputeTheFirstCell(obj);
        }
        Cell parentCell = curValidEndCellNode.Value;
        double parentEnd = parentCell.minX;
        double width = ComputeCellWidth(obj);
        double topBound = parentEnd + width;
        Cell newCell = new Cell(parentEnd, topBound, width);
        return newCell;
    }
    /// <summary>
    /// Recycles the last slot to the front for index m_curCellIndex - NUM_LEFT_PADDING_CELLS - 1,
    /// which becomes the leftmost index once the caller steps the current index down. Example:
    /// current 10 with 3 left padding fills index 6.
    /// </summary>
    private void MoveEndCellToBufferLeft() {
        int index = m_curCellIndex - NUM_LEFT_PADDING_CELLS - 1;
        UnityEngine.GameObject cell = m_bufferedObjs.Last.Value;
        m_bufferedObjs.RemoveLast();
        m_bufferedObjs.AddFirst(cell);
        if (ValidIndex(index)) {
            cell.SetActive(true);
            OnCellActivated(index, cell);
        } else {
            cell.SetActive(false);
        }
        Cell newCell = ComputeNewCellForBufferLeft(cell);
        UpdateBufferBounds(newCell, index);
        m_bufferedCells.AddFirst(newCell);
        // Drops the far-end cell record so both lists keep numBufferedCellsIncludingPadded
        // entries.
        if (m_bufferedCells.Count > numBufferedCellsIncludingPadded) {
            m_bufferedCells.RemoveLast();
        }
        curValidLeftCellNode = m_bufferedCells.First;
        curValidEndCellNode = m_bufferedCells.Last;
        cell.transform.localPosition = new UnityEngine.Vector3((float)m_bufferedCells.First.Value.minX, 0f, 0f);
    }
    /// <summary>
    /// Recycles the first slot to the end for m_curCellIndex + numBufferedCells +
    /// NUM_END_PADDING_CELLS, which becomes the last index after the caller steps the current index
    /// up. Example: current 10, 12 buffered and 2 end padding fill index 24.
    /// </summary>
    private void MoveTopCellToBufferEnd() {
        int index = m_curCellIndex + numBufferedCells + NUM_END_PADDING_CELLS;
        UnityEngine.GameObject cell = m_bufferedObjs.First.Value;
        m_bufferedObjs.RemoveFirst();
        m_bufferedObjs.AddLast(cell);
        if (ValidIndex(index)) {
            cell.SetActive(true);
            OnCellActivated(index, cell);
        } else {
            cell.SetActive(false);
        }
        Cell newCell = ComputeNewCellForBufferEnd(cell);
        UpdateBufferBounds(newCell, index);
        m_bufferedCells.AddLast(newCell);
        if (m_bufferedCells.Count > numBufferedCellsIncludingPadded) {
            m_bufferedCells.RemoveFirst();
        }
        curValidLeftCellNode = m_bufferedCells.First;
        curValidEndCellNode = m_bufferedCells.Last;
        cell.transform.localPosition = new UnityEngine.Vector3((float)m_bufferedCells.Last.Value.minX, 0f, 0f);
    }
    /// <summary>
    /// Sets exact limits only from real items: 10 units before item 0's left edge, and 85 past the
    /// last item's right edge. Example: a last item with left edge 900 and width 100 gives 900 +
    /// 100 + 10 + 75 = 1085.
    /// </summary>
    private void UpdateBufferBounds(InfiniteHorizontalScrollingGridHelper.Cell cell, int index) {
        if (!ValidIndex(index)) {
            return;
        }
        int margin = 10;
        if (index == 0) {
            gridActiveLeft = cell.minX - cell.width - margin;
            dispGridActiveLeft = cell.minX - cell.width - margin;
            needToEstimateLeft = false;
        }
        if (index == numTotalCells - 1) {
            gridActiveEnd = cell.maxX + cell.width + margin + 75d;
            dispGridActiveEnd = cell.maxX + cell.width + margin + 75d;
            needToEstimateEnd = false;
        }
    }
    /// <summary>
    /// Logs at error level whether each slot object is null, then each slot's index, validity,
    /// active flag and bounds. It walks a full buffer and reads both anchors, so it needs an
    /// initialized helper.
    /// </summary>
    public void PrintBuffer() {
        UnityEngine.Debug.LogError("name " + name + ", Printing m_bufferedObjs");
        for (System.Collections.Generic.LinkedListNode<UnityEngine.GameObject> node = m_bufferedObjs.First; node != null; node = node.Next) {
            UnityEngine.Debug.LogError("\t" + (node.Value == null));
        }
        System.Collections.Generic.LinkedListNode<UnityEngine.GameObject> objNode = m_bufferedObjs.First;
        System.Collections.Generic.LinkedListNode<InfiniteHorizontalScrollingGridHelper.Cell> cellNode = m_bufferedCells.First;
        int startIndex = m_curCellIndex - NUM_LEFT_PADDING_CELLS;
        int endIndex = m_curCellIndex + numBufferedCells + NUM_END_PADDING_CELLS;
        UnityEngine.Debug.LogError("m_curCellIndex " + m_curCellIndex);
        UnityEngine.Debug.LogError("m_curYAbs " + m_curXAbs);
        UnityEngine.Debug.LogError("startIndex " + startIndex);
        UnityEngine.Debug.LogError("endIndex " + endIndex);
        for (int i = startIndex; i < endIndex; i++) {
            UnityEngine.Debug.LogError("i " + i + " " + ValidIndex(i) + " " + objNode.Value.activeSelf);
            UnityEngine.Debug.LogError("\t\tmaxY " + cellNode.Value.maxX);
            UnityEngine.Debug.LogError("\t\theight " + cellNode.Value.width);
            UnityEngine.Debug.LogError("\t\tminY " + cellNode.Value.minX);
            objNode = objNode.Next;
            cellNode = cellNode.Next;
        }
        UnityEngine.Debug.LogError("curValidTopCellNode.Value " + curValidLeftCellNode.Value.maxX + ", " + curValidLeftCellNode.Value.minX);
        UnityEngine.Debug.LogError("curValidEndCellNode.Value " + curValidEndCellNode.Value.maxX + ", " + curValidEndCellNode.Value.minX);
        UnityEngine.Debug.LogError("gridActiveTop " + gridActiveLeft);
        UnityEngine.Debug.LogError("gridActiveEnd " + gridActiveEnd);
    }
    /// <summary>
    /// Bounds of one slot in content coordinates. Every constructor call in this class passes the
    /// left edge first, so maxX holds the smaller coordinate and minX equals maxX plus width.
    /// </summary>
    public class Cell {
        public double maxX;
        public double minX;
        public double width;
        public Cell() {
            maxX = 1d;
            minX = 0d;
            width = 1d;
        }
        public Cell(double _maxX, double _minX, double h) {
            set(_maxX, _minX, h);
        }
        public void set(double _maxX, double _minX, double h) {
            maxX = _maxX;
            minX = _minX;
            width = h;
        }
    }
}
