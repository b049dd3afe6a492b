using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// This compares LocIDs by using the underlying integer value.  Since this is an ENUM, it can include out-of-bounds
/// values, which might not be expected when only the standard LocIDs defined in this enum are of interest.
/// This is safe to use as a singleton as it does not reference any external state variables.
/// </summary>
public class LocIDComparer: IEqualityComparer<LocID>, IComparer<LocID>
{
  #region IEqualityComparer
  public static readonly LocIDComparer Instance = new LocIDComparer();
  public bool Equals(LocID x, LocID y) 
  {
    return x == y;
  }

  public int GetHashCode(LocID obj) 
  {
    return (int) obj;
  }
  #endregion
  #region IComparer

  /// <summary>
  /// Orders by the underlying integer, so values outside the defined members still sort
  /// consistently.
  /// </summary>
  public int Compare(LocID x, LocID y)
  {
    return ((int)x).CompareTo((int)y);
  }
  #endregion
}
