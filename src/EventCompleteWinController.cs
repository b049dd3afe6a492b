/*
 * Shows the completion popup for a finished tech or wonder. Init runs once: it sets up the modal
 * with its close button, localizes the OK label and adds an OK handler. That handler calls
 * CompleteResearch on the stored entity with the tech/wonder flag and then hides the window with
 * animation. SetTech or SetWonder must run before OK is clicked, since only they set the entity
 * and the flag. Each one switches the panels and sprites for its mode.
 */
using UnityEngine;

public class EventCompleteWinController : MonoBehaviour 
{
    public UILabel titleLabel;

    public GameObject techPanel;
    public GameObject wonderPanel;

    public UISprite expansionSprite;
    public UISprite techSprite;
    public UISprite bookSprite;
    public UISprite iconSprite;

    public GameObject closeButton;
    public GameObject okButton;
    public UILabel okLabel;
    public UILabel bodyLabel;

    private EntityController m_ec;
    private bool m_isTech;

	public void Init()
    {
        WinMgr.ModalInitHelper(gameObject, closeButton, null);

        okLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_ok");

        // The handler reads m_ec and m_isTech when clicked, not when added, so it uses whichever
        // mode was set most recently.
        InputHandler inputHandler = okButton.AddComponent<InputHandler>();
        inputHandler.OnClickEventCallback += () =>
		{
			m_ec.CompleteResearch(m_isTech);
			WinMgr.GetInstance().SetActiveAnimated(gameObject, false);
            DBG.AddEventHistory("research_complete_ok");
		};
    }

	/// <summary>
	/// The title is the tech's display name followed by a localized suffix. The body is the
	/// localized discovery line in dark brown, then the description in lowercase and pale green,
	/// ending with a period. The book and tech icon are shown, and the expansion and tech sprites
	/// are hidden.
	/// </summary>
	public void SetTech(EntityController ec)
    {
        m_ec = ec;
        m_isTech = true;

		LibraryTech tech = ec.GetTechBeingResearched();

        TechConfig tc = Main.gameConfig.techs[tech.id];
        titleLabel.text = tc.GetDisplayName() + Main.GetInstance().miscMessagesMgr.GetWithLoc("research_complete_title");
        string body = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("research_complete_discovered"), tc.GetDisplayName());
        bodyLabel.text = UIMarkup.darkBrownColor + body + UIMarkup.darkPaleGreenColor + tc.GetFormattedDescriptionText().ToLower() + ".";
        bodyLabel.gameObject.SetActive(true);

        expansionSprite.gameObject.SetActive(false);
        techSprite.gameObject.SetActive(false);

        bookSprite.gameObject.SetActive(true);
        iconSprite.gameObject.SetActive(true);
        iconSprite.SetUISpriteNameUsingXmlId(tc.GetName());

        WinMgr.MakePixelPerfectTimesPercent(techSprite, 1.5f);

        wonderPanel.gameObject.SetActive(false);
        techPanel.gameObject.SetActive(true);
    }

    /// <summary>
    /// Uses the entity's own name and description. It shows the "WonderCompleteScreen" expansion
    /// art and a tech sprite chosen by entityId, scaled by 1.6 (tech mode uses 1.5), and hides the
    /// book and icon.
    /// </summary>
    public void SetWonder(EntityController ec)
    {
        m_ec = ec;
        m_isTech = false;

        titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("research_wonder_complete_title");
        string body = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("research_complete_completed"), m_ec.GetDisplayName());
        bodyLabel.text = UIMarkup.darkBrownColor + body + "\n" + UIMarkup.darkPaleGreenColor + m_ec.GetDescription();
        bodyLabel.gameObject.SetActive(true);

        bookSprite.gameObject.SetActive(false);
        iconSprite.gameObject.SetActive(false);

        expansionSprite.spriteName = "WonderCompleteScreen";
        expansionSprite.gameObject.SetActive(true);
        
        Debug.Log(m_ec.ToString());
        techSprite.SetUISpriteNameUsingXmlId(m_ec.entityId.ToString());
		WinMgr.MakePixelPerfectTimesPercent(techSprite, 1.6f);
		techSprite.gameObject.SetActive(true);

        wonderPanel.gameObject.SetActive(true);
        techPanel.gameObject.SetActive(false); ;
    }

    /// <summary>
    /// Registers with WinMgr while the window is shown; OnDisable removes it again.
    /// </summary>
    void OnEnable()
    {
        WinMgr.GetInstance().AddOpenedWindowWithAction(gameObject);
    }

    void OnDisable()
    {
        WinMgr.GetInstance().RemoveOpenedWindow(gameObject);
    }
}
