/// <summary>
/// Values are implicit, so inserting a member shifts the numbers of every member after it.
/// </summary>
public enum ArtifactCategory
{
	WEAPON,
	ARMOR,
	JEWELRY,
	PAINTING,
	LEGENDARY,
	POTTERY,
	STATUE,
	TOOL,
	BOOK,
	INSTRUMENT,
	EQUIPMENT,
	/// <summary>
	/// ALL and ALL_MULTI sit after the concrete categories, so new categories added here renumber
	/// them.
	/// </summary>
	ALL,
	ALL_MULTI,
	FRAGMENT,
	/// <summary>
	/// The crafts of the museum tutorial: a plain artifact, and one for the laboratory's upgrade
	/// step. They come last so the numbers above stay as they are.
	/// </summary>
	STANDARD,
	LABORATORY
}
