using UnityEngine;

public class SelectedUnitCircle : MonoBehaviour
{
    private GameObject circle;

    private void Awake()
    {
        // Circle
        circle = GameObjectFactory.createSpriteByConfig("unitSelection");

        circle.SetActive(true);
        Util.Parent(circle, this.gameObject);

        circle.transform.localPosition = Vector3.zero;

        // Requires an IsoBody on the same object, or GetComponent returns null and this line
        // throws.
        Bounds bounds2 = this.gameObject.GetComponent<IsoBody>().GetBaseBounds();

        circle.transform.Translate(Vector3.forward * 450.0f);
        // Ring is sized from the base width only, used for both axes, so a base 3 wide gives a 6
        // by 6 ring.
        circle.transform.localScale = new Vector3(bounds2.extents.x * 2, bounds2.extents.x * 2, 1.0f);
    }

    private void OnDestroy()
    {
        GameObjectFactory.DismissSprite(circle, true);
    }

    /// <summary>
    /// This object's associated object has been completely removed from the simulation (as opposed to merely moved into ethereal)
    /// and so this object should destroy itself!
    /// </summary>
    public void OnRemovedFromSimulation()
    {
        GameObjectFactory.DismissSprite(circle, true);
        // Removes only this component; OnDestroy then dismisses the same circle a second time.
        Destroy(this);
    }
}
