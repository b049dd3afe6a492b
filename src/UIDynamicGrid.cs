/*
 * Lays out the widget's child transforms as a grid. The grid fills the widget's width in a
 * horizontal arrangement or its height in a vertical one, choosing how many elements fit per line
 * and one uniform scale for all of them. A change of size, safe area or child set only raises
 * repositionRequired, and OnUpdate then runs Reposition once. Reposition gathers the children and
 * sorts them. ResetPosition then computes the scale and line counts, and ApplyNewScale and
 * DrawPrimLine place each element. Placement is worked out in the widget's local space, measured
 * from its bottom-left corner, and converted to world positions at the end.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("NGUI/Interaction/DynamicGrid")]
public class UIDynamicGrid : UIWidget {
    public enum Arrangement {
        Horizontal,
        Vertical,
    }

    public enum Sorting {
        None,
        Alphabetic,
        Horizontal,
        Vertical,
        Custom,
    }

    public delegate void OnReposition ();

    public OnReposition onReposition;
    public BetterList<Transform>.CompareFunc onCustomSort;
    public bool hideInactive = true;
    public bool animateSmoothly;
    /// <summary>
    /// The allowed band for the scale: x is the smallest and y the largest factor relative to
    /// preferedElementSize that Rescale compares against before changing the per-line count.
    /// </summary>
    public Vector2 scaleLimit = new Vector2 { y = 1.1f, x = 0.9f };
    /// <summary>
    /// Both sizes are read per axis, and the primary axis of each is used as a divisor in Rescale,
    /// so they are expected to be nonzero.
    /// </summary>
    public Vector2 preferedElementSize;
    public Vector2 preferedContainerSize;

    public Arrangement arrangement;
    public Pivot gridPivot;
    public Sorting sorting;
    protected bool repositionRequired;
    protected bool initDone;
    [HideInInspector][SerializeField] bool sorted; // Deprecated variable, here for backwards compatibility

    /// <summary>
    /// The scale chosen by the last Rescale call, applied as the x and y local scale of every
    /// placed element.
    /// </summary>
    public float realScale;
    /// <summary>
    /// The drawing direction per axis: x indices grow to the right and y indices grow downward.
    /// </summary>
    private static readonly Vector2Int GRID_DRAW_DIR = new Vector2Int (1, -1);
    /// <summary>
    /// On y this adds (count - 1) slots, so a downward-counting index still lands at a non-negative
    /// offset above the bottom edge.
    /// </summary>
    private static readonly Vector2Int LOCAL_PIVOT_INDEX_OFFSET = new Vector2Int (0, 1);


    protected virtual void Sort(BetterList<Transform> list) {
    }

    protected override void OnStart() {
        base.OnStart();

        if (!initDone) {
            Init();
        }

        // Forces the first layout to snap into place instead of springing, then restores the
        // configured setting.
        bool instant = animateSmoothly;
        animateSmoothly = false;
        Reposition();
        animateSmoothly = instant;
    }

    protected override void OnDimensionsChangedInternal() {
        base.OnDimensionsChangedInternal();
        // Only raises the flag, so several changes in one frame cost a single Reposition in the
        // next OnUpdate.
        repositionRequired = true;
    }

    protected override void OnSafeArea() {
        base.OnSafeArea ();
        repositionRequired = true;
    }

    public Transform GetChild(int index) {
        var l = GetChildList();
        // The index counts within the filtered list, so with hideInactive set, inactive children
        // are skipped. An index at or past the end returns null.
        return index < l.size ? l[index] : null;
    }

    public void AddChild (Transform trans) {
        AddChild(trans, true);
    }

    public void AddChild (Transform trans, bool sort) {
        if (trans != null) {
            // GetChildList builds a fresh list from the hierarchy on every call, so what lasts is
            // the reparenting, which makes the child last in sibling order, and the reposition
            // flag.
            var l = GetChildList();
            l.Add(trans);
            trans.parent = transform;
            repositionRequired = true;
        }
    }

    public void AddChild (Transform trans, int index) {
        if (trans != null) {
            if (sorting != Sorting.None) {
                Debug.LogWarning("The Grid has sorting enabled, so AddChild at index may not work as expected.", this);
            }
            var l = GetChildList();
            l.Insert(index, trans);
            trans.parent = transform;
            // Sibling order is what GetChildList reads. Any sorting mode other than None reorders
            // the children again in Reposition, hence the warning.
            trans.SetSiblingIndex(index);
            repositionRequired = true;
        }
    }

    public Transform RemoveChild(int index) {
        var l = GetChildList();
        if (index < l.size) {
            var e = l[index];
            l.RemoveAt(index);
            // The detached transform no longer appears in GetChildList and is handed back to the
            // caller.
            e.parent = null;
            repositionRequired = true;
            return e;
        }
        return null;
    }
    
    public bool RemoveChild(Transform t) {
        var l = GetChildList();
        if (l.Remove(t)) {
            t.parent = null;
            repositionRequired = true;
            return true;
        }
        return false;
    }

    protected virtual void Init() {
        initDone = true;
    }

    protected override void OnUpdate () {
        base.OnUpdate ();
        if(repositionRequired) {
            Reposition();
            repositionRequired = false;
        }
    }

    [ContextMenu("Execute")]
    public void Reposition () {
        // In play mode, an active grid that has not run Init yet logs and defers the layout to the
        // next OnUpdate.
        if (Application.isPlaying && !initDone && NGUITools.GetActive(this)) {
            Debug.LogError("Reposition exit 01");
            repositionRequired = true;
            return;
        }
        if (sorted) {
            // This is for backwards compatibility with versions prior to 1.3
            sorted = false;
            if (sorting == Sorting.None) sorting = Sorting.Alphabetic;
            NGUITools.SetDirty(this);
        }

        if (!initDone) {
            Init();
        }

        // The order of l decides placement: element 0 takes the first slot of the first line.
        // Horizontal and Vertical sorting read current local positions, so those modes keep the
        // children's present on-screen order. Custom uses onCustomSort when set, otherwise the
        // virtual Sort.
        var l = GetChildList();
        if (sorting != Sorting.None) {
            if (sorting == Sorting.Alphabetic) {
                l.Sort(SortByName);
            } else if (sorting == Sorting.Horizontal) {
                l.Sort(SortHorizontal);
            } else if (sorting == Sorting.Vertical) {
                l.Sort(SortVertical);
            } else if (onCustomSort != null) {
                l.Sort(onCustomSort);
            } else {
                Sort(l);
            }
        }
        ResetPosition(l, gridPivot, arrangement);

        if (onReposition != null) onReposition();
    }

    /// <summary>
    /// Finds how many elements fit along the primary axis and their scale. Take a preferred element
    /// of 100 and a preferred container of 1000. A real size of 1050 gives a fraction of 1.05,
    /// inside the default 0.9–1.1 band, so the scale is 1.05 and the count round(1050/105)=10. A
    /// real size of 750 gives a fraction of 0.75 and a count of floor(7.5)=7, which is not below
    /// minEls 6.82, so the scale is 750/700≈1.07.
    /// </summary>
    private void Rescale (float preferedElementSize, float preferedContainerSize, float realContainerSize, Vector2 scaleLimit, out float scale, out int elementCount) {
        var fraction = realContainerSize / preferedContainerSize; //Containers are X times bigger/smaller
        var maxEls = realContainerSize / (scaleLimit.x * preferedElementSize);
        var minEls = realContainerSize / (scaleLimit.y * preferedElementSize);
        
        // maxEls and minEls are the counts reached when elements take scaleLimit.x or
        // scaleLimit.y. Outside the band, the count comes from the preferred element size, is
        // compared with these bounds, and the scale is recomputed so that count exactly fills the
        // real size.
        if (fraction < scaleLimit.x) {
            elementCount = Mathf.FloorToInt(realContainerSize / preferedElementSize);
            if (elementCount < minEls) {
                elementCount = Mathf.CeilToInt(minEls);
            }
            
            scale = realContainerSize / (elementCount * preferedElementSize);
        } else if (fraction > scaleLimit.y) {
            elementCount = Mathf.FloorToInt(realContainerSize / preferedElementSize);
            if (elementCount > maxEls) {
                elementCount = Mathf.FloorToInt(maxEls);
            }
            
            scale = realContainerSize / (elementCount * preferedElementSize);
        } else {
            // Inside the band the elements scale with the container, so the per-line count stays
            // what the preferred container would hold.
            scale = fraction;
            elementCount = Mathf.RoundToInt(realContainerSize / (scale * preferedElementSize));
        }
    }

    private void ResetPosition(BetterList<Transform> elementList, Pivot gridPivot, Arrangement arrangement) {
        int primDimensionIndex = arrangement == Arrangement.Horizontal ? 0 : 1;
        int secondaryDimensionIndex = (primDimensionIndex + 1) % 2;

        Vector2 gridPivotOffset = NGUIMath.GetPivotOffset(gridPivot);

        // Maps the 0/0.5/1 pivot offsets to -1/0/1; for example, TopLeft (0,1) becomes (-1,1). -1
        // packs toward the left or bottom, 1 toward the right or top.
        Vector2Int pivotOffset_101 = new Vector2Int(Mathf.RoundToInt((gridPivotOffset.x - 0.5f) / 0.5f), Mathf.RoundToInt((gridPivotOffset.y - 0.5f) / 0.5f));
        Vector2 realContainerSize = new Vector2(mWidth, mHeight);

        Vector3 ls = this.transform.lossyScale;
        Quaternion iRot = this.transform.rotation;
        Vector2 siblingPivotOffset = NGUIMath.GetPivotOffset(mPivot);
        // A world-space vector from the widget's bottom-left corner to its pivot, scaled and
        // rotated like the transform. Subtracting it after TransformPoint turns positions measured
        // from the corner into world positions.
        Vector3 worldCorrection = iRot * new Vector3(mWidth * siblingPivotOffset.x * ls.x, mHeight * siblingPivotOffset.y * ls.y, 0);
        Rescale(preferedElementSize[primDimensionIndex], preferedContainerSize[primDimensionIndex], realContainerSize[primDimensionIndex], scaleLimit, out realScale, out int primElementCount);
        // The number of lines, rounded up so a partly filled line counts; for example, 10 elements
        // at 4 per line give 3 lines.
        int secondaryElementCount = Mathf.CeilToInt((float)elementList.size / (float)primElementCount);
        Vector2 realElementSize = preferedElementSize * realScale;
       
        ApplyNewScale(elementList, pivotOffset_101, primDimensionIndex, secondaryDimensionIndex, primElementCount, secondaryElementCount, realElementSize, realScale, realContainerSize, worldCorrection);
    }

    private void GetLineCount(int totalElement, int primDimensionIndex, int primElementCount, int secondaryDimensionIndex, int secondaryElementCount, Vector2Int pivotOffsetRenormalized, out int firstLineElementCount, out int lastLineElementCount, out int midLineCount) {
        // Decides which line is the short one. With a horizontal arrangement and top pivot, or a
        // vertical arrangement and left pivot, the first line is full and the last holds the
        // remainder, and centered pivots behave the same. The other sides put the remainder first.
        // For example, 10 elements at 4 per line with a top pivot give 4 first, 2 last and 1
        // middle; with a bottom pivot they give 2 first, 4 last and 1 middle.
        if ((primDimensionIndex == 0 && pivotOffsetRenormalized[secondaryDimensionIndex] == 1) || (primDimensionIndex == 1 && pivotOffsetRenormalized[secondaryDimensionIndex] == -1)) {
            if (totalElement > primElementCount) {
                firstLineElementCount = primElementCount;
                // When the total is a multiple of the line length, the remainder is 0 and the
                // other full lines count as middle lines; for example, 8 at 4 per line give 4
                // first, 0 last and 1 middle.
                lastLineElementCount = totalElement % primElementCount;
                midLineCount = (totalElement - firstLineElementCount - lastLineElementCount) / primElementCount;
            } else {
                firstLineElementCount = totalElement;
                lastLineElementCount = 0;
                midLineCount = 0;
            }
        } else if ((primDimensionIndex == 0 && pivotOffsetRenormalized[secondaryDimensionIndex] == -1) || (primDimensionIndex == 1 && pivotOffsetRenormalized[secondaryDimensionIndex] == 1)) {
            if (totalElement > primElementCount) {
                lastLineElementCount = primElementCount;
                firstLineElementCount = totalElement % primElementCount;
                midLineCount = (totalElement - firstLineElementCount - lastLineElementCount) / primElementCount;
            } else {
                firstLineElementCount = totalElement;
                lastLineElementCount = 0;
                midLineCount = 0;
            }
        } else if (pivotOffsetRenormalized[secondaryDimensionIndex] == 0) {
            if (totalElement > primElementCount) {
                firstLineElementCount = primElementCount;
                lastLineElementCount = totalElement % primElementCount;
                midLineCount = (totalElement - firstLineElementCount - lastLineElementCount) / primElementCount;
            } else {
                firstLineElementCount = totalElement;
                lastLineElementCount = 0;
                midLineCount = 0;
            }
        } else {
            Debug.LogErrorFormat("Unsupported, primDimensionIndex[]:{0} pivotOffsetRenormalized[]:{1}", primDimensionIndex, pivotOffsetRenormalized[secondaryDimensionIndex]);
            firstLineElementCount = 0;
            lastLineElementCount = 0;
            midLineCount = 0;
        }
    }

    private void ApplyNewScale(BetterList<Transform> elementList, Vector2Int pivotOffset_101, int primDimensionIndex,
        int secondaryDimensionIndex, int primElementCount, int secondaryElementCount,
        Vector2 realElementSize, float scale, Vector2 realContainerSize, Vector3 worldCorrection) {
 
        GetLineCount(elementList.size, primDimensionIndex, primElementCount, secondaryDimensionIndex, secondaryElementCount, pivotOffset_101, out int firstLineElementCount, out int lastLineElementCount, out int midLineCount);
        // finalGridSize is half the grid's extent across lines, and finalGridHalfSize is half the
        // leftover space, which the pivot term uses to shift the grid. With a horizontal
        // arrangement and a top pivot, the offset works out to the container height minus one
        // element height, putting the first row against the top edge. With a bottom pivot it is
        // the grid height minus one element height.
        float containerHalfSize = realContainerSize[secondaryDimensionIndex] * 0.5f;
        float finalGridSize = secondaryElementCount * scale * preferedElementSize[secondaryDimensionIndex] * 0.5f;
        float finalGridHalfSize = (containerHalfSize - finalGridSize);
        float secondaryDrawOffset = (containerHalfSize - finalGridSize * GRID_DRAW_DIR[secondaryDimensionIndex]) + finalGridHalfSize * pivotOffset_101[secondaryDimensionIndex] + LOCAL_PIVOT_INDEX_OFFSET[secondaryDimensionIndex] * realElementSize[secondaryDimensionIndex] * GRID_DRAW_DIR[secondaryDimensionIndex];
        
        int elementIndex = 0;

        // When the first line is empty, the middle lines start at line index 0, so no blank line
        // is left.
        int lineId = firstLineElementCount > 0 ? 1 : 0;
        DrawPrimLine(elementList, primDimensionIndex, secondaryDimensionIndex, firstLineElementCount, 0, secondaryDrawOffset, realElementSize, scale, primElementCount, pivotOffset_101, ref elementIndex, worldCorrection);

        for (int i = 0; i < midLineCount; i++) {
            DrawPrimLine(elementList, primDimensionIndex, secondaryDimensionIndex, primElementCount, i + lineId, secondaryDrawOffset, realElementSize, scale, primElementCount, pivotOffset_101, ref elementIndex, worldCorrection);
        }

        DrawPrimLine(elementList, primDimensionIndex, secondaryDimensionIndex, lastLineElementCount, midLineCount + lineId, secondaryDrawOffset, realElementSize, scale, primElementCount, pivotOffset_101, ref elementIndex, worldCorrection);
    }

    private void DrawPrimLine(BetterList<Transform> elementList, int primDimensionIndex, int secondaryDimensionIndex, int currentLineCount, int currentSecondaryDrawIndex, float secondaryDrawOffset, Vector2 realElementSize, float scale, int primElementCount, Vector2Int pivotOffsetRenormalized, ref int elementIndex, Vector3 worldCorrection) {
        // A short line is shifted by the missing slots times (1 + pivot)/2: none when packed to
        // the left or bottom, half when centered, and all when packed to the right or top. For
        // example, 4 slots holding 2 elements with a centered pivot shift by 1 slot.
        float drawOffsetHelper = (primElementCount - currentLineCount) / 2f;
        float offsetIndexHelper = drawOffsetHelper * pivotOffsetRenormalized[primDimensionIndex];
        float drawOffsetIndex = drawOffsetHelper + offsetIndexHelper;

        for (int j = 0; j < currentLineCount; ++j) {
            Transform element = elementList[elementIndex++];
            Vector3 positionNewRelative = element.localPosition;
            
            // On y the index counts down from the line's highest slot, so j = 0 sits at the top of
            // the line. On x it counts right from the line's start.
            float finalIndex = (j + drawOffsetIndex) * GRID_DRAW_DIR[primDimensionIndex];
            finalIndex += ((primElementCount - 1) + (primElementCount - currentLineCount) * pivotOffsetRenormalized[primDimensionIndex]) * LOCAL_PIVOT_INDEX_OFFSET[primDimensionIndex];
            positionNewRelative[primDimensionIndex] = realElementSize[primDimensionIndex] * finalIndex;
            positionNewRelative[secondaryDimensionIndex] = secondaryDrawOffset + realElementSize[secondaryDimensionIndex] * currentSecondaryDrawIndex * GRID_DRAW_DIR[secondaryDimensionIndex];
            
            // Adds half an element, so each position is the center of its cell rather than its
            // corner.
            Vector3 localPositionCorrection = new Vector3(realElementSize.x * 0.5f, realElementSize.y * 0.5f, 0);
            positionNewRelative = positionNewRelative + localPositionCorrection;
            
            // Depth scale is kept. Only x and y take the grid scale, which is set at once even
            // while the position springs.
            Vector3 newScale = new Vector3(scale, scale, element.localScale.z);
            Vector3 finalPosition = this.transform.TransformPoint(positionNewRelative) - worldCorrection;

            if (animateSmoothly && Application.isPlaying) {
                // The spring target is a world position, so worldSpace is set to match.
                SpringPosition sp = SpringPosition.Begin(element.gameObject, finalPosition, 15f);
                sp.worldSpace = true;
                sp.updateScrollView = true;
            } else {
                element.position = finalPosition;
            }
            element.localScale = newScale;
        }
    }

    public BetterList<Transform> GetChildList() {
        Transform myTrans = transform;
        BetterList<Transform> list = new BetterList<Transform>();

        for (int i = 0; i < myTrans.childCount; ++i) {
            Transform t = myTrans.GetChild(i);
            // With hideInactive set, null or inactive children are left out. Otherwise every child
            // is returned in sibling order.
            if (!hideInactive || (t && NGUITools.GetActive(t.gameObject))) {
                list.Add(t);
            }
        }

        return list;
    }

    static public int SortByName (Transform a, Transform b) {
        return string.Compare(a.name, b.name);
    }

    static public int SortHorizontal (Transform a, Transform b) {
        return a.localPosition.x.CompareTo(b.localPosition.x);
    }

    static public int SortVertical (Transform a, Transform b) {
        // The arguments are swapped so that higher y comes first, ordering children from top to
        // bottom.
        return b.localPosition.y.CompareTo(a.localPosition.y);
    }
}
