namespace Modifiers
{
	/// <summary>
	/// The group a modifier belongs to; the config data names it in lower case.
	/// </summary>
	public enum EModCategory
	{
		none,
		meta,
		combat
	}

	/// <summary>
	/// How a modifier's amount combines with the base value.
	/// </summary>
	public enum EModMathType
	{
		none,
		flat,
		percent_add,
		percent_multiply
	}

	/// <summary>
	/// The game system a modifier comes from.
	/// </summary>
	public enum EModifierSystem
	{
		none,
		misc,
		library,
		allianceperk,
		blessings,
		coalition,
		wonder,
		university,
		nation
	}

	/// <summary>
	/// The test a modifier condition makes on the entity, the player or the map.
	/// </summary>
	public enum EModConditionalType
	{
		none,
		tagcheckus,
		tagcheckthem,
		tagcheckplayerstate,
		techcheck,
		spellcheck,
		rangecheck,
		checkresourcekey,
		isairunitus,
		isdecoyus,
		issupplywagon,
		isconnectedtotownhall,
		isnation,
		isonmap,
		ispeacefulathome,
		isworldwar,
		ismasterycosttype
	}

	/// <summary>
	/// How a condition joins the ones before it.
	/// </summary>
	public enum EConditionalLogicType
	{
		and,
		or
	}
}
