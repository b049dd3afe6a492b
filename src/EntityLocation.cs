/// <summary>
/// Holds an entity's unique id and position. Get copies the isobody coordinates into three floats
/// at call time, so later movement does not change them.
/// </summary>
public class EntityLocation
{
    public int uniqueId;
    public float posX;
    public float posY;
    public float posZ;

    public EntityLocation()
    {
    }

    public static EntityLocation Get(EntityController ec)
    {
        var el = new EntityLocation();
        el.uniqueId = ec.uniqueId;
        el.posX = ec.isobody.position.x;
        el.posY = ec.isobody.position.y;
        el.posZ = ec.isobody.position.z;
        return el;
    }
}
