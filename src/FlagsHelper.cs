/*
 * Bit helpers for int and long values, plus generic set, test and unset operations for enum or
 * integer flags. The generic methods turn both arguments into longs with Convert.ToInt64 and
 * rebuild T through FromInt64.
 */
using System;

public static class FlagsHelper
{
	public static bool CheckBit(this int target, int bitNumber)
	{
		return (((target) & (1 << bitNumber)) != 0);
	}

	public static bool CheckBit(this long target, int bitNumber)
	{
		return (((target) & (1L << bitNumber)) != 0);
	}

	public static int SetBit(this int target, int bitNumber)
	{
		return ((target) | (1 << bitNumber));
	}

	public static long SetBit(long target, int bitNumber)
	{
		return ((target) | (1L << bitNumber));
	}

	public static long UnSetBit(long target, int bitNumber)
	{
		return ((target) & ~(1L << bitNumber));
	}

	public static bool IsSet<T>(this T flags, T flag) where T : struct
	{
		long lflags = Convert.ToInt64(flags);
		long lflag = Convert.ToInt64(flag);
		// True if any bit of flag is present, not all of them: flags 0b011 with flag 0b110 gives
		// true.
		return (lflags & lflag) != 0;
	}

	public static T Set<T>(this T flags, T flag) where T : struct
	{
		long lflags = Convert.ToInt64(flags);
		long lflag = Convert.ToInt64(flag);
		flags = FromInt64<T>(lflags | lflag);
		return flags;
	}

	public static T Unset<T>(this T flags, T flag) where T : struct
	{
		long lflags = Convert.ToInt64(flags);
		long lflag = Convert.ToInt64(flag);
		flags = FromInt64<T>(lflags & (~lflag));
		return flags;
	}

	/// <summary>
	/// Returns the zero value of T whatever flags holds.
	/// </summary>
	public static T Clear<T>(T flags) where T : struct
	{
		return default(T);
	}

	private static T FromInt64<T>(long value) where T : struct
	{
		// Enums go through Enum.ToObject because Convert.ChangeType cannot produce an enum type.
		if (typeof(T).IsEnum)
			return (T)Enum.ToObject(typeof(T), value);
		return (T)Convert.ChangeType(value, typeof(T));
	}
}
