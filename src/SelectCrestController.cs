/*
 * Builds a row of selectable alliance crests and tracks which one is picked. Init sets the
 * localized title and button text, then InitItems clones crestSlot under crestSlotContainer once
 * per index from 0 up to GlobalVars.allianceCrestID. Each clone gets a SelectCrestSlotController
 * and an InputHandler, and its click is wired to SetPreview. SetPreview shows the crest on both
 * preview sprites and stores previewId and selectedCrestId, and the first slot built is previewed
 * by default.
 */
using UnityEngine;

public class SelectCrestController : MonoBehaviour 
{
	public GameObject confirmButton;
	public UILabel titleLabel;
	public UILabel confirmButtonLabel;

	public string previewId;
	public UISprite previewSprite;
	public UISprite preview2Sprite;

	public int selectedCrestId;

	public UIGrid crestItems;

	public GameObject crestSlotContainer;
	public GameObject crestSlot;

	public void Init()
	{
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_select_crest_title");
		confirmButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_select_crest_button");
		InitItems();
	}

	public void InitItems()
	{
		bool preview = false;

		Util.DestroyChildren(crestItems.gameObject);

		// GlobalVars.allianceCrestID is used as a count here: with a value of 3, the slots are
		// named AllianceSlot0 to AllianceSlot2 and use sprite ids alliance_crest_0 to
		// alliance_crest_2.
		for(int i = 0; i < GlobalVars.allianceCrestID; i++)
		{
			GameObject g = NGUITools.AddChild(crestSlotContainer, crestSlot);
			g.name = "AllianceSlot" + i;
			
			SelectCrestSlotController sc = g.AddComponent<SelectCrestSlotController>();
			if (sc != null)
			{
				sc.Init();
				
				// set up input handler
				InputHandler inputHandler = sc.gameObject.AddComponent<InputHandler>();
				
				// set up the UI
				sc.frontSprite = g.transform.Find("FrontSprite").gameObject.GetComponent<UISprite>();
				string sName = "alliance_crest_" + i;
				sc.spriteID = sName;
				sc.frontSprite.SetUISpriteNameUsingXmlId(sName);
				
				// setup click handler for nodes
				AddNodeClickHandler(inputHandler, sc.spriteID, i);
				
				// Only the first slot that gets a controller sets the preview, so after a rebuild
				// the selection starts at crest 0.
				if(!preview)
				{
					SetPreview(sc.spriteID, i);
					preview = true;
				}
			}

			g.gameObject.SetActive(true);
		}

		// The grid is flagged to lay out the newly added children.
		crestItems.repositionNow = true;
	}

	private void AddNodeClickHandler(InputHandler nodeIH, string crestName, int crestId)
	{
		// The lambda captures this call's crestName and crestId parameters, so each slot keeps its
		// own index and not the loop counter's last value.
		nodeIH.OnClickEventCallback += () =>
		{
			Debug.Log(crestName + " " + crestId);
			SetPreview(crestName, crestId);
		};
	}

	/// <summary>
	/// Both preview sprites and the stored id and index are updated together, so the shown crest
	/// always matches selectedCrestId.
	/// </summary>
	public void SetPreview(string sName, int crestId)
	{
		previewSprite.SetUISpriteNameUsingXmlId(sName);
		preview2Sprite.SetUISpriteNameUsingXmlId(sName);
		previewId = sName;
		selectedCrestId = crestId;
	}

	public void Close()
	{ }
}
