/*
 * Orders advisor elements for sorting by higher priority first, then lower crown cost, then
 * earlier construction.
 */
using System.Collections;
using System.Collections.Generic;

public class AdvisorElementComparer : IComparer, IComparer<AdvisorElement>
{
  public int Compare(AdvisorElement elementA, AdvisorElement elementB)
  {
    if ((int) elementA.m_priority > (int) elementB.m_priority)
      return -1;
    if ((int) elementA.m_priority < (int) elementB.m_priority)
      return 1;
    // For example, with equal priority and crown costs 50 and 80, this returns -30, so the cheaper
    // element sorts first.
    return elementA.m_crownCost == elementB.m_crownCost ? elementA.m_uniqueID - elementB.m_uniqueID : elementA.m_crownCost - elementB.m_crownCost;
  }

  int IComparer.Compare(object a, object b)
  {
    return this.Compare((AdvisorElement) a, (AdvisorElement) b);
  }
}
