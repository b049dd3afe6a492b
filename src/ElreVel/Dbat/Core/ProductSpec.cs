namespace ElreVel.Dbat.Core
{
  /// <summary>
  /// Empty type; it is only passed to Dbat.Init as the product description.
  /// </summary>
  public class ProductSpec
  {
  }
}
