/*
 * Manages one supply drop entity. It holds the drop's loot and display details, shows or hides the
 * guitar pick over it, opens the mystery box window when the player acts on it, and removes the
 * drop once it is opened or expired. Details arrive through a SetSupplyDropDetails overload or
 * through LoadObject, and GetSaveObject writes back the same five keys. OnAddedToSimulation and
 * FixedUpdate work only at the peaceful home. There they create or reattach the pick and, for
 * event drops, delete the drop when its event has ended or changed.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class SupplyDropHelper {
    private EntityController ec;
    private const int FAKE_RANDOM = 123456789;
    private const uint XOR1 = 22519914;
    private const uint XOR2 = 3167948276;

    /// <summary>
    /// Bundles the three private constants into one static FuzzingCoefficients instance, shared by
    /// every helper.
    /// </summary>
    public static FuzzingCoefficients libraryCoefficients = new FuzzingCoefficients {
        random = SupplyDropHelper.FAKE_RANDOM,
        xor1 = SupplyDropHelper.XOR1,
        xor2 = SupplyDropHelper.XOR2
    };

    private GuitarPickController m_guitarPick;
    private bool m_guitarPickDismissed; // set when the user taps the pick

    /// <summary>
    /// Name of a GuitarPick.Icon enum member; when it is null or empty, the entity config's
    /// guitarPickId is used instead.
    /// </summary>
    private string m_guitarPickIcon;

    private SupplyDropLoot m_supplyDropLoot;
    private string m_spriteAssetName;
    private string m_actionIcon;
    private string m_lootTableId;

    public SupplyDropHelper(EntityController ec) {
        this.ec = ec;
    }

    public SupplyDropEventConfig EventConfig() {
        return Main.gameConfig.supplyDropEventConfig;
    }

    public void InitOnceOnCreateNew() {
        m_guitarPick = null;
        m_guitarPickDismissed = false;
    }

    /// <summary>
    /// Creates the pick on first use; if one already exists, it is added to the entity's overlay
    /// again instead. A non-empty icon name must match a GuitarPick.Icon member, because Enum.Parse
    /// throws otherwise.
    /// </summary>
    private void EnsureGuitarPick() {
        if (m_guitarPick == null) {
            if (string.IsNullOrEmpty(m_guitarPickIcon)) {
                m_guitarPick = Util.AttachGuitarpickToGameObject(ec, Config().guitarPickId);
            } else {
                m_guitarPick = Util.AttachGuitarpickToGameObject(ec, (GuitarPick.Icon) Enum.Parse(typeof(GuitarPick.Icon), m_guitarPickIcon));
            }
        } else {
            ec.GetOverlayComponent().addGuitarPick(m_guitarPick.gameObject);
        }
    }

    /// <summary>
    /// Shows the pick until the user dismisses it, then keeps it hidden. Needs m_guitarPick set, so
    /// callers run EnsureGuitarPick first.
    /// </summary>
    private void ActivateGuitarPick() {
        if (!m_guitarPickDismissed) {
            Util.EnableGameObject(m_guitarPick.gameObject);
        } else {
            Util.DisableGameObject(m_guitarPick.gameObject);
        }
    }

    private void EnsureGuitarPickAndActivate() {
        EnsureGuitarPick();
        ActivateGuitarPick();
    }

    public void OnAddedToSimulation() {
        // Outside the peaceful home nothing is shown, and the dismissed flag is left as it was.
        if (!Main.GetInstance().IsAtPeacefulHome()) {
            return;
        }

        // Re-entering the simulation shows the pick again even if it had been dismissed before.
        m_guitarPickDismissed = false;
        EnsureGuitarPickAndActivate();
        UpdateDisplay();
    }

    public void OnRemovedFromSimulation() {
        // Dropping the reference makes the next EnsureGuitarPick create a new pick rather than
        // re-add the old object.
        m_guitarPick = null;
        m_guitarPickDismissed = false;
    }

    /// <summary>
    /// Hides any existing pick but keeps the reference, and clears all loot details, so new details
    /// must be set before IsEventSupplyDrop or ShowMysteryBoxWin is called again.
    /// </summary>
    public void Reset() {
        if (this.m_guitarPick != null) {
            Util.DisableGameObject(this.m_guitarPick.gameObject);
        }

        m_guitarPickDismissed = false;

        m_supplyDropLoot = null;
        m_spriteAssetName = null;
        m_actionIcon = null;
        m_lootTableId = null;
    }

    public string GetEventHash() {
        return m_supplyDropLoot.eventHash;
    }

    /// <summary>
    /// A null or empty event hash marks a non-event drop; m_supplyDropLoot must already be set.
    /// </summary>
    public bool IsEventSupplyDrop() {
        return !String.IsNullOrEmpty(m_supplyDropLoot.eventHash);
    }

    /// <summary>
    /// Ignored in map editor mode. Only the first tap changes anything: it hides the pick and saves
    /// the entity through UpdateEntity. Later taps do nothing until the flag is cleared.
    /// </summary>
    public void Select() {
        if (GlobalVars.inMapEditorMode) {
            return;
        }

        if (!m_guitarPickDismissed) {
            m_guitarPickDismissed = true;
            ActivateGuitarPick();
            Main.GetInstance().UpdateEntity(ec);
        }
    }


    /// <summary>
    /// Adds one open action whose icon comes from the stored details and which opens the same
    /// window as a double tap.
    /// </summary>
    public void FillActionIconDataList(List<ActionIconData> actionIconDataList) {
        ActionIconData actionIconData = new ActionIconData();
        actionIconData.id = "action_open_present";
        actionIconData.title = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_open");
        actionIconData.icon = m_actionIcon;
        actionIconData.action = () => {
            this.ShowMysteryBoxWin();
        };

        actionIconDataList.Add(actionIconData);
    }

    /// <summary>
    /// Event drops build the box from the event config and this drop's loot table, and deletion is
    /// wired to the second of the three callbacks. Non-event drops open only when isEmissary is
    /// set; they use the entity's own config, with deletion on the first callback. Any other drop
    /// does nothing.
    /// </summary>
    public void ShowMysteryBoxWin() {
        if (this.IsEventSupplyDrop()) {
            MysteryBox mysteryBox = MysteryBox.GetFromSupplyDropEvent(EventConfig(), m_supplyDropLoot, m_lootTableId);

            WinMgr.GetInstance().ShowMysteryBoxWinAsSupplyDropEvent(mysteryBox, m_supplyDropLoot, () => {
				
            }, () => {
                this.DeleteSelf();
            }, () => {
            });
        } else {
            if (m_supplyDropLoot.isEmissary) {
                SupplyDropHelperConfig config = Config();
                string boxTitle = Main.GetInstance().miscMessagesMgr.GetWithLoc(config.boxTitleId);
                // The description is empty; the title, sprites and loot table all come from the
                // entity config.
                MysteryBox mysteryBox = MysteryBox.GetSimple(boxTitle, string.Empty, config.boxBaseSprite,
                                                             config.boxTopClosed, config.boxTopOpen, config.lootTable, m_supplyDropLoot);

                WinMgr.GetInstance().ShowMysteryBoxWinAsSupplyDropEvent(mysteryBox, m_supplyDropLoot, () => {
                    this.DeleteSelf();
                }, () => {
                }, () => {
                });
            }
        }
    }

    public void DoDoubleTapAction() {
        this.ShowMysteryBoxWin();
    }

    /// <summary>
    /// Copies the pick, sprite, action icon and loot table from the event config.
    /// </summary>
    public void SetSupplyDropDetails(SupplyDropLoot supplyDrop, SupplyDropEventConfig eventConfig) {
        this.SetSupplyDropDetails(supplyDrop, eventConfig.guitarPick, eventConfig.sprite, eventConfig.actionIcon, eventConfig.lootTableId);
    }

    /// <summary>
    /// Sets only the loot and the action icon; the pick, sprite and loot table keep whatever they
    /// held.
    /// </summary>
    public void SetSupplyDropDetails(SupplyDropLoot supplyDrop, string actionIcon) {
        this.m_supplyDropLoot = supplyDrop;
        this.m_actionIcon = actionIcon;
    }

    public void SetSupplyDropDetails(SupplyDropLoot supplyDrop, string guitarPick, string sprite, string actionIcon, string lootTableId) {
        this.m_supplyDropLoot = supplyDrop;
        this.m_guitarPickIcon = guitarPick;
        this.m_spriteAssetName = sprite;
        this.m_actionIcon = actionIcon;
        this.m_lootTableId = lootTableId;
    }

    public SupplyDropHelperConfig Config() {
        return this.ec.c.supplyDropHelperConfig;
    }

    /// <summary>
    /// Keys match those read by LoadObject; the loot is stored under m_lootDrop.
    /// </summary>
    public object GetSaveObject() {
        Dictionary<string, object> obj = new Dictionary<string, object>();

        obj["m_lootDrop"] = m_supplyDropLoot;
        obj["m_guitarPickIcon"] = m_guitarPickIcon;
        obj["m_spriteAssetName"] = m_spriteAssetName;
        obj["m_actionIcon"] = m_actionIcon;
        obj["m_lootTableId"] = m_lootTableId;

        return obj;
    }

    /// <summary>
    /// Each key is optional, and a missing one leaves the current value. obj is expected to be a
    /// string-keyed dictionary.
    /// </summary>
    public void LoadObject(object obj) {
        Dictionary<string, object> data = obj as Dictionary<string, object>;

        if (data.ContainsKey("m_lootDrop")) {
            m_supplyDropLoot = SupplyDropLoot.LoadObject(data["m_lootDrop"] as Dictionary<string, object>);
        }

        if (data.ContainsKey("m_guitarPickIcon")) {
            m_guitarPickIcon = Convert.ToString(data["m_guitarPickIcon"]);
        }

        if (data.ContainsKey("m_spriteAssetName")) {
            m_spriteAssetName = Convert.ToString(data["m_spriteAssetName"]);
        }

        if (data.ContainsKey("m_actionIcon")) {
            m_actionIcon = Convert.ToString(data["m_actionIcon"]);
        }

        if (data.ContainsKey("m_lootTableId")) {
            m_lootTableId = Convert.ToString(data["m_lootTableId"]);
        }
    }

    //callbacks
    public void OnMoveComplete(bool saveEntity) {
        if (saveEntity) {
            Main.GetInstance().UpdateEntity(ec);
        }
    }

    /// <summary>
    /// Removes the entity from the simulation and destroys its object, then flushes all server
    /// batches.
    /// </summary>
    public void DeleteSelf() {
        Main.GetInstance().RemoveFromSimulation(ec);
        Main.GetInstance().DeleteGameObject(ec);
        Main.GetInstance().GetServer().FlushAllBatches();
    }

    public void FixedUpdate() {
        if (!Main.GetInstance().IsAtPeacefulHome()) {
            return;
        }

        EnsureGuitarPickAndActivate();

        if (this.IsEventSupplyDrop()) {
            // The drop is removed once its end date has passed, when no event is configured, or
            // when the configured event's hash differs from the one stored in the loot. For
            // example, an endDate of 1000 against a current time of 1001 deletes it.
            if (m_supplyDropLoot.endDate < Main.getTime() || EventConfig() == null || EventConfig().dataHash != m_supplyDropLoot.eventHash) {
                DeleteSelf();
            }
        }

    }

    /// <summary>
    /// Uses the first asset of the fromserver display state; entities without that state are left
    /// alone. With no stored sprite, it falls back to the current event's sprite and saves it into
    /// the field, so later calls take the else branch. If there is no event either, nothing
    /// changes.
    /// </summary>
    public void UpdateDisplay() {
        if (!ec.display.config.states.ContainsKey("fromserver")) {
            return;
        }

        List<DisplayAssetConfig> configList = ec.display.config.states["fromserver"];

        if (String.IsNullOrEmpty(m_spriteAssetName)) {
            if (Main.gameConfig.supplyDropEventConfig != null) {
                m_spriteAssetName = Main.gameConfig.supplyDropEventConfig.sprite;
                configList[0].assetName = m_spriteAssetName;
                configList[0].imageConfig = ImageConfig.Get(m_spriteAssetName);
                configList[0].hasImage = true;
                ec.display.changeState("fromserver");
            }
        } else {
            configList[0].assetName = m_spriteAssetName;
            configList[0].imageConfig = ImageConfig.Get(m_spriteAssetName);
            configList[0].hasImage = true;
            ec.display.changeState("fromserver");
        }
    }
}
