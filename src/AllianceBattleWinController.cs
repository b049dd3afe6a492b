/*
 * Lets the player write a challenge message, pick one of their home or world-war base layouts and
 * send it as an alliance battle challenge. Init builds both slot lists, wires every button and
 * creates the shared thumbnail cameras, and Show then records the active layouts and renders the
 * current pick. The window switches between a send panel and a layout-picker panel. Clicks in the
 * picker only move a highlight (m_highlightedSlotIndex/IsWar), and the Select button copies it
 * into the committed selection (m_selectedSlotIndex/IsWar) that Send uses. Thumbnails are made by
 * making each layout live in turn, rendering it, then switching back.
 */
using System;

using System.Collections.Generic;


using UnityEngine;




public class AllianceBattleWinController : MonoBehaviour

{

	public GameObject 		closeButton;

	public GameObject 		backButton;

	public UILabel 			titleLabel;



	// Send Battle Challenge window

	public GameObject		sendBattleWin;

	public GameObject 		chooseLayoutButton;

	public GameObject 		sendChallengeButton;

	public UILabel 			chooseLayoutButtonLabel;

	public UILabel 			sendChallengeButtonLabel;

	public UITexture 		mapTexture;

	public UIInput 			textInput;

	public UILabel 			textInputLabel;

	public UILabel 			activeLabel;



	// Display All the Maps window

	public GameObject 		selectMapWin;

	public GameObject 		selectButton;

	public UILabel 			selectButtonTitle;

	public UIScrollView 	scrollView;

	public GameObject 		layoutsGrid;

	public GameObject 		layoutSlot;

	public GameObject 		layoutsWorldWarGrid;

	public GameObject 		layoutWorldWarSlot;

	public GameObject 		layoutsTabContainer;

	public GameObject 		homeTab;

	public GameObject 		homeTabActive;

	public GameObject 		worldWarTab;

	public GameObject 		worldWarTabActive;

	public GameObject 		homeTabBack;

	public GameObject 		worldWarTabBack;

	public UILabel 			homeTabLabel;

	public UILabel 			worldWarTabLabel;



	/// <summary>
	/// Committed layout index; m_selectedSlotIsWar decides whether it indexes the home lists or the
	/// world-war lists.
	/// </summary>
	private int 				  m_selectedSlotIndex;

	private bool 				  m_selectedSlotIsWar;

	private string 			  m_challengeMessage;

	/// <summary>
	/// Layout index highlighted in the picker; it becomes the selection only when the Select
	/// button's checks pass.
	/// </summary>
	private int					m_highlightedSlotIndex;

	private bool 				  m_highlightedSlotIsWar;



	/// <summary>
	/// Entries are added in slot creation order, so list position equals layout index; the back
	/// button, tabs and validity checks index these lists directly by layout number.
	/// </summary>
	private List<GameObject>  m_homeHighlights;

	private List<GameObject>  m_warHighlights;

	private List<GameObject>  m_invalidBuildingSprites;

	private List<GameObject>  m_invalidWarBuildingSprites;

	/// <summary>
	/// Holds the home slots' labels first and the world-war slots' labels after them, so position i
	/// matches the combined layout id that CanChallengeLayout expects (war slot j sits at
	/// numLayouts + j).
	/// </summary>
	private List<UILabel>     m_cooldownLabels;



	/// <summary>
	/// Static, so one texture and camera per index is shared by every instance and by both tabs.
	/// Home slot i and war slot i show the same texture, which holds whichever layout kind was
	/// rendered last. Sized to the larger of the two layout counts.
	/// </summary>
	private static RenderTexture[] ThumbnailTextures = null;

	private static GameObject[] ThumbnailCameras = null;



	/// <summary>
	/// Layouts active when Show ran; UpdateAllThumbnails switches back to these after rendering, so
	/// Show must run before any thumbnail refresh.
	/// </summary>
	private int m_originalLayout;

	private int m_originalWarLayout;



	/// <summary>
	/// Must run once before Show. The static thumbnail arrays and the highlight state are set
	/// before the slot loops because CreateHomeLayoutSlot and CreateWorldWarLayoutSlot read both.
	/// </summary>
	public void Init()

	{

		// The slot templates are parented here and hidden; NGUITools.AddChild clones them when the
		// slot lists are built.
		Util.Parent(layoutSlot, this.gameObject);

		NGUITools.SetActive(layoutSlot, false);



		Util.Parent(layoutWorldWarSlot, this.gameObject);

		NGUITools.SetActive(layoutWorldWarSlot, false);



		this.titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("challenge_select_title");



		this.chooseLayoutButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("challenge_choose_layout");

		this.sendChallengeButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("challenge_send_challenge");



		// A saved challenge string, when present, replaces the localized default text in the
		// input.
		if (string.IsNullOrEmpty(Main.GetInstance().pm.GetChallengeString()))

		{

			this.textInputLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("challenge_text_input_default");



		}

		else

		{

			this.textInputLabel.text = Main.GetInstance().pm.GetChallengeString();

		}



		this.activeLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("challenge_active");

		this.selectButtonTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("challenge_select");

		this.homeTabLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("challenge_home");

		this.worldWarTabLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("challenge_world_war");



		// Seeds the outgoing message with whatever the label shows, so sending without typing uses
		// the saved or default text.
		m_challengeMessage = this.textInputLabel.text;



		UIEventListener.Get(this.closeButton).onClick = delegate(GameObject go) {

			DBG.AddEventHistory("alliance_battle_win_close");

			WinMgr.GetInstance().HideAllianceBattleWin();

		};



		// Leaves the picker without committing: the highlight snaps back to the committed slot,
		// and only that slot in the matching list is lit.
		UIEventListener.Get(this.backButton).onClick = delegate(GameObject go) {

			DBG.AddEventHistory("alliance_battle_win_back");



			sendBattleWin.SetActive(true);

			selectMapWin.SetActive(false);



			if (m_selectedSlotIsWar == false)

			{

				m_highlightedSlotIndex = m_selectedSlotIndex;

				m_highlightedSlotIsWar = false;



				foreach (GameObject highlight in m_homeHighlights)

				{

					highlight.SetActive(false);

				}



				m_homeHighlights[m_highlightedSlotIndex].SetActive(true);



			}



			else

			{

				m_highlightedSlotIndex = m_selectedSlotIndex;

				m_highlightedSlotIsWar = true;



				foreach (GameObject highlight in m_warHighlights)

				{

					highlight.SetActive(false);

				}



				m_warHighlights[m_highlightedSlotIndex].SetActive(true);

			}

		};



		// Opens the picker after refreshing the invalid-layout flags and the thumbnails for the
		// committed layout kind; grids are repositioned and the scroll view reset so the list
		// starts at its top.
		UIEventListener.Get(this.chooseLayoutButton).onClick = delegate(GameObject go) {

			DBG.AddEventHistory("alliance_battle_win_choose_layout");

			this.sendBattleWin.SetActive(false);

			this.selectMapWin.SetActive(true);



			CheckForInvalidBuildingLayouts();

			UpdateAllThumbnails(m_selectedSlotIsWar);



			this.layoutsGrid.GetComponent<UIGrid>().Reposition();

			this.layoutsWorldWarGrid.GetComponent<UIGrid>().Reposition();



			scrollView.ResetPosition();

		};



		// Checks run in order: the cached invalid flag, a live recheck of the layout, then the
		// edit cooldown. The challenge is issued and the window closed only when all three pass.
		UIEventListener.Get(this.sendChallengeButton).onClick = delegate(GameObject go) {

			DBG.AddEventHistory("alliance_battle_win_send_challenge");



			if (IsSlotValid() == false)

			{

				GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("challenge_invalid_selection"));



			}



			else if (IsCurrentLayoutValid() == false)

			{

				GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("challenge_invalid_selection"));



			}

			else if (!Main.GetInstance().pm.CanChallengeLayout(m_selectedSlotIsWar ? m_selectedSlotIndex + GlobalVars.numLayouts : m_selectedSlotIndex))

			{

				GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("challenge_map_edit_cooldown"));

			}

			else

			{

				this.IssueChallenge();

				WinMgr.GetInstance().HideAllianceBattleWin();

			}

		};



		// Commits the highlighted slot after checking its cached invalid flag and its cooldown,
		// then re-renders thumbnails for that kind and shows the chosen one on the send panel.
		UIEventListener.Get(this.selectButton).onClick = delegate(GameObject go) {

			DBG.AddEventHistory("alliance_battle_win_select");



			if (IsSelectedSlotValid() == false)

			{

				GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("challenge_invalid_selection"));

			}

			else if (!Main.GetInstance().pm.CanChallengeLayout(m_highlightedSlotIsWar ? m_highlightedSlotIndex + GlobalVars.numLayouts : m_highlightedSlotIndex))

			{

				GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("challenge_map_edit_cooldown"));

			}

			else

			{

				this.sendBattleWin.SetActive(true);

				this.selectMapWin.SetActive(false);



				m_selectedSlotIndex = m_highlightedSlotIndex;

				m_selectedSlotIsWar = m_highlightedSlotIsWar;

				this.UpdateSelectedMap();

			}

		};



		// Selecting the input wipes both value and label, dropping the default or saved text;
		// m_challengeMessage keeps its previous value until new text arrives.
		this.textInput.onSelected = delegate() {

			this.textInput.value = string.Empty;

			this.textInputLabel.text = string.Empty;

		};



		// Each edit runs the emoji filter, then the profanity filter, and stores the result as the
		// message. An empty label is skipped, so clearing the field leaves the last non-empty text
		// as the message.
		this.textInput.onChange.Add(new EventDelegate(delegate() {				

			if (textInputLabel.text.Length > 0)

			{

				textInputLabel.text = Util.EmojiFilter(textInputLabel.text);

				textInputLabel.text = Util.ProfanityFilter(textInputLabel.text, false);



				m_challengeMessage = textInputLabel.text;

			}

		}));



		// Same filtering as onChange, applied when the input is submitted.
		this.textInput.onSubmit.Add(new EventDelegate(delegate() { //This is similiar to a keypress

			if (textInputLabel.text.Length > 0)

			{

				textInputLabel.text = Util.EmojiFilter(textInputLabel.text);

				textInputLabel.text = Util.ProfanityFilter(textInputLabel.text, false);



				m_challengeMessage = textInputLabel.text;

			}

		}));



		// Set up thumbnail textures and cameras //

		if (ThumbnailTextures == null  ||  ThumbnailCameras == null)

		{

			// Runs only once per process because the arrays are static; later instances reuse
			// these cameras and textures.
			int total = Math.Max(GlobalVars.numLayouts, GlobalVars.numWorldWarLayouts);

			ThumbnailTextures = new RenderTexture[total];

			ThumbnailCameras = new GameObject[total];



			for (int i = 0; i < total; i++)

			{

				// 256x256 colour target with a 24-bit depth buffer.
				RenderTexture newRender = new RenderTexture(256, 256, 24, RenderTextureFormat.ARGB32);



				GameObject cameraObject = new GameObject();

				cameraObject.AddComponent<Camera>();

				Camera cameraComponent = cameraObject.GetComponent<Camera>();



				// The camera stays disabled so it draws nothing by itself; UpdateThumbnail calls
				// Render once per layout. The transparent background leaves empty map areas
				// see-through in the thumbnail.
				cameraComponent.enabled = false;

				cameraComponent.backgroundColor = new Color(0, 0, 0, 0);

				cameraComponent.orthographic = true;

				cameraComponent.orthographicSize = 1200;

				cameraComponent.cullingMask = 262144;

				cameraComponent.targetTexture = newRender;



				ThumbnailTextures[i] = newRender;

				ThumbnailCameras[i] = cameraObject;

			}

		}



		// Lights the committed slot if it is a home layout, otherwise slot 0, and marks the
		// highlight as a home pick.
		UIEventListener.Get(this.homeTab).onClick = delegate(GameObject go) {

			this.homeTabActive.SetActive(true);

			this.worldWarTabActive.SetActive(false);



			this.layoutsGrid.gameObject.SetActive(true);

			this.layoutsWorldWarGrid.gameObject.SetActive(false);



			UpdateAllThumbnails(false);



			foreach (GameObject highlight in m_homeHighlights)

			{

				highlight.SetActive(false);

			}



			if (m_selectedSlotIsWar == true)

			{

				m_highlightedSlotIndex = 0;

				m_homeHighlights[0].SetActive(true);

			}

			else

			{

				m_highlightedSlotIndex = m_selectedSlotIndex;

				m_homeHighlights[m_highlightedSlotIndex].SetActive(true);

			}



			m_highlightedSlotIsWar = false;



		};



		UIEventListener.Get(this.worldWarTab).onClick = delegate(GameObject go) {



			// The world-war tab opens only when an entity tagged command_post exists; otherwise a
			// locked message is shown and nothing else changes.
			if (Main.GetInstance().tagQuery.GetOne(TagEnum.command_post) != null)

			{

				this.worldWarTabActive.SetActive(true);

				this.homeTabActive.SetActive(false);



				this.layoutsGrid.gameObject.SetActive(false);

				this.layoutsWorldWarGrid.gameObject.SetActive(true);



				UpdateAllThumbnails(true);



				foreach (GameObject highlight in m_warHighlights)

				{

					highlight.SetActive(false);

				}



				if (m_selectedSlotIsWar == false)

				{

					m_highlightedSlotIndex = 0;

					m_warHighlights[0].SetActive(true);

				}

				else

				{

					m_highlightedSlotIndex = m_selectedSlotIndex;

					m_warHighlights[m_highlightedSlotIndex].SetActive(true);

				}



				m_highlightedSlotIsWar = true;



			}

			else

			{

				GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("map_editor_war_layout_locked"));

			}

		};



		// Starts on the player's active home layout; this must come before the slot loops, which
		// light the matching highlight at creation.
		m_selectedSlotIndex = m_highlightedSlotIndex = Main.GetInstance().pm.GetActiveBaseLayout();

		m_selectedSlotIsWar = m_highlightedSlotIsWar = false;



		m_homeHighlights = new List<GameObject>();

		m_warHighlights = new List<GameObject>();

		m_invalidBuildingSprites = new List<GameObject>();

		m_invalidWarBuildingSprites = new List<GameObject>();

		m_cooldownLabels = new List<UILabel>();



		for (int i = 0; i < GlobalVars.numLayouts; i++)

		{

			CreateHomeLayoutSlot(i);

		}



		for (int i = 0; i < GlobalVars.numWorldWarLayouts; i++)

		{

			CreateWorldWarLayoutSlot(i);

		}



		sendBattleWin.SetActive(true);

		selectMapWin.SetActive(false);

	}



	/// <summary>
	/// Cooldown labels tick only while the picker panel is visible.
	/// </summary>
	public void FixedUpdate()

	{

		if (selectMapWin.activeSelf == true)

		{

			UpdateMapEditCooldowns();

		}

	}



	/// <summary>
	/// Records the layouts active now so thumbnail rendering can restore them, then re-renders and
	/// displays the committed layout.
	/// </summary>
	public void Show()

	{		

		sendBattleWin.SetActive(true);

		selectMapWin.SetActive(false);



		m_originalLayout = Main.GetInstance().pm.GetActiveBaseLayout();

		m_originalWarLayout = Main.GetInstance().pm.GetActiveWarBaseLayout();



		UpdateSelectedMap();

	}



	/// <summary>
	/// Announces the request, sends the message, layout index and kind, stamps the request time and
	/// saves the player model, then clears the input.
	/// </summary>
	private void IssueChallenge()

	{

		GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_challenge_request"));



		Main.GetInstance().pm.SendOutChallengeMessage(this.m_challengeMessage, m_selectedSlotIndex, m_selectedSlotIsWar);

		Main.GetInstance().pm.SetChallengeRequestTime();



		Main.GetInstance().SavePlayerModel();

		this.textInput.value = string.Empty;

		this.textInputLabel.text = string.Empty;

	}



	/// <summary>
	/// Clones the home slot template into the home grid and registers its cooldown label, highlight
	/// and invalid flag in the shared lists at position index.
	/// </summary>
	private void CreateHomeLayoutSlot(int index)

	{

		GameObject newSlot;



		newSlot = NGUITools.AddChild(layoutsGrid.gameObject, this.layoutSlot);

		newSlot.SetActive(true);

		NGUITools.SetActive(newSlot, true);



		UILabel titleLabel  = newSlot.transform.Find("TitleLabel").GetComponent<UILabel>();

		UILabel idLabel 	= newSlot.transform.Find("IDLabel").GetComponent<UILabel>();

		UILabel cooldownLabel = newSlot.transform.Find("CooldownLabel").GetComponent<UILabel>();



		titleLabel.text = GetTownTitle(index);

		// Shown ids are one-based: index 0 displays "1".
		idLabel.text = (index + 1).ToString();



		if (!Main.GetInstance().pm.CanChallengeLayout(index))

		{

			cooldownLabel.text = UIMarkup.GetTimeString(Main.GetInstance().pm.MapEditCooldownRemaining(index), false);

		}

		else

		{

			cooldownLabel.text = string.Empty;

		}



		m_cooldownLabels.Add(cooldownLabel);

		

		GameObject highlight = newSlot.transform.Find("HighlightSprite").gameObject;

		m_homeHighlights.Add(highlight);



		GameObject invalidSprite = newSlot.transform.Find("InvalidBuildingSprite").gameObject;

		m_invalidBuildingSprites.Add(invalidSprite);



		GameObject thumbnail = newSlot.transform.Find("Thumbnail").gameObject;

		// The texture is assigned by reference, so later renders into ThumbnailTextures[index]
		// show up in this slot without reassignment.
		thumbnail.GetComponent<UITexture>().mainTexture = ThumbnailTextures[index];



		// index is this call's parameter, so each slot's handler captures its own layout number.
		// Clicking only moves the highlight; the selection changes through the Select button.
		UIEventListener.Get(newSlot.gameObject).onClick = delegate(GameObject go) {

			m_highlightedSlotIndex = index;

			m_highlightedSlotIsWar = false;



			foreach (GameObject a in m_homeHighlights)

			{

				a.SetActive(false);

			}



			highlight.SetActive(true);

		};



		// Set up highlight sprite on initialization

		if (index == m_highlightedSlotIndex &&

			m_highlightedSlotIsWar == false)

		{

			highlight.SetActive(true);

		}

	}



	private void CreateWorldWarLayoutSlot(int index)

	{

		GameObject newSlot;



		newSlot = NGUITools.AddChild(layoutsWorldWarGrid.gameObject, this.layoutWorldWarSlot);

		newSlot.SetActive(true);

		NGUITools.SetActive(newSlot, true);



		UILabel titleLabel  = newSlot.transform.Find("TitleLabel").GetComponent<UILabel>();

		UILabel idLabel 	= newSlot.transform.Find("IDLabel").GetComponent<UILabel>();

		UILabel cooldownLabel = newSlot.transform.Find("CooldownLabel").GetComponent<UILabel>();



		titleLabel.text = GetWarBaseTitle(index);

		idLabel.text = (index + 1).ToString();



		// War layouts use the id range after the home ones: with numLayouts = 3, war slot 1 is
		// checked and timed as layout 4.
		if (Main.GetInstance().pm.CanChallengeLayout(index + GlobalVars.numLayouts) == false)

		{

			cooldownLabel.text = UIMarkup.GetTimeString(Main.GetInstance().pm.MapEditCooldownRemaining(index + GlobalVars.numLayouts), false);

		}

		else

		{

			cooldownLabel.text = string.Empty;

		}



		m_cooldownLabels.Add(cooldownLabel);



		GameObject highlight = newSlot.transform.Find("HighlightSprite").gameObject;

		m_warHighlights.Add(highlight);



		GameObject invalidSprite = newSlot.transform.Find("InvalidBuildingSprite").gameObject;

		m_invalidWarBuildingSprites.Add(invalidSprite);



		GameObject thumbnail = newSlot.transform.Find("Thumbnail").gameObject;

		thumbnail.GetComponent<UITexture>().mainTexture = ThumbnailTextures[index];



		UIEventListener.Get(newSlot.gameObject).onClick = delegate(GameObject go) {

			m_highlightedSlotIndex = index;

			m_highlightedSlotIsWar = true;



			foreach (GameObject a in m_warHighlights)

			{

				a.SetActive(false);

			}



			highlight.SetActive(true);

		};



		// Set up highlight sprite on initialization

		if (index == m_highlightedSlotIndex &&

			m_highlightedSlotIsWar == true)

		{

			highlight.SetActive(true);

		}

	}



	/// <summary>
	/// For each layout of the given kind, makes it live and renders its thumbnail into the texture
	/// with the same index. It then restores the home layout and war layout recorded by Show.
	/// Because DisplayLayout(..., false) runs last, useWorldWarLayout ends false.
	/// </summary>
	private void UpdateAllThumbnails(bool worldWar)

	{

		int length = worldWar ? GlobalVars.numWorldWarLayouts : GlobalVars.numLayouts;



		for (int i = 0; i < length; i++)

		{

			DisplayLayout(i, worldWar);

			UpdateThumbnail(i);

		}



		// Switch active layout back to original layout //

		DisplayLayout(m_originalLayout, false);

		Main.GetInstance().pm.SetActiveWarBaseLayout(m_originalWarLayout);

	}



	// Takes a snapshot of the map area to turn into a thumbnail texture

	private void UpdateThumbnail(int index)

	{		

		// Both corners start at the origin, so the box always contains it. Example: buildings at
		// (100,0,50) and (300,0,200) give corners (0,0,0) and (300,0,200), and the camera is
		// centred at (150,0,100).
		Vector3 topRight     = Vector3.zero;

		Vector3 bottomLeft   = Vector3.zero;



		foreach (EntityController entityController in Main.GetInstance().tagQuery.Get(TagEnum.building))

		{

			// Buildings with these tags, and buildings whose position is not valid, are left out
			// of the bounds.
			if (entityController.HasTag(TagEnum.alliance_gate) || entityController.HasTag(TagEnum.leagueDock) ||

				entityController.HasTag(TagEnum.debris))

			{

				continue;

			}



			if (!entityController.isobody.IsPositionValid())

			{

				continue;

			}



			bottomLeft   = Vector3.Min(bottomLeft,   entityController.gameObject.transform.position);

			topRight     = Vector3.Max(topRight,     entityController.gameObject.transform.position);

		}



		ThumbnailCameras[index].transform.position = (topRight + bottomLeft) / 2;

		ThumbnailCameras[index].GetComponent<Camera>().Render();

	}



	/// <summary>
	/// mapTexture gets the texture at the selected index, which UpdateAllThumbnails has just
	/// rendered for the selected kind.
	/// </summary>
	private void UpdateSelectedMap()

	{

		UpdateAllThumbnails(m_selectedSlotIsWar);

		mapTexture.mainTexture = ThumbnailTextures[m_selectedSlotIndex];

	}



	/// <summary>
	/// The global flag and the active layout are set first because each entity's UpdateActiveLayout
	/// reads them. In war mode non-critical entities are hidden instead, and all of them but debris
	/// are also invalidated for that war layout.
	/// </summary>
	private void DisplayLayout(int index, bool worldWar)

	{

		GlobalVars.useWorldWarLayout = worldWar;



		Main.GetInstance().pm.SetActiveBaseLayout(index, false);



		foreach (EntityController ec in Main.GetInstance().GetObjectsInSimulation())

		{

			if (worldWar && ec.IsNonCritical())

			{

				if (!ec.HasTag(TagEnum.debris))

				{

					ec.InvalidateLayout(index, worldWar);

				}

				ec.display.Hide();

				continue;

			}



			ec.UpdateActiveLayout();

		}

	}



	

	/// <summary>
	/// Every invalid flag is cleared first, so a layout repaired since the last check loses its
	/// marker.
	/// </summary>
	private void CheckForInvalidBuildingLayouts()

	{

		foreach (GameObject invalidBuildingSprite in m_invalidBuildingSprites)

		{

			invalidBuildingSprite.SetActive(false);

		}



		foreach (GameObject invalidBuildingSprite in m_invalidWarBuildingSprites)

		{

			invalidBuildingSprite.SetActive(false);

		}



		// Home flags are checked over numLayouts and war flags over numWorldWarLayouts.
		for (int i = 0; i < GlobalVars.numLayouts; i++)

		{

			if (IsLayoutValid(i) == false)

			{

				m_invalidBuildingSprites[i].SetActive(true);

			}

		}



		for (int i = 0; i < GlobalVars.numWorldWarLayouts; i++)

		{

			if (IsWarLayoutValid(i) == false)

			{

				m_invalidWarBuildingSprites[i].SetActive(true);

			}

		}

	}



	/// <summary>
	/// A layout is invalid as soon as one entity that passes IsValidMultiLayout rejects it; with no
	/// such entities it counts as valid.
	/// </summary>
	private bool IsLayoutValid(int layout)

	{

		foreach (EntityController ec in Main.GetInstance().GetObjectsInSimulation())

		{

			if (ec.IsValidMultiLayout() && !ec.IsLayoutValid(layout))

			{

				return false;

			}

		}



		return true;

	}



	private bool IsWarLayoutValid(int layout)

	{

		foreach (EntityController ec in Main.GetInstance().GetObjectsInSimulation())

		{

			if (ec.IsValidMultiLayout() && !ec.IsWarLayoutValid(layout))

			{

				return false;

			}

		}



		return true;

	}



	private string GetTownTitle(int index)

	{

		return Main.GetInstance().miscMessagesMgr.GetWithLoc("map_editor_tab_regular_tab") + " " + (index + 1);

	}



	private string GetWarBaseTitle(int index)

	{

		return Main.GetInstance().miscMessagesMgr.GetWithLoc("map_editor_tab_world_war_tab") + " " + (index + 1);

	}



	/// <summary>
	/// Checks the picker's highlight against the flags from the last
	/// CheckForInvalidBuildingLayouts, and a home layout equal to the active base layout is always
	/// accepted. IsSlotValid applies the same rule to the committed selection.
	/// </summary>
	private bool IsSelectedSlotValid()

	{

		if (m_highlightedSlotIsWar == true)

		{

			return m_invalidWarBuildingSprites[m_highlightedSlotIndex].activeSelf == false;

		}

		else

		{

			if (m_highlightedSlotIndex == Main.GetInstance().pm.GetActiveBaseLayout())

			{

				return true;

			}



			return m_invalidBuildingSprites[m_highlightedSlotIndex].activeSelf == false;

		}

	}



	private bool IsSlotValid()

	{

		if (m_selectedSlotIsWar == true)

		{

			return m_invalidWarBuildingSprites[m_selectedSlotIndex].activeSelf == false;

		}

		else

		{

			if (m_selectedSlotIndex == Main.GetInstance().pm.GetActiveBaseLayout())

			{

				return true;

			}



			return m_invalidBuildingSprites[m_selectedSlotIndex].activeSelf == false;

		}

	}



	private void UpdateMapEditCooldowns()

	{

		// Walks the home labels, then the war labels; because of their order in m_cooldownLabels,
		// i already equals the combined layout id.
		for (int i = 0; i < m_cooldownLabels.Count; i++)

		{

			UILabel cooldownLabel = m_cooldownLabels[i];



			if (!Main.GetInstance().pm.CanChallengeLayout(i))

			{

				cooldownLabel.text = UIMarkup.GetTimeString(Main.GetInstance().pm.MapEditCooldownRemaining(i), false);

			}

			else

			{

				cooldownLabel.text = string.Empty;

			}

		}

	}



	/// <summary>
	/// Live recheck of the committed layout against the entities, independent of the cached flags.
	/// </summary>
	private bool IsCurrentLayoutValid()

	{

		if (m_selectedSlotIsWar)

		{

			return IsWarLayoutValid(m_selectedSlotIndex);

		}

		else

		{

			return IsLayoutValid(m_selectedSlotIndex);

		}

	}

}
