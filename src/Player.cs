using System;
using System.Collections.Generic;
using UnityEngine;
using Core.Enums;

/// <summary>
/// The signed-in player on this device: their id, their status model, the sound settings, and the
/// inventories whose changes wait for the server (consumables being claimed, troop spells, artifact
/// tokens, alliance gifts).
/// </summary>
public class Player
{
	/// <summary>
	/// The kinds of player blob kept on the server.
	/// </summary>
	public enum PlayerBlobType
	{
		PlayerStatusModel,
		ServerDataModel,
		Consumable,
		ConvertedCrowns,
		WalletCrowns,
		MerchantPurchase,
		ResourceSalePurchase,
		WarLootClaim,
		AttackHistoryRedeeem,
		AttackHistoryRevenge,
	}

	private const string MUSIC_PREF = "music_enabled";
	private const string SOUND_PREF = "sound_enabled";
	private const string EVENT_LOC_BUNDLES_PREF = "event_loc_bundles_granted";

	public PlayerID id = new PlayerID();

	private PlayerStatusModel m_playerStatusModel;
	private Dictionary<Consumable, int> m_archiveInventory = new Dictionary<Consumable, int>();
	private Dictionary<Consumable, int> m_consumablesInFlight = new Dictionary<Consumable, int>();
	private Dictionary<TagEnum, int> m_troopSpellInventory = new Dictionary<TagEnum, int>();
	private Dictionary<TagEnum, double> m_troopSpellInventoryTimes = new Dictionary<TagEnum, double>();
	private List<AllianceGiftData> m_allianceGifts = new List<AllianceGiftData>();
	private int m_artifactTokenClaimInFlight;
	private bool m_spellInventoryDirty = true;

	public Player()
	{
	}

	public Player(PlayerModel pm)
	{
		id = pm.id;
	}

	/// <summary>
	/// Reads the server's copy of the inventories: "archive" maps "TAG!level" to a count, "spells"
	/// maps a spell tag to a count, "artifactTokensInFlight" is a count.
	/// </summary>
	public void LoadInventory(Dictionary<string, object> data)
	{
		object value;
		if (data.TryGetValue("archive", out value) && value is Dictionary<string, object>)
		{
			Dictionary<Consumable, int> archive = new Dictionary<Consumable, int>();
			foreach (KeyValuePair<string, object> pair in (Dictionary<string, object>)value)
			{
				string[] parts = pair.Key.Split('!');
				int level = (parts.Length > 1) ? int.Parse(parts[1]) : 1;
				archive[new Consumable(Tag.GetTagFromString(parts[0]), level)] = Convert.ToInt32(pair.Value);
			}
			SetArchiveInventory(archive);
		}
		if (data.TryGetValue("spells", out value) && value is Dictionary<string, object>)
		{
			Dictionary<TagEnum, int> spells = new Dictionary<TagEnum, int>();
			foreach (KeyValuePair<string, object> pair in (Dictionary<string, object>)value)
			{
				spells[Tag.GetTagFromString(pair.Key)] = Convert.ToInt32(pair.Value);
			}
			SetTroopSpellInventory(spells);
		}
		if (data.TryGetValue("artifactTokensInFlight", out value) && value != null)
		{
			m_artifactTokenClaimInFlight = Convert.ToInt32(value);
		}
	}

	public PlayerStatusModel GetPlayerStatusModel()
	{
		if (m_playerStatusModel == null)
		{
			m_playerStatusModel = new PlayerStatusModel();
			m_playerStatusModel.playerId = id;
		}
		return m_playerStatusModel;
	}

	public void SetPlayerStatusModel(PlayerStatusModel psm)
	{
		m_playerStatusModel = psm;
	}

	public bool IsMusicEnabled()
	{
		return PlayerPrefs.GetInt(MUSIC_PREF, 1) == 1;
	}

	public void SetMusicEnabled(bool enabled)
	{
		PlayerPrefs.SetInt(MUSIC_PREF, enabled ? 1 : 0);
		PlayerPrefs.Save();
	}

	public bool IsSoundEnabled()
	{
		return PlayerPrefs.GetInt(SOUND_PREF, 1) == 1;
	}

	public void SetSoundEnabled(bool enabled)
	{
		PlayerPrefs.SetInt(SOUND_PREF, enabled ? 1 : 0);
		PlayerPrefs.Save();
	}

	public bool IsEventLocBundlesGranted()
	{
		return PlayerPrefs.GetInt(EVENT_LOC_BUNDLES_PREF, 0) == 1;
	}

	/// <summary>
	/// The archive's consumables less those being claimed on the server right now.
	/// </summary>
	public Dictionary<Consumable, int> GetArchiveInventory()
	{
		Dictionary<Consumable, int> inventory = new Dictionary<Consumable, int>();
		foreach (KeyValuePair<Consumable, int> pair in m_archiveInventory)
		{
			int inFlight;
			m_consumablesInFlight.TryGetValue(pair.Key, out inFlight);
			if (pair.Value - inFlight > 0)
			{
				inventory[pair.Key] = pair.Value - inFlight;
			}
		}
		return inventory;
	}

	public void SetArchiveInventory(Dictionary<Consumable, int> inventory)
	{
		m_archiveInventory = new Dictionary<Consumable, int>(inventory);
	}

	/// <summary>
	/// Holds back the consumables sent with a speed-up until the server answers.
	/// </summary>
	public void ClaimConsumables(Dictionary<Consumable, int> consumables)
	{
		foreach (KeyValuePair<Consumable, int> pair in consumables)
		{
			int inFlight;
			m_consumablesInFlight.TryGetValue(pair.Key, out inFlight);
			m_consumablesInFlight[pair.Key] = inFlight + pair.Value;
		}
	}

	/// <summary>
	/// The server has answered: the claimed consumables leave the archive.
	/// </summary>
	public void FinishConsumableClaim(Dictionary<Consumable, int> consumables)
	{
		foreach (KeyValuePair<Consumable, int> pair in consumables)
		{
			int inFlight;
			m_consumablesInFlight.TryGetValue(pair.Key, out inFlight);
			inFlight -= pair.Value;
			if (inFlight > 0)
			{
				m_consumablesInFlight[pair.Key] = inFlight;
			}
			else
			{
				m_consumablesInFlight.Remove(pair.Key);
			}
			int owned;
			if (m_archiveInventory.TryGetValue(pair.Key, out owned))
			{
				owned -= pair.Value;
				if (owned > 0)
				{
					m_archiveInventory[pair.Key] = owned;
				}
				else
				{
					m_archiveInventory.Remove(pair.Key);
				}
			}
		}
	}

	public Dictionary<TagEnum, int> GetTroopSpellInventory()
	{
		return m_troopSpellInventory;
	}

	public void SetTroopSpellInventory(Dictionary<TagEnum, int> inventory)
	{
		double now = Main.getUnwarpedTime();
		foreach (KeyValuePair<TagEnum, int> pair in inventory)
		{
			if (!m_troopSpellInventory.ContainsKey(pair.Key))
			{
				m_troopSpellInventoryTimes[pair.Key] = now;
			}
		}
		m_troopSpellInventory = new Dictionary<TagEnum, int>(inventory);
		m_spellInventoryDirty = false;
	}

	public int GetInventoryCountByTroopSpellType(TagEnum spellType)
	{
		int count;
		m_troopSpellInventory.TryGetValue(spellType, out count);
		return count;
	}

	/// <summary>
	/// When this kind of spell first came into the inventory.
	/// </summary>
	public double GetInventoryTimeByTroopSpellType(TagEnum spellType)
	{
		double time;
		m_troopSpellInventoryTimes.TryGetValue(spellType, out time);
		return time;
	}

	/// <summary>
	/// Marks the spell inventory as stale; with force, it is emptied so that nothing old shows
	/// before the server's copy arrives.
	/// </summary>
	public void ForceSpellInventoryUpdate(bool force = false)
	{
		m_spellInventoryDirty = true;
		if (force)
		{
			m_troopSpellInventory.Clear();
			m_troopSpellInventoryTimes.Clear();
		}
	}

	public bool IsSpellInventoryDirty()
	{
		return m_spellInventoryDirty;
	}

	public void DoDonateTroopSpell(TagEnum spellType)
	{
		int count = GetInventoryCountByTroopSpellType(spellType);
		if (count <= 1)
		{
			m_troopSpellInventory.Remove(spellType);
			m_troopSpellInventoryTimes.Remove(spellType);
		}
		else
		{
			m_troopSpellInventory[spellType] = count - 1;
		}
	}

	public void UndoDonateTroopSpell(TagEnum spellType)
	{
		int count = GetInventoryCountByTroopSpellType(spellType);
		if (count == 0)
		{
			m_troopSpellInventoryTimes[spellType] = Main.getUnwarpedTime();
		}
		m_troopSpellInventory[spellType] = count + 1;
	}

	public int GetArtifactTokenClaimInFlight()
	{
		return m_artifactTokenClaimInFlight;
	}

	public void SetArtifactTokenClaimInFlight(int count)
	{
		m_artifactTokenClaimInFlight = count;
	}

	public List<AllianceGiftData> GetAllianceGifts()
	{
		return m_allianceGifts;
	}

	public void SetAllianceGifts(List<AllianceGiftData> gifts)
	{
		m_allianceGifts = gifts;
	}

	/// <summary>
	/// Opens a gift: its items go to the player and it leaves the list.
	/// </summary>
	public void AllianceGiftClaim(AllianceGiftData gift)
	{
		if (!m_allianceGifts.Remove(gift))
		{
			return;
		}
		foreach (string item in gift.items)
		{
			Main.GetInstance().pm.SimAdd(Tag.GetTagFromString(item), 1);
		}
		Main.GetInstance().SavePlayerState();
	}

	public void AllianceGiftClear(AllianceGiftData gift)
	{
		m_allianceGifts.Remove(gift);
	}
}
