/// <summary>
/// Two kinds of analytics event, Editor and Device, numbered 0 and 1.
/// </summary>
public enum AnalyticsEventType
{
    Editor,
    Device
}
