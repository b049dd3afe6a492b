/// <summary>
/// Lets a controller receive the NoTroopsZoneManager it works with.
/// </summary>
public interface INoTroopsZoneController
{
    void SetNoTroopZoneManager(NoTroopsZoneManager ntzm);
}
