/// <summary>
/// Groups three candidate target entities: a preferred one, a high-value one and the closest one.
/// </summary>
public struct AttackTargets
{
    public EntityController preferred;
    public EntityController highValue;
    public EntityController closest;
}
