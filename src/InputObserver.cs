using UnityEngine;


/*
 * Construct this component on an enabled game object and drag it into the scene
 * to observe inputs on screen.
 */
public class InputObserver : MonoBehaviour 
{
    [SerializeField]
    Texture m_simulatedMoueTexture;

	/// <summary>
	/// Fingers and mouse are updated before gestures read them this frame. Finger gestures take
	/// precedence over mouse ones.
	/// </summary>
	void Update () 
    {
        var deltaTime = Time.deltaTime;
        var shouldObserveFinger = FingerObserver.Instance.ShouldObserve(deltaTime);

        if (shouldObserveFinger)
        {
            FingerObserver.Instance.Observe(deltaTime);
        }

        var shouldObserveMouse = MouseObserver.Instance.ShouldObserve(deltaTime);

        if (shouldObserveMouse)
        {
            MouseObserver.Instance.Observe(deltaTime);
        }

        GestureObserver.Instance.ObserveGestures(deltaTime, shouldObserveFinger, shouldObserveMouse);
	}
}
