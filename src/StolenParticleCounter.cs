/// <summary>
/// An entity keeps one of these per resource that can be stolen from it (gold, food, oil).
/// </summary>
public class StolenParticleCounter
{
}
