/*
 * Keeps static, per-key pools of GameObjects and EntityControllers so that entities, sprites,
 * progress bars, guitar picks and prefab instances can be reused instead of rebuilt. Each kind
 * follows the same cycle: a create or get method takes an object from its pool and builds a new
 * one only when the pool is empty, and a matching Dismiss or PutOneBack method returns it to the
 * pool. The pools are keyed by tag, name, icon or prefab, and the Dismiss methods also deactivate
 * the object. New entities are cloned from one lazily built, inactive prototype, and
 * CreateEntityByConfig then registers them, resets them and loads data into them. Allocate methods
 * pre-fill pools and Flush or Empty methods destroy pooled objects; all of this state is static
 * and shared program-wide.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Helpful for saving EntityControllers and their Display Info to be reused later on
/// 
/// Also useful to create EntityControllers from either data or by configs
/// </summary>
public class GameObjectFactory
{
	/// <summary>
	/// Raised by one on every CreateNewEntity call, whether from pre-allocation or a pool miss; the
	/// shown code never resets it.
	/// </summary>
	public static int createNewEntityCount = 0;
	/// <summary>
	/// Progress bars waiting for reuse, one FIFO queue per bar type, compared through
	/// TagEnumComparer.Instance.
	/// </summary>
	private static Dictionary<TagEnum, Queue<GameObject>> m_availableProgressBarPool = new Dictionary<TagEnum, Queue<GameObject>>(TagEnumComparer.Instance);
	private static Dictionary<TagEnum, Stack<EntityController>> m_availableEntityPool = new Dictionary<TagEnum, Stack<EntityController>>(TagEnumComparer.Instance);
	/// <summary>
	/// Pooled sprites keyed by the GameObject's name at dismissal time, which is the collection
	/// name for static images and otherwise the image id or SpriteConfig.Path.
	/// </summary>
	private static Dictionary<string, Queue<GameObject>> m_availableSpritePool = new Dictionary<string, Queue<GameObject>>();
	/// <summary>
	/// Instances keyed by the prefab asset they were instantiated from; a stack is added the first
	/// time GetOneFromPrefab sees a prefab.
	/// </summary>
	private static Dictionary<GameObject, Stack<GameObject>> m_prefabPool = new Dictionary<GameObject, Stack<GameObject>>();
	private static Dictionary<GuitarPick.Icon, Stack<GameObject>> m_guitarPickPools = new Dictionary<GuitarPick.Icon, Stack<GameObject>>();

	/// <summary>
	/// Loaded prefabs for static_prefab images, keyed by image id, so later CreateNewSprite calls
	/// only instantiate them and skip loading again.
	/// </summary>
	private static Dictionary<string, GameObject> m_spriteCache = new Dictionary<string, GameObject>();

	public static int count = 0;

	/// <summary>
	/// Inactive template built on the first CreateNewEntity call; every new entity is an
	/// Instantiate clone of it.
	/// </summary>
	public static EntityController m_entityPrototype = null;

	public GameObjectFactory ()
	{
	}

	/// <summary>
	/// Deactivates and destroys every pooled entity, then removes all tags, so the next lookup per
	/// tag starts with a fresh empty stack.
	/// </summary>
	public static void FlushEntityPool ()
	{
		foreach (KeyValuePair<TagEnum,Stack<EntityController>> key in m_availableEntityPool) {
			while (key.Value.Count > 0) {
				EntityController value = key.Value.Pop ();
				value.gameObject.SetActive (false);
				UnityEngine.Object.Destroy (value.gameObject);
			}
		}
		m_availableEntityPool.Clear ();
	}

	/// <summary>
	/// Pops the most recently returned instance if any, otherwise instantiates the prefab; an
	/// object comes back in whatever state it was in when PutOneBackFromPrefab received it.
	/// </summary>
	public static GameObject GetOneFromPrefab (GameObject prefab)
	{
		if (!m_prefabPool.ContainsKey (prefab)) {
			m_prefabPool [prefab] = new Stack<GameObject> ();	
		} 

		Stack<GameObject> pool = m_prefabPool [prefab];

		if (pool.Count == 0) {
			return GameObject.Instantiate (prefab);
		} else {
			return pool.Pop ();
		}
	}

	/// <summary>
	/// The prefab must have gone through GetOneFromPrefab first, or the dictionary indexer throws
	/// KeyNotFoundException; the object is neither deactivated nor unparented here.
	/// </summary>
	public static void PutOneBackFromPrefab (GameObject prefab, GameObject pooledObject)
	{
		m_prefabPool [prefab].Push (pooledObject);
	}

	/// <summary>
	/// Destroys queued bars and empties each queue, but keeps the type keys, so DissmissProgressBar
	/// can still enqueue for those types.
	/// </summary>
	public static void FlushProgressBarPool ()
	{
		foreach (KeyValuePair<TagEnum, Queue<GameObject>> key in m_availableProgressBarPool) {
			foreach (GameObject progressBar in key.Value) {
				UnityEngine.Object.Destroy (progressBar);
			}
			key.Value.Clear ();
		}
	}

	/// <summary>
	/// Returns a bare, disabled object named "empty"; it is not pooled.
	/// </summary>
	public static GameObject createEmpty ()
	{
		GameObject go = new GameObject ("empty");
		Util.DisableGameObject (go);
		return go;
	}
	
	/// <summary>
	/// Simply Creates an Entity, sets it to active = false, then dismisses it
	/// so that it's available in the entity spool.
	/// </summary>
	/// <param name="entityId">The entityId of the gameobject to wake up.</param>
	public static void Wakeup (TagEnum entityId, PlayerModel pm)
	{
		// Any exception is logged and swallowed, so a bad config for one tag does not stop the
		// caller; note the entity is registered with pm before being pooled.
		try {
			EntityController ec = CreateEntityByConfig (entityId, pm);
			DismissObject (ec, true);	
		} catch (System.Exception e) {
			DBG.Log ("Failed creating go: " + entityId.ToString () + " : " + e.ToString (), DBG.LogSeverity.ERROR);
		}
	}

	/// <summary>
	/// Same result as FlushEntityPool except the objects are destroyed without being deactivated
	/// first.
	/// </summary>
	public static void EmptyEntityPool ()
	{
		foreach (Stack<EntityController> stack in m_availableEntityPool.Values) {
			while (stack.Count > 0) {
				EntityController go = stack.Pop ();
				UnityEngine.Object.Destroy (go.gameObject);
			}
		}
		m_availableEntityPool.Clear ();
	}

	/// <summary>
	/// Empties every sprite queue but keeps the keys and leaves m_spriteCache untouched;
	/// ClearSpriteCache clears that cache.
	/// </summary>
	public static void FlushSpritePool()
	{
		foreach (Queue<GameObject> queue in m_availableSpritePool.Values) {
			while (queue.Count > 0) {
				GameObject go = queue.Dequeue();
				UnityEngine.Object.Destroy(go);
			}
		}
	}
	
	/// <summary>
	/// Creates a no troops zone cell just for display purposes
	/// </summary>
	/// <returns>The no troops zone cell.</returns>
	public static GameObject CreateNoTroopsZoneCell ()
	{
		// Not pooled; the NoTroopsZoneCell component's display is parented under the new object.
		GameObject ntzGO = new GameObject ("no troops zone cell");
		ntzGO.AddComponent<NoTroopsZoneCell> ();
		Util.Parent (ntzGO.GetComponent<NoTroopsZoneCell> ().display, ntzGO);
		return ntzGO;
	}
	
	/// <summary>
	/// Returns null when the tag's stack is empty, creating the stack on first use; reuse is LIFO.
	/// </summary>
	private static EntityController GetFromEntityPool (TagEnum entityId)
	{
		EntityController go = null;
		if (!m_availableEntityPool.ContainsKey (entityId)) {
			m_availableEntityPool [entityId] = new Stack<EntityController> ();
		}
		if (m_availableEntityPool [entityId].Count > 0) {
			go = m_availableEntityPool [entityId].Pop ();
		}
		return go;
	}
	
	/// <summary>
	/// Returns null on a miss; unlike entities, sprites are reused in FIFO order.
	/// </summary>
	private static GameObject GetFromSpritePool (string imageId)
	{
		GameObject go = null;
		if (!m_availableSpritePool.ContainsKey (imageId)) {
			m_availableSpritePool [imageId] = new Queue<GameObject> ();
		}
		if (m_availableSpritePool [imageId].Count > 0) {
			go = m_availableSpritePool [imageId].Dequeue ();
		}
		return go;
	}
	
	private static GameObject GetFromProgressBarPool (TagEnum type)
	{
		GameObject pb = null;
		if (!m_availableProgressBarPool.ContainsKey (type)) {
			m_availableProgressBarPool [type] = new Queue<GameObject> ();
		}
		if (m_availableProgressBarPool [type].Count > 0) {
			pb = m_availableProgressBarPool [type].Dequeue ();
		}
		return pb;
	}
	
	/// <summary>
	/// Each new entity goes straight through DismissObject, so it ends inactive in the stack for
	/// its own entityId; zero or negative amounts do nothing.
	/// </summary>
	public static void AllocateNewEntitiesToPool (int amount, TagEnum entityId)
	{
		for (int i = amount, l = 0; l < i; ++l) {
			DismissObject (CreateNewEntity (entityId));
		}
	}

	public static void FlushGuitarPickPool() {
		foreach (KeyValuePair<GuitarPick.Icon, Stack<GameObject>> picks in m_guitarPickPools) {
			foreach (GameObject pick in picks.Value) {
				UnityEngine.Object.Destroy(pick.gameObject);
			}
			picks.Value.Clear();
		}	
	}

	/// <summary>
	/// Pops a pooled pick for the icon or instantiates one; either way it is attached to ec before
	/// being returned.
	/// </summary>
	public static GameObject GetGuitarPick(EntityController ec, GuitarPick.Icon icon) {
		GameObject go = null;
		Stack<GameObject> pool = null;
		if (!m_guitarPickPools.TryGetValue(icon, out pool)) {
			pool = new Stack<GameObject>();
			m_guitarPickPools[icon] = pool;
		}

		if (pool.Count == 0) {
			go = GuitarPickController.InstantiateGuitarPick(ec, icon).gameObject;
		} else {
			go = pool.Pop();
		}
		go.GetComponent<GuitarPickController>().AttachToEntity(ec);
		return go;
	}
	
	/// <summary>
	/// Pooled picks go back to the stack for the controller's own icon, which GetGuitarPick must
	/// already have created.
	/// </summary>
	public static void DismissGuitarPick (GameObject guitarPick, bool pool = true)
	{
		if (pool) {
			guitarPick.transform.parent = null;
			guitarPick.gameObject.SetActive(false);
			m_guitarPickPools[guitarPick.GetComponent<GuitarPickController>().icon].Push(guitarPick);
		} else {
			Object.Destroy(guitarPick);
		}
	}

	/// <summary>
	/// The tag argument is not used; DismissObject picks the stack from go.entityId.
	/// </summary>
	public static void AddToEntityPool (TagEnum tag, EntityController go)
	{
		DismissObject (go);
	}
	
	/// <summary>
	/// Dismisses the game object.  Pools it for future use if desired.
	/// </summary>
	/// <param name="go">The Game Object to be dismissed or pooled.</param>
	public static void DismissObject (EntityController go, bool pool = true)
	{
		// The pool is chosen from the entity's own entityId.
		TagEnum tag = go.entityId;
		if (pool) {

			// Group links are cut before pooling, so a reused entity does not carry the group
			// relations of its previous use.
			go.GetGroupChild().isChild = false;
			go.ReleaseGroupChildren();
			if (!m_availableEntityPool.ContainsKey (tag)) {
				m_availableEntityPool [tag] = new Stack<EntityController> ();
				m_availableEntityPool [tag].Push (go);
			} else {
				// Guards against a second push of the same instance, which would let two later
				// creates hand out one object; the check scans the whole stack.
				if (m_availableEntityPool[tag].Contains(go)) {
					Debug.LogWarning(string.Format("Logic Mistake: GameObjectFactory tried re-pooling {0}.",go.name));
				} else {
					m_availableEntityPool [tag].Push (go);
				}
			}
			// Deactivation happens even when the duplicate push was refused.
			go.gameObject.SetActive(false);
		} else {
			Object.Destroy (go.gameObject);
		}
	}
	
	/// <summary>
	/// Dismisses the sprite.  Pools it for future use if desired.
	/// </summary>
	/// <param name="go">The Sprite that has been deactivated.</param>
	public static void DismissSprite (GameObject go, bool pool = true)
	{
		// Only objects carrying SpritePoolable are pooled; others passed with pool true are
		// neither pooled nor destroyed. The queue key is go.name, so it must match the key used on
		// lookup.
		if (pool) {
			if (go.GetComponent<SpritePoolable> () != null) {
				string imageId = go.name;
				if (!m_availableSpritePool.ContainsKey (imageId)) {
					m_availableSpritePool [imageId] = new Queue<GameObject> ();
				}
				m_availableSpritePool [imageId].Enqueue (go);
				go.SetActive (false);
				go.transform.parent = null;
			}
		} else {
			Object.Destroy (go);
		}
	}
	
	/// <summary>
	/// Allocates the entity pool to a desired amount.  (Allocating more objects if not enough are in the pool)
	/// </summary>
	/// <param name="goType">Entity identifier.</param>
	/// <param name="desiredAmountToAllocate">Desired amount.</param>
	public static void AllocateEntityPool (TagEnum goType, int desiredAmountToAllocate)
	{
		// Tops the stack up to the target: with 10 desired and 4 pooled, 6 entities are created;
		// if the stack already holds 10 or more, the loop does nothing.
		int amountToAllocate;
		if (!m_availableEntityPool.ContainsKey (goType)) {
			amountToAllocate = desiredAmountToAllocate;
		} else {
			amountToAllocate = desiredAmountToAllocate - m_availableEntityPool [goType].Count;
		}
		for (int i = 0; i < amountToAllocate; ++i) {
			AllocateNewEntitiesToPool (1, goType);
		}
	}

	public static void AllocateSpritePool (SpriteConfig spriteConfig, int desiredAmountToAllocate)
	{
		// Same top-up as AllocateEntityPool, counted against the queue for spriteConfig.Path.
		int amountToAllocate;
		if (!m_availableSpritePool.ContainsKey (spriteConfig.Path)) {
			amountToAllocate = desiredAmountToAllocate;
		} else {
			amountToAllocate = desiredAmountToAllocate - m_availableSpritePool [spriteConfig.Path].Count;
		}
		for (int i = 0; i < amountToAllocate; ++i) {
			GameObject go = CreateNewSpriteByImageConfig (spriteConfig);
			go.name = spriteConfig.Path;
			DismissSprite (go);
		}
	}

	public static void AllocateSpritePool (string imageId, int desiredAmountToAllocate)
	{
		// Top-up counted against the queue for imageId; CreateNewSprite adds SpritePoolable, so
		// DismissSprite queues each one.
		int amountToAllocate;
		if (!m_availableSpritePool.ContainsKey (imageId)) {
			amountToAllocate = desiredAmountToAllocate;
		} else {
			amountToAllocate = desiredAmountToAllocate - m_availableSpritePool [imageId].Count;
		}
		for (int i = 0; i < amountToAllocate; ++i) {
			GameObject go = CreateNewSprite (imageId);
			go.name = imageId;
			DismissSprite (go);
		}
	}
	
	/// <summary>
	/// Creates the progress bar.
	/// </summary>
	/// <returns>The progress bar.</returns>
	/// <param name="type">Type.</param>
	public static GameObject CreateProgressBar (TagEnum type)
	{
		// A reused bar keeps its previous transform; the offsets below are set only for newly
		// instantiated bars.
		GameObject progressBarGO = GetFromProgressBarPool (type);
		if (progressBarGO == null) {
			switch (type) {
			    case TagEnum.progress_bar_cooldown:
				    progressBarGO = GameObject.Instantiate(WinMgr.uiPrefabFactory.progressBarCooldown) as GameObject;
				    progressBarGO.transform.localPosition = Vector3.zero;
				    break;
			    case TagEnum.progress_bar_research:
				    progressBarGO = GameObject.Instantiate(WinMgr.uiPrefabFactory.progressBarResearch) as GameObject;
				    progressBarGO.transform.localPosition = new Vector3(0, 85, 0);
				    break;
			    case TagEnum.progress_bar_university:
				    progressBarGO = GameObject.Instantiate(WinMgr.uiPrefabFactory.progressBarUniversity) as GameObject;
				    progressBarGO.transform.localPosition = new Vector3(0, 60, 0);
				    break;
			    case TagEnum.progress_bar_expedition:
				    progressBarGO = GameObject.Instantiate(WinMgr.uiPrefabFactory.progressBarExpedition) as GameObject;
				    progressBarGO.transform.localPosition = new Vector3(0, 130, 0);
				    break;
			    case TagEnum.progress_bar_wonder:
				    progressBarGO = GameObject.Instantiate(WinMgr.uiPrefabFactory.progressBarWonder) as GameObject;
				    progressBarGO.transform.localPosition = Vector3.zero;			
				    break;
			    case TagEnum.progress_bar_troop:
				    progressBarGO = GameObject.Instantiate(WinMgr.uiPrefabFactory.progressBarTroops) as GameObject;
				    progressBarGO.transform.localPosition = Vector3.zero;
				    break;
			    case TagEnum.progress_bar_defender:
				    progressBarGO = GameObject.Instantiate(WinMgr.uiPrefabFactory.progressBarDefenders) as GameObject;
				    progressBarGO.transform.localPosition = Vector3.zero;
				    break;
			    case TagEnum.progress_bar_hire:
				    progressBarGO = GameObject.Instantiate(WinMgr.uiPrefabFactory.progressBarHire) as GameObject;
				    progressBarGO.transform.localPosition = Vector3.zero;			
				    break;
				case TagEnum.deploy_timer:
					progressBarGO = GameObject.Instantiate(WinMgr.uiPrefabFactory.deployTimer) as GameObject;
				    progressBarGO.transform.localPosition = new Vector3(0, 25, 0);			
				    break;
				case TagEnum.progress_bar_default:
				// Unknown types get the default prefab, but the controller still records the
				// requested type.
				default:
					progressBarGO = GameObject.Instantiate(WinMgr.uiPrefabFactory.progressBar) as GameObject;
					progressBarGO.transform.localPosition = Vector3.zero;
					break;
			}
			// Records the requested type on the controller of a newly built bar.
			progressBarGO.GetComponent<ProgressBarController>().type = type;
		}
		// Bars come back active whether reused or new.
		progressBarGO.SetActive (true);
		return progressBarGO;
	}

	public static void DissmissProgressBar(TagEnum type, GameObject progressBar)
	{
		// The queue for this type is created by GetFromProgressBarPool, so the type must have gone
		// through CreateProgressBar before.
		m_availableProgressBarPool[type].Enqueue(progressBar);
		progressBar.SetActive(false);
		progressBar.transform.parent = null;
	}
	
	private static EntityController GetOrCreateFromEntityPool (TagEnum entityId)
	{
		EntityController go = GetFromEntityPool (entityId);
		if (go == null) {
			go = CreateNewEntity (entityId);
		}
		return go;
	}
	
	/// <summary>
	/// Creates a new entity with configurations from the entity.config as well as the entity_template.config.
	/// </summary>
	/// <returns>The entity by config.</returns>
	/// <param name="entityId">Entity identifier.</param>
	public static EntityController CreateEntityByConfig (TagEnum entityId, PlayerModel pm)
	{
		// The overloads pass null for jsonEntity and true for initializeAssets unless told
		// otherwise.
		return CreateEntityByConfig (entityId, pm, null, true);
	}

	public static EntityController CreateEntityByConfig (TagEnum entityId, PlayerModel pm, object jsonEntity)
	{
		return CreateEntityByConfig (entityId, pm, jsonEntity, true);
	}

	public static EntityController CreateEntityByConfig (TagEnum entityId, PlayerModel pm, object jsonEntity, bool initializeAssets)
	{
		// Steps run in a fixed order, each timed by a ScopeProfiler nested in the root one: take
		// or create, register with pm, Reset, LoadPersistenceData, then FinalFactoryCall last.
		using (ScopeProfiler root = new ScopeProfiler("CreateEntityByConfig"))
		{
			EntityController go;
			using (ScopeProfiler profiler = new ScopeProfiler("GetOrCreateFromEntityPool"))
			{
				go = GetOrCreateFromEntityPool(entityId);
			}
			using (ScopeProfiler profiler = new ScopeProfiler("RegisterObject"))
			{
				pm.RegisterObject(go);
			}
			using (ScopeProfiler profiler = new ScopeProfiler("Reset"))
			{
				go.Reset(initializeAssets);
			}
			using (ScopeProfiler profiler = new ScopeProfiler("LoadPersistenceData"))
			{
				// jsonEntity is null for the overloads that take no data.
				go.LoadPersistenceData(jsonEntity);
			}
			using (ScopeProfiler profiler = new ScopeProfiler("FinalFactoryCall"))
			{
				go.FinalFactoryCall();
			}
			return go;
		}
	}

	public static EntityController CreateEntityByConfig (TagEnum entityId, PlayerModel pm, bool initializeAssets)
	{
		return CreateEntityByConfig (entityId, pm, null, initializeAssets);
	}
	
	private static bool IsPooled (string entityId)
	{
		return false;
	}
	
	private static EntityController CreateNewEntity (TagEnum entityId)
	{
		// Counted before the prototype check, so the call that builds the prototype counts too.
		createNewEntityCount++;

		EntityController go = null;
		if (m_entityPrototype == null) {
			GameObject prototype = new GameObject();
			go = prototype.AddComponent<EntityController>();
			prototype.AddComponent<Display>();
			prototype.AddComponent<IsoBody>();
			prototype.AddComponent<TweenHandles>();
			prototype.AddComponent<Overlay>();

			m_entityPrototype = go;
			// The template stays inactive, and Instantiate keeps that state, so every clone starts
			// inactive.
			prototype.SetActive (false);
		}

		go = ((GameObject)GameObject.Instantiate(m_entityPrototype.gameObject)).GetComponent<EntityController>();
		go.InitOnceOnCreateNew(entityId);

		// A non-zero owner after InitOnceOnCreateNew is logged as an error, but the entity is
		// still returned.
		if (go.initialOwnerId != 0)
		{
			DBG.Log("Initial owner ID error", DBG.LogSeverity.ERROR);
			Debug.LogError("Initial owner problem");
		}

		return go;
	}
	
	/// <summary>
	/// Creates the sprite by image config provided
	/// </summary>
	/// <returns>The sprite by config.</returns>
	/// <param name="imageId">Image identifier.</param>
	public static GameObject createSpriteByConfig (string imageId)
	{
		// Static images are pooled by collection name, so images from one collection share a pool
		// and get their frame from collectionId via SetSprite; other types are pooled by image id.
		GameObject sprite;

		ImageConfig config = ImageConfig.Get (imageId);
		if (config.type == TagEnum.static_image) {
			sprite = GetFromSpritePool (config.collection);
			if (sprite == null) {
				sprite = CreateNewSprite (imageId);
			}

			tk2dSprite tk2dsprite = sprite.GetComponent<tk2dSprite> ();
			if (tk2dsprite != null) {
				tk2dsprite.SetSprite (tk2dsprite.GetSpriteIdByName(config.collectionId));
				tk2dsprite.Build();
			}
			sprite.name = config.collection;
		} else {
			sprite = GetFromSpritePool (imageId);
			if (sprite == null) {
				sprite = CreateNewSprite (imageId);
			}
			sprite.name = imageId;
		}
		// Brightness is reset to 1 on every sprite, and it is returned inactive for the caller to
		// activate.
		Util.ChangeBrightness (sprite, 1f);
		sprite.SetActive(false);

		return sprite;
	}
	
	public static GameObject CreateSpriteByImageConfig (SpriteConfig spriteConfig)
	{
		// Pooled by Path; unlike createSpriteByConfig, the sprite is not deactivated here.
		GameObject sprite = GetFromSpritePool (spriteConfig.Path);
		if (sprite == null) {
			sprite = CreateNewSpriteByImageConfig (spriteConfig);
		}
		Util.ChangeBrightness (sprite, 1f);
		return sprite;
	}
	
	private static GameObject CreateNewSpriteByImageConfig (SpriteConfig spriteConfig)
	{
		GameObject sprite = null;
		// Fixed builds a still sprite and Animated an animated one, both from Path and Animation.
		if (spriteConfig.Type == SpriteType.Fixed) {
			sprite = Util.CreateSprite (spriteConfig.Path, spriteConfig.Animation);
		} else if (spriteConfig.Type == SpriteType.Animated) {
			sprite = Util.CreateAnimatedSprite (spriteConfig.Path, spriteConfig.Animation);
		}
		sprite.name = spriteConfig.Path;
		return sprite;
	}

	public static void ClearSpriteCache() {
		// The next CreateNewSprite for a static_prefab image loads its prefab again.
		m_spriteCache.Clear();
	}

	public static GameObject CreateNewSprite (string imageId)
	{
		GameObject sprite = null;
		// Only static_prefab images are cached; static_image and animation sprites are rebuilt
		// through Util on every call.
		if (!m_spriteCache.ContainsKey (imageId)) {

			ImageConfig imageConfig = ImageConfig.Get (imageId);
			if (imageConfig == null) {
				DBG.Log (string.Format ("COULD NOT FIND {0} in config/images/image", imageId),
					DBG.LogSeverity.SEVERE);
			}

			switch (imageConfig.type) {
			case (TagEnum.static_prefab):
				string dir = imageConfig.collection;
				string prefabName = imageConfig.collectionId;

				// For example, collection "fx" and collectionId "spark" load "fx/spark" with the
				// ".prefab" extension.
				string path = dir + "/" + prefabName;
				
				GameObject prefab = Util.LoadResourceAndCacheBundle<GameObject>(path, ".prefab");
				if (prefab == null) {
					DBG.Log("Failed to load prefab " + path + ".prefab", DBG.LogSeverity.ERROR);
				}

				m_spriteCache[imageId] = prefab;
				sprite = GameObject.Instantiate(prefab) as GameObject;
				// Links the new instance to its bundle path in BundleMgr.
				BundleMgr.AddRef(path, sprite);
				break;
			case (TagEnum.static_image):
				sprite = Util.CreateSprite (imageConfig.collection, imageConfig.collectionId);
				break;
			case (TagEnum.animation):
				sprite = Util.CreateAnimatedSprite (imageConfig.collection, imageConfig.collectionId);
				break;
			default:
				break;
			}
		} else {
			sprite = GameObject.Instantiate(m_spriteCache[imageId]) as GameObject;
		}
		// Named by image id so that DismissSprite queues it under that key.
		sprite.name = imageId;

		// Particle effects are restarted, so they also play on clones from the cache.
		if (sprite.GetComponent<ParticleSystem>() != null) {
			sprite.GetComponent<ParticleSystem>().Play();
		}

		// The marker is what makes DismissSprite accept this object into the pool.
		if (!sprite.GetComponent<SpritePoolable>()) {
			sprite.AddComponent<SpritePoolable> ();
		}

		return sprite;
	}
}
