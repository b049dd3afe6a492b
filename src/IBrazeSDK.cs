/// <summary>
/// Two Braze operations: initialise with a user id, and log a named custom event.
/// </summary>
public interface IBrazeSDK
{
    void InitSDK(string userId);
    void LogCustomEvent(string eventName);
}
