/// <summary>
/// A library tech being researched: its id and the seconds of research left when it was asked.
/// </summary>
public class LibraryTech
{
	public string id;

	public double timeLeft;

	public LibraryTech(string id, double timeLeft)
	{
		this.id = id;
		this.timeLeft = timeLeft;
	}
}
