/*
 * Extension methods that convert between DateTime and counts of seconds, milliseconds or days
 * since the Unix epoch, and that format TimeSpan values as short display strings. The To methods
 * convert Local values to UTC before subtracting the epoch; Utc and Unspecified values are used as
 * they are.
 */
using System;
using com.fenbenix.td.utils;


public static class DateTimeExtensions
{
	public static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	public static long ToUnixTimeSeconds(this DateTime d)
	{
		if (d.Kind == DateTimeKind.Local)
			d = d.ToUniversalTime();
		// The cast truncates toward zero, so 1.7 s before the epoch gives -1, while the days
		// version floors.
		return (long)(d - UnixEpoch).TotalSeconds;
	}

	public static long ToUnixTimeMiliseonds(this DateTime d)
	{
		if (d.Kind == DateTimeKind.Local)
			d = d.ToUniversalTime();
		return (long)(d - UnixEpoch).TotalMilliseconds;
	}

	public static long ToUnixTimeDays(this DateTime d)
	{
		if (d.Kind == DateTimeKind.Local)
			d = d.ToUniversalTime();
		// Floor instead of a cast, so half a day before the epoch gives -1, not 0.
		return (long)Math.Floor((d - UnixEpoch).TotalDays);
	}

	public static string ToStringTimeSpan( this TimeSpan timeSpan )
	{
		// 1 day 5 h gives "1d:5h", 90 min gives "1h:30" and 75 s gives "1:15". Exactly 24 h takes
		// the days branch.
		if ( timeSpan.TotalDays >= 1 )
		{
			return string.Format( "{0}d:{1}h", (int)timeSpan.TotalDays, timeSpan.Hours);
		}
		else if (timeSpan.TotalHours >= 1)
		{
			return string.Format( "{0}h:{1}", timeSpan.Hours, timeSpan.Minutes );
		}

		return string.Format("{0}:{1:00}", timeSpan.Minutes, timeSpan.Seconds);
	}

	public static DateTime FromUnixTimeSeconds(this long seconds)
	{
		return UnixEpoch.AddSeconds(seconds);
	}

	public static DateTime FromUnixTimeMiliseonds(this long milliseconds)
	{
		return UnixEpoch.AddMilliseconds(milliseconds);
	}

	public static string ToTimerString(this TimeSpan ts)
	{
		// With whole days, the suffix comes from the localized "#d" entry and seconds are dropped;
		// otherwise hours, minutes and seconds are each padded to two digits.
		if (ts.Days > 0)
			return string.Format("{0}"+Localization.instance.Get("#d")+":{1:00}:{2:00}", ts.Days , ts.Hours , ts.Minutes);
		else
			return string.Format("{0:00}:{1:00}:{2:00}", ts.Hours , ts.Minutes, ts.Seconds);
	}
}
