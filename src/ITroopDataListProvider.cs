/*
 * Source of TroopData entries, returned as an enumerable rather than a list.
 */
using System.Collections.Generic;

public interface ITroopDataListProvider 
{
	IEnumerable<TroopData> GetTroopDataList();
}
