// Small working replacement for the YoutubeLight library: reads stream lists and video details from the video site's watch page over BestHTTP.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using BestHTTP;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace YoutubeLight
{
	public enum VideoType { Mp4, Unknown }

	public class VideoInfo
	{
		public VideoType VideoType;
		public int Resolution;
		public string DownloadUrl;
		public bool RequiresDecryption;
		internal string Signature, SignatureParam, PlayerUrl;
	}

	public class YoutubeSnippet
	{
		public string title, channelTitle, description;
	}

	public class YoutubeData
	{
		public YoutubeSnippet snippet;
	}

	public static class HTTPHelperYoutube
	{
		// Query parameters of a URL (or of a bare query string), unescaped.
		public static Dictionary<string, string> ParseQueryString(string s)
		{
			int q = s.IndexOf('?');
			return Query(q < 0 ? s : s.Substring(q + 1));
		}

		internal static Dictionary<string, string> Query(string s)
		{
			var d = new Dictionary<string, string>();
			foreach (var kv in s.Split('&'))
			{
				if (kv.Length == 0) continue;
				int e = kv.IndexOf('=');
				d[Uri.UnescapeDataString(e < 0 ? kv : kv.Substring(0, e))] = e < 0 ? "" : Uri.UnescapeDataString(kv.Substring(e + 1).Replace('+', ' '));
			}
			return d;
		}
	}

	// One GET whose result a coroutine polls; callbacks may arrive on any thread.
	class Fetch
	{
		public volatile bool Done;
		public string Body, Error;
		public Fetch(string url)
		{
			new HTTPRequest(new Uri(url), (q, p) =>
			{
				if (p != null && p.IsSuccess) Body = p.DataAsText;
				else Error = p != null ? "HTTP " + p.StatusCode + " " + p.Message : (q.Exception != null ? q.Exception.Message : q.State.ToString());
				Done = true;
			}).Send();
		}

		internal const string Site = "https://www.youtube.com";

		// The page's "ytInitialPlayerResponse = {...}" object.
		internal static JObject PlayerResponse(string html)
		{
			var m = Regex.Match(html ?? "", @"ytInitialPlayerResponse\s*=\s*\{");
			return m.Success ? JObject.Load(new JsonTextReader(new StringReader(html.Substring(m.Index + m.Length - 1)))) : null;
		}
	}

	public class RequestResolver : MonoBehaviour
	{
		public List<VideoInfo> videoInfos;
		public string requestError;

		public static bool TryNormalizeYoutubeUrl(string url, out string normalizedUrl)
		{
			var m = Regex.Match(url ?? "", @"youtu(?:\.be/|be(?:-nocookie)?\.com/(?:.*[?&]v=|embed/|v/|shorts/))([\w-]+)");
			normalizedUrl = m.Success ? Fetch.Site + "/watch?v=" + m.Groups[1].Value : null;
			return m.Success;
		}

		// Fetches the watch page and fills videoInfos (muxed formats) or requestError, then calls callback.
		// Callers pass decryptionNeeded false and decrypt the chosen format with DecryptDownloadUrl.
		public IEnumerator GetDownloadUrls(Action callback, string url, bool decryptionNeeded)
		{
			videoInfos = null;
			requestError = null;
			if (!TryNormalizeYoutubeUrl(url, out var watchUrl)) { requestError = "URL is not a valid youtube URL!"; callback(); yield break; }
			var f = new Fetch(watchUrl);
			while (!f.Done) yield return null;
			requestError = f.Error;
			if (f.Error == null)
			{
				try { videoInfos = Parse(f.Body); }
				catch (Exception e) { requestError = "Bad watch page: " + e.Message; }
			}
			callback();
		}

		List<VideoInfo> Parse(string html)
		{
			var pr = Fetch.PlayerResponse(html);
			var formats = pr?["streamingData"]?["formats"] as JArray;
			if (formats == null) { requestError = (string)pr?["playabilityStatus"]?["reason"] ?? "Video info not found"; return null; }
			var player = Regex.Match(html, @"""jsUrl""\s*:\s*""([^""]+)""").Groups[1].Value;
			var list = new List<VideoInfo>();
			foreach (var fm in formats)
			{
				var mime = (string)fm["mimeType"] ?? "";
				var label = Regex.Match((string)fm["qualityLabel"] ?? "", @"\d+");
				var info = new VideoInfo
				{
					VideoType = mime.StartsWith("video/mp4") ? VideoType.Mp4 : VideoType.Unknown,
					Resolution = label.Success ? int.Parse(label.Value) : (int?)fm["height"] ?? 0,
					DownloadUrl = (string)fm["url"],
				};
				var cipher = (string)(fm["signatureCipher"] ?? fm["cipher"]);
				if (cipher != null)
				{
					var c = HTTPHelperYoutube.Query(cipher);
					c.TryGetValue("url", out info.DownloadUrl);
					c.TryGetValue("s", out info.Signature);
					info.SignatureParam = c.TryGetValue("sp", out var sp) ? sp : "signature";
					info.PlayerUrl = player;
					info.RequiresDecryption = true;
				}
				list.Add(info);
			}
			return list;
		}

		// Deciphers the signature with the page's player script and calls callback with the usable URL (null on failure).
		public IEnumerator DecryptDownloadUrl(Action<string> callback, VideoInfo info)
		{
			if (info.RequiresDecryption)
			{
				var f = new Fetch(new Uri(new Uri(Fetch.Site), info.PlayerUrl).AbsoluteUri);
				while (!f.Done) yield return null;
				try
				{
					if (f.Error != null) throw new Exception(f.Error);
					info.DownloadUrl += (info.DownloadUrl.Contains("?") ? "&" : "?") + info.SignatureParam + "=" + Uri.EscapeDataString(Decipher(f.Body, info.Signature));
					info.RequiresDecryption = false;
				}
				catch (Exception e) { requestError = "Decrypt failed: " + e.Message; }
			}
			callback(info.RequiresDecryption ? null : info.DownloadUrl);
		}

		// The player's decipher function reads: a=a.split("");Obj.x(a,1);...;return a.join(""), with
		// var Obj={x:function(a,b){...}} whose members reverse, splice (drop the first b) or swap a[0] with a[b%a.length].
		static string Decipher(string js, string s)
		{
			var body = Regex.Match(js, @"a=a\.split\(""""\);(.+?)return a\.join\(""""\)").Groups[1].Value;
			var a = new List<char>(s);
			foreach (Match c in Regex.Matches(body, @"([\w$]+)\.([\w$]+)\(a,(\d+)\)"))
			{
				var obj = Regex.Match(js, @"var " + Regex.Escape(c.Groups[1].Value) + @"=\{(.+?)\};", RegexOptions.Singleline).Groups[1].Value;
				var fn = Regex.Match(obj, Regex.Escape(c.Groups[2].Value) + @":function\([^)]*\)\{([^}]*)\}").Groups[1].Value;
				int n = int.Parse(c.Groups[3].Value);
				if (fn.Contains("reverse")) a.Reverse();
				else if (fn.Contains("splice")) a.RemoveRange(0, n);
				else { int j = n % a.Count; (a[0], a[j]) = (a[j], a[0]); }
			}
			return new string(a.ToArray());
		}
	}

	public class YoutubeAPIManager : MonoBehaviour
	{
		// Reads title, channel and description from the watch page; callback runs only on success.
		public void GetVideoData(string id, Action<YoutubeData> callback)
		{
			StartCoroutine(Get(id, callback));
		}

		IEnumerator Get(string id, Action<YoutubeData> callback)
		{
			var f = new Fetch(Fetch.Site + "/watch?v=" + Uri.EscapeDataString(id ?? ""));
			while (!f.Done) yield return null;
			JToken vd = null;
			try { vd = f.Error == null ? Fetch.PlayerResponse(f.Body)?["videoDetails"] : null; }
			catch (Exception e) { f.Error = e.Message; }
			if (vd == null) { Debug.LogWarning("[YoutubeLight] no video data for " + id + ": " + (f.Error ?? "not found")); yield break; }
			callback(new YoutubeData { snippet = new YoutubeSnippet { title = (string)vd["title"], channelTitle = (string)vd["author"], description = (string)vd["shortDescription"] } });
		}
	}
}
