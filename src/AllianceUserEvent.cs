/// <summary>
/// Reports alliance membership and troop actions to analytics under one call type. Actions by the
/// current player add that player's age and level. Actions on another member instead override uid
/// and user_code with that member's id. Each public method sends once and then ends the event
/// through Analytics.EndEvent.
/// </summary>
public class AllianceUserEvent : AnalyticsEvent
{
    #region Overridables
    protected override string CallType { get { return "om_alliance_user"; } }
    #endregion

    #region Logic
    private void CurrentPlayerCall(string action, int allianceId)
    {
        Call["action"]      = action;
        Call["alliance_id"] = allianceId.ToString();
        AddStandardPlayerInfo(Main.GetInstance().pm);
        Send(false, true);
        Analytics.EndEvent(this);
    }

    private void AlternatePlayerCall(string action, int allianceId, int playerId)
    {
        Call["action"]      = action;
        Call["alliance_id"] = allianceId.ToString();
        // The overrides make the record describe the affected member, not the player who acted.
        Call.SetOverride("uid", playerId.ToString());
        Call.SetOverride("user_code", "alternate_player");
        Send(false, true);
        Analytics.EndEvent(this);
    }
    #endregion

    #region Public
    public void Join(int allianceId)
    {
        CurrentPlayerCall("join", allianceId);
    }

    public void Leave(int allianceId)
    {
        CurrentPlayerCall("leave", allianceId);
    }

    public void Promote(int allianceId, int playerId)
    {
        AlternatePlayerCall("promoted", allianceId, playerId);
    }

    public void Demote(int allianceId, int playerId)
    {
        AlternatePlayerCall("demoted", allianceId, playerId);
    }

    public void Kick(int allianceId, int playerId)
    {
        AlternatePlayerCall("kicked_out", allianceId, playerId);
    }

    /// <summary>
    /// quantity is set before CurrentPlayerCall because that call sends and ends the event.
    /// </summary>
    public void RequestTroops(int allianceId, int donateCap)
    {
        Call["quantity"] = donateCap.ToString();
        CurrentPlayerCall("request_troops", allianceId);
    }

    public void DonateTroops(int allianceId)
    {
        CurrentPlayerCall("donate_troops", allianceId);
    }

    public void DonateWarTroops(int allianceId)
    {
        CurrentPlayerCall("donate_troops_war", allianceId);     
    }

    public void DonateWarTroopSpell(int allianceId)
    {
        CurrentPlayerCall("donate_troop_spell_war", allianceId);
    }

    #endregion
}
