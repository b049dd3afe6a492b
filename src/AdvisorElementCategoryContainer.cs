/*
 * Holds the advisor elements of one category in separate low, normal and high priority lists, each
 * created empty.
 */
using System.Collections.Generic;

public class AdvisorElementCategoryContainer
{
  public List<AdvisorElement> m_lowPriority;
  public List<AdvisorElement> m_normalPriority;
  public List<AdvisorElement> m_highPriority;

  public AdvisorElementCategoryContainer()
  {
    this.m_lowPriority = new List<AdvisorElement>();
    this.m_normalPriority = new List<AdvisorElement>();
    this.m_highPriority = new List<AdvisorElement>();
  }
}
