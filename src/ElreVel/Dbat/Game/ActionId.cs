namespace ElreVel.Dbat.Game
{
  /// <summary>
  /// The id of a remote action request; handed to an ActionHandler and back to SendActionResponse.
  /// </summary>
  public class ActionId
  {
  }
}
