/*
 * Holds entity tags grouped as low or high priority, with both lists starting empty.
 */
using System.Collections.Generic;

public class AdvisorElementPriorityTable
{
  public List<TagEnum> m_lowPriority;
  public List<TagEnum> m_highPriority;

  public AdvisorElementPriorityTable()
  {
    this.m_lowPriority = new List<TagEnum>();
    this.m_highPriority = new List<TagEnum>();
  }
}
