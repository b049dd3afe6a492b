// Stand-in for the 2D Toolkit (tk2d) sprite data: collections of sprite definitions and animation clips.
using UnityEngine;

public class tk2dSpriteDefinition
{
	public string name;
	public Material material;
	public Vector3[] positions;
	public Vector2[] uvs;
	public Vector3[] boundsData;
}

public class tk2dSpriteCollectionData : MonoBehaviour
{
	public tk2dSpriteDefinition[] spriteDefinitions;
}

public class tk2dSpriteAnimationFrame
{
	public tk2dSpriteCollectionData spriteCollection;
	public int spriteId;
}

public class tk2dSpriteAnimationClip
{
	public enum WrapMode
	{
		Loop,
		LoopSection,
		Once,
		PingPong,
		RandomLoop
	}

	public string name;
	public float fps = 30f;
	public int loopStart;
	public WrapMode wrapMode = WrapMode.Loop;
	public tk2dSpriteAnimationFrame[] frames;
}

public class tk2dSpriteAnimation : MonoBehaviour
{
	public tk2dSpriteAnimationClip[] clips;
}
