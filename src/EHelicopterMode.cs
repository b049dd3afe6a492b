/// <summary>
/// Helicopter modes: none, attack, or support by transport, by healing, or by both.
/// </summary>
public enum EHelicopterMode
{
    None,
    Attack,
    SupportTransport,
    SupportTransportHeal,
    SupportHeal
}
