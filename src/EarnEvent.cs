/// <summary>
/// Reports currency gains to analytics. Each public method fills three groups on the shared call
/// (type as action, category and classification; then amounts; then source), adds player age and
/// level, sends, and ends the event. Every public method here passes its amount as the base amount,
/// with tech, boost and paid at zero, so free and total both equal that amount.
/// </summary>
public class EarnEvent : AnalyticsEvent
{
    #region Overridables
    protected override string CallType { get { return "om_econ_earn"; } }
    #endregion

    #region Sets
    private void SetType(string action, string category, string classification)
    {
        Call["action"] = action;
        Call["category"] = category;
        Call["classification"] = classification;
    }

    /// <summary>
    /// free_amount sums the three non-paid parts and total_amount adds paid on top; e.g. base 100,
    /// tech 20, boost 5 and paid 50 give free 125 and total 175. The int sums can overflow for very
    /// large inputs.
    /// </summary>
    private void SetAmounts(TagEnum currency, int baseAmt, int techAmt, int boostAmt, int paidAmt, int walletSize, int cap)
    {
        Call["currency"] = Tag.GetStringFromTag(currency);
        Call["base_amount"] = baseAmt.ToString();
        Call["tech_amount"] = techAmt.ToString();
        Call["boost_amount"] = boostAmt.ToString();
        Call["free_amount"] = (baseAmt + techAmt + boostAmt).ToString();
        Call["paid_amount"] = paidAmt.ToString();
        int total = baseAmt + techAmt + boostAmt + paidAmt;
        Call["total_amount"] = total.ToString();
        Call["wallet_size"] = walletSize.ToString();
        Call["resource_cap"] = cap.ToString();
    }

    /// <summary>
    /// quantity is 1 for every source below except the event rewards, which pass their own.
    /// </summary>
    private void SetSource(string objectName, int objectLevel, int quantity)
    {
        Call["object"] = objectName;
        Call["object_level"] = objectLevel.ToString();
        Call["quantity"] = quantity.ToString();
    }
    #endregion

    #region Public
    /// <summary>
    /// The level number becomes the object name as text, with object level 0 and quantity 1;
    /// category and classification are the literal string "null".
    /// </summary>
    public void LevelUp(int level, TagEnum rewardType, int rewardAmount, int walletSize, int cap)
    {
        SetType("level_up", "null", "null");
        SetAmounts(rewardType, rewardAmount, 0, 0, 0, walletSize, cap);
        SetSource(level.ToString(), 0, 1);
        AddStandardPlayerInfo(Main.GetInstance().pm);
        Send(false, true);
        Analytics.EndEvent(this);
    }

    public void BattleWon(string battleName, string battleType, TagEnum currency, int amount, int walletSize, int cap)
    {
        SetType("won", "battle", battleName);
        SetAmounts(currency, amount, 0, 0, 0, walletSize, cap);
        SetSource(battleType, 0, 1);
        AddStandardPlayerInfo(Main.GetInstance().pm);
        Send(false, true);
        Analytics.EndEvent(this);
    }

    public void BattleLost(string battleName, string battleType, TagEnum currency, int amount, int walletSize, int cap)
    {
        SetType("lost", "battle", battleName);
        SetAmounts(currency, amount, 0, 0, 0, walletSize, cap);
        SetSource(battleType, 0, 1);
        AddStandardPlayerInfo(Main.GetInstance().pm);
        Send(false, true);
        Analytics.EndEvent(this);
    }

    /// <summary>
    /// The category comes from the market item matching the entity, or is empty when none is found;
    /// the source carries the entity's tag name and level.
    /// </summary>
    public void Rebate(EntityController ec, TagEnum currency, int amount, int walletSize, int cap)
    {
        MarketItemConfig item = MarketItemConfig.GetByName(ec.entityId);
        string category = (item != null) ? item.category : string.Empty;
        SetType("bonus", "rebate", category);
        SetAmounts(currency, amount, 0, 0, 0, walletSize, cap);
        SetSource(Tag.GetStringFromTag(ec.entityId), ec.GetLevel(), 1);
        AddStandardPlayerInfo(Main.GetInstance().pm);
        Send(false, true);
        Analytics.EndEvent(this);
    }

    public void Withdraw(EntityController ec, TagEnum currency, int amount, int walletSize, int cap)
    {
        SetType("withdraw", "vault", string.Empty);
        SetAmounts(currency, amount, 0, 0, 0, walletSize, cap);
        SetSource(Tag.GetStringFromTag(ec.entityId), ec.GetLevel(), 1);
        AddStandardPlayerInfo(Main.GetInstance().pm);
        Send(false, true);
        Analytics.EndEvent(this);
    }

    /// <summary>
    /// No cap is passed here, so resource_cap is sent as 0.
    /// </summary>
    public void FyberReward(TagEnum currency, int amount, int walletSize)
    {
        SetType("fyber_reward", "fyber", string.Empty);
        SetAmounts(currency, amount, 0, 0, 0, walletSize, 0);
        SetSource(string.Empty, 0, 1);
        AddStandardPlayerInfo(Main.GetInstance().pm);
        Send(false, true);
        Analytics.EndEvent(this);
    }

    /// <summary>
    /// An obj of NONE becomes an empty object name; the string overload below passes its name
    /// through unchanged.
    /// </summary>
    public void EventReward(string category, int tier, TagEnum currency, int amount, int walletSize, int cap, TagEnum obj, int quantity)
    {
        SetType("event_reward", category, tier.ToString());
        SetAmounts(currency, amount, 0, 0, 0, walletSize, cap);
        SetSource((obj == TagEnum.NONE) ? string.Empty : Tag.GetStringFromTag(obj), 0, quantity);
        AddStandardPlayerInfo(Main.GetInstance().pm);
        Send(false, true);
        Analytics.EndEvent(this);
    }

    public void EventReward(string category, int tier, TagEnum currency, int amount, int walletSize, int cap, string obj, int quantity)
    {
        SetType("event_reward", category, tier.ToString());
        SetAmounts(currency, amount, 0, 0, 0, walletSize, cap);
        SetSource(obj, 0, quantity);
        AddStandardPlayerInfo(Main.GetInstance().pm);
        Send(false, true);
        Analytics.EndEvent(this);
    }

    /// <summary>
    /// For example, id 12 gives the object "expedition_12"; the classification is empty.
    /// </summary>
    public void ExpeditionReward(int id, string category, TagEnum currency, int amount, int walletSize, int cap)
    {
        string expeditionId = string.Format("expedition_{0}", id);
        SetType("expedition_reward", category, string.Empty);
        SetAmounts(currency, amount, 0, 0, 0, walletSize, cap);
        SetSource(expeditionId, 0, 1);
        AddStandardPlayerInfo(Main.GetInstance().pm);
        Send(false, true);
        Analytics.EndEvent(this);
    }
    #endregion
}
