/*
 * Unity component that holds a close button, a title, and per-modifier label, locked and unlocked
 * arrays for one artifact.
 */
using UnityEngine;
using Holoville.HOTween;

public class ArtifactSelectModifierWinController : MonoBehaviour
{
	public GameObject closeButton;
	public UILabel titleLabel;
	
	public UILabel[] modifierLabels;
	public GameObject[] modifierLockeds;
	public GameObject[] modifierUnlockeds;
	
	private Artifact m_artifact;
}
