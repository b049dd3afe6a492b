/// <summary>
/// A product as the app store lists it.
/// </summary>
public interface IAPItem
{
}
