/// <summary>
/// An analytics call with string parameters read and written by name, removable overrides, sending,
/// and a URL string per event type.
/// </summary>
public interface IAnalyticsCall
{
    string this[string parameter]
    {
        get;
        set;
    }
    void SetOverride(string key, string value);
    void RemoveOverride(string key);
    void Send(bool immediate, bool printEvent, bool sendingMultiple = false);
    string ToURLString(AnalyticsEventType type);
}
