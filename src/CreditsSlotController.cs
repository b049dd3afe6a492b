/*
 * Fills one credits row with either a name or a localized description, and adds blank spacer rows
 * under ParentGrid. Each spacer copies this row's order value and can be dragged to scroll the
 * list.
 */
using UnityEngine;

public class CreditsSlotController : MonoBehaviour
{
	public UILabel nameLabel;

	public UILabel descLabel;

	public GameObject ParentGrid;

	public int order;

	private int space = 0;

	private Vector3 boxCenter;

	private Vector3 boxSize;

	public void Init(string name, LocID descID, int order)
	{
		this.order = order;
		nameLabel.gameObject.SetActive(false);
		descLabel.gameObject.SetActive(false);
		if (!string.IsNullOrEmpty(name))
		{
			nameLabel.text = name;
			nameLabel.gameObject.SetActive(true);
			// A name row gets one spacer child, carrying the same order value as the name.
			AddSpace();
		}
		else if (descID != 0)
		{
			string text = LocMgr.instance.Get(descID);
			// A description whose localized text is exactly "space" shows as an empty label, which
			// gives a blank line.
			descLabel.text = ((!(text == "space")) ? text : string.Empty);
			descLabel.gameObject.SetActive(true);
		}
		if (space == 1)
		{
			AddSpace();
		}
		if (space == 2)
		{
			AddSpace();
			AddSpace();
		}
		if (space == 3)
		{
			AddSpace();
			AddSpace();
			AddSpace();
		}
	}

	public void AddSpace()
	{
		boxCenter = new Vector3(0f, -5f, 1f);
		boxSize = new Vector3(1225f, 60f, 0f);
		// The spacer is an unnamed child of ParentGrid and is never passed through Init.
		GameObject gameObject = NGUITools.AddChild(ParentGrid);
		gameObject.name = string.Empty;
		gameObject.AddComponent<CreditsSlotController>();
		gameObject.GetComponent<CreditsSlotController>().order = order;
		// The collider and UIDragScrollView let drags on the blank area scroll the list.
		gameObject.AddComponent<BoxCollider>();
		gameObject.GetComponent<BoxCollider>().center = boxCenter;
		gameObject.GetComponent<BoxCollider>().size = boxSize;
		gameObject.AddComponent<UIDragScrollView>();
		gameObject.AddComponent<UIWidget>();
		gameObject.GetComponent<UIWidget>().width = 1165;
		gameObject.GetComponent<UIWidget>().height = 52;
	}
}
