/*
 * Renders a list of string pairs as rows cloned from a hidden template into a grid. Init must run
 * before SetData. SetData destroys the previous rows and builds one row per pair, filling its
 * TitleLabel and ValueLabel children.
 */
using UnityEngine;

/// <summary>
/// Controller for viewing a list of key value pairs
/// </summary>
public class KeyValuePairListController : MonoBehaviour
{
	public GameObject kvpGrid;
	public GameObject kvpSlot;

	System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> m_kvpList;

	public void Init()
	{
		Util.Parent(kvpSlot.gameObject, gameObject);
		kvpSlot.gameObject.SetActive(false);
	}

	public void SetData(System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> kvpList)
	{
		m_kvpList = kvpList;
		Util.DestroyChildren(kvpGrid.gameObject, true, 0);
		foreach (var kvp in m_kvpList) {
			var kvpGO = NGUITools.AddChild(kvpGrid, kvpSlot);
			var titleLabel = kvpGO.transform.Find("TitleLabel").GetComponent<UILabel>();
			var valueLabel = kvpGO.transform.Find("ValueLabel").GetComponent<UILabel>();

			titleLabel.text = kvp.Key;
			valueLabel.text = kvp.Value;

			kvpGO.SetActive(true);
		}
		kvpGrid.GetComponent<UIGrid>().repositionNow = true;
	}
}
