/*
 * Gives other code read access to a label assigned in the Inspector.
 */
using UnityEngine;

public class BubbleTextController : MonoBehaviour
{
	[SerializeField] private UILabel label;
	
	public UILabel Label {
		get { return label; }
	}
}
