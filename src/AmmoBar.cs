/*
 * Wraps a UI slider object used as an ammo bar. It starts full, clamps any percentage to 0..1,
 * tints its Foreground child sprite, and toggles its active state; InstantiateAmmoBar clones the
 * shared prefab.
 */
using UnityEngine;

public class AmmoBar
{
    private UISlider m_slider = null;

    public AmmoBar(GameObject gameObject)
    {
        this.gameObject = gameObject;
        m_slider = gameObject.GetComponent<UISlider>();
        m_slider.value = 1.0f;
    }

    public GameObject gameObject { get; private set; }

    public void SetPercentage(float percentage)
    {
        m_slider.value = Mathf.Clamp(percentage, 0.0f, 1.0f);
    }

    public void SetColor(Color color)
    {
        // The child is looked up by name on every call.
        GameObject foreground = gameObject.transform.Find("Foreground").gameObject;
        foreground.GetComponent<UISprite>().color = color;
    }

    public void Disable()
    {
        gameObject.SetActive(false);
    }

    public void Enable()
    {
        gameObject.SetActive(true);
    }

    public static AmmoBar InstantiateAmmoBar()
    {
        GameObject ammoBarGo = (GameObject)Object.Instantiate(WinMgr.GetInstance().uiPrefabs.ammoBar);
        return new AmmoBar(ammoBarGo);
    }
}
