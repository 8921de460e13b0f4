/*
 * Schedules local notifications. Each StandardContext proposes a DateTime starting from the
 * current clock, and StandardContext.GetData accepts it only if AreLimitsViolated and
 * ArePoliciesViolated both pass against the times already chosen; it then returns that time and a
 * context id. Mixed tries its children in order and takes the first that succeeds. Days are
 * counted as notification days that GetNotifDayStart begins at 23:00 of the previous calendar day.
 * Per-day and per-week caps come from LIMIT_TABLE, indexed by playtime, and Content turns raw
 * title and text into final strings by filling {placeholders} and appending random emojis.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Localization.Settings;
using UnityEngine.SocialPlatforms;
using Color = UnityEngine.Color;
using DRandom = Utils.DRandom;


public partial class NotificationConfig : ScriptableObject
{
	/// <summary>
	/// Immutable pairing of a context id with its scheduled time.
	/// </summary>
	public class Context
	{
		public readonly string id;
		public readonly DateTime dateTime;

		public Context(string id, DateTime dateTime)
		{
			this.id = id;
			this.dateTime = dateTime;
		}
	}

	public abstract class StandardContext
	{
		protected abstract bool GetDateTime(ref DateTime dateTime);
		protected abstract string GetContextId();

		/// <summary>
		/// Template shared by the contexts: the subclass's GetDateTime moves the candidate off the
		/// current time. The candidate must then fit the day and week caps in limit and the
		/// spacing, night and start-margin policies against dateTimes, the times already scheduled.
		/// The ref outputs are written only on success, so on false the caller's values stay
		/// unchanged.
		/// </summary>
		public virtual bool GetData(ref DateTime dateTime, ref string contextId, Limit limit, List<DateTime> dateTimes)
		{
			DateTime newDateTime = GetCurrentDateTime();
			if (!GetDateTime(ref newDateTime))
				return false;

			if (AreLimitsViolated(limit, dateTimes, newDateTime))
				return false;

			if (ArePoliciesViolated(dateTimes, newDateTime))
				return false;
			
			dateTime = newDateTime; 
			contextId = GetContextId();
				
			return true;
		}
	}

	/// <summary>
	/// Groups several contexts as alternatives. Its own GetDateTime and GetContextId are stubs,
	/// because the overridden GetData never calls them.
	/// </summary>
	class Mixed : StandardContext
	{
		StandardContext[] contexts;

		public Mixed(StandardContext[] contexts)
		{
			this.contexts = contexts;
		}

		public override bool GetData(ref DateTime dateTime, ref string contextId, Limit limit, List<DateTime> dateTimes)
		{
			DateTime newDateTime = GetCurrentDateTime();  
			string newContextId = ""; 

			// Any stops at the first child whose GetData returns true, so array order is priority
			// order. Each child starts from its own current time and overwrites both temporaries
			// only when it succeeds. An empty array yields false.
			if (contexts.Any(t => t.GetData(ref newDateTime, ref newContextId, limit, dateTimes)))
			{
				dateTime = newDateTime;
				contextId = newContextId;
				return true;
			}

			return false;
		}

		protected override bool GetDateTime(ref DateTime dateTime)
		{
			return false;
		}

		protected override string GetContextId()
		{
			return "";
		}
	}

	class Reminder : StandardContext
	{
		int day;
		int hour;

		public Reminder(int day, int hour)
		{
			this.day = day;
			this.hour = hour;
		}

		/// <summary>
		/// The offset is from now and is not aligned to any hour: Reminder(0, 6) created at 14:20
		/// proposes 20:20 that day with id "Reminder_0d6h". GetData may still reject it.
		/// </summary>
		protected override bool GetDateTime(ref DateTime dateTime)
		{
			dateTime = GetCurrentDateTime() + new TimeSpan(day, hour, 0, 0);
			return true;
		}

		protected override string GetContextId()
		{
			return $"Reminder_{day}d{hour}h";
		}
	}

	partial class DailyHotSpot : StandardContext
	{
		int day;
		int hour;

		public DailyHotSpot(int day, int hour)
		{
			this.day = day;
			this.hour = hour;
		}

		protected override string GetContextId()
		{
			return $"DailyHotSpot_d{day}h{hour}";
		}

		/// <summary>
		/// Gives a clock hour on the calendar day that lies `day` days after the current
		/// notification day's date. With now at 10:00 on the 5th, the day starts at 23:00 on the
		/// 4th. DailyHotSpot(1, 21) adds 1 day and 21 hours, giving 20:00 on the 6th. Subtracting
		/// the negative DAY_OFFSET adds the hour back, giving 21:00 on the 6th.
		/// </summary>
		DateTime GetDailyHotSpotStart()
		{
			return GetNotifDayStart(GetCurrentDateTime()) + new TimeSpan(day, hour, 0, 0) - DAY_OFFSET;
		}
	}

	partial class WeeklyHotSpot : StandardContext
	{
		int week;
		DayOfWeek dayOfWeek;
		int hour;

		public WeeklyHotSpot(int week, DayOfWeek dayOfWeek, int hour)
		{
			this.week = week;
			this.dayOfWeek = dayOfWeek;
			this.hour = hour;
		}

		protected override string GetContextId()
		{
			// The weekday part is the first three letters of the enum name after
			// GetLocalizedEquivalent. WeeklyHotSpot(1, Saturday, 21) yields
			// "WeeklyHotSpot_w1h21Sat", or "WeeklyHotSpot_w1h21Thu" for the two stores tested
			// there.
			return $"WeeklyHotSpot_w{week}h{hour}{GetLocalizedEquivalent(dayOfWeek).ToString().Substring(0, 3)}";
		}

		DateTime GetDailyHotSpotStart()
		{
			// Uses neither week nor dayOfWeek. It gives the given hour on the current notification
			// day's calendar date, so 14 at 10:00 on the 5th gives 14:00 on the 5th.
			return GetNotifDayStart(GetCurrentDateTime()).AddHours(hour) - DAY_OFFSET;
		}

		static DayOfWeek GetLocalizedEquivalent(DayOfWeek dayOfWeek)
		{
			// For the two stores tested, shifts the weekday forward by five modulo 7, with
			// DayOfWeek numbering Sunday as 0. Saturday (6) becomes 11 % 7 = 4, Thursday, and
			// Sunday becomes Friday.
			if (App.GetTargetStore() == App.Store.CAFE_BAZAAR || App.GetTargetStore() == App.Store.MYKET)
				return (DayOfWeek) (((int) dayOfWeek + 5) % 7);

			return dayOfWeek;
		}
	}

	class UserHotSpot : StandardContext
	{
		int day;

		public UserHotSpot(int day)
		{
			this.day = day;
		}

		/// <summary>
		/// Picks the busiest three-hour window of past session starts; the top bucket needs at
		/// least two sessions. All tied buckets are checked. If any tied window on the target day
		/// starts less than HOTSPOT_MARGIN from now, the whole context fails rather than dropping
		/// only that window.
		/// </summary>
		protected override bool GetDateTime(ref DateTime dateTime)
		{
			int[] buckets = GetBuckets();
			int max = buckets.Max();
			if (max < USER_HOTSPOT_MIN_BUCKET_COUNT_POSSIBLE)
				return false;

			List<int> seleceds = new();
			for (int i = 0; i < buckets.Length; i++)
			{
				if (buckets[i] == max)
				{
					seleceds.Add(i);

					int hour = i * USER_HOTSPOT_BUCKET_SIZE;
					if (GetNotifDayStart(GetCurrentDateTime()) + new TimeSpan(day, hour, 0, 0) < GetCurrentDateTime() + HOTSPOT_MARGIN)
						return false;
				}
			}

			if (seleceds.Count == 0)
				return false;

			// Turns the bucket index back into an hour offset from the notification day start:
			// bucket 3 is 9 hours after 23:00, which is 08:00. The extra seconds come from
			// DRandom.Index with the bucket length in seconds, 10,800, as its argument.
			int selected = DRandom.Random(seleceds) * USER_HOTSPOT_BUCKET_SIZE;

			dateTime = GetNotifDayStart(GetCurrentDateTime()).AddDays(day).AddHours(selected).AddSeconds(DRandom.Index(USER_HOTSPOT_BUCKET_SIZE * 3600));

			return true;
		}

		protected override string GetContextId()
		{
			return $"UserHotSpot_d{day}";
		}

		const int USER_HOTSPOT_BUCKET_SIZE = 3;
		const int USER_HOTSPOT_MIN_BUCKET_COUNT_POSSIBLE = 2;

		/// <summary>
		/// Counts session starts per bucket by hours since the notification day start. Subtracting
		/// the negative DAY_OFFSET adds an hour, and the result wraps into [0, 24). So 23:30 maps
		/// to 0.5 (bucket 0) and 10:15 to 11.25 (bucket 3); 24 / 3 gives 8 buckets.
		/// </summary>
		static int[] GetBuckets()
		{
			int[] buckets = new int[Mathf.RoundToInt(24f / USER_HOTSPOT_BUCKET_SIZE)];

			List<DateTime> sessionStarts = NotificationManager.instance.GetSessionStarts();
			for (int i = 0; i < sessionStarts.Count; i++)
			{
				TimeSpan timeSpan = sessionStarts[i].TimeOfDay - DAY_OFFSET;
				float hour = (float) timeSpan.TotalHours;
				if (hour < 0)
					hour += 24;
				if (hour >= 24)
					hour -= 24;

				buckets[(int) (hour / USER_HOTSPOT_BUCKET_SIZE)]++;
			}

			return buckets;
		}
	}

	/// <summary>
	/// A notification day starts one hour before midnight, at 23:00 of the previous calendar day.
	/// The night is its first 10 hours, from 23:00 to 09:00.
	/// </summary>
	static readonly TimeSpan DAY_OFFSET = new(-1, 0, 0);
	static readonly TimeSpan NIGHT_DURATION = new(10, 0, 0);
	static readonly TimeSpan NIGHT_DELAYED_DURATION = new(1, 0, 0);
	/// <summary>
	/// Exclusive minimum gap between two scheduled notifications. START_MARGIN is how soon after
	/// now a new one may fire.
	/// </summary>
	static readonly TimeSpan NOTIF_MARGIN = new(0, 59, 0);
	static readonly TimeSpan START_MARGIN = new(0, 30, 0);

	static readonly DRandom.Domain<int> TITLE_EMOJI_COUNT_RANGE = new(1, 3);
	static readonly DRandom.Domain<int> TEXT_EMOJI_COUNT_RANGE = new(1, 4);

	static readonly TimeSpan HOTSPOT_DURATION = new(2, 0, 0);
	/// <summary>
	/// Lead time that a user hotspot window must have ahead of now.
	/// </summary>
	static readonly TimeSpan HOTSPOT_MARGIN = new(2, 0, 0);

	static readonly Color[] NOTIF_COLOR_PALETTE =
	{
		new(0.98f, 0.25f, 0.27f),
		new(0.95f, 0.45f, 0.17f),
		new(0.97f, 0.59f, 0.12f),
		new(0.98f, 0.52f, 0.29f),
		new(0.98f, 0.78f, 0.31f),
		new(0.56f, 0.75f, 0.43f),
		new(0.26f, 0.67f, 0.55f),
		new(0.3f, 0.56f, 0.56f),
		new(0.34f, 0.46f, 0.56f),
		new(0.15f, 0.49f, 0.63f)
	};

	static readonly Dictionary<Feel, string[]> EMOJIS = new()
	{
		{
			Feel.ALL,
			new []
			{
				"😂", "🤣", "😃", "😀", "😄", "😁", "🙃", "😌", "☺️", "😊", "😉", "🤠", "😜", "😋", "😝", "😛", "🤪", "😍", "😘", "🥰", "😻", "🤩", "🤗", "😎", "🥳",
				"🥺", "😞", "😩", "😖", "😢", "😥", "😭", "☹️", "🙁", "😟", "🤔", "😬", "😏", "😑", "😐", "😶", "🙄", "😒", "🤨", "🤐", "🧐", "🤢", "🥶", "🤮", "🥴",
				"😷", "😤", "😬", "🤕", "😖", "😡", "😠", "😱", "😨", "😰", "😳", "😵", "😮", "😯", "😲", "😧", "🤯", "😺", "😸", "😹", "😿", "😼", "😾", "🙀", "💞", "💕",
				"💓", "💘", "💖", "💗", "❤️", "💛", "🧡", "💚", "💙", "💔", "🕺", "💃", "🎉", "🎈", "🎄", "🎃", "🌹", "🎀", "💯", "⚽", "🏀", "🏅", "🥇", "🎖", "👑",
				"🏆", "✨", "🎁", "💥", "💣", "🔥", "🐽", "🦄", "🐘", "🐨", "🦞", "🦖", "🐙", "🐊", "🦁", "👽", "👻", "🐞", "🌞", "🌙", "💩", "🤡", "🙈", "👿", "😈",
				"💀", "☠️", "👺", "👹", "🍃", "🍂", "🌧", "🌱", "💧", "🌵", "🕸", "🎮", "🎯", "🚀", "💰", "🔱", "❌", "❗", "⏰", "🧠", "👁", "🎸", "🥁", "🎲", "🗡",
				"🧨", "👀"
			}
		},
		{
			Feel.JOYFUL,
			new[] {"😄", "😇", "😍", "🥰", "😛", "🤗", "😬", "😻"}
		},
		{
			Feel.COOL,
			new[] {"🤠", "😎", "👻", "😏", "🤩", "😉", "😈"}
		},
		{
			Feel.ACHIEVEMENT,
			new[] {"🔥", "🎖", "🏆", "⭐️", "🏅", "👑", "💯", "👏"}
		},
		{
			Feel.PRIZE,
			new[] {"🎁", "🎈", "🎉", "💰", "🤑", "💵", "🥳"}
		},
		{
			Feel.SAD,
			new[] {"🥺", "😩", "😵", "😟", "😢"}
		},
		{
			Feel.COMPETITIVE,
			new[] {"💪", "✌️", "🔥", "💯", "🏆", "😡", "😠"}
		},
		{
			Feel.HUNGRY,
			new[] {"😛", "😋", "🤤"}
		},
		{
			Feel.FRUSTRATED,
			new[] {"😥", "🤕", "🤯", "😡", "👿", "☠️", "😤", "😫"}
		},
		{
			Feel.SURPRISED,
			new[] {"🤨", "😳", "🤯", "😱", "😨", "🤐", "😲"}
		}
	};

	enum Expression
	{
		NAME,
		LEVEL,
		NEIGHBORS
	}

	/// <summary>
	/// Random fillers for {name}, {level} and {neighbors} placeholders, matched case-insensitively
	/// against Expression names.
	/// </summary>
	static readonly Dictionary<Expression, string[]> ARGS = new()
	{
		{
			Expression.NAME,
			new[]
			{
				"James", "John", "Robert", "Michael", "William", "David", "Richard", "Joseph", "Thomas", "Charles", "Mary", "Patricia", "Jennifer", "Linda", "Elizabeth",
				"Barbara", "Susan", "Jessica", "Sarah", "Karen", "Zhen", "Li", "Joy", "Bruce", "Chang"
			}
		},
		{
			Expression.LEVEL,
			new[]
			{
				"100", "200", "500", "1000", "2000", "5000"
			}
		},
		{
			Expression.NEIGHBORS,
			new[]
			{
				"5", "6", "7", "8", "9", "10", "11", "12", "13", "14", "15"
			}
		}
	};

	/// <summary>
	/// Mixed entries fall back through their children in order, for example a user hotspot and then
	/// reminders 6, 4 and 2 hours from now.
	/// </summary>
	static readonly StandardContext[] STANDARD_CONTEXTS =
	{
		new DailyHotSpot(1, 21), new WeeklyHotSpot(0, DayOfWeek.Saturday, 21), new Mixed(new StandardContext[] {new UserHotSpot(0), new Reminder(0, 6), new Reminder(0, 4), new Reminder(0, 2)}),
		new DailyHotSpot(2, 21), new WeeklyHotSpot(0, DayOfWeek.Sunday, 14), new Mixed(new StandardContext[] {new DailyHotSpot(0, 21), new Reminder(0, 6), new Reminder(0, 4), new Reminder(0, 2)}),
		new Mixed(new StandardContext[] {new UserHotSpot(1), new DailyHotSpot(1, 14)}),new Mixed(new StandardContext[] {new DailyHotSpot(0, 14), new Reminder(0, 6), new Reminder(0, 4), new Reminder(0, 2), new Reminder(0, 1)}),
		new Mixed(new StandardContext[] {new UserHotSpot(2), new DailyHotSpot(2, 14)}), new WeeklyHotSpot(0, DayOfWeek.Sunday, 21), new DailyHotSpot(3, 21), new DailyHotSpot(5, 21),
		new Mixed(new StandardContext[] {new Reminder(0, 6), new Reminder(0, 4), new Reminder(0, 2), new Reminder(0, 1)}), new WeeklyHotSpot(0, DayOfWeek.Saturday, 14), new Mixed(new StandardContext[] {new Reminder(0, 6), new Reminder(0, 4), new Reminder(0, 2), new Reminder(0, 1)}),
		new Mixed(new StandardContext[] {new UserHotSpot(3), new DailyHotSpot(3, 14)}), new Mixed(new StandardContext[] {new UserHotSpot(5), new DailyHotSpot(5, 14)}),	new Reminder(0, 6),
		new Reminder(0, 4), new Reminder(0, 2), new Reminder(0, 1), new Reminder(0, 8), new Reminder(0, 10), new Reminder(0, 12), new Reminder(0, 3), new Reminder(0, 5),

		new WeeklyHotSpot(0, DayOfWeek.Friday, 21), new WeeklyHotSpot(1, DayOfWeek.Saturday, 21), new WeeklyHotSpot(1, DayOfWeek.Sunday, 21), new WeeklyHotSpot(1, DayOfWeek.Saturday, 14),
		new WeeklyHotSpot(1, DayOfWeek.Sunday, 14), new WeeklyHotSpot(2, DayOfWeek.Saturday, 21), new WeeklyHotSpot(3, DayOfWeek.Saturday, 21),
		new WeeklyHotSpot(4, DayOfWeek.Saturday, 21), new WeeklyHotSpot(5, DayOfWeek.Saturday, 21), new WeeklyHotSpot(6, DayOfWeek.Saturday, 21), new WeeklyHotSpot(7, DayOfWeek.Saturday, 21),
		new WeeklyHotSpot(8, DayOfWeek.Saturday, 21), new WeeklyHotSpot(9, DayOfWeek.Saturday, 21), new WeeklyHotSpot(10, DayOfWeek.Saturday, 21), new WeeklyHotSpot(12, DayOfWeek.Saturday, 21),
		new WeeklyHotSpot(14, DayOfWeek.Saturday, 21), new WeeklyHotSpot(16, DayOfWeek.Saturday, 21), new WeeklyHotSpot(18, DayOfWeek.Saturday, 21), new WeeklyHotSpot(20, DayOfWeek.Saturday, 21),
		new WeeklyHotSpot(22, DayOfWeek.Saturday, 21), new WeeklyHotSpot(24, DayOfWeek.Saturday, 21)
	};

	/// <summary>
	/// Day and week caps for each playtime stage. GetLimitIndex picks the entry and never goes past
	/// the last one.
	/// </summary>
	static readonly Limit[] LIMIT_TABLE =
	{
		new(1, 5), new(2, 8), new(3, 12), new(4, 16), new(5, 16), new(5, 18), new(6, 20), new(6, 24)
	};

	public class Content
	{
		public readonly string id;
		public readonly string title;
		public readonly string text;
		public readonly string localizationId;
		public Color color;

		public Content(string id, string rawTitle, string rawText, string localizationId, Feel feel)
		{
			this.id = id;
			title = BuildString(rawTitle, feel, DRandom.Range(TITLE_EMOJI_COUNT_RANGE));
			text = BuildString(rawText, feel, DRandom.Range(TEXT_EMOJI_COUNT_RANGE));
			this.localizationId = localizationId;
			color = GetColor();
		}

		static string BuildString(string rawString, Feel feel, int emojiCount)
		{
			string result = "";

			// The evaluator replaces each {…}, so "Hi {name} {joyful}" could become "Hi Linda 😄",
			// and unknown names vanish. After that come a space and emojiCount emojis of the given
			// feel.
			result = Regex.Replace(rawString, @"\{([^}]*)\}", ExpressionEvaluator);

			if (emojiCount > 0)
			{
				result += " ";
				for (int i = 0; i < emojiCount; i++)
					result += GetEmoji(feel);
			}

			return result;
		}

		static string ExpressionEvaluator(Match match)
		{
			string expression = match.Value.Substring(1, match.Value.Length - 2);

			// Feel names are checked before Expression names, both case-insensitively. A name
			// found in neither becomes an empty string.
			if (Enum.GetNames(typeof(Feel)).Any(t => t.Equals(expression, StringComparison.OrdinalIgnoreCase)))
				return GetEmoji((Feel) Enum.Parse(typeof(Feel), expression, true));

			if (Enum.GetNames(typeof(Expression)).Any(t => t.Equals(expression, StringComparison.OrdinalIgnoreCase)))
				return GetArgument((Expression) Enum.Parse(typeof(Expression), expression, true));

			return "";
		}

		static Color GetColor()
		{
			return DRandom.Random(NOTIF_COLOR_PALETTE);
		}

		static string GetEmoji(Feel feel)
		{
			// A feel with no list, such as NONE, gives an empty string.
			if (!EMOJIS.ContainsKey(feel) || EMOJIS[feel].Length == 0)
				return "";
			return DRandom.Random(EMOJIS[feel]);
		}

		static string GetArgument(Expression expression)
		{
			if (!ARGS.ContainsKey(expression) || ARGS[expression].Length == 0)
				return "";
			return DRandom.Random(ARGS[expression]);
		}
	}

	[SerializeField] bool enabled = true;
	[SerializeField] bool requestAuthorizationOnAppLaunch;
	/// <summary>
	/// Read in order by GetLimitIndex, which stops at the first threshold not yet reached.
	/// </summary>
	[SerializeField] float[] playtimeMinutesThresholds;
	[SerializeField] StandardContent[] standardContents;

	bool permissionGranted;

	[Serializable]
	public class StandardContent
	{
		public string title;
		public string text;
		public string id;
		public Feel feel;

		int index;

		public void SetIndex(int index)
		{
			this.index = index;
		}

		public string GetContentId()
		{
			// Returns the position set by SetIndex, which stays 0 until GetStandardContents runs.
			return index.ToString();
		}

		public string GetLocalizedTitle()
		{
			// Looks up the id plus ".title" in the "Notifications" table, passing the serialized
			// title as the third argument.
			return LocalizationUtils.GetLocalizedString("Notifications", id + ".title", title);
		}

		public string GetLocalizedText()
		{
			return LocalizationUtils.GetLocalizedString("Notifications", id + ".text", text);
		}
	}

	[Serializable]
	public class Limit
	{
		public int day;
		public int week;

		public Limit(int day, int week)
		{
			this.day = day;
			this.week = week;
		}
	}

	public enum Feel
	{
		ALL,
		JOYFUL,
		COOL,
		ACHIEVEMENT,
		PRIZE,
		SAD,
		COMPETITIVE,
		HUNGRY,
		FRUSTRATED,
		SURPRISED,
		NONE
	}

	public static DateTime GetCurrentDateTime()
	{
		return DateTime.Now;
	}

	public Limit GetLimit()
	{
		int limitIndex = GetLimitIndex();
		if (limitIndex != -1)
			return LIMIT_TABLE[limitIndex];

		return new Limit(0, 0);
	}

	public StandardContext[] GetStandardContexts()
	{
		// Returns the shared static array itself, not a copy.
		return STANDARD_CONTEXTS;
	}

	public StandardContent[] GetStandardContents()
	{
		// Array Clone is shallow: the StandardContent objects are the serialized ones, so SetIndex
		// writes into them. Indices are set before shuffling, so GetContentId still reports each
		// item's position in the serialized array.
		StandardContent[] contents = (StandardContent[]) standardContents.Clone();
		for (int i = 0; i < contents.Length; i++)
		{
			contents[i].SetIndex(i);
		}

		// The order comes from DRandom.Shuffle with the seed supplied by NotificationManager.
		DRandom.Shuffle(contents, NotificationManager.instance.GetContentSeed());

		return contents;
	}

	public bool IsEnabled()
	{
		return enabled;
	}

	public bool GetRequestAuthorizationOnAppLaunch()
	{
		return requestAuthorizationOnAppLaunch;
	}

	public int GetLimitIndex()
	{
		double playtimeSeconds = PlaytimeManager.instance.GetPlaytimeSeconds();

		int limit;
		// Counts consecutive thresholds already reached, in minutes, capped at both the threshold
		// count and the last LIMIT_TABLE index. Thresholds {10, 60, 180} with 90 minutes played
		// give 2, so GetLimit returns Limit(3, 12).
		for (limit = 0; limit < playtimeMinutesThresholds.Length && limit < LIMIT_TABLE.Length - 1 && playtimeSeconds / 60 >= playtimeMinutesThresholds[limit]; limit++)
		{
		}

		return limit;
	}

	public int GetStandardContentsLength()
	{
		return standardContents.Length;
	}

	static bool AreLimitsViolated(Limit limit, List<DateTime> allDateTimes, DateTime newDateTime)
	{
		int allowedDay = limit.day;
		DateTime currentDateTime = GetCurrentDateTime();
		DateTime todayNotifDayStart = GetNotifDayStart(currentDateTime);
		DateTime todayNotifDayEnd = todayNotifDayStart.AddDays(1);
		// When the candidate falls in the current notification day, the daily cap is scaled by the
		// hours left until 23:00 over the 14 waking hours. A day cap of 4 at 16:00 leaves 7 hours,
		// and 4 × 7 / 14 = 2.
		if (todayNotifDayStart < newDateTime && newDateTime < todayNotifDayEnd)
			allowedDay = Mathf.RoundToInt(limit.day * (float) ((todayNotifDayEnd - currentDateTime).TotalHours / (TimeSpan.FromDays(1) - NIGHT_DURATION).TotalHours));

		DateTime dayStart = GetNotifDayStart(newDateTime);
		DateTime dayEnd = dayStart.AddDays(1);
		// Existing times strictly inside the candidate's notification day, plus the candidate
		// itself, must not exceed the allowance.
		if (allDateTimes.Count(dateTime => dayStart < dateTime && dateTime < dayEnd) + 1 > allowedDay)
			return true;

		int allowedWeek = limit.week;
		// Weeks are 7-day blocks counted from today's notification day start, not calendar weeks.
		// A candidate 9.5 days out gives floor(9.5 / 7) = 1, so it falls in days 7 to 14.
		DateTime weekStart = todayNotifDayStart.AddDays(Mathf.FloorToInt((float) (newDateTime - todayNotifDayStart).TotalDays / 7) * 7);
		DateTime weekEnd = weekStart.AddDays(7);
		if (allDateTimes.Count(dateTime => weekStart < dateTime && dateTime < weekEnd) + 1 > allowedWeek)
			return true;

		return false;
	}

	static bool ArePoliciesViolated(List<DateTime> allDateTimes, DateTime newDateTime)
	{
		DateTime marginStart = newDateTime - NOTIF_MARGIN;
		DateTime marginEnd = newDateTime + NOTIF_MARGIN;
		// Rejects the candidate if any existing time lies less than 59 minutes away on either
		// side.
		if (allDateTimes.Any(dateTime => marginStart < dateTime && dateTime < marginEnd))
			return true;

		DateTime start = GetNotifDayStart(newDateTime);
		DateTime end = start + NIGHT_DURATION;
		// Night check: strictly between the notification day start and 10 hours later, that is,
		// 23:00 to 09:00.
		if (start < newDateTime && newDateTime < end)
			return true;

		// Rejects candidates less than 30 minutes from now.
		if (GetCurrentDateTime() + START_MARGIN > newDateTime)
			return true;

		return false;
	}

	/// <summary>
	/// Maps a time to the 23:00 that opens its notification day. It tests the window starting the
	/// evening before the time's date, then the window starting that evening. So 10:00 on the 5th
	/// gives 23:00 on the 4th, and 23:30 on the 5th gives 23:00 on the 5th.
	/// </summary>
	static DateTime GetNotifDayStart(DateTime dateTime)
	{
		DateTime start = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day) + DAY_OFFSET;
		DateTime end = start.AddDays(1);
		if (start < dateTime && dateTime < end)
			return start;

		start = start.AddDays(1);
		end = start.AddDays(1);
		if (start < dateTime && dateTime < end)
			return start;

		return start.AddDays(-2);
	}
}
