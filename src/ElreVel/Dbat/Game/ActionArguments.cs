namespace ElreVel.Dbat.Game
{
  /// <summary>
  /// The arguments of a remote action request, handed to an ActionHandler.
  /// </summary>
  public class ActionArguments
  {
  }
}
