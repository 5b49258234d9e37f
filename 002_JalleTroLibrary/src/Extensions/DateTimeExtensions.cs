/*
 * Converts between DateTime and milliseconds since the Unix epoch in UTC; FromMilliseconds returns
 * local time, and TotalMilliseconds converts to UTC before subtracting.
 */
using System;

namespace JalleTro.Library.Extensions
{
	public static class DateTimeExtensions
	{
		public static DateTime FromMilliseconds(this double milliseconds)
		{
			var dateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

			dateTime = dateTime.AddMilliseconds(milliseconds);

			return dateTime.ToLocalTime();
		}

		public static long TotalMilliseconds(this DateTime datetime)
		{
			return (long)(datetime.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
		}
	}
}
