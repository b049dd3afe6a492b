using System;
using System.Collections;
using System.Collections.Generic;
using Core.Enums;

/// <summary>
/// This compares TagEnums by using the underlying integer value, so dictionaries keyed by TagEnum
/// need no boxing. This is safe to use as a singleton as it does not reference any external state variables.
/// </summary>
public class TagEnumComparer: IEqualityComparer<TagEnum>, IComparer<TagEnum>
{
  #region IEqualityComparer
  public static readonly TagEnumComparer Instance = new TagEnumComparer();
  public bool Equals(TagEnum x, TagEnum y) 
  {
    return x == y;
  }

  public int GetHashCode(TagEnum obj) 
  {
    return (int) obj;
  }
  #endregion
  #region IComparer

  public int Compare(TagEnum x, TagEnum y)
  {
    return ((int)x).CompareTo((int)y);
  }
  #endregion
}
