/*
 * Drives one entry row in the encyclopedia list. Init stores the entry texts, shows the title,
 * sends clicks on the row to the owning window's OnSlotSelected and activates the row. The window
 * then toggles the highlight through OnSelectionChanged.
 */
using UnityEngine;

public class EncyclopediaSlotController : MonoBehaviour
{
    public string InfoText {get; private set;}
	public string TitleText {get; private set;}
    public string EntryId { get; private set; }

    [SerializeField]
	private UILabel titleLabel;
    [SerializeField]
    private GameObject highlight;
    [SerializeField]
    private GameObject museumSlot;
    [SerializeField]
    private GameObject wwSlot;

    private EncyclopediaWinController m_controller;

    public void Init(EncyclopediaWinController controller, string titleText, string infoText, string entryId)
    {
        m_controller = controller;

        TitleText = titleText;
        InfoText = infoText;
        EntryId = entryId;

        titleLabel.text = TitleText;

        // Assigning with = replaces any earlier handler, so a slot that is initialized again still
        // has one click handler.
        UIEventListener.Get(gameObject).onClick = (GameObject go) =>
        {
            m_controller.OnSlotSelected(this);
        };

        gameObject.SetActive(true);
    }

    public void OnSelectionChanged(bool isSelected)
    {
        highlight.SetActive(isSelected);
    }

    /// <summary>
    /// Both backgrounds are hidden first so that exactly one ends up active. Any topic other than
    /// MUSEUM, including ones not listed, falls through to the world-war background.
    /// </summary>
    public void SetTopic(EncyclopediaConfig.Topic topic)
    {
        museumSlot.SetActive(false);
        wwSlot.SetActive(false);
        switch (topic)
        {
            case EncyclopediaConfig.Topic.MUSEUM:
                museumSlot.SetActive(true);
                break;
            case EncyclopediaConfig.Topic.WORLD_WAR:
            default:
                wwSlot.SetActive(true);
                break;
        }
    }
}
