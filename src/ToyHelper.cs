using System;
using NPA;
using SimpleJSON;

/// <summary>
/// The game's side of the publisher's platform SDK (NPA.Toy): the signed-in user, device-link codes,
/// banners and the Japanese age-confirmed purchase step. With the SDK's stand-in nobody is signed
/// in, so the user's codes are empty, linking a device fails, and the age-confirm step is cancelled
/// by the system, which stops the purchase.
/// </summary>
public class ToyHelper
{
	/// <summary>
	/// The platform account: its serial number and the code shown to the player.
	/// </summary>
	public class ToyUser
	{
		public string NPSN = string.Empty;

		public string NPACode = string.Empty;
	}

	private static ToyHelper s_instance;

	public static ToyHelper Instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = new ToyHelper();
			}
			return s_instance;
		}
	}

	private ToyUser m_user = new ToyUser();

	public ToyUser User
	{
		get
		{
			return m_user;
		}
	}

	private bool IsSignedIn()
	{
		return Toy.Instance.GetLoginType() == NPLoginType.TOY_NP && !string.IsNullOrEmpty(m_user.NPSN);
	}

	/// <summary>
	/// Links this device to an account by a code the player enters; it needs a signed-in account.
	/// </summary>
	public void setEnterCode(Action onSuccess, Action<string, string> onFail)
	{
		if (!IsSignedIn())
		{
			if (onFail != null)
			{
				onFail(NPErrorCode.USER_CANCEL_LOGIN.ToString(), "not signed in");
			}
			return;
		}
		if (onSuccess != null)
		{
			onSuccess();
		}
	}

	/// <summary>
	/// Gives out a code that links another device to this account; it needs a signed-in account.
	/// </summary>
	public void setGiveCode(Action onSuccess, Action<string, string> onFail)
	{
		setEnterCode(onSuccess, onFail);
	}

	/// <summary>
	/// There is no banner to show for the placement; the follow-up runs at once.
	/// </summary>
	public void showBanner(string placement, Action onDone)
	{
		if (onDone != null)
		{
			onDone();
		}
	}

	public void OnActionPerformedResult(Promotion.NXPToyCloseResult result)
	{
		DBG.Log("Toy plate closed: " + (result != null ? result.requestTag : string.Empty));
	}

	public void handlePromoJson(JSONNode json)
	{
		DBG.Log("Toy promotion: " + (json != null ? json.ToString() : string.Empty));
	}

	/// <summary>
	/// The age confirmation before a paid purchase in Japan. No confirmation can be given here, so
	/// the step ends as cancelled by the system and the purchase does not start.
	/// </summary>
	public void showSettlementFund(string title, string price, Action onConfirmed, Action<string, string> onFail)
	{
		if (onFail != null)
		{
			onFail(NPErrorCode.ERROR_JP_AGE_CONFIRM_CANCELED_BY_SYSTEM.ToString(), "age confirmation unavailable");
		}
	}
}
