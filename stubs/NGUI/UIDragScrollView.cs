// Stand-in for the NGUI plug-in: UIDragScrollView, which hands the drags on its object to a scroll view.
using UnityEngine;

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;

	void Start()
	{
		if (scrollView == null && transform.parent != null) scrollView = transform.parent.gameObject.FindInParents<UIScrollView>();
	}

	void OnDrag(Vector2 delta)
	{
		if (scrollView != null && NGUITools.GetActive(this)) scrollView.Drag(delta);
	}
}
