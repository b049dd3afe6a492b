/*
 * Drives every registered animated sprite and pools and caches their meshes. Sprites get an id
 * from GetNewId, and each LateUpdate advances their clip time and picks a frame by the clip's wrap
 * mode. Meshes are reference-counted by hash code: GetNewMesh takes a reference, ReleaseMesh drops
 * one and returns the mesh to the pool at zero, and the cache holds its own reference for each
 * mesh it keeps. The cache groups meshes by material and then by sprite id, limits the total entry
 * count, and evicts from the material bucket unused the longest; bucket ages rise once per frame.
 */
using UnityEngine;

using System.Collections.Generic;

public class tk2DAnimMgr : MonoBehaviour
{
	/// <summary>
	/// Released ids are reused, so m_animData never shrinks and ids stay stable indices into it.
	/// </summary>
	private Queue<int> m_availableIds;
	private List<AnimData> m_animData;

	// Anim Cache
	private Dictionary<int, Dictionary<int, tk2dBaseSprite.CachedMesh>> m_cachedMeshes;
	/// <summary>
	/// Material hash code to its slot in m_materialLRUTimes.
	/// </summary>
	private Dictionary<int, int> m_materialLRUIndex;
	/// <summary>
	/// Frames since each bucket was last used: 0 on use, -1 for a free slot.
	/// </summary>
	private List<int> m_materialLRUTimes;
	/// <summary>
	/// Entries across all buckets; CheckCacheSize keeps this at or below m_maxCacheFrames.
	/// </summary>
	private int m_numCacheEntries;
	private int m_maxCacheFrames;

	/// <summary>
	/// Mesh hash code to reference count; the entry is removed when the count hits zero.
	/// </summary>
	private Dictionary<int, int> m_refcountedMeshes;
	
	// Mesh Holders
	private Queue<Mesh> m_availableMeshes;
	
	private class AnimData
	{
		/// <summary>
		/// False marks a released slot, which updates and cache invalidation skip.
		/// </summary>
		public bool valid;
		public tk2dAnimatedSprite sprite;
	}
	
	void Start()
	{

		m_availableIds = new Queue<int>();
		m_animData = new List<AnimData>();

		m_cachedMeshes = new Dictionary<int, Dictionary<int, tk2dBaseSprite.CachedMesh>>();
		m_materialLRUIndex = new Dictionary<int, int>();
		m_materialLRUTimes = new List<int>();

		m_availableMeshes = new Queue<Mesh>();
		m_refcountedMeshes = new Dictionary<int, int>();

		m_cacheHits = new int[ 2 ];
		m_cacheMisses = new int[ 2 ];

		m_maxCacheFrames = GlobalVars.AnimMgrMaxCachedFrames;

		if( ScalabilityMgr.IsLowEndDevice() )
		{
			// Low-end devices keep an eighth of the cache, e.g. 800 frames becomes 100.
			m_maxCacheFrames /= 8;
		}
	}
	
	public void InvalidateCache()
	{
		// The old count bounds the loop; each call evicts one entry from the oldest bucket, and -1
		// protects no bucket.
		int numEntries = m_numCacheEntries;
		m_numCacheEntries = 0;
		for ( int i = 0; i < numEntries; i++ )
		{
			RemoveCacheEntry(-1);			
		}
		
		foreach( AnimData item in m_animData ) 
		{
			if ( item.valid )
			{
				// Live sprites rebuild because the cached meshes they used may have been evicted.
				item.sprite.RebuildForCacheChange();
			}
		}
	}

	public void PrintCacheData()
	{
		Debug.Log( "Available meshes = " + m_availableMeshes.Count );
		int memoryUsage = 0;
		int maxSize = 0;
		foreach ( var mesh in m_availableMeshes )
		{
			// Sizes are measured in vertex counts.
			memoryUsage += mesh.vertices.Length;
			if ( mesh.vertices.Length > maxSize )
				maxSize = mesh.vertices.Length;
		}
		Debug.Log( "Total size = " + memoryUsage );
		Debug.Log( "Max Size = " + maxSize );

		if ( m_availableMeshes.Count > 0 )
		{
			Debug.Log( "Average size = " + memoryUsage / m_availableMeshes.Count );
		}

		Debug.Log( "Active mesh materials = " + m_cachedMeshes.Count );
		int overallTotal = 0;		
		foreach ( var item in m_cachedMeshes )
		{
			memoryUsage = 0;
			maxSize = 0;
			foreach ( var cachedMeshItem in item.Value )
			{
				memoryUsage += cachedMeshItem.Value.mesh.vertices.Length;
				if ( cachedMeshItem.Value.mesh.vertices.Length > maxSize )
					maxSize = cachedMeshItem.Value.mesh.vertices.Length;

				overallTotal += memoryUsage;
			}
		}

		Debug.Log( "Overall total = " + overallTotal );

		Debug.Log( "Num cache entries = " + m_numCacheEntries );
	}

	public Mesh GetNewMesh()
	{
		Mesh outputMesh = null;
		if( m_availableMeshes.Count > 0 )
		{
			outputMesh = m_availableMeshes.Dequeue();
		}
		else
		{
			outputMesh = new Mesh();
		}

		// A mesh taken back from the pool had its entry removed on release, so it starts again at
		// one reference.
		int hash = outputMesh.GetHashCode();
		if( !m_refcountedMeshes.ContainsKey( hash ) )
		{
			m_refcountedMeshes.Add( hash, 1 );
		}

		return outputMesh;
	}

	private static bool loggedLeak = false;
	public void ReleaseMesh( Mesh meshToRelease )
	{
		if( meshToRelease == null )
		{
			return;
		}

		int hash = meshToRelease.GetHashCode();

		// An unknown mesh is ignored, and the warning is logged only once across all instances.
		if( !m_refcountedMeshes.ContainsKey( hash ) )
		{
			// Only clearly log this error once, because it starts messing up the rest of the log.
			if( !loggedLeak )
			{
				DBG.Log( "tk2DAnimMgr leaked a mesh: " + meshToRelease.name + " [" + hash + "]", DBG.LogSeverity.WARN );
				loggedLeak = true;
			}

			return;
		}
		else if( --m_refcountedMeshes[ hash ] == 0 )
		{
			// The mesh is no longer being used. We can put it in the available pool and remove the refcount entry.
			m_availableMeshes.Enqueue( meshToRelease );
			m_refcountedMeshes.Remove( hash );
		}
	}
	
	public void SubmitMeshForCaching( tk2dBaseSprite.CachedMesh cachemesh, Material material, int spriteId )
	{
		
		int materialHash = material.GetHashCode();
		int meshHash = cachemesh.mesh.GetHashCode();

		// bail if already cached
		if ( m_cachedMeshes.ContainsKey( materialHash ) )
		{
			// indicate that this bucket has been used
			m_materialLRUTimes[ m_materialLRUIndex[ materialHash ] ] = 0;
			
			// An entry already cached changes neither the entry count nor any refcount.
			if(m_cachedMeshes[ materialHash ].ContainsKey( spriteId ))
			{
				return;
			}
			
			// Makes room first; passing this material keeps its bucket alive even if eviction
			// empties it.
			CheckCacheSize(materialHash);
			m_cachedMeshes[ materialHash ].Add( spriteId, cachemesh );
			m_refcountedMeshes[ meshHash ]++; // mesh is no longer available once cached
		}
		else
		{
			// check if we have available indices
			// if we do, we find a bucket that would be "cold" enough to dump
			// (if we don't find one, we'll just make a new one)
			CheckCacheSize(materialHash);
						
			m_cachedMeshes.Add( materialHash, new Dictionary<int, tk2dBaseSprite.CachedMesh>() );
			m_cachedMeshes[ materialHash ].Add( spriteId, cachemesh );
			
			// create a new or reuse index entry
			int newBucketIndex = -1;
			// Reuses the first freed slot (-1), otherwise appends a new one.
			for ( int i = 0; i < m_materialLRUTimes.Count; i++ )
			{
				if ( m_materialLRUTimes[ i ] == -1 )
				{
					newBucketIndex = i;
					break;
				}
			}

			if ( newBucketIndex == -1 ) 
			{
				m_materialLRUTimes.Add( 0 );
				newBucketIndex = m_materialLRUTimes.Count - 1;
			}
			m_materialLRUIndex.Add( materialHash, newBucketIndex );
			
			m_refcountedMeshes[ meshHash ]++; // mesh is no longer available once cached
		}
	}
	
	public void CheckCacheSize(int bucketCheckingFor)
	{
		// At the cap one entry is evicted and the count stays the same; below it the count grows
		// by one.
		if ( m_numCacheEntries == m_maxCacheFrames )
		{
			RemoveCacheEntry(bucketCheckingFor);
		}
		else
		{
			m_numCacheEntries++;
		}
	}
	
	private void RemoveCacheEntry( int bucketCheckingFor )
	{
		// scan through all the materials, grab the coldest (oldest) bucket
		int maxTime = 0;
		int bucketId = -1;
		bool foundBucket = false;
		foreach( KeyValuePair<int, int> item in m_materialLRUIndex)
		{
			// Because maxTime starts at 0, any in-use bucket qualifies and ties go to the last one
			// enumerated; nothing is evicted only when there are no buckets.
			if ( m_materialLRUTimes[ item.Value ] >= maxTime )
			{
				maxTime = m_materialLRUTimes[ item.Value ];
				bucketId = item.Key;
				foundBucket = true;
			}
		}
		
		// nothing to do, exit
		if( !foundBucket )
		{
			return;
		}

		Dictionary<int, tk2dBaseSprite.CachedMesh> bucket = m_cachedMeshes[ bucketId ];
		int spriteId = 0;
		tk2dBaseSprite.CachedMesh cachedMesh = null;
		// Evicts whichever entry enumerates first, not the least recently used sprite.
		foreach ( KeyValuePair<int, tk2dBaseSprite.CachedMesh> item in bucket ) 
		{
			spriteId = item.Key;
			cachedMesh = item.Value;
			break;					
		}
		bucket.Remove( spriteId );
		
		// Drops the cache's reference; the mesh goes back to the pool only if no sprite still
		// holds it.
		ReleaseMesh( cachedMesh.mesh );
		
		// check to see if this bucket is now empty (but we're trying to reuse it). if it is empty, clear it out
		if ( bucket.Count == 0 && bucketId != bucketCheckingFor )
		{
			m_cachedMeshes.Remove( bucketId );
			m_materialLRUTimes[ m_materialLRUIndex[ bucketId ] ] = -1;
			m_materialLRUIndex.Remove( bucketId );
		}

	}

	public tk2dBaseSprite.CachedMesh GetCachedMesh( Material material, int spriteId )
	{
		try
		{
			int materialHash = material.GetHashCode();
			if ( m_cachedMeshes.ContainsKey( materialHash ) && m_cachedMeshes[ materialHash ].ContainsKey( spriteId ) )
			{
				// On a hit the bucket age resets and the caller gains a reference it must later
				// pass to ReleaseMesh.
				m_cacheHits[ m_curframe ]++;
				m_materialLRUTimes[ m_materialLRUIndex[materialHash] ] = 0;
				tk2dBaseSprite.CachedMesh outMesh = m_cachedMeshes[ materialHash ][ spriteId ];
				m_refcountedMeshes[ outMesh.mesh.GetHashCode() ]++;

				return outMesh;
			}
			else
			{
				m_cacheMisses[ m_curframe ]++;
			}
		}
		catch ( System.Exception ex )
		{
			// Any exception is logged and treated as a miss.
			DBG.Log( "Exception in sprite cacher: " + ex.Message, DBG.LogSeverity.ERROR );
		}

		return null;
	}
	
	public int GetNewId( tk2dAnimatedSprite sprite )
	{
		if (m_availableIds.Count > 0)
		{
			int id = m_availableIds.Dequeue();
			m_animData[id].valid = true;
			m_animData[id].sprite = sprite;
			
			return id;
		}
		else
		{
			int id = m_animData.Count;
			m_animData.Add( new AnimData() );
			m_animData[id].valid = true;
			m_animData[id].sprite = sprite;
			
			return id;
		}
	}
	
	public void ReleaseId( int id )
	{
		if ( id >= 0 && id < m_animData.Count )
		{
			// The slot stays in the list but is marked invalid until the id is reissued.
			m_availableIds.Enqueue(id);
			
			m_animData[id].valid = false;
		}
	}

	/// <summary>
	/// Two slots: one collects this frame's counts and the other holds the last completed frame's.
	/// </summary>
	private static int[] m_cacheHits = null;
	private static int[] m_cacheMisses = null;
	private static int m_curframe = 0;
	private static int m_lastframe = 0;

	public static int GetCacheHits()
	{
		return m_cacheHits[ m_lastframe ];
	}

	public static int GetCacheMisses()
	{
		return m_cacheMisses[ m_lastframe ];
	}

	void LateUpdate ()
	{
		// Flips the slots, e.g. curframe 0 becomes 1, lastframe becomes 0, and slot 1 is zeroed
		// for new counts.
		m_curframe = ( m_curframe + 1 ) & 1;
		m_lastframe = (m_curframe + 1 ) & 1;
		m_cacheHits[ m_curframe ] = 0;
		m_cacheMisses[ m_curframe ] = 0;

		// Outside play mode the counters still flip, but animation and bucket aging stop.
		if( !Application.isPlaying )
		{
			return;
		}

		UpdateAllAnimations( Time.deltaTime );

		// bump the age of each material bucket
		for ( int i = 0, c = m_materialLRUTimes.Count; i < c; i++ )
		{
			// Free slots stay at -1 so they can be reused.
			if ( m_materialLRUTimes[ i ] != -1 )
			{
				m_materialLRUTimes[ i ] += 1;
			}
		}
	}

	void UpdateAllAnimations( float deltaTime )
	{
		tk2dAnimatedSprite.State sceneState = tk2dAnimatedSprite.globalState;
		foreach( AnimData data in m_animData )
		{
			// Advances only when the sprite's state bits OR'd with the global state equal exactly
			// Playing, so any other bit set in either one holds it.
			if( data.valid && (data.sprite.state | sceneState) == tk2dAnimatedSprite.State.Playing ) 
			{
				// clipTime is counted in frames, not seconds.
				data.sprite.clipTime += deltaTime * data.sprite.ClipFps;
				switch ( data.sprite.currentClip.wrapMode ) 
				{
					case tk2dSpriteAnimationClip.WrapMode.Loop:
					case tk2dSpriteAnimationClip.WrapMode.RandomLoop:
					{
						// E.g. 8 frames and clipTime 10.3 gives frame 2.
						int wrapSft = (int)data.sprite.clipTime % data.sprite.currentClip.frames.Length;
						SetFrameInternal( data, wrapSft );
						break;
					}
					
					case tk2dSpriteAnimationClip.WrapMode.LoopSection:
					{
						int currFrame = (int)data.sprite.clipTime;
						// Frames before loopStart play once, then the section repeats: 10 frames,
						// loopStart 4 and frame 12 give 4 + 8 % 6 = 6.
						int outFrame = data.sprite.currentClip.loopStart + ( currFrame - data.sprite.currentClip.loopStart ) % ( data.sprite.currentClip.frames.Length - data.sprite.currentClip.loopStart );
	
						if( currFrame >= data.sprite.currentClip.loopStart ) 
						{
							SetFrameInternal( data, outFrame );
						} 
						else 
						{
							SetFrameInternal( data, currFrame );
						}
						break;
					}
					
					case tk2dSpriteAnimationClip.WrapMode.PingPong:
					{
						// The period is 2n - 2 so the end frames aren't shown twice: with 5 frames
						// the order is 0,1,2,3,4,3,2,1, and clipTime 6 reflects to 10 - 2 - 6 = 2.
						int reflection = (int)data.sprite.clipTime % ( data.sprite.currentClip.frames.Length + data.sprite.currentClip.frames.Length - 2 );
						if( reflection >= data.sprite.currentClip.frames.Length ) 
						{
							reflection = (2 * data.sprite.currentClip.frames.Length) - 2 - reflection;
						}
						SetFrameInternal( data, reflection );
						break;
					}
					
					case tk2dSpriteAnimationClip.WrapMode.Once:
					{
						int currFrame = (int)data.sprite.clipTime;
						if( currFrame >= data.sprite.currentClip.frames.Length ) 
						{
							// Holds the last frame and clears Playing; previousFrame -1 makes the
							// next frame set always switch the sprite.
							SetFrameInternal( data, data.sprite.currentClip.frames.Length - 1 );
							data.sprite.state &= ~tk2dAnimatedSprite.State.Playing;
							data.sprite.previousFrame = -1;
						}
						else
						{
							SetFrameInternal( data, currFrame );
						}
					}
						break;
				}
			}
		}
	}

	void SetFrameInternal( AnimData data, int currFrame )
	{
		// Switches the sprite only when the frame index changes, not on every tick.
		if( data.sprite.previousFrame != currFrame ) 
		{
			data.sprite.SwitchCollectionAndSprite( data.sprite.currentClip.frames[currFrame].spriteCollection, 
				data.sprite.currentClip.frames[currFrame].spriteId );
					
			data.sprite.previousFrame = currFrame;
		}
	}
}
