/*
 * Fades this object in or out by playing its TweenAlpha component forward or in reverse.
 */
using UnityEngine;

public class LoadingSnakeController : MonoBehaviour {
    public void Show() {
        this.gameObject.transform.GetComponent<TweenAlpha>().PlayForward();
    }
    
    public void Hide() {
        this.gameObject.transform.GetComponent<TweenAlpha>().PlayReverse();
    }
}
