using System;
using System.Collections.Generic;
using UnityEngine;
using Core.Enums;

/// <summary>
/// Buying things: an entity bought in the game is placed on the map at a free spot near the
/// camera and waits for the player's confirm (StartPurchase, then CompletePurchase or
/// CancelPurchase); a multi-drop purchase puts arrows around the placed entity to drop more copies
/// beside it; cash purchases go through the store (BeginCashPurchase) and give their package only
/// once the store reports success.
/// </summary>
public class ItemPurchaser
{
	/// <summary>
	/// Whether placement may push the base's entities aside to make room (set by the rails).
	/// </summary>
	public static bool baseSqueezeEnabled = false;

	private EntityController m_entity;
	private TagEnum m_key;
	private bool m_isFree;
	private bool m_fromStash;
	private ConfirmationOverlay m_overlay;
	private EntityController m_multidropSource;
	private List<MultidropArrow> m_arrows = new List<MultidropArrow>();

	/// <summary>
	/// Puts a new entity of type key on the map for the player to confirm; onPlaced runs once the
	/// purchase is completed.
	/// </summary>
	public ConfirmationOverlay StartPurchase(TagEnum key, bool isFree, bool fromStash, Action<EntityController> onPlaced)
	{
		CancelPurchase(true);
		m_key = key;
		m_isFree = isFree;
		m_fromStash = fromStash;
		m_onPlaced = onPlaced;
		m_entity = GameObjectFactory.CreateEntityByConfig(key, Main.GetInstance().pm);
		Vector3 startPos;
		Util.FindCanPlaceSpot(m_entity, out startPos, Util.GetCameraIsoPosition());
		m_entity.ForcePosition(startPos);
		Main.GetInstance().AddToSimulation(m_entity);
		m_entity.StartPurchaseMode();
		m_overlay = m_entity.gameObject.GetComponent<SimpleConfirmationOverlay>();
		if (m_overlay == null)
		{
			m_overlay = m_entity.gameObject.AddComponent<SimpleConfirmationOverlay>();
		}
		m_overlay.Init(m_entity);
		m_overlay.SetCancelAction(delegate
		{
			CancelPurchase(true);
		});
		return m_overlay;
	}

	private Action<EntityController> m_onPlaced;

	public bool IsPurchaseAllowed()
	{
		return m_entity != null && Util.BuildingPlacementAllowed(m_entity);
	}

	/// <summary>
	/// The entity stays where the player put it and is saved.
	/// </summary>
	public void CompletePurchase()
	{
		if (m_entity == null)
		{
			return;
		}
		EntityController placed = m_entity;
		m_entity = null;
		placed.OnCompletePurchase(m_fromStash, 0, m_isFree);
		Main.GetInstance().InsertEntity(placed);
		DestroyOverlay();
		if (m_onPlaced != null)
		{
			m_onPlaced(placed);
		}
		if (m_multidropSource != null)
		{
			SetMultidropPurchase(placed);
		}
	}

	/// <summary>
	/// Stops the purchase; with removeEntity, the entity that waited for confirmation leaves the map.
	/// </summary>
	public void CancelPurchase(bool removeEntity)
	{
		ClearArrows();
		m_multidropSource = null;
		if (m_entity == null)
		{
			return;
		}
		m_entity.CancelPurchase();
		DestroyOverlay();
		if (removeEntity)
		{
			Main.GetInstance().RemoveFromSimulation(m_entity);
		}
		m_entity = null;
	}

	private void DestroyOverlay()
	{
		if (m_overlay != null)
		{
			m_overlay.Destroy();
			m_overlay = null;
		}
	}

	/// <summary>
	/// Puts an arrow on each side of ec; clicking one drops another copy on that side.
	/// </summary>
	public void SetMultidropPurchase(EntityController ec)
	{
		ClearArrows();
		m_multidropSource = ec;
		m_key = ec.entityId;
		foreach (MultidropArrow.Direction dir in Enum.GetValues(typeof(MultidropArrow.Direction)))
		{
			MultidropArrow arrow = new MultidropArrow(dir, this);
			arrow.arrow.transform.position = ec.transform.position + DirectionOffset(dir);
			m_arrows.Add(arrow);
		}
	}

	public void OnArrowClicked(MultidropArrow arrow)
	{
		if (m_multidropSource == null)
		{
			return;
		}
		Vector3 target = m_multidropSource.transform.position + DirectionOffset(arrow.direction);
		EntityController source = m_multidropSource;
		ClearArrows();
		StartPurchase(m_key, m_isFree, m_fromStash, m_onPlaced);
		m_multidropSource = source;
		m_entity.ForcePosition(target);
	}

	private static Vector3 DirectionOffset(MultidropArrow.Direction dir)
	{
		switch (dir)
		{
		case MultidropArrow.Direction.NE: return new Vector3(1f, 0.5f, 0f);
		case MultidropArrow.Direction.NW: return new Vector3(-1f, 0.5f, 0f);
		case MultidropArrow.Direction.SE: return new Vector3(1f, -0.5f, 0f);
		default: return new Vector3(-1f, -0.5f, 0f);
		}
	}

	private void ClearArrows()
	{
		foreach (MultidropArrow arrow in m_arrows)
		{
			if (arrow.arrow != null)
			{
				GameObject.Destroy(arrow.arrow);
			}
		}
		m_arrows.Clear();
	}

	/// <summary>
	/// Buys the store product storeId with real money. The store answers through the callbacks;
	/// nothing is given unless it reports success.
	/// </summary>
	public void BeginCashPurchase(int storeId, Action<string> onSuccess, Action<bool> onFail, string token = null)
	{
		IAPPurchaseMgr purchaseMgr = Main.GetInstance().m_purchaseMgr;
		if (purchaseMgr == null || IAPPurchaseMgr.storeUnavailable || !purchaseMgr.CanCurrentlyPurchase() || purchaseMgr.IsInPurchase())
		{
			onFail(false);
			return;
		}
		string productId = purchaseMgr.GetItemStoreStringId(storeId);
		purchaseMgr.RegisterPurchaseCallback(productId, onSuccess, onFail);
		purchaseMgr.PurchaseItem(productId);
	}

	/// <summary>
	/// Buys the package entity of type package through the store by its store id.
	/// </summary>
	public void BeginCashPurchase(TagEnum package, Action<string> onSuccess, Action<bool> onFail, string token = null)
	{
		EntityConfig config = EntityConfig.Get(package);
		if (config == null || config.purchasedResourceHelperConfig == null)
		{
			onFail(false);
			return;
		}
		BeginCashPurchase(config.purchasedResourceHelperConfig.GetStoreId(), onSuccess, onFail, token);
	}

	/// <summary>
	/// After a paid purchase: the package entity is made and completed, which gives its resources
	/// and buildings.
	/// </summary>
	public void PurchaseResourcePackage(TagEnum package, string transactionId)
	{
		EntityController ec = GameObjectFactory.CreateEntityByConfig(package, Main.GetInstance().pm);
		Vector3 startPos;
		Util.FindCanPlaceSpot(ec, out startPos, Util.GetCameraIsoPosition());
		ec.ForcePosition(startPos);
		ec.OnCompletePurchase(false, 0, true);
		DBG.Log("Resource package " + package + " given for transaction " + transactionId);
	}
}
