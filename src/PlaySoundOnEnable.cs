/*
 * On enable, plays the clip at the set volume and pitch, honouring player sound settings only
 * while the game is playing.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class PlaySoundOnEnable : MonoBehaviour
{
  public AudioClip audioClip;

  [Range(0f, 1f)] public float volume = 1f;
  [Range(0f, 2f)] public float pitch = 1f;

  private void OnEnable()
  {
    if (Application.isPlaying)
    {
      NGUITools.PlaySoundRespectingPlayerSettings(audioClip, volume, pitch);
    }
    else
    {
      NGUITools.PlaySound(audioClip, volume, pitch);
    }
  }
}
