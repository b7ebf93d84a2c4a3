// Stand-in for the Fabric Crashlytics and Answers services: records nothing, logs to UnityEngine.Debug.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Fabric.Crashlytics
{
	public static class Crashlytics
	{
		public static void RecordCustomException(string name, string reason, string stackTraceString) { Debug.LogWarning("[Crashlytics] " + name + ": " + reason + "\n" + stackTraceString); }
		/// <summary>
		/// Keys are only logged here, so no later crash report carries them, unlike Crashlytics.
		/// </summary>
		public static void SetKeyValue(string key, string value) { Debug.Log("[Crashlytics] " + key + "=" + value); }
	}
}

namespace Fabric.Answers
{
	public static class Answers
	{
		public static void LogCustom(string eventName, Dictionary<string, object> customAttributes = null)
		{
			Debug.Log("[Answers] " + eventName + (customAttributes == null ? "" : " " + string.Join(", ", customAttributes.Select(kv => kv.Key + "=" + kv.Value))));
		}
	}
}
