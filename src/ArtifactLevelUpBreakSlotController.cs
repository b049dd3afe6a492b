/*
 * Unity component that holds references for one artifact slot: a star grid, level, name and icon
 * widgets, a lock icon, and add and remove buttons with labels.
 */
using UnityEngine;
using Holoville.HOTween;

public class ArtifactLevelUpBreakSlotController : MonoBehaviour
{
	public UIGrid currentStarGrid;
	public GameObject currentStarSlot;
	
	public UILabel levelLabel;
	public UISprite iconSprite;
	public UITexture iconTexture;
	public UILabel nameLabel;
	
	public GameObject lockedIcon;
	
	public GameObject addButton;
	public UILabel addLabel;
	
	public GameObject removeButton;
	public UILabel removeLabel;
	
	private Artifact m_artifact;
}
