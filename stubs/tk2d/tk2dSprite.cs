// Stand-in for the 2D Toolkit (tk2d) sprites: which sprite of which collection is shown, its tint and scale; nothing is drawn.
using UnityEngine;

public class tk2dBaseSprite : MonoBehaviour
{
	/// <summary>
	/// A built sprite mesh kept for reuse.
	/// </summary>
	public class CachedMesh
	{
		public Mesh mesh;
	}

	public tk2dSpriteCollectionData collection;

	[SerializeField]
	protected int _spriteId;

	[SerializeField]
	protected Color _color = Color.white;

	[SerializeField]
	protected Vector3 _scale = Vector3.one;

	public int spriteId
	{
		get { return _spriteId; }
		set { _spriteId = value; }
	}

	public Color color
	{
		get { return _color; }
		set { _color = value; }
	}

	public Vector3 scale
	{
		get { return _scale; }
		set { _scale = value; }
	}

	/// <summary>
	/// Number of times the sprite was built.
	/// </summary>
	public int BuildCount { get; private set; }

	/// <summary>
	/// The index of the sprite of this name in the sprite's collection; 0 when there is none.
	/// </summary>
	public int GetSpriteIdByName(string name)
	{
		if (collection == null || collection.spriteDefinitions == null)
			return 0;
		for (int i = 0; i < collection.spriteDefinitions.Length; i++)
		{
			if (collection.spriteDefinitions[i] != null && collection.spriteDefinitions[i].name == name)
				return i;
		}
		return 0;
	}

	public void SetSprite(int newSpriteId)
	{
		_spriteId = newSpriteId;
		Build();
	}

	/// <summary>
	/// Would rebuild the mesh; there is no renderer, so it only counts.
	/// </summary>
	public void Build()
	{
		BuildCount++;
	}
}

public class tk2dSprite : tk2dBaseSprite
{
}

/// <summary>
/// A sprite that plays a clip. The frame clock (clipTime, in frames) is advanced by the game's
/// animation manager, which switches the sprite at each new frame.
/// </summary>
public class tk2dAnimatedSprite : tk2dSprite
{
	[System.Flags]
	public enum State
	{
		Init = 0,
		Playing = 1,
		Paused = 2
	}

	/// <summary>
	/// Flags combined with every sprite's own state; Paused here stops all animations.
	/// </summary>
	public static State globalState = State.Init;

	public State state = State.Init;
	public tk2dSpriteAnimationClip currentClip;
	public float clipTime;
	public int previousFrame = -1;

	private float m_clipFps = 30f;

	/// <summary>
	/// Frames per second of the clip playing.
	/// </summary>
	public float ClipFps
	{
		get { return m_clipFps; }
		set { m_clipFps = value; }
	}

	/// <summary>
	/// Starts the clip from its first frame.
	/// </summary>
	public void Play(tk2dSpriteAnimationClip clip)
	{
		currentClip = clip;
		clipTime = 0f;
		previousFrame = -1;
		m_clipFps = clip != null ? clip.fps : 30f;
		state = clip != null ? State.Playing : State.Init;
		if (clip != null && clip.frames != null && clip.frames.Length > 0)
		{
			SwitchCollectionAndSprite(clip.frames[0].spriteCollection, clip.frames[0].spriteId);
			previousFrame = 0;
		}
	}

	public void Stop()
	{
		state &= ~State.Playing;
	}

	public void SwitchCollectionAndSprite(tk2dSpriteCollectionData newCollection, int newSpriteId)
	{
		collection = newCollection;
		SetSprite(newSpriteId);
	}

	/// <summary>
	/// Called when the shared mesh cache was emptied: the sprite builds its mesh again.
	/// </summary>
	public void RebuildForCacheChange()
	{
		Build();
	}
}
