/// <summary>
/// Reports a dialog's lifecycle to analytics. Open, ChangeTab and View send on the same call
/// without ending the event. Close, Confirm and GlobalMessage end it after sending.
/// </summary>
public class DialogEvent : AnalyticsEvent
{
    #region Overridables
    protected override string CallType { get { return "om_dialog"; } }
    #endregion

    #region Public
    /// <summary>
    /// tab_name defaults to empty, so an open without tabs still sends the field.
    /// </summary>
    public void Open(string name, string tab_name = "")
    {
        Call["action"]   = "open";
        Call["name"]     = name;
        Call["tab_name"] = tab_name;
        AddStandardPlayerInfo(Main.GetInstance().pm);
        Send(false, true);
    }

    public void ChangeTab(string tab_name)
    {
        Call["action"]   = "change_tab";
        Call["tab_name"] = tab_name;
        AddStandardPlayerInfo(Main.GetInstance().pm);
        Send(false, true);
    }

    public void View(string messageName, string objectName, int objectLevel = 0)
    {
        Call["action"]       = "view";
        Call["name"]         = messageName;
        Call["object"]       = objectName;
        Call["object_level"] = objectLevel.ToString();
        AddStandardPlayerInfo(Main.GetInstance().pm);
        Send(false, true);
    }

    public void Close()
    {
        Call["action"] = "close";
        AddStandardPlayerInfo(Main.GetInstance().pm);
        Send(false, true);
        Analytics.EndEvent(this);
    }

    public void Confirm()
    {
        Call["action"] = "confirm";
        AddStandardPlayerInfo(Main.GetInstance().pm);
        Send(false, true);
        Analytics.EndEvent(this);
    }

    /// <summary>
    /// Sends the same fields as View with action "view", but ends the event afterwards and requires
    /// an objectLevel.
    /// </summary>
    public void GlobalMessage(string messageName, string objectName, int objectLevel)
    {
        Call["action"]       = "view";
        Call["name"]         = messageName;
        Call["object"]       = objectName;
        Call["object_level"] = objectLevel.ToString();
        AddStandardPlayerInfo(Main.GetInstance().pm);
        Send(false, true);
        Analytics.EndEvent(this);
    }
    #endregion
}
