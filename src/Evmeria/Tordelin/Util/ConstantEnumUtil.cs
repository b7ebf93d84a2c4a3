using System;

namespace Evmeria.Tordelin.Util
{
	/// <summary>
	/// Enums travel as their member names (query values, prefs, JSON strings).
	/// </summary>
	public static class ConstantEnumUtil
	{
		public static string EnumAsString<T>(T value) where T : struct
		{
			return value.ToString();
		}

		/// <summary>
		/// Case is ignored; a null, empty or unknown name gives the enum's zero value (its Unknown).
		/// </summary>
		public static T ParseEnum<T>(this string name) where T : struct
		{
			T value;
			if (string.IsNullOrEmpty(name) || !Enum.TryParse(name.Trim(), true, out value))
				return default(T);
			return value;
		}
	}
}
