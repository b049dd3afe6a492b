/*
 * An empty MonoBehaviour marked ExecuteInEditMode; it adds no behaviour of its own.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PreviewParticlesInAnimation : MonoBehaviour {
}
