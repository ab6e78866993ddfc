/*
 * Shared data-layer helpers: exception logging, conversion between Unix-second timestamps and
 * local times, lenient value conversion, and comma lists for SQL IN clauses.
 */
using VALNOTRA.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
namespace VALNOTRA.MaterialDataAccess
{
	internal static class DbHelper
	{
		private const string DbLogName = "DalException";
		/// <summary>
		/// Registers the exception logger the first time the log service has none under that name.
		/// </summary>
		public static void DbRecordLog(Exception ex)
		{
			LogHandler logger = LogHandlerService.GetLogger(DbLogName);
			if (logger == null)
			{
				LogHandlerService.RegisterLogger(DbLogName);
				logger = LogHandlerService.GetLogger(DbLogName);
			}
			logger.WriteLog(ex.ToString());
		}
		/// <summary>
		/// Appending seven zeros multiplies the seconds by 10,000,000 ticks per second, e.g. "90"
		/// becomes 900,000,000 ticks, which is 90 seconds after the local-time epoch.
		/// </summary>
		public static DateTime GetNoralTimeFromTimeStamp(string timeStamp)
		{
			DateTime epoch = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
			long ticks = long.Parse(timeStamp + "0000000");
			TimeSpan offset = new TimeSpan(ticks);
			return epoch.Add(offset);
		}
		/// <summary>
		/// The cast to int drops fractional seconds, so 90.7 seconds past the epoch gives 90.
		/// </summary>
		public static int ConvertDateTimeToTimeStamp(DateTime time)
		{
			DateTime epoch = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
			return (int)(time - epoch).TotalSeconds;
		}
		/// <summary>
		/// value must not be null, because ToString is called on it. DBNull gives an empty string and
		/// so yields 0, "", false or 0f. Any other type returns "".
		/// </summary>
		public static object ConvertOrDefault(object value, Type type)
		{
			if (type == typeof(int))
			{
				return string.IsNullOrEmpty(value.ToString()) ? 0 : int.Parse(value.ToString());
			}
			if (type == typeof(string))
			{
				return string.IsNullOrEmpty(value.ToString()) ? "" : value.ToString();
			}
			if (type == typeof(bool))
			{
				return !string.IsNullOrEmpty(value.ToString()) && bool.Parse(value.ToString());
			}
			if (type == typeof(float))
			{
				return string.IsNullOrEmpty(value.ToString()) ? 0f : float.Parse(value.ToString());
			}
			return "";
		}
		/// <summary>
		/// Example: 3, 7, 9 gives "3,7,9". The sequence is enumerated more than once, so it must
		/// yield the same items each time.
		/// </summary>
		public static string Concat<T>(this IEnumerable<T> ids)
		{
			if (ids == null || !ids.Any())
			{
				return string.Empty;
			}
			StringBuilder stringBuilder = new StringBuilder(ids.Count());
			IEnumerator<T> enumerator = ids.GetEnumerator();
			enumerator.MoveNext();
			while (true)
			{
				stringBuilder.Append(enumerator.Current);
				if (!enumerator.MoveNext())
				{
					break;
				}
				stringBuilder.Append(',');
			}
			return stringBuilder.ToString();
		}
		/// <summary>
		/// Skips null or empty items and doubles embedded quotes: "a", "", "o'k" gives 'a','o''k'.
		/// </summary>
		public static string ConcatString(IEnumerable<string> texts)
		{
			if (texts == null || !texts.Any())
			{
				return string.Empty;
			}
			StringBuilder stringBuilder = new StringBuilder(texts.Count());
			IEnumerator<string> enumerator = texts.GetEnumerator();
			bool hasCurrent = enumerator.MoveNext();
			while (hasCurrent)
			{
				if (!string.IsNullOrEmpty(enumerator.Current))
				{
					if (stringBuilder.Length > 0)
					{
						stringBuilder.Append(',');
					}
					stringBuilder.Append("'");
					stringBuilder.Append(enumerator.Current.Replace("'", "''"));
					stringBuilder.Append("'");
				}
				hasCurrent = enumerator.MoveNext();
			}
			return stringBuilder.ToString();
		}
	}
}
