using UnityEngine;

/// <summary>
/// One exhibit place of a museum category: the artifact on display there, or an empty place.
/// In the swap window a tap on a filled place puts the chosen artifact there instead, and the
/// info button shows the buffs of the artifact on display.
/// </summary>
public class MuseumExhibitSlotController : MonoBehaviour
{
	public UISprite iconSprite;
	public UILabel nameLabel;
	public UILabel levelLabel;
	public GameObject emptySprite;
	public GameObject infoButton;
	public GameObject selectedSprite;

	private Artifact m_artifact;
	private ArtifactSwapWinController m_swapWin;

	public void Init()
	{
		UIEventListener.Get(gameObject).onClick = delegate(GameObject go)
		{
			if (m_swapWin == null || m_artifact == null)
			{
				return;
			}
			DBG.AddEventHistory("museum_exhibit_swap_click");
			m_swapWin.ChooseArtifact(m_artifact);
		};
		UIEventListener.Get(infoButton).onClick = delegate(GameObject go)
		{
			if (m_swapWin != null && m_artifact != null)
			{
				m_swapWin.ShowBuff(m_artifact);
			}
		};
	}

	public void Show(Artifact artifact, ArtifactCategory category, MuseumWing wing, EntityController museum, int index, Artifact selectedArtifact, ArtifactSwapWinController swapWin)
	{
		m_artifact = artifact;
		m_swapWin = swapWin;
		gameObject.name = "Exhibit" + index;

		bool empty = artifact == null;
		emptySprite.SetActive(empty);
		iconSprite.gameObject.SetActive(!empty);
		levelLabel.gameObject.SetActive(!empty);
		infoButton.SetActive(!empty && swapWin != null);
		selectedSprite.SetActive(!empty && artifact == selectedArtifact);
		if (empty)
		{
			nameLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_empty_exhibit");
			return;
		}
		iconSprite.SetUISpriteNameUsingXmlId(artifact.spriteName, false);
		nameLabel.text = artifact.GetTitleColor() + artifact.displayName + UIMarkup.endMarkup;
		levelLabel.text = NumericFormatter.ToDelimitedString(artifact.level) + "/" + NumericFormatter.ToDelimitedString(artifact.maxLevel);
	}
}
