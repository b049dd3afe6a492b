/*
 * Fades the splash sprite in over one second, holds it for one second, fades it out over one
 * second, then loads the next scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Holoville.HOTween;

public class StandaloneSplashScreen : MonoBehaviour
{
    [SerializeField]
    private SpriteRenderer spriteRenderer;

	private void Start()
    {
        // AutoKill disposes of the sequence once it completes.
        var sequence = new Sequence(new SequenceParms().OnComplete(OnComplete).AutoKill(true));
        sequence.Append(HOTween.To(spriteRenderer, 1f, new TweenParms().Prop("color", new Color(1f, 1f, 1f, 1f))));
        sequence.AppendInterval(1f);
        sequence.Append(HOTween.To(spriteRenderer, 1f, new TweenParms().Prop("color", new Color(1f, 1f, 1f, 0f))));
        sequence.Play();
	}

    private void OnComplete()
    {
        // Loads by build index, not by name.
        SceneManager.LoadScene(1);
    }
}
