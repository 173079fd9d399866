/*
 * Converts Unix seconds to a UTC DateTime and formats a count of seconds as hours, minutes and
 * seconds.
 */
using System;

namespace ValnoVia.Core
{
	public static class KTime
	{
		static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public static DateTime FromUnixTime(long seconds)
		{
			return Epoch.AddSeconds(seconds);
		}

		public static DateTime FromPosixTime(double seconds)
		{
			return Epoch.AddSeconds(seconds);
		}

		// "h:mm:ss"
		public static string ts2HMS(long seconds)
		{
			// 3725 seconds gives "1:02:05"; hours are not wrapped at 24.
			return string.Format("{0}:{1:00}:{2:00}", seconds / 3600, seconds / 60 % 60, seconds % 60);
		}
	}
}
