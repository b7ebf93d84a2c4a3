// Stand-in for the Unity engine's static services (Debug, PlayerPrefs, Application, Resources, Screen, SystemInfo, Input, QualitySettings, WWW, GUI): plain working versions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace UnityEngine
{
	enum LogType { Error, Warning, Log, Exception }

	public static class Debug
	{
		static readonly object gate = new object();
		static void Write(LogType t, string msg)
		{
			lock (gate)
			{
				var w = StandIn.Log ?? Console.Out;
				w.WriteLine((t == LogType.Log ? "[log] " : t == LogType.Warning ? "[warn] " : "[error] ") + msg);
				w.Flush();
			}
		}
		public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null");
		public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
		public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null");
		public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
		public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null");
		public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
		public static void LogException(Exception e)
		{
			lock (StandIn.Exceptions) StandIn.Exceptions.Add(e);
			Write(LogType.Exception, e.ToString());
		}
	}

	// Kept as JSON in persistentDataPath/playerprefs.json, loaded on first use and written on every change.
	public static class PlayerPrefs
	{
		static Dictionary<string, object> prefs;
		static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");
		static Dictionary<string, object> Prefs
		{
			get
			{
				if (prefs != null) return prefs;
				try { prefs = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) : null; }
				catch (Exception e) { Debug.LogWarning("PlayerPrefs unreadable: " + e.Message); }
				return prefs ??= new Dictionary<string, object>();
			}
		}
		internal static void Reload() { lock (FilePathLock) prefs = null; }
		static readonly object FilePathLock = new object();
		static void Set(string key, object v) { lock (FilePathLock) { Prefs[key] = v; Save(); } }
		static object Get(string key) { lock (FilePathLock) return Prefs.TryGetValue(key, out var v) ? v : null; }
		public static void SetInt(string key, int value) => Set(key, (long)value);
		public static void SetString(string key, string value) => Set(key, value);
		public static int GetInt(string key, int defaultValue = 0) => Get(key) is long l ? (int)l : defaultValue;
		public static string GetString(string key, string defaultValue = "") => Get(key) is string s ? s : defaultValue;
		public static bool HasKey(string key) { lock (FilePathLock) return Prefs.ContainsKey(key); }
		public static void DeleteKey(string key) { lock (FilePathLock) { if (Prefs.Remove(key)) Save(); } }
		public static void Save()
		{
			lock (FilePathLock)
			{
				if (prefs == null) return;
				Directory.CreateDirectory(Application.persistentDataPath);
				File.WriteAllText(FilePath, JsonConvert.SerializeObject(prefs, Formatting.Indented));
			}
		}
	}

	public enum RuntimePlatform { Android = 11 }

	public static class Application
	{
		static string data, cache;
		static string Default(string sub) { var d = Path.Combine(Path.GetTempPath(), "unity-standin", sub); Directory.CreateDirectory(d); return d; }
		public static string persistentDataPath { get => data ??= Default("data"); internal set => data = value; }
		public static string temporaryCachePath { get => cache ??= Default("cache"); internal set => cache = value; }
		/// <summary>
		/// Always Android in this stub, whatever the host runs on; Unity reports the platform the
		/// player actually runs on.
		/// </summary>
		public static RuntimePlatform platform => RuntimePlatform.Android;
		/// <summary>
		/// A fixed value here; Unity returns the version set in the project's player settings.
		/// </summary>
		public static string version => "1.0";
		/// <summary>
		/// Only records the request; Unity closes the player.
		/// </summary>
		public static void Quit() => StandIn.QuitRequested = true;
	}

	public sealed class TextAsset : Object
	{
		public byte[] bytes { get; }
		public string text => Encoding.UTF8.GetString(bytes);
		internal TextAsset(byte[] bytes) { this.bytes = bytes; }
	}

	// Reads files under <app dir>/Resources; a path names a file without its extension.
	public static class Resources
	{
		public static T Load<T>(string path) where T : Object
		{
			// Any type other than TextAsset gives null in this stub, unlike Unity, which loads any
			// asset type from a Resources folder.
			if (!typeof(T).IsAssignableFrom(typeof(TextAsset))) return null;
			var full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			var dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir)) return null;
			var f = Directory.GetFiles(dir).Where(x => Path.GetFileNameWithoutExtension(x) == Path.GetFileName(full) && !x.EndsWith(".meta")).OrderBy(x => x).FirstOrDefault();
			return f == null ? null : new TextAsset(File.ReadAllBytes(f)) { name = Path.GetFileName(full) } as T;
		}
	}

	// The host may set the screen size.
	public static class Screen
	{
		public static int width { get; set; } = 1920;
		public static int height { get; set; } = 1080;
	}

	public static class SystemInfo
	{
		/// <summary>
		/// Fixed strings in this stub; Unity reports the actual device.
		/// </summary>
		public static string deviceModel => "Pixel stand-in";
		public static string deviceName => "stand-in";
	}

	public static class QualitySettings { public static int antiAliasing { get; set; } = 2; }

	public enum KeyCode { None = 0, Escape = 27 }

	// The host presses and releases keys with SetKey before a frame; GetKeyUp is true for the frame after a release.
	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		public static void SetKey(KeyCode key, bool pressed)
		{
			if (pressed) held.Add(key);
			else if (held.Remove(key)) up.Add(key);
		}
		public static bool GetKeyUp(KeyCode key) => up.Contains(key);
		internal static void EndFrame() => up.Clear();
	}

	public static class WWW
	{
		public static string EscapeURL(string s, Encoding e) => System.Web.HttpUtility.UrlEncode(s, e);
		public static string UnEscapeURL(string s, Encoding e) => System.Web.HttpUtility.UrlDecode(s, e);
	}

	// Immediate-mode GUI draws nothing. Set by the host (commands gui, type): the next Button with label Pressed
	// returns true, the next TextField gets Typed; otherwise buttons are not pressed and text fields keep their text.
	public static class GUI
	{
		public static string Pressed, Typed;
		public static bool Button(Rect position, string text) { if (text != Pressed) return false; Pressed = null; return true; }
		public static string TextField(Rect position, string text, int maxLength)
		{
			if (Typed == null) return text;
			text = Typed.Length > maxLength ? Typed.Substring(0, maxLength) : Typed;
			Typed = null;
			return text;
		}
	}
}
