/*
 * Hides the collectible label and sprite both when the window is initialised and each time it
 * opens.
 */
using UnityEngine;

public class LootWinController : MonoBehaviour {
    public UILabel collectibleLabel;
    public UISprite collectibleSprite;
    public void Init(BattleMgr stats) {
        collectibleLabel.gameObject.SetActive(false);
        collectibleSprite.gameObject.SetActive(false);
    }

    public void OnOpen()
    {
        collectibleLabel.gameObject.SetActive(false);
        collectibleSprite.gameObject.SetActive(false);
    }

    private void FixedUpdate()
    {
    }
}
