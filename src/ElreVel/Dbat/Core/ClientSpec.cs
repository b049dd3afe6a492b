/*
 * Declares an empty class that Dbat.Init takes as its client description.
 */
namespace ElreVel.Dbat.Core
{
  public class ClientSpec
  {
  }
}
