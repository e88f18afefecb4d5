// string extensions (beside Helpers).
public static class StringHelpers
{
	// Whole-string equality, case-insensitive when ignoreCase.
	public static bool StringMatched(this string s, string other, bool ignoreCase)
	{
		return string.Equals(s, other, ignoreCase ? System.StringComparison.OrdinalIgnoreCase : System.StringComparison.Ordinal);
	}
}
