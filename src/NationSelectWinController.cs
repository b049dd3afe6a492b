/*
 * Runs the nation-choosing window in two modes: first-time selection, and a paid change of the
 * player's current nation when m_isRevolution is set. Init wires each nation button to
 * OnClickedNation, which fills the detail panel through HandleNationUpdate and highlights the
 * matching tab and background. The confirm button opens a yes/no popup, and its yes runs
 * SelectNation. SetRevolution must be called before the object is enabled, because OnEnable
 * branches on m_isRevolution to pick the starting nation and which controls to show. m_nation and
 * m_callback are shared state: the last nation shown is the one applied, and a callback set
 * through OverrideCallback replaces the default pm.SetNation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class NationSelectWinController : MonoBehaviour
{
  /// <summary>
  /// Root panel of the window; OnEnable and ShowAsInfo turn it on and CloseWin turns it off.
  /// </summary>
  public GameObject nationsWin;
  public GameObject closeButton;
  public GameObject chinaButton;
  public GameObject englandButton;
  public GameObject franceButton;
  public GameObject germanyButton;
  public GameObject greeceButton;
  public GameObject japanButton;
  public GameObject romeButton;
  public GameObject koreaButton;
  public GameObject selectNationButton;
  /// <summary>
  /// Indexed in the fixed order China, England, France, Germany, Greece, Japan, Rome, Korea by
  /// OnClickedNation and SetUpRevolution, so it needs at least eight entries in that order.
  /// </summary>
  public GameObject[] tabButtons;
  /// <summary>
  /// Same eight-entry order as tabButtons, one background per nation.
  /// </summary>
  public GameObject[] nationBackgrounds;
  /// <summary>
  /// Requirement panel; Init fills its child named "reqLabel" by name lookup, and only ShowAsInfo
  /// can show it, while the player's age is below 4.
  /// </summary>
  public GameObject reqWin;
  public UILabel chinaTitle;
  public UILabel englandTitle;
  public UILabel franceTitle;
  public UILabel germanyTitle;
  public UILabel greeceTitle;
  public UILabel japanTitle;
  public UILabel romeTitle;
  public UILabel koreaTitle;
  public UILabel windowTitle;
  public UILabel selectNationButtonTitle;
  /// <summary>
  /// Shown only in revolution mode and hidden for first-time selection.
  /// </summary>
  public GameObject anchorTopLeft;
  public UILabel gemLabel;
  public UILabel citizenLabel;
  public UISprite bodyUnitSprite;
  public UILabel chinaDescription;
  public UILabel englandDescription;
  public UILabel franceDescription;
  public UILabel germanyDescription;
  public UILabel greeceDescription;
  public UILabel japanDescription;
  public UILabel romeDescription;
  public UILabel koreaDescription;
  public UILabel bodyTitleLabel;
  public UILabel bodyUniqueUnitLabel;
  public UILabel bodyUniqueUnitDescLabel;
  public UILabel bodyNationBodyLabel;
  /// <summary>
  /// Receives one key/value row per visible nation bonus from HandleNationUpdate.
  /// </summary>
  public KeyValuePairListController nationBonusListController;
  /// <summary>
  /// When non-null, SelectNation passes the chosen nation here instead of calling pm.SetNation;
  /// CloseWin resets it to null.
  /// </summary>
  private System.Action<TagEnum> m_callback;
  /// <summary>
  /// Nation currently shown in the detail panel; confirming applies this value.
  /// </summary>
  private TagEnum m_nation;
  private string spriteName;
  /// <summary>
  /// Set only by SetRevolution; read by OnEnable, the confirm handler, HandleNationUpdate and
  /// NationLabelsUpdate.
  /// </summary>
  private bool m_isRevolution;

  /// <summary>
  /// Handlers are added with +=, so Init is meant to run once per window; a second call would
  /// attach every click handler again and each click would fire twice.
  /// </summary>
  public void Init()
  {
    WinMgr.BlockInput(this.gameObject);
    UIEventListener.Get(this.closeButton).onClick += (UIEventListener.VoidDelegate) (go =>
    {
      this.CloseWin();
    });
    UIEventListener.Get(this.chinaButton).onClick += (UIEventListener.VoidDelegate) (go =>
    {
      this.OnClickedNation(TagEnum.CHINA);
    });
    UIEventListener.Get(this.englandButton).onClick += (UIEventListener.VoidDelegate) (go =>
    {
      this.OnClickedNation(TagEnum.ENGLAND);
    });
    UIEventListener.Get(this.franceButton).onClick += (UIEventListener.VoidDelegate) (go =>
    {
      this.OnClickedNation(TagEnum.FRANCE);
    });
    UIEventListener.Get(this.germanyButton).onClick += (UIEventListener.VoidDelegate) (go =>
    {
      this.OnClickedNation(TagEnum.GERMANY);
    });
    UIEventListener.Get(this.greeceButton).onClick += (UIEventListener.VoidDelegate) (go =>
    {
      this.OnClickedNation(TagEnum.GREECE);
    });
    UIEventListener.Get(this.japanButton).onClick += (UIEventListener.VoidDelegate) (go =>
    {
      this.OnClickedNation(TagEnum.JAPAN);
    });
    UIEventListener.Get(this.romeButton).onClick += (UIEventListener.VoidDelegate) (go =>
    {
      this.OnClickedNation(TagEnum.ROME);
    });
    UIEventListener.Get(this.koreaButton).onClick += (UIEventListener.VoidDelegate) (go =>
    {
      this.OnClickedNation(TagEnum.KOREA);
    });
    // In first-time mode the popup uses the generic confirm text; in revolution mode the cost and
    // citizen checks below may end the click before any popup appears.
    UIEventListener.Get(this.selectNationButton).onClick += (UIEventListener.VoidDelegate) (go =>
    {
      string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("nation_select_sure_title");
      string description = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("nation_select_sure_body"), (object) NationConfig.Get(this.m_nation).GetDisplayName());
      if (this.m_isRevolution)
      {
        // Confirming the nation the player already has just closes the window, with no cost and no
        // popup.
        if (this.m_nation == Main.GetInstance().pm.GetNation())
        {
          this.CloseWin();
          return;
        }
        // The same cost formula is repeated in NationLabelsUpdate, so the button label and this
        // check agree only while both stay in step.
        TagEnum costType = GlobalVars.NATION_CHANGE_COST_TYPE;
        int changeCount = Main.GetInstance().pm.GetTotalStat(TagEnum.STAT_NATION_CHANGE_COUNT);
        int cost = GlobalVars.GetNationChangeCostAmount(changeCount);
        int owned = Main.GetInstance().pm.GetTotalStat(costType);
        int discount = Main.GetInstance().pm.GetTotalStat(TagEnum.TECH_LEADER_CATHERINE);
        // Discount is a percentage truncated by the int cast: cost 999 with discount 10 gives 999
        // × 90 / 100 = 899.1, stored as 899.
        if (discount > 0)
          cost = (int) ((float) cost * (float) (100 - discount) / 100f);
        int numCitizensForRevolution = Main.GetInstance().citizenManager.GetNumCitizensForRevolution();
        int numCitizensAvailable = Main.GetInstance().citizenManager.GetNumCitizensAvailable();
        EntityController townHall = Main.GetInstance().tagQuery.GetOne(TagEnum.town_hall);
        // Currency is checked before citizens; a currency shortfall shows its popup and closes
        // this window, while a citizen shortfall keeps the window open.
        if (owned < cost)
        {
          WinMgr.GetInstance().NotEnoughCrowns((System.Action) null, false, (System.Action) null);
          this.CloseWin();
          return;
        }
        if (numCitizensAvailable < numCitizensForRevolution)
        {
          // townHall is used only to report its level with the analytics event.
          Analytics.GetEvent<DialogEvent>(null).View("worker_finish_popup", "change_nation", townHall.GetLevel());
          WinMgr.GetInstance().ShowWorkerFinishPopup(numCitizensAvailable, numCitizensForRevolution, (System.Action) null);
          return;
        }
        title = Main.GetInstance().miscMessagesMgr.GetWithLoc("nation_change_confirm_title");
        // A change count of zero or less selects the first-change text key; both keys get the
        // nation name, the delimited cost, the resource icon and an empty fourth argument.
        if (Main.GetInstance().pm.GetTotalStat(TagEnum.STAT_NATION_CHANGE_COUNT) <= 0)
          description = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("nation_change_confirm_body_first"), (object) NationConfig.Get(this.m_nation).GetDisplayName(), (object) NumericFormatter.ToDelimitedString(cost), (object) UIMarkup.GetResourceTextIcon(costType), (object) string.Empty);
        else
          description = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("nation_change_confirm_body"), (object) NationConfig.Get(this.m_nation).GetDisplayName(), (object) NumericFormatter.ToDelimitedString(cost), (object) UIMarkup.GetResourceTextIcon(costType), (object) string.Empty);
      }
      // SelectNation runs only when the player answers yes.
      WinMgr.GetInstance().ShowYesNoPopup(title, description, (System.Action) (() => this.SelectNation()));
    });
    this.reqWin.transform.Find("reqLabel").GetComponent<UILabel>().text = Main.GetInstance().miscMessagesMgr.GetWithLoc("nation_select_req");
    this.selectNationButtonTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("nation_select_confirm_button");
    this.windowTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("nation_select_title_label");
    this.nationBonusListController.Init();
    this.UpdateUI();
  }

  /// <summary>
  /// Applies m_nation through m_callback if one is set, else through pm.SetNation with true, then
  /// saves player state and hides both nation windows. The four retrain invalidations run after the
  /// nation change, and SavePlayerModel comes last so it follows all of them.
  /// </summary>
  public void SelectNation()
  {
    DBG.AddEventHistory("nation_select_choose: " + (object) this.m_nation);
    if (this.m_callback == null)
      Main.GetInstance().pm.SetNation(this.m_nation, true);
    else
      this.m_callback(this.m_nation);
    Main.GetInstance().SavePlayerState();
    WinMgr.GetInstance().HideNationInfoWin();
    WinMgr.GetInstance().HideNationSelect();
    Main.GetInstance().pm.InvalidateRetrainArmy();
    Main.GetInstance().pm.InvalidateRetrainGenerals();
    Main.GetInstance().pm.InvalidateRetrainMercenaries();
    Main.GetInstance().pm.InvalidateRetrainSpells();
    Main.GetInstance().SavePlayerModel();
  }

  /// <summary>
  /// Passes the current m_callback back in so a callback set by OverrideCallback survives nation
  /// clicks. The tab and background index follows the fixed eight-nation order; any other nation
  /// updates the panel but leaves tabs and backgrounds as they were.
  /// </summary>
  private void OnClickedNation(TagEnum nation)
  {
    this.HandleNationUpdate(nation, this.m_callback);
    if (nation == TagEnum.CHINA)
    {
      this.SetNationTab(this.tabButtons[0]);
      this.SetNationBackground(this.nationBackgrounds[0]);
    }
    if (nation == TagEnum.ENGLAND)
    {
      this.SetNationTab(this.tabButtons[1]);
      this.SetNationBackground(this.nationBackgrounds[1]);
    }
    if (nation == TagEnum.FRANCE)
    {
      this.SetNationTab(this.tabButtons[2]);
      this.SetNationBackground(this.nationBackgrounds[2]);
    }
    if (nation == TagEnum.GERMANY)
    {
      this.SetNationTab(this.tabButtons[3]);
      this.SetNationBackground(this.nationBackgrounds[3]);
    }
    if (nation == TagEnum.GREECE)
    {
      this.SetNationTab(this.tabButtons[4]);
      this.SetNationBackground(this.nationBackgrounds[4]);
    }
    if (nation == TagEnum.JAPAN)
    {
      this.SetNationTab(this.tabButtons[5]);
      this.SetNationBackground(this.nationBackgrounds[5]);
    }
    if (nation == TagEnum.ROME)
    {
      this.SetNationTab(this.tabButtons[6]);
      this.SetNationBackground(this.nationBackgrounds[6]);
    }
    if (nation != TagEnum.KOREA)
      return;
    this.SetNationTab(this.tabButtons[7]);
    this.SetNationBackground(this.nationBackgrounds[7]);
  }

  /// <summary>
  /// Stays in effect across nation clicks until CloseWin clears it.
  /// </summary>
  public void OverrideCallback(System.Action<TagEnum> callback)
  {
    this.m_callback = callback;
  }

  /// <summary>
  /// Deactivates every tab first so exactly the given tab ends up active; activeTab is activated
  /// even if it is not in tabButtons.
  /// </summary>
  public void SetNationTab(GameObject activeTab)
  {
    for (int index = 0; index < this.tabButtons.Length; ++index)
      this.tabButtons[index].SetActive(false);
    activeTab.SetActive(true);
  }

  /// <summary>
  /// Same all-off-then-one-on pattern as SetNationTab, applied to nationBackgrounds.
  /// </summary>
  public void SetNationBackground(GameObject nationBackground)
  {
    for (int index = 0; index < this.nationBackgrounds.Length; ++index)
      this.nationBackgrounds[index].SetActive(false);
    nationBackground.SetActive(true);
  }

  /// <summary>
  /// Stores the nation and callback, then rebuilds the detail panel: unit sprite scaled by 2,
  /// unique-unit name and text, short description, title and bonus rows. Finally it sets up the
  /// confirm button for the current mode.
  /// </summary>
  public void HandleNationUpdate(TagEnum nation, System.Action<TagEnum> callback)
  {
    this.m_nation = nation;
    this.m_callback = callback;
    NationConfig nationConfig = NationConfig.Get(nation);
    TagEnum uniqueUnit = nationConfig.uniqueUnit;
    // The level feeds both the sprite name and the unit display name, so the picture and the label
    // show the same unit level.
    int uniqueUnitLevel = this.GetUniqueUnitLevel(uniqueUnit);
    this.spriteName = Util.GetUnitSpriteName(uniqueUnit, uniqueUnitLevel, Tag.GetStringFromTag(nation));
    this.bodyUnitSprite.SetUISpriteNameUsingXmlId(this.spriteName, false);
    WinMgr.MakePixelPerfectTimesPercent((UIWidget) this.bodyUnitSprite, 2f);
    this.bodyUniqueUnitLabel.text = "[e4cf8f]" + string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("nation_unique_unit"), (object) ("[ffffff]" + TroopConfig.GetDisplayName(uniqueUnit, nation, uniqueUnitLevel)));
    // The text key is built from the lower-cased nation string and the unit tag string, as
    // "nation_select_" + nation + "_" + unit.
    this.bodyUniqueUnitDescLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("nation_select_" + Tag.GetStringFromTag(nation).ToLower() + "_" + Tag.GetStringFromTag(uniqueUnit));
    this.bodyNationBodyLabel.text = nationConfig.GetShortDesc();
    this.bodyTitleLabel.text = nationConfig.GetDisplayName();
    this.nationBonusListController.gameObject.SetActive(true);
    List<KeyValuePair<string, string>> keyValuePairList = new List<KeyValuePair<string, string>>();
    if (nationConfig != null)
    {
      // Only deltas with shouldShow become rows. The value string is built in order: sign, amount
      // or time, "%", then a per-age wrapper. For example, isPositive with amount 15 and isPercent
      // gives "+15%". isTimeInMinutes multiplies the amount by 60 before formatting, so 5 is
      // passed as 300. isActivation discards everything built so far and shows the active-power
      // text instead.
      foreach (DeltaConfig nonPersistentPlayerDelta in nationConfig.nonPersistentPlayerDeltas)
      {
        if (nonPersistentPlayerDelta.shouldShow)
        {
          string s = string.Empty;
          if (nonPersistentPlayerDelta.isPositive)
            s += "+";
          if (nonPersistentPlayerDelta.isNegative)
            s += "-";
          int amount = nonPersistentPlayerDelta.GetAmount();
          if (nonPersistentPlayerDelta.isTime)
            s += UIMarkup.GetTimeString(amount, false);
          else if (nonPersistentPlayerDelta.isTimeInMinutes)
            s += UIMarkup.GetTimeString(amount * 60, false);
          else
            s += amount.ToString();
          if (nonPersistentPlayerDelta.isPercent)
            s += "%";
          if (nonPersistentPlayerDelta.isPerAge)
            s = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("per_age_suffix"), (object) s);
          if (nonPersistentPlayerDelta.isActivation)
            s = Main.GetInstance().miscMessagesMgr.GetWithLoc("nation_power_active");
          // The row key is the tag's description text, and the value is the formatted amount.
          KeyValuePair<string, string> keyValuePair = new KeyValuePair<string, string>(Tag.GetTagDescription(nonPersistentPlayerDelta.tag), s);
          keyValuePairList.Add(keyValuePair);
        }
      }
    }
    this.nationBonusListController.SetData(keyValuePairList);
    // In revolution mode both branches hide reqWin and show the button. The current nation gets a
    // keep-playing label, and any other nation gets the cost label from NationLabelsUpdate.
    if (this.m_isRevolution)
    {
      TagEnum currentNation = Main.GetInstance().pm.GetNation();
      if (nation == currentNation)
      {
        this.reqWin.SetActive(false);
        this.selectNationButton.SetActive(true);
        this.selectNationButtonTitle.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("nation_change_keep_playing"), (object) NationConfig.Get(nation).GetDisplayName());
      }
      else
      {
        this.reqWin.SetActive(false);
        this.selectNationButton.SetActive(true);
        this.NationLabelsUpdate();
      }
    }
    else
    {
      // First-time mode restores the default button and window titles.
      this.selectNationButtonTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("nation_select_confirm_button");
      this.windowTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("nation_select_title_label");
    }
  }

  /// <summary>
  /// Refreshes the gem and citizen counters and builds the revolution button label, showing the
  /// cost in the cost resource and the required citizens. Either figure is wrapped in errorColor
  /// markup when the player has less than it needs.
  /// </summary>
  public void NationLabelsUpdate()
  {
    string colorPrefix = string.Empty;
    if (Util.HasActiveVilla())
      colorPrefix = UIMarkup.bonusColor;
    // Citizen text is "available/housed", prefixed with bonusColor markup while a villa is active.
    this.citizenLabel.text = colorPrefix + (object) Main.GetInstance().citizenManager.GetNumCitizensAvailable() + "/" + (object) Main.GetInstance().citizenManager.GetNumHousedCitizens();
    this.gemLabel.text = NumericFormatter.ToDelimitedString(Main.GetInstance().pm.GetTotalStat(TagEnum.GEMS));
    TagEnum costType = GlobalVars.NATION_CHANGE_COST_TYPE;
    int changeCount = Main.GetInstance().pm.GetTotalStat(TagEnum.STAT_NATION_CHANGE_COUNT);
    int cost = GlobalVars.GetNationChangeCostAmount(changeCount);
    int discount = Main.GetInstance().pm.GetTotalStat(TagEnum.TECH_LEADER_CATHERINE);
    if (discount > 0)
      cost = (int) ((float) cost * (float) (100 - discount) / 100f);
    int owned = Main.GetInstance().pm.GetTotalStat(costType);
    int numCitizensForRevolution = Main.GetInstance().citizenManager.GetNumCitizensForRevolution();
    int numCitizensAvailable = Main.GetInstance().citizenManager.GetNumCitizensAvailable();
    // Marked as short only when available citizens are fewer than required; equal counts are shown
    // plainly.
    string citizenText = numCitizensAvailable >= numCitizensForRevolution ? NumericFormatter.ToDelimitedString(numCitizensForRevolution) : UIMarkup.errorColor + NumericFormatter.ToDelimitedString(numCitizensForRevolution) + UIMarkup.endMarkup;
    string costText = owned >= cost ? NumericFormatter.ToDelimitedString(cost) : UIMarkup.errorColor + NumericFormatter.ToDelimitedString(cost) + UIMarkup.endMarkup;
    // Choosing the current nation in revolution mode shows the keep-playing label rather than a
    // price, matching the confirm handler, which just closes in that case.
    if (this.m_isRevolution && Main.GetInstance().pm.GetNation() == this.m_nation)
      this.selectNationButtonTitle.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("nation_change_keep_playing"), (object) NationConfig.Get(this.m_nation).GetDisplayName());
    else
      this.selectNationButtonTitle.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("nation_change_select_button"), (object) NationConfig.Get(this.m_nation).GetDisplayName(), (object) costText, (object) UIMarkup.GetResourceTextIcon(costType), (object) citizenText, (object) UIMarkup.buildersIcon);
  }

  /// <summary>
  /// Clearing m_callback means the next opening falls back to pm.SetNation unless OverrideCallback
  /// is called again.
  /// </summary>
  public void CloseWin()
  {
    DBG.AddEventHistory("nation_select_close");
    this.m_callback = (System.Action<TagEnum>) null;
    this.nationsWin.SetActive(false);
    WinMgr.GetInstance().HideNationSelect();
  }

  /// <summary>
  /// Read-only mode: the close button is shown and the select button hidden, so no nation can be
  /// confirmed from here.
  /// </summary>
  public void ShowAsInfo()
  {
    DBG.AddEventHistory("nation_select_show_as_info");
    this.nationsWin.SetActive(true);
    this.closeButton.SetActive(true);
    this.selectNationButton.SetActive(false);
    this.windowTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("nation_select_title_info_label");
    if (Main.GetInstance().pm.GetAge() < 4)
      this.reqWin.gameObject.SetActive(true);
    else
      this.reqWin.gameObject.SetActive(false);
  }

  /// <summary>
  /// Fills each nation button's title and short description from its NationConfig.
  /// </summary>
  public void UpdateUI()
  {
    this.chinaTitle.text = NationConfig.Get(TagEnum.CHINA).GetDisplayName();
    this.chinaDescription.text = NationConfig.Get(TagEnum.CHINA).GetShortDesc();
    this.englandTitle.text = NationConfig.Get(TagEnum.ENGLAND).GetDisplayName();
    this.englandDescription.text = NationConfig.Get(TagEnum.ENGLAND).GetShortDesc();
    this.franceTitle.text = NationConfig.Get(TagEnum.FRANCE).GetDisplayName();
    this.franceDescription.text = NationConfig.Get(TagEnum.FRANCE).GetShortDesc();
    this.germanyTitle.text = NationConfig.Get(TagEnum.GERMANY).GetDisplayName();
    this.germanyDescription.text = NationConfig.Get(TagEnum.GERMANY).GetShortDesc();
    this.greeceTitle.text = NationConfig.Get(TagEnum.GREECE).GetDisplayName();
    this.greeceDescription.text = NationConfig.Get(TagEnum.GREECE).GetShortDesc();
    this.japanTitle.text = NationConfig.Get(TagEnum.JAPAN).GetDisplayName();
    this.japanDescription.text = NationConfig.Get(TagEnum.JAPAN).GetShortDesc();
    this.romeTitle.text = NationConfig.Get(TagEnum.ROME).GetDisplayName();
    this.romeDescription.text = NationConfig.Get(TagEnum.ROME).GetShortDesc();
    this.koreaTitle.text = NationConfig.Get(TagEnum.KOREA).GetDisplayName();
    this.koreaDescription.text = NationConfig.Get(TagEnum.KOREA).GetShortDesc();
  }

  /// <summary>
  /// Registers the window with WinMgr using no close action. Revolution mode then registers again
  /// with a close action that logs and hides the window, draws the current nation's marks through
  /// SetUpRevolution, and opens on that nation. First-time mode opens on China, hides the close
  /// button and shows the select button.
  /// </summary>
  public void OnEnable()
  {
    WinMgr.GetInstance().AddOpenedWindowWithAction(this.gameObject, (System.Action) null);
    this.nationsWin.SetActive(true);
    if (this.m_isRevolution)
    {
      System.Action closeAction = (System.Action) (() =>
      {
        DBG.AddEventHistory("nation_select_win_close");
        WinMgr.GetInstance().HideNationSelect();
      });
      WinMgr.GetInstance().AddOpenedWindowWithAction(this.gameObject, closeAction);
      this.SetUpRevolution();
      this.OnClickedNation(Main.GetInstance().pm.GetNation());
      this.anchorTopLeft.SetActive(true);
    }
    else
    {
      this.OnClickedNation(TagEnum.CHINA);
      this.closeButton.SetActive(false);
      this.selectNationButton.SetActive(true);
      this.reqWin.gameObject.SetActive(false);
      this.anchorTopLeft.SetActive(false);
    }
  }

  /// <summary>
  /// Undoes the registration made in OnEnable.
  /// </summary>
  private void OnDisable()
  {
    WinMgr.GetInstance().RemoveOpenedWindow(this.gameObject);
  }

  /// <summary>
  /// Must be called before the window is enabled, since OnEnable reads the flag only once, when it
  /// runs.
  /// </summary>
  public void SetRevolution(bool isRevolution)
  {
    this.m_isRevolution = isRevolution;
  }

  /// <summary>
  /// Sets revolution-mode header values, resets every nation title to full opacity, then dims the
  /// current nation's title to 0.5 and selects its tab and background. A nation outside the eight
  /// returns early, leaving all titles at full opacity.
  /// </summary>
  private void SetUpRevolution()
  {
    TagEnum nation = Main.GetInstance().pm.GetNation();
    this.closeButton.SetActive(true);
    this.windowTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("nation_change_title");
    this.gemLabel.text = NumericFormatter.ToDelimitedString(Main.GetInstance().pm.GetTotalStat(TagEnum.GEMS));
    string str = string.Empty;
    if (Util.HasActiveVilla())
      str = UIMarkup.bonusColor;
    this.citizenLabel.text = str + (object) Main.GetInstance().citizenManager.GetNumCitizensAvailable() + "/" + (object) Main.GetInstance().citizenManager.GetNumHousedCitizens();
    this.chinaTitle.alpha = 1f;
    this.englandTitle.alpha = 1f;
    this.franceTitle.alpha = 1f;
    this.germanyTitle.alpha = 1f;
    this.greeceTitle.alpha = 1f;
    this.japanTitle.alpha = 1f;
    this.romeTitle.alpha = 1f;
    this.koreaTitle.alpha = 1f;
    if (nation == TagEnum.CHINA)
    {
      this.SetNationTab(this.tabButtons[0]);
      this.SetNationBackground(this.nationBackgrounds[0]);
      this.chinaTitle.alpha = 0.5f;
    }
    else if (nation == TagEnum.ENGLAND)
    {
      this.SetNationTab(this.tabButtons[1]);
      this.SetNationBackground(this.nationBackgrounds[1]);
      this.englandTitle.alpha = 0.5f;
    }
    else if (nation == TagEnum.FRANCE)
    {
      this.SetNationTab(this.tabButtons[2]);
      this.SetNationBackground(this.nationBackgrounds[2]);
      this.franceTitle.alpha = 0.5f;
    }
    else if (nation == TagEnum.GERMANY)
    {
      this.SetNationTab(this.tabButtons[3]);
      this.SetNationBackground(this.nationBackgrounds[3]);
      this.germanyTitle.alpha = 0.5f;
    }
    else if (nation == TagEnum.GREECE)
    {
      this.SetNationTab(this.tabButtons[4]);
      this.SetNationBackground(this.nationBackgrounds[4]);
      this.greeceTitle.alpha = 0.5f;
    }
    else if (nation == TagEnum.JAPAN)
    {
      this.SetNationTab(this.tabButtons[5]);
      this.SetNationBackground(this.nationBackgrounds[5]);
      this.japanTitle.alpha = 0.5f;
    }
    else if (nation == TagEnum.ROME)
    {
      this.SetNationTab(this.tabButtons[6]);
      this.SetNationBackground(this.nationBackgrounds[6]);
      this.romeTitle.alpha = 0.5f;
    }
    else
    {
      if (nation != TagEnum.KOREA)
        return;
      this.SetNationTab(this.tabButtons[7]);
      this.SetNationBackground(this.nationBackgrounds[7]);
      this.koreaTitle.alpha = 0.5f;
    }
  }

  /// <summary>
  /// Soldier maps to level 4 and archer to 3; cavalry and every other type get 1.
  /// </summary>
  private int GetUniqueUnitLevel(TagEnum type)
  {
    int level = 1;
    switch (type)
    {
      case TagEnum.soldier:
        level = 4;
        break;
      case TagEnum.archer:
        level = 3;
        break;
      case TagEnum.cavalry:
        level = 1;
        break;
    }
    return level;
  }
}
