using System;
using DRandom = Utils.DRandom;

/// <summary>
/// The times of the hot spot contexts and the night delay. A hot spot fires at a random second
/// within HOTSPOT_DURATION from its start, and only when that start is more than HOTSPOT_MARGIN
/// ahead.
/// </summary>
public partial class NotificationConfig
{
	partial class DailyHotSpot
	{
		protected override bool GetDateTime(ref DateTime dateTime)
		{
			return GetHotSpotDateTime(GetDailyHotSpotStart(), ref dateTime);
		}
	}

	partial class WeeklyHotSpot
	{
		protected override bool GetDateTime(ref DateTime dateTime)
		{
			// Week 0 is the next dayOfWeek from today, today included; each week adds seven days.
			DateTime start = GetDailyHotSpotStart();
			int daysAhead = ((int) dayOfWeek - (int) start.DayOfWeek + 7) % 7;
			return GetHotSpotDateTime(start.AddDays(daysAhead + 7 * week), ref dateTime);
		}
	}

	static bool GetHotSpotDateTime(DateTime start, ref DateTime dateTime)
	{
		if (start < GetCurrentDateTime() + HOTSPOT_MARGIN)
			return false;

		dateTime = start.AddSeconds(DRandom.Index((int) HOTSPOT_DURATION.TotalSeconds));
		return true;
	}

	/// <summary>
	/// A time within the night of its notification day moves to a random second in the
	/// NIGHT_DELAYED_DURATION after the night ends; other times stay.
	/// </summary>
	public static DateTime DelayOnNightTime(DateTime dateTime)
	{
		DateTime nightStart = GetNotifDayStart(dateTime);
		DateTime nightEnd = nightStart + NIGHT_DURATION;
		if (nightStart < dateTime && dateTime < nightEnd)
			return nightEnd.AddSeconds(DRandom.Index((int) NIGHT_DELAYED_DURATION.TotalSeconds));

		return dateTime;
	}
}
