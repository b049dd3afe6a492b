/// <summary>
/// Something a priority queue can order: the lowest weight comes out first. The search nodes
/// (FloodNode, LightFloodNode) keep their cost in it.
/// </summary>
public abstract class IWeightedObject
{
	public abstract void SetWeight(int newWeight);

	public abstract int GetWeight();
}
