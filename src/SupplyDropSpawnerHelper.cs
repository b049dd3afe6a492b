/*
 * Periodically asks the server for supply drops for the current event and places them at the home
 * base. FixedUpdate runs only at the peaceful home, after Reset has enabled searching, and only
 * when an event with a loot table is configured. The first fetch runs once; further fetches run
 * whenever more than respawnRateSeconds have passed since the server's last drop time.
 * GetSupplyDropsCallback turns the reply into SupplyDropLoot objects, and SpawnSupplyDrops deletes
 * the oldest existing drops to stay within maxSupplyDrops before queuing the new ones. Each later
 * FixedUpdate takes at most one queued drop and tries to place it.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;

public class SupplyDropSpawnerHelper {
    private EntityController ec;

    private bool m_searchForLoc; // set to true in reset()
    private bool m_fetchingSupplyDrops;
    /// <summary>
    /// These two flags guard the one-time initial fetch: the first is set while the request is in
    /// flight, the second after its reply has been handled.
    /// </summary>
    private bool m_fetchingInitialSupplyDrops;
    private bool m_hasInitialFetchOccured;
    /// <summary>
    /// The server's last drop time; until a reply sets it, it holds the DateTime default.
    /// </summary>
    private DateTime m_timeOfLastSpawn;
    private List<SupplyDropLoot> m_supplyDropsToSpawn;

    public SupplyDropSpawnerHelper(EntityController ec) {
        this.ec = ec;
    }

    private SupplyDropEventConfig Config() {
        return Main.gameConfig.supplyDropEventConfig;
    }

    /// <summary>
    /// The queue must exist before FixedUpdate reads it.
    /// </summary>
    public void InitOnceOnCreateNew() {
        m_supplyDropsToSpawn = new List<SupplyDropLoot>();
    }

    /// <summary>
    /// Each pass picks the lowest uniqueId not yet chosen, so for ids 5, 2 and 9 with a count of 2,
    /// the drops with ids 2 and 5 are removed. When the count exceeds the number of drops, passes
    /// after all are chosen add nothing.
    /// </summary>
    private void DeleteOldSupplyDrops(int numSupplyDropsToRemove, IList<EntityController> supplyDropsOnBase) {
        List<EntityController> supplyDropsToDelete = new List<EntityController>();

        // picks the entities with the lowest uniqueid (id), adds them to supplyDropsToDelete, then deletes them.
        for (int i = 0; i < numSupplyDropsToRemove; ++i) {
            EntityController supplyDropController = null;
            int oldestUniqueId = int.MaxValue;

            foreach (var iEc in supplyDropsOnBase) {
                if (iEc.uniqueId < oldestUniqueId) {
                    if (!supplyDropsToDelete.Contains(iEc)) {
                        oldestUniqueId = iEc.uniqueId;
                        supplyDropController = iEc;
                    }
                }
            }


            if (oldestUniqueId != int.MaxValue && supplyDropController != null) {
                supplyDropsToDelete.Add(supplyDropController);
            }
        }

        foreach (var iEc in supplyDropsToDelete) {
            Main.GetInstance().RemoveFromSimulation(iEc);
            Main.GetInstance().DeleteGameObject(iEc);
        }
    }

    private void SpawnSupplyDrops(List<SupplyDropLoot> supplyDrops) {
        IList<EntityController> supplyDropsOnBase = Main.GetInstance().tagQuery.Get(TagEnum.supplydrop);
        // Example: 4 drops on the base, 3 new ones and a maximum of 5 give 2 drops to remove.
        int numSupplyDropsToRemove = supplyDropsOnBase.Count + supplyDrops.Count - Config().maxSupplyDrops;
        if (numSupplyDropsToRemove > 0) {
            DeleteOldSupplyDrops(numSupplyDropsToRemove, supplyDropsOnBase);
        }

        // New drops are only queued here; FixedUpdate places them one per call.
        foreach (var lootDrop in supplyDrops) {
            m_supplyDropsToSpawn.Add(lootDrop);
        }
    }

    public void Reset() {
        m_searchForLoc = true;
    }

    private double RespawnRate() {
        return Config().respawnRateSeconds;
    }

    /// <summary>
    /// last_drop is in milliseconds after Main.epochStart. The reply must contain a drops key; a
    /// null or empty list spawns nothing.
    /// </summary>
    private void GetSupplyDropsCallback(Dictionary<string, object> supplyDropData) {
        if (supplyDropData.ContainsKey("last_drop") && supplyDropData["last_drop"] != null) {
            m_timeOfLastSpawn = Main.epochStart.AddMilliseconds(Convert.ToInt64(supplyDropData["last_drop"]));
        }

        Dictionary<string, object>[] dropsData;

        if (supplyDropData["drops"] != null && ((object[]) supplyDropData["drops"]).Length > 0) {
            object[] drops = (object[]) supplyDropData["drops"];

            if (drops != null && drops.Length > 0) {
                dropsData = (Dictionary<string, object>[]) (object) drops;

                List<SupplyDropLoot> supplyDrops = new List<SupplyDropLoot>();
                for (int i = 0; i < dropsData.Length; ++i) {
                    SupplyDropLoot supplyDrop = new SupplyDropLoot();

                    // Each drop is tagged with the current event hash and end date, which
                    // SupplyDropHelper.FixedUpdate later checks to expire it.
                    supplyDrop.eventHash = Config().dataHash;

                    supplyDrop.SetExpirationDate(Main.ConvertToUnixEpochSeconds(Config().endDate));
                    supplyDrop.id = (string) dropsData[i]["id"];

                    // Null item entries are skipped.
                    foreach (Dictionary<string, object> itemData in (Dictionary<string, object>[]) dropsData[i]["items"]) {
                        if (itemData != null) {
                            LootItem item = LootItem.GetFromServer(itemData);
                            supplyDrop.AddLootItem(item);
                        }
                    }
                    supplyDrops.Add(supplyDrop);
                }

                SpawnSupplyDrops(supplyDrops);
            }
        }
    }

    public void FixedUpdate() {
        if (!Main.GetInstance().IsAtPeacefulHome()) {
            return;
        }

        if (!m_searchForLoc) {
            return;
        }

        if (Config() == null) {
            return;
        }

        if (String.IsNullOrEmpty(Config().lootTableId)) {
            return;
        }

        // Until the first reply arrives, only the one initial request is made and no timed fetch
        // runs.
        if (!m_hasInitialFetchOccured) {
            if (!m_fetchingInitialSupplyDrops) {
                m_fetchingInitialSupplyDrops = true;
                Main.GetInstance().GetServer().GetSupplyDrops(Config().dataHash, (supplyDropData) => {
                    m_fetchingInitialSupplyDrops = false;
                    this.GetSupplyDropsCallback(supplyDropData);
                    m_hasInitialFetchOccured = true;
                });
            }
        } else {
            // Compares the current time with the last drop in seconds. With a rate of 3600, a last
            // drop 3601 seconds ago starts a fetch, and one exactly 3600 seconds ago does not.
            double timeNow = Main.getTime();
            double timeOfLastDrop = Main.ConvertToUnixEpochSeconds(m_timeOfLastSpawn);
            double timeDiff = timeNow - timeOfLastDrop;
            double respawnRate = this.RespawnRate();

            if (timeDiff > (respawnRate) &&
                !m_fetchingSupplyDrops) {
                m_fetchingSupplyDrops = true;
                Main.GetInstance().GetServer().GetSupplyDrops(Config().dataHash, (supplyDropData) => {
                    m_fetchingSupplyDrops = false;
                    this.GetSupplyDropsCallback(supplyDropData);
                });
            }
        }

        // Placing waits while a timed fetch is in progress and takes one queued drop per call.
        if (m_supplyDropsToSpawn.Count > 0 && !m_fetchingSupplyDrops) {
            SupplyDropLoot supplyDrop = m_supplyDropsToSpawn[0];
            m_supplyDropsToSpawn.RemoveAt(0);

            EntityController newSupplyDrop = GameObjectFactory.CreateEntityByConfig(TagEnum.supplydrop, ec.pm);
            newSupplyDrop.SetSupplyDropDetails(supplyDrop, Config());
            Vector3 destination = Vector3.zero;
            // The area size is the body's box width rounded up to an integer.
            bool success = Util.TryToGetDestinationArea(out destination, (int) Mathf.Ceil(newSupplyDrop.isobody.box.x));

            // If no area is found or it is blocked, the drop has already been dequeued and is not
            // retried.
            if (success) {
                bool areaIsBlocked = Util.CheckIfAreaIsBlocked(destination, (int) Mathf.Ceil(newSupplyDrop.isobody.box.x));

                if (!areaIsBlocked) {
                    newSupplyDrop.ForcePosition(destination);
                    // The position is set and marked for persistence before the entity is added to
                    // the simulation and inserted.
                    newSupplyDrop.isobody.MarkPositionSafeForPersistence();
                    Main.GetInstance().AddToSimulation(newSupplyDrop);
                    Main.GetInstance().InsertEntity(newSupplyDrop);

                    // The display is refreshed only when the event defines a sprite.
                    if (Config().sprite != null) {
                        newSupplyDrop.UpdateDisplay(false);
                    }
                }
            }
        }
    }
}
