/// <summary>
/// Extension methods that format numbers with the active localization culture's group separators,
/// each call timed inside a ScopeProfiler scope. Integers, floats and doubles use N0, so fractions
/// are rounded to whole numbers, e.g. 1234.6 becomes 1,235 in a culture grouping with commas; the
/// float overload with decimalPlaces uses N plus that count, and decimals always get two places.
/// The string overload parses an int first and, on failure, logs a warning and returns the input
/// unchanged, so text beyond int range or with decimals passes through unformatted.
/// </summary>
public static class NumericFormatter
{
	public static string ToDelimitedString(this int i)
	{
		using (new ScopeProfiler("ToDelimitedString_int"))
        {
		    return i.ToString("N0", LocMgr.instance.cultureInfo);
        }
	}

	public static string ToDelimitedString(this long i)
	{
		using (new ScopeProfiler("ToDelimitedString_long"))
        {
		    return i.ToString("N0", LocMgr.instance.cultureInfo);
        }
	}

	public static string ToDelimitedString(this float i)
	{
        using (new ScopeProfiler("ToDelimitedString_float"))
        {
            // Don't use decimal places for presentation.. just round to nearest whole number since floats can have more than 6 decimal places.
            return i.ToString("N0", LocMgr.instance.cultureInfo);
        }
	}

	public static string ToDelimitedString(this float i, int decimalPlaces)
	{
        using (new ScopeProfiler("ToDelimitedString_float_decimalPlaces"))
        {
		    return i.ToString("N" + decimalPlaces, LocMgr.instance.cultureInfo);
        }
	}

	public static string ToDelimitedString(this double i)
	{
        using (new ScopeProfiler("ToDelimitedString_double"))
        {
		    return i.ToString("N0", LocMgr.instance.cultureInfo);
        }
	}

	public static string ToDelimitedString(this string s)
	{
        using (new ScopeProfiler("ToDelimitedString_string"))
        {
            int result;
            bool success = int.TryParse(s, out result);
            if (success)
            {
                return result.ToString("N0", LocMgr.instance.cultureInfo);
            }
            else
            {
                DBG.Log("Cannot convert non-numeric string to delmited string", DBG.LogSeverity.WARN);
                return s;
            }
        }
	}

	public static string ToDelimitedString(this decimal i)
	{
        using (new ScopeProfiler("ToDelimitedString_decimal"))
        {
			return i.ToString("N2", LocMgr.instance.cultureInfo);
        }
	}
}
