using UnityEngine;

// ParticleInfos hold general information about the effects that are spawned so that they can be handled by ParticleEffectsMgr
public class ParticleInfo : MonoBehaviour {
    public EntityController assignedEntity;
    public TagEnum effect;
    public float duration;
    public System.Action onFinish;

    /// <summary>
    /// Unregisters the object from the effects manager whenever it is destroyed, however that
    /// happens.
    /// </summary>
    public void OnDestroy() {
        ParticleEffectsMgr.instance.RemoveParticle(gameObject);
    }
}
