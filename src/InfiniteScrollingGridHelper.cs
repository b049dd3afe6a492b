/// <summary>
/// Shows numTotalCells items top to bottom in a scroll view with a fixed pool of recycled cell
/// objects: as the view scrolls, the pool moves to the rows in sight and OnCellActivated fills
/// each cell with the item at its index. Rows are cellHeight apart (the parent grid's cell height
/// unless overridden).
/// </summary>
public class InfiniteScrollingGridHelper {
    public System.Action<int, UnityEngine.GameObject> OnCellActivated;
    public UnityEngine.GameObject cellParent;
    public UnityEngine.GameObject cellPrefab;
    public int numTotalCells;
    public bool initialized;
    private string name;
    private UIScrollView m_scrollView;
    private System.Collections.Generic.List<UnityEngine.GameObject> m_cells = new System.Collections.Generic.List<UnityEngine.GameObject>();
    /// <summary>
    /// Item index each pooled cell shows, -1 when it shows none.
    /// </summary>
    private System.Collections.Generic.List<int> m_cellIndices = new System.Collections.Generic.List<int>();
    private float m_cellHeight;
    private int m_firstIndex;

    /// <summary>
    /// Builds the pool under cellParent and fills it from the top. Calling it again first tears
    /// down the old pool; OnCellActivated must be set before the call.
    /// </summary>
    public void Init(UnityEngine.GameObject cellParent, UnityEngine.GameObject cellPrefab, int numberBufferedCells, int numberTotalCells, string name, double cellHeightOverride = -1) {
        Reset(true);
        this.cellParent = cellParent;
        this.cellPrefab = cellPrefab;
        this.name = name;
        numTotalCells = numberTotalCells;

        UIGrid grid = cellParent.GetComponent<UIGrid>();
        m_cellHeight = cellHeightOverride > 0d ? (float)cellHeightOverride : (grid != null && grid.cellHeight > 0f ? grid.cellHeight : 100f);

        // The scroll view is on the parent itself or one of its ancestors.
        for (UnityEngine.Transform t = cellParent.transform; t != null && m_scrollView == null; t = t.parent) {
            m_scrollView = t.GetComponent<UIScrollView>();
        }
        if (m_scrollView != null) {
            m_scrollView.OnMove = (UnityEngine.Vector3 delta) => {
                Refresh(false);
            };
        }

        for (int i = 0; i < numberBufferedCells; i++) {
            UnityEngine.GameObject cellObj = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(cellPrefab);
            Util.Parent(cellObj, cellParent);
            cellObj.name = name + "Cell" + i.ToString();
            NGUITools.SetActive(cellObj, false);
            m_cells.Add(cellObj);
            m_cellIndices.Add(-1);
        }
        initialized = true;
        Update(true);
    }

    public void SetNumTotalCells(int count) {
        numTotalCells = count;
    }

    public void Update() {
        Update(true);
    }

    /// <summary>
    /// Refills every cell in sight; resetToOrigin scrolls back to the first item first.
    /// </summary>
    public void Update(bool resetToOrigin) {
        if (!initialized) {
            return;
        }
        if (resetToOrigin && m_scrollView != null) {
            m_scrollView.ResetPosition();
        }
        for (int i = 0; i < m_cellIndices.Count; i++) {
            m_cellIndices[i] = -1;
        }
        Refresh(resetToOrigin);
    }

    /// <summary>
    /// Moves the pool to the rows in sight. Only cells whose item changed are filled again.
    /// </summary>
    private void Refresh(bool resetToOrigin) {
        if (!initialized) {
            return;
        }
        int first = 0;
        if (!resetToOrigin && m_scrollView != null && m_scrollView.panel != null) {
            // Scrolling down moves the clip region down, so its offset goes negative.
            float scrolled = -m_scrollView.panel.clipOffset.y;
            first = UnityEngine.Mathf.FloorToInt(UnityEngine.Mathf.Max(0f, scrolled) / m_cellHeight);
        }
        first = System.Math.Max(0, System.Math.Min(first, numTotalCells - m_cells.Count));
        m_firstIndex = first;

        for (int i = 0; i < m_cells.Count; i++) {
            int index = m_firstIndex + i;
            UnityEngine.GameObject cellObj = m_cells[i];
            if (index >= numTotalCells) {
                m_cellIndices[i] = -1;
                NGUITools.SetActive(cellObj, false);
                continue;
            }
            cellObj.transform.localPosition = new UnityEngine.Vector3(0f, -index * m_cellHeight, 0f);
            if (m_cellIndices[i] != index) {
                m_cellIndices[i] = index;
                NGUITools.SetActive(cellObj, true);
                if (OnCellActivated != null) {
                    OnCellActivated(index, cellObj);
                }
            }
        }
    }

    /// <summary>
    /// Destroys the pool and clears all state. OnCellActivated is kept only when Init calls this.
    /// </summary>
    public void Reset(bool calledInInit = false) {
        initialized = false;
        foreach (UnityEngine.GameObject cellObj in m_cells) {
            UnityEngine.Object.Destroy(cellObj);
        }
        m_cells.Clear();
        m_cellIndices.Clear();
        if (m_scrollView != null) {
            m_scrollView.OnMove = null;
        }
        if (!calledInInit) {
            OnCellActivated = null;
        }
        m_scrollView = null;
        cellParent = null;
        cellPrefab = null;
        numTotalCells = 0;
        m_firstIndex = 0;
        name = null;
    }
}
