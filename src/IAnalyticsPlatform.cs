/*
 * Declares the reporting calls that game code makes to an analytics service, one per kind of
 * event; a finished hunt, for instance, reports its reward through EarnEvent.
 */
using Core.Enums;

/// <summary>
/// The analytics service that Analytics.Platform reports to: the player's code and one call per
/// kind of event.
/// </summary>
public interface IAnalyticsPlatform
{
	string UserCode { get; }

	void UserEvent(TagEnum userEvent);
	void FTUEEvent(string milestone);
	void AllianceEvent(int allianceId, bool joined, string motto, string type, string language, string minTrophies, string name, int rating, int memberCount);
	void BattleFunnelPveEvent(string step, string mapFile = "");
	void BattleFunnelPvpEvent(string step, int opponentId = 0, bool worldWar = false);
	void ShieldEvent(string state, string reason, int duration = 0, string source = null);
	/// <summary>
	/// A hunt passes its reward as both amount and amountFree, with zero earned, bought and gift;
	/// balance and cap are the player's totals, read before the reward is added.
	/// </summary>
	void EarnEvent(string action, string category, string subCategory, TagEnum resource, int amount, int amountFree, int amountEarned, int amountBought, int amountGift, string item, int level, int paidAmount, int quantity, int balance, int cap);
	/// <summary>
	/// Callers may leave out cap and opponent, which then arrive as 0 and null.
	/// </summary>
	void SpendEvent(string action, string category, string subCategory, TagEnum resource, int amount, string item, int level, int quantity, int balance, int cap = 0, PlayerModel opponent = null);
	void RevenueEvent(int gemBalance, string currency, string paymentType, int paymentLevel, string purchaseTier, double cost, int amount, string transactionId, string currencyCode, double localPrice, string salesSku, string salesName, int chargeUpAmount);
}
