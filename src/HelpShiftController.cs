/// <summary>
/// The help desk front: the help desk service shows its own native screens, so there is no game
/// window behind this object.
/// </summary>
public class HelpShiftController
{
}
