/*
 * Reports an error with device and OS details to analytics, passing immediate as true, unlike the
 * other events, then ends the event.
 */
using UnityEngine;

public class ErrorEvent : AnalyticsEvent
{
    #region Overridables
    protected override string CallType { get { return "om_error"; } }
    #endregion

    #region Public
    public void Error(string type, string source, string detail = "")
    {
        string os = "Android";
        string osVersion = SystemInfo.operatingSystem;
        Call["error_type"]      = type;
        Call["error_source"]    = source;
        Call["error_detail"]    = detail;
        // Commas in the model name become underscores.
        Call["device"]          = SystemInfo.deviceModel.Replace(",", "_");
        Call["os"]              = os;
        Call["os_version"]      = osVersion;
        Send(true, true);
        Analytics.EndEvent(this);
    }
    #endregion
}
