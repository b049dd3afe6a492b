/*
 * Lists the encyclopedia entries for one topic, shows the selected entry's text, and pages through
 * the entries with next/back buttons that wrap around. Init runs once: it wires the buttons and
 * asks the server for the war chest boxes, filling three chest labels and click handlers when the
 * reply arrives. SetupWindow then sets the topic, destroys the old slots, tints the nav buttons
 * and clones the template slot for each configured entry. OnEnable selects the requested entry, or
 * else the first. Every change of selection goes through OnSlotSelected, which updates the
 * highlight, texts, page label and scroll positions.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EncyclopediaWinController : MonoBehaviour
{
    /// <summary>
    /// Label and button for one chest tier. The server callback in Init sets the label to the box's
    /// display name and makes the button open the box in info-only mode.
    /// </summary>
    [System.Serializable]
    private class WarChest
    {
        public UILabel titleLabel;
        public GameObject button;
    }
    
    /// <summary>
    /// There are two of these blocks. OnSlotSelected writes the same text into both but shows only
    /// one of them.
    /// </summary>
    [System.Serializable]
    private class TextBlock
    {
        public UILabel entryInfoLabel;
        public UIScrollView textScrollView;
        public GameObject container;
    }

    public EncyclopediaConfig.Topic Topic { get; private set; }

    [SerializeField]
    private UIScrollView slotScrollView;
    [SerializeField]
    private UIGrid entrySlotGrid;
    [SerializeField]
    private GameObject entrySlot;
    [SerializeField]
    private GameObject museumContainer;
    [SerializeField]
    private GameObject wwContainer;
    [SerializeField]
    private GameObject warChestContainer;
    [SerializeField]
    private WarChest warChestCadet;
    [SerializeField]
    private WarChest warChestCombatant;
    [SerializeField]
    private WarChest warChestConqueror;
    [SerializeField]
    private UILabel entryTitleLabel;
    [SerializeField]
    private UILabel pageNumLabel;
    [SerializeField]
    private TextBlock defaultTextBlock;
    [SerializeField]
    private TextBlock warChestTextBlock;
    [SerializeField]
    private GameObject closeButton;
    [SerializeField]
    private GameObject nextButton;
    [SerializeField]
    private GameObject backButton;

    private struct NavButtonColor
    {
        public readonly Color background;
        public readonly Color arrow;

        public NavButtonColor(Color background, Color arrow)
        {
            this.background = background;
            this.arrow = arrow;
        }
    }
    
    /// <summary>
    /// Background and arrow tints for the nav buttons, by topic. SetNavButtonColor uses WORLD_WAR
    /// for any topic missing from this map.
    /// </summary>
    private static readonly Dictionary<EncyclopediaConfig.Topic, NavButtonColor> TOPIC_BUTTON_COLOR_MAP =
            new Dictionary<EncyclopediaConfig.Topic, NavButtonColor>()
                {
                    {EncyclopediaConfig.Topic.WORLD_WAR, new NavButtonColor(new Color(0.45f, 0.56f, 0.75f), new Color(0.33f, 0.45f, 0.49f))},
                    {EncyclopediaConfig.Topic.MUSEUM, new NavButtonColor(new Color(0.634f, 0.42f, 0.31f), new Color(0.514f, 0.392f, 0.278f))}
                };

    /// <summary>
    /// For example, the MUSEUM topic names the window "EncyclopediaWin (MUSEUM)".
    /// </summary>
    const string WINDOW_NAME_FORMAT = "EncyclopediaWin ({0})";

    /// <summary>
    /// Holds the slots in config order. A slot's index here is its page number minus one, and
    /// next/back navigation walks this list.
    /// </summary>
    private readonly List<EncyclopediaSlotController> m_slots = new List<EncyclopediaSlotController>();

    private EncyclopediaSlotController m_currentlySelectedSlot;

    /// <summary>
    /// Entry id to select when the window is next enabled. If no slot matches it, the first slot is
    /// selected.
    /// </summary>
    private string m_initialEntryId;

    public void Init()
    {
        UIEventListener.Get(closeButton).onClick += (GameObject go) =>
        {
            WinMgr.GetInstance().HideEncyclopediaWin();
        };

        UIEventListener.Get(nextButton).onClick += (GameObject go) =>
        {
            SelectNextSlot();
        };

        UIEventListener.Get(backButton).onClick += (GameObject go) =>
        {
            SelectPreviousSlot();
        };

        // The chest panel stays hidden until the war chests entry is selected.
        warChestContainer.SetActive(false);
        // Requests the loot tables that can drop at the player's age. The delegate runs whenever
        // the server reply arrives.
        List<string> droppableLootTablesForPlayerAge =
            Main.gameConfig.worldWarChestLootConfig.GetAllWarChestLootTableByAge(Main.GetInstance().pm.GetAge());

        Main.GetInstance().GetServer().GetWorldWarBoxes(droppableLootTablesForPlayerAge, delegate(Dictionary<string, object> payload)
        {
            // A null or empty reply leaves the chest labels and buttons as they were.
            if (payload == null || payload.Count <= 0)
            {
                DebugMessage.Add("Null or empty response when getting war chests");
                return;
            }

            // Each of the three tiers looks up its own loot-table key for the player's age and
            // reads that key from the payload. The one variable is reused for all three keys.
            string warChestLootTablePrefix =
                Main.gameConfig.worldWarChestLootConfig.GetWarChestLootTable("cadet",
                    Main.GetInstance().pm.GetAge());
            MysteryBox warChestCadetBox = MysteryBox.GetFromPayload(payload[warChestLootTablePrefix]);

            warChestCadet.titleLabel.text = warChestCadetBox.displayName;

            warChestLootTablePrefix = Main.gameConfig.worldWarChestLootConfig.GetWarChestLootTable("combatant",
                    Main.GetInstance().pm.GetAge());
            MysteryBox warChestCombatantBox = MysteryBox.GetFromPayload(payload[warChestLootTablePrefix]);

            warChestCombatant.titleLabel.text = warChestCombatantBox.displayName;

            warChestLootTablePrefix =
                        Main.gameConfig.worldWarChestLootConfig.GetWarChestLootTable("conqueror",
                            Main.GetInstance().pm.GetAge());
            MysteryBox warChestConquererBox = MysteryBox.GetFromPayload(payload[warChestLootTablePrefix]);
            warChestConqueror.titleLabel.text = warChestConquererBox.displayName;


            // Each handler captures its own tier's box, so a chest button shows that tier's box in
            // info-only mode.
            UIEventListener.Get(warChestCadet.button).onClick += (GameObject go) =>
            {
                WinMgr.GetInstance().ShowMysteryBoxWinInfoOnly(warChestCadetBox, null);
            };

            UIEventListener.Get(warChestCombatant.button).onClick += (GameObject go) =>
            {
                WinMgr.GetInstance().ShowMysteryBoxWinInfoOnly(warChestCombatantBox, null);
            };

            UIEventListener.Get(warChestConqueror.button).onClick += (GameObject go) =>
            {
                WinMgr.GetInstance().ShowMysteryBoxWinInfoOnly(warChestConquererBox, null);
            };
        });
    }

    /// <summary>
    /// Returns false for the UNKNOWN topic, or when the config has no entries for the topic. In the
    /// second case the old slots have already been cleared, so the list is left empty.
    /// </summary>
    public bool SetupWindow(EncyclopediaConfig.Topic encyclopediaTopic, string initialEntryId = "")
    {
        if (encyclopediaTopic == EncyclopediaConfig.Topic.UNKNOWN)
        {
            Debug.LogError("Attempted to setup Encyclopedia window with an unknown topic.");
            return false;
        }

        m_initialEntryId = initialEntryId;
        Topic = encyclopediaTopic;

        name = string.Format(WINDOW_NAME_FORMAT, System.Enum.GetName(typeof(EncyclopediaConfig.Topic), Topic));

        // Toggle containers
        wwContainer.SetActive(false);
        museumContainer.SetActive(false);

        // Old slots are destroyed before new ones are made, so the list does not build up across
        // setups.
        ClearAllSlots();
        switch (Topic)
        {
            case EncyclopediaConfig.Topic.MUSEUM:
                museumContainer.SetActive(true);
                break;
            case EncyclopediaConfig.Topic.WORLD_WAR:
            default:
                wwContainer.SetActive(true);
                break;
        }

        SetNavButtonColor(Topic);

        // The template's topic is set before cloning, so every generated copy inherits the
        // matching background.
        EncyclopediaSlotController slotController = entrySlot.GetComponent<EncyclopediaSlotController>();
        slotController.SetTopic(Topic);

        return GenerateSlots();
    }

    /// <summary>
    /// Runs each time the window is shown. It registers with WinMgr, scrolls the list back to the
    /// top and selects the slot whose EntryId equals m_initialEntryId, or else the first slot.
    /// </summary>
    public void OnEnable()
    {
        WinMgr.GetInstance().AddOpenedWindow(gameObject);

        // Reset the list panel just in case
        slotScrollView.ResetPosition();

        // Initialize the window with the first slot selected by default
        EncyclopediaSlotController slot = m_slots[0];

        // Set the Selected slot to the initial entry id
        // if one was passed
        for (int i = 0; i < m_slots.Count; i++)
        {
            if (m_slots[i].EntryId == m_initialEntryId)
            {
                slot = m_slots[i];
                break;
            }
        }

        OnSlotSelected(slot);
    }

    public void OnDisable()
    {
        WinMgr.GetInstance().RemoveOpenedWindow(gameObject);
    }

    /// <summary>
    /// Single path for selection changes coming from slot clicks, the next/back buttons and
    /// OnEnable.
    /// </summary>
    public void OnSlotSelected(EncyclopediaSlotController newSlot)
    {
        Analytics.GetEvent<DialogEvent>(gameObject).ChangeTab(newSlot.TitleText);

        // Deselect the previously-selected slot if there was one
        if(m_currentlySelectedSlot != null)
        {
            m_currentlySelectedSlot.OnSelectionChanged(false);
        }

        m_currentlySelectedSlot = newSlot;
        m_currentlySelectedSlot.OnSelectionChanged(true);

        entryTitleLabel.text = m_currentlySelectedSlot.TitleText;
        defaultTextBlock.entryInfoLabel.text = m_currentlySelectedSlot.InfoText;
        warChestTextBlock.entryInfoLabel.text = m_currentlySelectedSlot.InfoText;
        
        // This one entry id switches the layout: it shows the chest panel and the war-chest text
        // block and hides the default block. Every other entry gets the reverse.
        warChestContainer.SetActive(m_currentlySelectedSlot.EntryId == "encyclopedia_entry_worldwar_war_chests");
        defaultTextBlock.container.SetActive(m_currentlySelectedSlot.EntryId != "encyclopedia_entry_worldwar_war_chests");
        warChestTextBlock.container.SetActive(m_currentlySelectedSlot.EntryId == "encyclopedia_entry_worldwar_war_chests");

        // Re-index from zero for display
        int currentIndex = m_slots.IndexOf(m_currentlySelectedSlot) + 1;
        pageNumLabel.text = string.Format("{0}/{1}", currentIndex, m_slots.Count);

        // Reset the text scroll view(s) on the next frame
        Util.WaitForNextFrame(defaultTextBlock.textScrollView.ResetPosition);
        Util.WaitForNextFrame(warChestTextBlock.textScrollView.ResetPosition);

        // Reposition the slot if it is far outside the clipping region
        PositionSlotWithinClippingRegion(m_currentlySelectedSlot.gameObject);
    }

    /// <summary>
    /// Wraps around from the last slot to the first. With 5 slots, index 4 goes to 0. When nothing
    /// is selected, IndexOf gives -1, and -1 + 1 also selects slot 0.
    /// </summary>
    private void SelectNextSlot()
    {
        int currentlySelectedSlotIndex = m_slots.IndexOf(m_currentlySelectedSlot);
        int nextSlotIndex = currentlySelectedSlotIndex >= m_slots.Count - 1 ? 0 : currentlySelectedSlotIndex + 1;
        OnSlotSelected(m_slots[nextSlotIndex]);
    }

    /// <summary>
    /// Wraps around from the first slot to the last. Index 0, or -1 when nothing is selected, goes
    /// to Count - 1.
    /// </summary>
    private void SelectPreviousSlot()
    {
        int currentlySelectedSlotIndex = m_slots.IndexOf(m_currentlySelectedSlot);
        int previousSlotIndex = currentlySelectedSlotIndex <= 0 ? m_slots.Count - 1 : currentlySelectedSlotIndex - 1;
        OnSlotSelected(m_slots[previousSlotIndex]);
    }

    /// <summary>
    /// Clones the template once for each configured entry, in config order, under the grid. The war
    /// chests entry is skipped while GlobalVars.worldWarChestEnabled is off. Returns false only
    /// when the topic has no entries in the config.
    /// </summary>
    private bool GenerateSlots()
    {
        if (!Main.gameConfig.encyclopediaConfig.Entries.ContainsKey(Topic))
        {
            Debug.LogErrorFormat("No Encyclopedia entries exist for topic {0}. Cannot generate entry slots.", System.Enum.GetName(typeof(EncyclopediaConfig.Topic), Topic));
            return false;
        }

		List<EncyclopediaConfig.Entry> entries = Main.gameConfig.encyclopediaConfig.Entries[Topic];

		foreach (EncyclopediaConfig.Entry entry in entries)
		{
            if (entry.EntryId == "encyclopedia_entry_worldwar_war_chests" && !GlobalVars.worldWarChestEnabled)
		    {
		        continue;
		    }
            // NGUITools.AddChild instantiates a copy of the template as a child of the grid.
            GameObject slotObject = NGUITools.AddChild(entrySlotGrid.gameObject, entrySlot.gameObject);

            EncyclopediaSlotController slotController = slotObject.GetComponent<EncyclopediaSlotController>();
            m_slots.Add(slotController);

			slotController.Init(this, entry.Title, entry.Text, entry.EntryId);
		}

		// Asks the UIGrid to lay out the new children.
		entrySlotGrid.repositionNow = true;

		return true;
	}

    /// <summary>
    /// Walks the grid's children from last to first and destroys only the active ones; inactive
    /// children stay. Generated slots are always active, because their Init activates them.
    /// </summary>
    private void ClearAllSlots()
    {
        // Clean up old slot controllers
        Transform slotGridTransform = entrySlotGrid.gameObject.transform;
        int numberOfEntrySlots = slotGridTransform.childCount;

        for (int cc = numberOfEntrySlots - 1; cc >= 0; cc--)
        {
            GameObject slot = slotGridTransform.GetChild(cc).gameObject;

            if (slot.activeSelf)
            {
                Destroy(slot);
            }
        }
            
        // Clean up controller list
        m_slots.Clear();
    }

    /// <summary>
    /// Scrolls the list just far enough to bring the slot inside the panel's clip region. It uses
    /// the slot's top (p.y) and its bottom (p.y minus the grid cell height), both in the scroll
    /// view's local space. If the clip region is centered at 0 with height 400 (max 200, min -200),
    /// a top at 250 moves the list by -50. A top at -170 with cell height 60 has its bottom at
    /// -230, so the list moves by 30.
    /// </summary>
    private void PositionSlotWithinClippingRegion(GameObject slot)
    {
        // All calculations should end up relative to the container that the
        // scroll view is attached to.
        Vector3 p = slotScrollView.transform.InverseTransformPoint(slot.transform.position);
        float bottom = p.y - entrySlotGrid.cellHeight;

        // finalClipRegion holds the center in x,y and the size in z,w, which matches the
        // center/size arguments of Bounds.
        Vector4 v4 = slotScrollView.panel.finalClipRegion;
        Bounds b = new Bounds(new Vector3(v4.x, v4.y), new Vector3(v4.z, v4.w));

        float moveHeight;
        if (p.y > b.max.y)
        {
            moveHeight = b.max.y - p.y;
        }
        else if (bottom < b.min.y)
        {
            moveHeight = b.min.y - bottom;
        }
        else
        {
            return;
        }

        slotScrollView.MoveRelative(new Vector3(0, moveHeight, 0));
    }

    /// <summary>
    /// Finds the arrow sprites by the child name "arrowSprite". The default, hover and pressed
    /// colors are all set to the same background, so the tint does not change on hover or press.
    /// </summary>
    private void SetNavButtonColor(EncyclopediaConfig.Topic topic)
    {
        UIButton nextButtonUiButton = nextButton.GetComponent<UIButton>();
        UISprite nextButtonArrow = nextButton.transform.Find("arrowSprite").gameObject.GetComponent<UISprite>();

        UIButton prevButtonUiButton = backButton.GetComponent<UIButton>();
        UISprite prevButtonArrow = backButton.transform.Find("arrowSprite").gameObject.GetComponent<UISprite>();

        if (!TOPIC_BUTTON_COLOR_MAP.ContainsKey(topic))
        {
            topic = EncyclopediaConfig.Topic.WORLD_WAR;
        }

        NavButtonColor navColor = TOPIC_BUTTON_COLOR_MAP[topic];

        nextButtonUiButton.defaultColor = navColor.background;
        nextButtonUiButton.hover = navColor.background;
        nextButtonUiButton.pressed = navColor.background;

        prevButtonUiButton.defaultColor = navColor.background;
        prevButtonUiButton.hover = navColor.background;
        prevButtonUiButton.pressed = navColor.background;

        nextButtonArrow.color = navColor.arrow;
        prevButtonArrow.color = navColor.arrow;
    }
}
