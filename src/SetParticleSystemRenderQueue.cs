/*
 * At Start, gives every material on every particle renderer below this object, inactive ones
 * included, the same serialized render queue.
 */
using UnityEngine;

public class SetParticleSystemRenderQueue : MonoBehaviour
{
	/// <summary>
	/// In Unity, a value of -1 makes each material use its shader's own queue.
	/// </summary>
	[SerializeField][Range(-1, 5000)]
    private int renderQueue = 3000;
    void Start()
    {
        ParticleSystemRenderer[] renderers = GetComponentsInChildren<ParticleSystemRenderer>(true);
        foreach (ParticleSystemRenderer render in  renderers)
        {
            foreach (Material mat in render.materials)
            {
                mat.renderQueue = renderQueue;
            }
        }
    }
}
