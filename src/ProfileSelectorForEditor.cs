/*
 * A MonoBehaviour whose Start and Update are empty, so it does nothing each frame.
 */
using UnityEngine;

public class ProfileSelectorForEditor : MonoBehaviour
{
	void Start ()
	{
	
	}

	void Update ()
	{
	}
}
