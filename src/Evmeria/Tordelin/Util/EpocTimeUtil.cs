// Callers use these without naming the namespace; the global using brings it everywhere.
global using Evmeria.Tordelin.Util;
using System;

namespace Evmeria.Tordelin.Util
{
	/// <summary>
	/// Backend times are Unix epoch seconds (UTC).
	/// </summary>
	public static class EpocTimeUtil
	{
		public static DateTime FromUnixTime(this long seconds)
		{
			return DateTime.UnixEpoch.AddSeconds(seconds);
		}

		/// <summary>
		/// Whole seconds; an unspecified kind counts as UTC, a local time is converted first.
		/// </summary>
		public static long ToUnixTime(DateTime date)
		{
			if (date.Kind == DateTimeKind.Local)
				date = date.ToUniversalTime();
			return (long)(date - DateTime.UnixEpoch).TotalSeconds;
		}
	}
}
