using UnityEngine;

/// <summary>
/// One artifact of the inventory: icon, name and level, or an empty place. A tap opens the
/// artifact's info; in the swap window the slot only shows the artifact being placed.
/// </summary>
public class ArtifactInventorySlotController : MonoBehaviour
{
	public UISprite iconSprite;
	public UILabel nameLabel;
	public UILabel levelLabel;
	public GameObject emptySprite;
	public GameObject ftueArrow;

	private Artifact m_artifact;
	private ArtifactSwapWinController m_swapWin;

	public void Init(Artifact artifact, bool isFtue, ArtifactSwapWinController swapWin)
	{
		m_artifact = artifact;
		m_swapWin = swapWin;
		ftueArrow.SetActive(isFtue);

		bool empty = artifact == null;
		emptySprite.SetActive(empty);
		iconSprite.gameObject.SetActive(!empty);
		nameLabel.gameObject.SetActive(!empty);
		levelLabel.gameObject.SetActive(!empty);
		if (!empty)
		{
			iconSprite.SetUISpriteNameUsingXmlId(artifact.spriteName, false);
			nameLabel.text = artifact.GetTitleColor() + artifact.displayName + UIMarkup.endMarkup;
			levelLabel.text = NumericFormatter.ToDelimitedString(artifact.level) + "/" + NumericFormatter.ToDelimitedString(artifact.maxLevel);
		}

		UIEventListener.Get(gameObject).onClick = delegate(GameObject go)
		{
			if (m_artifact == null || m_swapWin != null)
			{
				return;
			}
			DBG.AddEventHistory("artifact_inventory_slot_click");
			// In break mode a tap marks the artifact for breaking, or unmarks it.
			ArtifactInventoryWinController inventory = WinMgr.GetInstance().artifactInventoryWin;
			if (inventory.IsBreakMode())
			{
				if (inventory.IsArtifactSlatedForBreaking(m_artifact))
				{
					inventory.RemoveArtifactToBreak(m_artifact);
				}
				else if (Main.GetInstance().pm.sm.GetBreakableArtifacts(ArtifactCategory.ALL, ArtifactRegion.ALL).Contains(m_artifact))
				{
					inventory.AddArtifactToBreak(m_artifact);
				}
				return;
			}
			WinMgr.GetInstance().ShowArtifactWin(m_artifact, true, false);
		};
	}
}
