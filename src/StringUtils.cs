/*
 * Ordinal, case-insensitive equality; two nulls are equal and null never equals a non-null string.
 */
using System;

public static class StringUtils
{
	public static bool EqualsIgnoreCase(this string strA, string strB)
	{
		return String.Equals(strA, strB, StringComparison.OrdinalIgnoreCase);
	}
}
