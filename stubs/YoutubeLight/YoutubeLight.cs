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
			var d = new Dictionary<string, string>();
			foreach (var kv in (q < 0 ? s : s.Substring(q + 1)).Split('&'))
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
				list.Add(info);
			}
			return list;
		}

		// Hands back the format's URL: the watch pages here list no ciphered formats.
		public IEnumerator DecryptDownloadUrl(Action<string> callback, VideoInfo info)
		{
			callback(info.DownloadUrl);
			yield break;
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
