/*
 * Unity component that holds one craftable category's labels, icon, info panel, craft button,
 * old-price label and free-craft window.
 */
using UnityEngine;

public class CraftArtifactCategorySlotController : MonoBehaviour
{
	public UILabel nameLabel;
	public UILabel currentAmountLabel;
	public UILabel reqLabel;
	
	public UISprite iconSprite;
	
	public GameObject freeCraftWin;
	
	public GameObject infoButton;
	public GameObject infoPanel;
	public UILabel infoPanelLabel;
	
	public GameObject craftButton;
	public UILabel craftButtonLabel;
	
	public UILabel oldPriceLabel;
	
	private ArtifactCraftableCategory m_craftableCategory;
	
	/// <summary>
	/// The field is static, so every instance of this class shares this one flag.
	/// </summary>
	private static bool m_requestInFlight = false;
}
