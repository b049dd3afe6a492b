/*
 * Runs in edit mode too: after each frame's updates, while the nearest Animation on this object or
 * an ancestor is playing, it calls Animate on this object's IAnimatableWidget components that
 * report Available.
 */
using UnityEngine;


namespace Assets.Scripts.Vendor.NGUI.Scripts.Tweening
{
  [RequireComponent(typeof(IAnimatableWidget))]
  [ExecuteInEditMode]
  public class AnimatedUIWidget : MonoBehaviour
  {
    #region private / protected vars

    private Animation anim;
    private IAnimatableWidget[] widgetList;

    #endregion

    #region Initialization

    void Awake()
    {
      widgetList = GetComponents<IAnimatableWidget>();

      Transform trans = transform;
        
      // Walks up the hierarchy and stops at the first Animation found, so a closer one wins over
      // an ancestor's; if none exists, anim stays null and an error is logged.
      while (trans != null)
      {
        anim = trans.GetComponent<Animation>();

        if (anim != null)
          break;

        trans = trans.parent;
      }
      
      if (anim == null)
      {
        Debug.LogError("No Animation component found in current gameobject and its parents");
      }

    }

    void OnDestroy()
    {
      anim = null;
      widgetList = null;
    }
    #endregion

    #region methods

    void Animate()
    {
      for (int i = 0; i < widgetList.Length; i++)
      {
        if (widgetList[i].Available)
        {
          widgetList[i].Animate();
        }
      }
    }

    #endregion

    #region MonoBehavior Calls

    void LateUpdate()
    {
      // With no Animation found, widgets are never animated.
      if (anim != null && anim.isPlaying)
      {
        this.Animate();
      }

    }
    #endregion

  }
}
