/*
 * Unity component that holds a scroll panel, distance and scale settings, float working values and
 * a callback that takes an ArtifactCategory.
 */
using UnityEngine;

public class FishEyeScrollviewController : MonoBehaviour
{
	public UIPanel scrollview;
	
	public float maxDistance = 300f;
	public float minScale = 0.8f;
	
	private float currentPos;
	private float lastPos;
	private float distance;
	private float newScale;
	
	public System.Action<ArtifactCategory> OnEnlarge;
}
