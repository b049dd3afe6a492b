/*
 * Collects search filters for an alliance list request into one dictionary. Each setter writes its
 * own key, so calling it again replaces the earlier value. GetParameters returns that same
 * dictionary, not a copy, so later setter calls still change it.
 */
using System.Collections.Generic;

public class GetAlliancesListTELRILIOParameters
{
	public enum Privacy
	{
		PUBLIC,
		PRIVATE,
		HIDDEN
	}

	private Dictionary<string, object> queryParameters;

	public GetAlliancesListTELRILIOParameters()
	{
		this.queryParameters = new Dictionary<string, object>();
	}

	public Dictionary<string, object> GetParameters()
	{
		return this.queryParameters;
	}

	public void SetReturnSize(int size)
	{
		this.queryParameters["return_size"] = size;
	}

	public void SetMaxMemberCount(int count)
	{
		this.queryParameters["member_count"] = count;
	}

	public void SetPrivacy(GetAlliancesListTELRILIOParameters.Privacy privacy)
	{
		// Stores the enum member name, for example "PUBLIC", not its number.
		this.queryParameters["privacy"] = privacy.ToString();
	}

	public void SetSearch(string search)
	{
		this.queryParameters["search_like"] = search;
	}

	public void SetClean(bool clean)
	{
		this.queryParameters["clean"] = clean;
	}

	public void SetRatingRequirement(int rating)
	{
		this.queryParameters["rating_requirement"] = rating;
	}

	public void SetMinGloryRequirement(int minGlory)
	{
		this.queryParameters["min_glory_requirement"] = minGlory;
	}

	public void SetLanguageRequirement(string languageId)
	{
		// A null id leaves any earlier language value in place. Otherwise LocMgr turns the id into
		// its display name, which is then passed through Util.UnicodeEscape.
		if (languageId != null)
		{
			this.queryParameters["language"] = Util.UnicodeEscape(LocMgr.instance.GetLanguageDisplayName(languageId));
		}
	}

	public void SetMinRatingRequirement(int minRating)
	{
		this.queryParameters["min_rating_requirement"] = minRating;
	}
}
