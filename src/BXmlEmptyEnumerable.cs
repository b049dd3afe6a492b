/// <summary>
/// Holds one shared zero-length array of T per element type.
/// </summary>
public class BXmlEmptyEnumerable<T>
{
	public static readonly T[] Instance = new T[0];


	public BXmlEmptyEnumerable()
	{
	}
}
