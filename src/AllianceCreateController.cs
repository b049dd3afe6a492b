/*
 * Drives a form that either creates a new alliance or edits the player's current one if the player
 * is its leader. Init wires every button callback and fills the localized labels, and OnEnable
 * calls UpdateUI, which shows the gold cost or, for a leader, fills the fields from the stored
 * alliance. The create button checks the name, throttles clicks, and either opens a gold purchase
 * popup with CreateAlliance as its callback or calls CreateAlliance directly. CreateAlliance reads
 * the label texts into a Clan2 and sends an update or a new save. A pending-request flag with a
 * timeout blocks overlapping requests until the server callback or the timeout clears it.
 */
using UnityEngine;
using System;
using System.Globalization;

public class AllianceCreateController : MonoBehaviour
{
	public GameObject chooseCrestButton;
	public GameObject confirmCrestButton;
	public GameObject leftTypeButton;
	public GameObject rightTypeButton;
	public GameObject leftReqButton;
	public GameObject rightReqButton;
	public GameObject createButton;
	public GameObject languageButton;
	public GameObject languageCloseButton;
	public GameObject languageCheckBox;
	public UIGrid scrollGrid;
	public GameObject scrollPanel;
	public GameObject languageEntryButton;
	public UISprite createButtonSprite;
	public UISprite crestSprite;
	
	public UILabel nameTitle;
	public UILabel nameLabel;
	public UIInput nameInput;
	
	public UILabel mottoTitle;
	public UILabel mottoLabel;
	public UIInput mottoInput;
	
	public UILabel descTitle;
	public UILabel descLabel;
	public UIInput descInput;
	
	public UILabel typeTitle;
	public UILabel typeLabel;
	
	public UILabel reqLabel;
	
	public UILabel langLabel;
	public UILabel langTitleLabel;
	public UILabel langFilterLabel;
	
	public UILabel crestTitle;
	public UILabel crestButtonLabel;
	
	public UILabel createLabel;
	
	public UIPanel chooseCrestPanel;
	
	private int typeIndex = 0;
	private int ratingReq = 0;
	
	private bool isCleanChecked = false;
	
	/// <summary>
	/// The array order is the cycle order for typeIndex. Each lowercased value builds a
	/// localization key such as "alliance_type_public", and the uppercase value is sent as privacy
	/// and matched against clan.privacy in UpdateUI.
	/// </summary>
	private static string[] ALLIANCE_TYPES = new string[]{"PUBLIC","PRIVATE","CLOSED"};
	/// <summary>
	/// Time of the last accepted create click; a click less than 2.0 after it, by Main.getTime,
	/// gets the cooldown message instead.
	/// </summary>
	private	double m_lastCreateButtonClick = 0;

	#region Crest
	public SelectCrestController selectCrestController;
	#endregion

	/// <summary>
	/// Set by StartPendingRequest and cleared by FinishPendingRequest; m_lastPendingRequest lets
	/// PendingRequestTimeCheck clear a stale flag after GlobalVars.MINOR_REQUEST_TIMEOUT_TIME.
	/// </summary>
	bool m_pendingRequest = false;
	double m_lastPendingRequest = 0.0f;
	
	public void Init()
	{
		UIEventListener.Get(chooseCrestButton).onClick = delegate(GameObject go) {
			chooseCrestPanel.gameObject.SetActive(true);
			selectCrestController.Init();
		};
		
		UIEventListener.Get(confirmCrestButton).onClick = delegate(GameObject go) {
			chooseCrestPanel.gameObject.SetActive(false);
			UpdateCrestSprite(selectCrestController.previewId);

			WinMgr.MakePixelPerfectTimesPercent(crestSprite,2.0f);
		};
		
		// The type buttons wrap around, so pressing left at index 0 gives -1, which wraps to 2
		// (CLOSED).
		UIEventListener.Get(leftTypeButton).onClick = delegate(GameObject go) {
			typeIndex--;
			if(typeIndex < 0)
				typeIndex = ALLIANCE_TYPES.Length-1;
			typeLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_type_"+ALLIANCE_TYPES[typeIndex].ToLower());
		};
		UIEventListener.Get(rightTypeButton).onClick = delegate(GameObject go) {
			typeIndex++;
			if(typeIndex > ALLIANCE_TYPES.Length-1)
				typeIndex = 0;
			typeLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_type_"+ALLIANCE_TYPES[typeIndex].ToLower());
		};
		UIEventListener.Get(leftReqButton).onClick = delegate(GameObject go) {
			// Above 0 the value steps down by 100 (200 becomes 100); at 0 or below it wraps to
			// GlobalVars.MaxRatingReq.
			ratingReq = ratingReq > 0 ? ratingReq - 100 : GlobalVars.MaxRatingReq;
			reqLabel.text = NumericFormatter.ToDelimitedString(ratingReq);
		};
		UIEventListener.Get(rightReqButton).onClick = delegate(GameObject go) {
			// Below the maximum the value steps up by 100; at or above it, it wraps back to 0.
			ratingReq = ratingReq < GlobalVars.MaxRatingReq ? ratingReq + 100 : 0;
			reqLabel.text = NumericFormatter.ToDelimitedString(ratingReq);
		};
		// The order is name check, then throttle, then gold. The throttle time is stored before
		// the gold check, so a click that only opens the buy popup also starts the cooldown.
		UIEventListener.Get(createButton).onClick = delegate(GameObject go)
		{
			if(ValidateName())
			{
				if (m_lastCreateButtonClick + 2.0 < Main.getTime())
				{
					m_lastCreateButtonClick = Main.getTime();
					int gold = Main.GetInstance().pm.GetTotalStat(TagEnum.GOLD);
					// Leaders are never charged because their path edits the current alliance. For
					// others, if the cost were 500 and gold 300, the popup asks for the 200
					// shortfall and runs CreateAlliance afterwards.
					if(gold < GlobalVars.CreateAllianceCost && Main.GetInstance().pm.GetAllianceRank() != AllianceRank.LEADER)
					{
						WinMgr.GetInstance().ShowResourceBuyPopup(GlobalVars.CreateAllianceCost - gold,TagEnum.GOLD,"alliance","create_alliance",1,CreateAlliance);
					}
					else
					{
						CreateAlliance();
					}
				}
				else
				{
					GlobalMessage.Add(UIMarkup.errorColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("action_cooldown"));
				}
			}
			else
			{
				GlobalMessage.Add(UIMarkup.errorColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_invalid_name"));
			}
		};
		
		UIEventListener.Get(languageButton).onClick = delegate(GameObject go)
		{
            // While GlobalVars.UnlockLanguages is false, the language list is never built or
            // shown.
            if (!GlobalVars.UnlockLanguages)
			{
				GlobalMessage.Add("Currently only English is supported");
                return;
			}
			InitLanguageScrollEntries();
			scrollPanel.SetActive(true);
		};
		
		UIEventListener.Get(languageCloseButton).onClick = delegate(GameObject go)
		{
			scrollPanel.SetActive(false);
		};
		
		// The checkbox is hidden here; CreateAlliance sends clean = true whatever isCleanChecked
		// holds.
		languageCheckBox.SetActive(false);
		
		mottoTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_create_motto_title");
		mottoLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_create_motto");
		
		nameTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_create_name_title");
		nameLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_create_name");
		
		descTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_create_desc_title");
		descLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_create_desc");
		
		crestTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_create_crest_title");
		crestButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_create_crest_button");
		
		// This is the initial cost text; UpdateUI replaces it every time the object is enabled.
		createLabel.text = GlobalVars.CreateAllianceCost.ToString()+UIMarkup.goldIcon;
		
		// type 
		typeIndex = 0;
		typeLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_type_"+ALLIANCE_TYPES[typeIndex].ToLower());
		typeTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_create_type_title");
		
		// requirement
		ratingReq = 0;
		reqLabel.text = NumericFormatter.ToDelimitedString(ratingReq);
		
		// lang
		scrollPanel.SetActive(false);
		
		isCleanChecked = false;
		
		langTitleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_language_title");
		langFilterLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_language_filter");
	}
	
	/// <summary>
	/// Refreshes the form each time the panel becomes active, so edit mode shows the current
	/// alliance data.
	/// </summary>
	void OnEnable()
	{
		UpdateUI();
	}
	
	/// <summary>
	/// Once set, InitLanguageScrollEntries returns at once, so the entries are built only on the
	/// first call.
	/// </summary>
	bool m_init = false;
	public void InitLanguageScrollEntries()
	{
		if(m_init) return;

		// index counts every language, skipped ones included, so each entry's name is its position
		// in LocMgr.instance.Languages. For example, if the second language is skipped, the third
		// entry is named "2".
		int index = 0;
		foreach(string lang in LocMgr.instance.Languages)
		{
            if (!GlobalVars.UnlockAsianLanguages && LocMgr.IsAsianLanguage(lang))
			{
				index++;
				continue;
			}
			if (Util.IsShipBuild() && LocMgr.Is1337(lang))
			{
				index++;
				continue;
			}
			GameObject entry = NGUITools.AddChild(scrollGrid.gameObject, languageEntryButton);
			entry.name = index.ToString();
			// label is declared inside the loop, so each click handler copies its own entry's
			// display name into langLabel.
			UILabel label = entry.transform.transform.Find("TitleLabel").GetComponent<UILabel>();
			label.text = LocMgr.instance.GetLanguageDisplayName(lang);
			
			UIEventListener.Get(entry).onClick = delegate(GameObject go)
			{
				langLabel.text = label.text;
				scrollPanel.gameObject.SetActive(false);
			};
			
			entry.SetActive(true);
			index++;
		}
		scrollGrid.repositionNow = true;
		
		m_init = true;
	}
	
	/// <summary>
	/// Flips isCleanChecked and plays the check sprite's scale tween forward to show the mark or in
	/// reverse to hide it.
	/// </summary>
	public void ToggleLangCheck()
	{
		if(isCleanChecked)
		{
			languageCheckBox.transform.Find("checkSprite").GetComponent<TweenScale>().PlayReverse();
			isCleanChecked = false;
		}
		else
		{
			languageCheckBox.transform.Find("checkSprite").GetComponent<TweenScale>().PlayForward();
			isCleanChecked = true;
		}
	}
	
	/// <summary>
	/// Clears a timed-out pending request first. Non-leaders get the cost in error color when their
	/// gold is short, plus the current client language. Leaders get update text, and if pm.Alliance
	/// exists the fields are filled from it, unescaping the stored text; if it is null those fields
	/// keep their current values.
	/// </summary>
	public void UpdateUI()
	{
		PendingRequestTimeCheck();

		if(Main.GetInstance().pm.GetAllianceRank() != AllianceRank.LEADER)
		{
			int gold = Main.GetInstance().pm.GetTotalStat(TagEnum.GOLD);
			if(gold < GlobalVars.CreateAllianceCost)
			{
				createLabel.text = UIMarkup.errorColor + NumericFormatter.ToDelimitedString(GlobalVars.CreateAllianceCost) + UIMarkup.endMarkup + UIMarkup.goldIcon;
			}
			else
			{
				createLabel.text = NumericFormatter.ToDelimitedString(GlobalVars.CreateAllianceCost) + UIMarkup.goldIcon;
			}
			langLabel.text = Util.UnicodeUnEscape(LocMgr.instance.GetLanguageDisplayName(LocMgr.instance.Language));
		}
		else
		{
			createLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("app_update_action");
			Clan2 clan = Main.GetInstance().pm.Alliance;
			if(clan != null)
			{
				nameLabel.text = Util.TotallyUnEscape(clan.clanName);
				mottoLabel.text = Util.TotallyUnEscape(clan.motto);
				descLabel.text = Util.TotallyUnEscape(clan.description);
				// If clan.privacy matches no entry, typeIndex keeps its previous value.
				for(int i = 0; i < ALLIANCE_TYPES.Length; i++)
				{
					if(ALLIANCE_TYPES[i] == clan.privacy)
					{
						typeIndex = i;
						break;
					}
				}
				// Seeds the crest picker with the alliance's current crest sprite and id as well
				// as updating the displayed crest.
				selectCrestController.SetPreview(Main.GetInstance().pm.GetAllianceCrestSprite(), Main.GetInstance().pm.GetAllianceCrest());
				UpdateCrestSprite(Main.GetInstance().pm.GetAllianceCrestSprite());
				
				typeLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_type_"+ALLIANCE_TYPES[typeIndex].ToLower());
				ratingReq = clan.ratingRequirement;
				reqLabel.text = NumericFormatter.ToDelimitedString(ratingReq);
				langLabel.text = Util.UnicodeUnEscape(clan.language);
				isCleanChecked = clan.clean;
				
				// The tween is played in the direction that matches the stored flag, so the check
				// mark reflects clan.clean.
				if(isCleanChecked)
				{
					languageCheckBox.transform.Find("checkSprite").GetComponent<TweenScale>().PlayForward();	
				}
				else
				{
					languageCheckBox.transform.Find("checkSprite").GetComponent<TweenScale>().PlayReverse();
				}
			}
		}
	}
	
	/// <summary>
	/// Shows a crest on crestSprite by its XML id, as picked in the crest panel or stored on the
	/// alliance.
	/// </summary>
	public void UpdateCrestSprite(string sPrite)
	{
		crestSprite.SetUISpriteNameUsingXmlId(sPrite, false);
	}
	
	/// <summary>
	/// Releases the pending flag once the timeout has passed since the request began, so a callback
	/// that never arrives cannot block creation indefinitely.
	/// </summary>
	private void PendingRequestTimeCheck()
	{
		if(m_pendingRequest && (m_lastPendingRequest + GlobalVars.MINOR_REQUEST_TIMEOUT_TIME) < Main.getTime())
		{
			FinishPendingRequest();
		}
	}

	/// <summary>
	/// The sprite swap is visual only; the m_pendingRequest check in CreateAlliance does the real
	/// blocking. A null createButtonSprite is skipped.
	/// </summary>
	private void StartPendingRequest()
	{
		m_pendingRequest = true;
		m_lastPendingRequest = Main.getTime();
		if(createButtonSprite != null)
		{
			createButtonSprite.spriteName = "ButtonDEAD";
		}
	}

	private void FinishPendingRequest()
	{
		m_pendingRequest = false;
		if(createButtonSprite != null)
		{
			createButtonSprite.spriteName = "ButtonGreen";
		}
	}
	
	/// <summary>
	/// Runs from the create button or as the buy popup's callback, so it repeats the
	/// pending-request check itself.
	/// </summary>
	private void CreateAlliance()
	{
		// check request limitations
		PendingRequestTimeCheck();

		if (m_pendingRequest == true)
		{
			GlobalMessage.Add(UIMarkup.errorColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("action_cooldown"));
			return;
		}

		StartPendingRequest();

		// Gold is subtracted locally and persisted before the request is sent. A failed save
		// (newid == -1) refunds it.
		bool chargeGold = Main.GetInstance().pm.GetAllianceRank() != AllianceRank.LEADER;
		if(chargeGold)
		{
			Main.GetInstance().pm.SimSubtract(TagEnum.GOLD, GlobalVars.CreateAllianceCost);
			Main.GetInstance().SavePlayerState();
		}
		
		Clan2 alliance = new Clan2();
		
		// Text is read from the labels, not the inputs. The name goes through the emoji filter,
		// then the profanity filter with true, then escaping.
		string allianceName = nameLabel.text;
		allianceName = Util.EmojiFilter(allianceName);
		allianceName = Util.ProfanityFilter(allianceName, true);
		
		// The emptiness test looks at the raw label, so "Alliance" replaces only an empty
		// original, not a name the filters emptied.
		if (string.IsNullOrEmpty(nameLabel.text))
		{
			allianceName = "Alliance";	
		}
		allianceName = Util.EscapeStringValue(allianceName);
		allianceName = Util.UnicodeEscape(allianceName);

		// A motto that is blank or still equals the localized placeholder is sent as an empty
		// string; the description below follows the same rule.
		string mottoText = string.Empty;
		if(ValidateMotto())
		{
			mottoText = mottoLabel.text;
			mottoText = Util.EmojiFilter(mottoText);
			mottoText = Util.ProfanityFilter(mottoText, false);
			mottoText = Util.EscapeStringValue(mottoText);
			mottoText = Util.UnicodeEscape(mottoText);
		}
				
		string desc = string.Empty;
		if(ValidateDesc())
		{
			desc = descLabel.text;
			desc = Util.EmojiFilter(desc);
			desc = Util.ProfanityFilter(desc, false);
			desc = Util.EscapeStringValue(desc);
			desc = Util.UnicodeEscape(desc);
		}

		Debug.Log(selectCrestController.selectedCrestId);
		string type = ALLIANCE_TYPES[typeIndex];
		// The requirement is parsed back from the displayed text with thousands separators under
		// LocMgr's culture, e.g. "1,500" becomes 1500 where commas group digits; this relies on
		// reqLabel matching that culture.
		int minTrophies = int.Parse(reqLabel.text, NumberStyles.AllowThousands, LocMgr.instance.cultureInfo);
		string language = langLabel.text;
		language = Util.UnicodeEscape(language);
		
		alliance.clanName = allianceName;
		alliance.crest = selectCrestController.selectedCrestId;
		alliance.motto = mottoText;
		alliance.description = desc;
		alliance.privacy = type;
		alliance.ratingRequirement = minTrophies;
		alliance.language = language;
		alliance.clean = true;

		Clan2 currentAlliance = Main.GetInstance().pm.Alliance;
		// A leader with a loaded alliance updates it under the same clanId; every other case saves
		// a new alliance.
		if (Main.GetInstance().pm.GetAllianceRank() == AllianceRank.LEADER && currentAlliance != null)
		{
			alliance.clanId = currentAlliance.clanId;

			Main.GetInstance().GetServer().UpdateAlliance(alliance, 
			delegate(int newid)
			{
				// On success the cached alliance object is updated field by field and the
				// alliance, world war and HUD views are refreshed. No refund is needed on failure
				// because leaders are never charged.
				if(newid !=  -1)
				{
					currentAlliance.clanName = alliance.clanName;
					currentAlliance.crest = alliance.crest;
					currentAlliance.motto = alliance.motto;
					currentAlliance.description = alliance.description;
					currentAlliance.privacy = alliance.privacy;
					currentAlliance.ratingRequirement = alliance.ratingRequirement;
					currentAlliance.language = alliance.language;
					currentAlliance.clean = alliance.clean;
					Main.GetInstance().pm.SetAllianceNameAndCrest(alliance.clanName, alliance.crest);
					WinMgr.GetInstance().AllianceWin.UpdateUI();
					WinMgr.GetInstance().AllianceWin.RefreshAllianceView(newid, true);
					Analytics.Platform.AllianceEvent(newid, false, mottoText, type, "NYI", minTrophies.ToString(), allianceName, alliance.rating, alliance.memberCount);
					Main.GetInstance().worldWarMgr.SetDirty();
					WinMgr.GetInstance().hudWin.SetAllianceDirty();
				}
				else
				{
					GlobalMessage.Add(UIMarkup.errorColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_cant_happen"));
				}

				// Called after both outcomes so the button is usable again.
				FinishPendingRequest();
			});
			
		}
		else
		{
			alliance.Save(
			delegate(int newid)
			{
				if(newid !=  -1)
				{
					// A new alliance makes the player its leader at level 1 with no progress,
					// saves the player model and records spend and quest statistics.
					Main.GetInstance().pm.SetClanId2(newid);
					Main.GetInstance().pm.SetAllianceNameAndCrest(alliance.clanName, alliance.crest);
					alliance.level = 1;
					alliance.nextLevelPercent = 0f;
					Main.GetInstance().pm.Alliance = alliance;
					Main.GetInstance().pm.SetAllianceRank(AllianceRank.LEADER);
					Main.GetInstance().pm.OnAllianceCreated();
					Main.GetInstance().SavePlayerModel();
					WinMgr.GetInstance().AllianceWin.UpdateUI();
					WinMgr.GetInstance().AllianceWin.RefreshAllianceView(newid, true);
					Analytics.Platform.AllianceEvent(newid, false, mottoText, type, "NYI", minTrophies.ToString(), allianceName, alliance.rating, alliance.memberCount);
					
					int gold = Main.GetInstance().pm.GetTotalStat(TagEnum.GOLD);
					int maxGold = Main.GetInstance().pm.GetTotalMaxStat(TagEnum.GOLD);
					
					Analytics.Platform.SpendEvent("create","alliance", newid.ToString(), TagEnum.GOLD, GlobalVars.CreateAllianceCost, string.Empty, 0, 1, gold, maxGold, null);
					QuestMgr.AddLifetimeStat(TagEnum.alliances_joined, 1);
					Main.GetInstance().worldWarMgr.CreateAlliance();
				}
				else
				{
					// Gold is returned only when this call subtracted it.
					if(chargeGold)
					{
						Main.GetInstance().pm.SimAdd(TagEnum.GOLD, GlobalVars.CreateAllianceCost);
						Main.GetInstance().SavePlayerState();
					}
					GlobalMessage.Add(UIMarkup.errorColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_cant_happen"));
				}

				FinishPendingRequest();
			});
		}

		// Set right after the request is sent, before its callback runs and whatever its outcome.
		GlobalVars.createdAlliance = 1;
	}
	
	/// <summary>
	/// A name passes only if it is not blank after trimming and differs from the localized
	/// placeholder text.
	/// </summary>
	private bool ValidateName()
	{
		return nameLabel.text.Trim().Length > 0 && nameLabel.text != Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_create_name");
	}
	
	private bool ValidateMotto()
	{
		// Unlike ValidateName, null or empty text is checked before Trim is called.
		return !string.IsNullOrEmpty(mottoLabel.text) 
				&& mottoLabel.text.Trim().Length > 0 
				&& mottoLabel.text != Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_create_motto");
	}
	private bool ValidateDesc()
	{
		return !string.IsNullOrEmpty(descLabel.text) 
				&& descLabel.text.Trim().Length > 0 
				&& descLabel.text != Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_create_desc");
	}
}
