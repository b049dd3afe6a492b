/// <summary>
/// An open list for the path searches: objects come out lowest weight first.
/// </summary>
public abstract class APriorityQueue
{
	public abstract void Add(IWeightedObject obj);

	/// <summary>
	/// Removes and returns the object of lowest weight, or null when empty.
	/// </summary>
	public abstract IWeightedObject PopBest();

	/// <summary>
	/// Gives the object a new weight, adding it when it is not queued yet.
	/// </summary>
	public abstract void UpdateOrAdd(IWeightedObject obj, int newWeight);

	public abstract int Count();

	public abstract void Clear();
}
