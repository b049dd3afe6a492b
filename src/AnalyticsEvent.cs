/// <summary>
/// Base for analytics events: each instance builds one call tagged with the subclass's CallType,
/// subclasses fill its fields, and Send forwards to it.
/// </summary>
public abstract class AnalyticsEvent
{
    #region Subclass
    protected readonly IAnalyticsCall Call;
    #endregion

    #region Overridables
    protected abstract string CallType { get; }
    #endregion

    #region Builds
    public AnalyticsEvent()
    {
        // CallType is read in the base constructor, before subclass constructors run, so overrides
        // must not rely on subclass fields.
        Call = new OmniataCall(CallType);
    }
    #endregion

    #region Handles
    public void Send(bool immediate, bool printEvent = true, bool sendingMultiple = false)
    {
        Call.Send(immediate, printEvent, sendingMultiple);
    }
    #endregion

    #region Adds
    protected void AddStandardPlayerInfo(PlayerModel pm)
    {
        if (pm != null)
        {
            Call["age"]   = pm.GetAge().ToString();
            Call["level"] = pm.GetLevel().ToString();
        }
    }
    #endregion
}
