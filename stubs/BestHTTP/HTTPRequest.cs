// Small working replacement for the BestHTTP client (requests, responses, manager), over System.Net.Http.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace BestHTTP
{
	public enum HTTPMethods { Get, Post, Delete, Patch }
	public enum HTTPRequestStates { Initial, Processing, Finished, Error, Aborted, ConnectionTimedOut, TimedOut }
	public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

	public class HTTPProxy
	{
		public Uri Address { get; }
		public HTTPProxy(Uri address) { Address = address; }
	}

	public class HTTPLogger
	{
		public virtual void Log(string msg) { Console.WriteLine("[BestHTTP] " + msg); }
	}

	public static class HTTPUpdateDelegator
	{
		// true: callbacks run on worker threads, one at a time as on BestHTTP's own update thread; false: HTTPManager.OnUpdate delivers them.
		public static volatile bool IsThreaded;
	}

	public class HTTPResponse
	{
		public int StatusCode { get; internal set; }
		public string Message { get; internal set; }
		public byte[] Data { get; internal set; }
		public bool IsSuccess => StatusCode >= 200 && StatusCode < 300;
		public string DataAsText => Data == null ? null : Encoding.UTF8.GetString(Data);
	}

	public class HTTPRequest
	{
		public Uri Uri { get; }
		internal HTTPMethods MethodType;
		public byte[] RawData;
		public Authentication.Credentials Credentials;
		public TimeSpan Timeout = TimeSpan.FromSeconds(60);
		public bool DisableCache;
		internal OnRequestFinishedDelegate Callback;
		public HTTPRequestStates State { get; internal set; }
		public Exception Exception { get; internal set; }
		internal HTTPResponse Response;
		internal readonly List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();
		internal List<KeyValuePair<string, string>> Fields;

		public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) : this(uri, HTTPMethods.Get, callback) { }
		public HTTPRequest(Uri uri, HTTPMethods method, OnRequestFinishedDelegate callback) { Uri = uri; MethodType = method; Callback = callback; }

		public void AddHeader(string name, string value) { Headers.Add(new KeyValuePair<string, string>(name, value)); }
		public void SetHeader(string name, string value) { Headers.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase)); AddHeader(name, value); }
		// Fields are sent form-urlencoded.
		public void AddField(string name, string value) { (Fields ??= new List<KeyValuePair<string, string>>()).Add(new KeyValuePair<string, string>(name, value)); }
		public HTTPRequest Send() { HTTPManager.SendRequest(this); return this; }
	}

	public static class HTTPManager
	{
		public static HTTPProxy Proxy;
		public static HTTPLogger Logger = new HTTPLogger();
		// Host redirects for tests: host (or "*") -> "127.0.0.1:port"; when non-empty it replaces TORDELIN_HOSTS.
		public static readonly Dictionary<string, string> HostMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		static HttpClient client;
		static readonly object gate = new object(), delivering = new object();
		static readonly ConcurrentQueue<HTTPRequest> finished = new ConcurrentQueue<HTTPRequest>();

		// Builds the shared client with the current Proxy.
		public static void Setup()
		{
			var h = new SocketsHttpHandler { UseCookies = false, AutomaticDecompression = DecompressionMethods.All, ConnectTimeout = TimeSpan.FromSeconds(20) };
			if (Proxy != null) { h.Proxy = new WebProxy(Proxy.Address); h.UseProxy = true; }
			lock (gate) client = new HttpClient(h) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
		}

		// Main-thread pump: the host calls this every frame; it delivers finished requests when not threaded.
		public static void OnUpdate()
		{
			while (finished.TryDequeue(out var r)) Deliver(r);
		}

		static void Deliver(HTTPRequest r)
		{
			try { r.Callback?.Invoke(r, r.Response); }
			catch (Exception e) { Logger?.Log("callback of " + r.Uri + " threw: " + e); }
		}

		internal static void SendRequest(HTTPRequest r)
		{
			lock (gate) if (client == null) Setup();
			r.State = HTTPRequestStates.Processing;
			Task.Run(async () =>
			{
				using (var cts = new CancellationTokenSource(r.Timeout))
				{
					try { r.Response = await Run(r, cts.Token); r.State = HTTPRequestStates.Finished; }
					catch (OperationCanceledException) when (cts.IsCancellationRequested) { r.State = HTTPRequestStates.TimedOut; }
					catch (Exception e) { r.Exception = e; r.State = HTTPRequestStates.Error; Logger?.Log(r.Uri + ": " + e.Message); }
				}
				if (!HTTPUpdateDelegator.IsThreaded) finished.Enqueue(r);
				else lock (delivering) Deliver(r);
			});
		}

		static async Task<HTTPResponse> Run(HTTPRequest r, CancellationToken ct)
		{
			var m = new HttpRequestMessage(new HttpMethod(r.MethodType.ToString().ToUpperInvariant()), HostRedirect.Apply(r.Uri));
			if (r.Fields != null) m.Content = new FormUrlEncodedContent(r.Fields);
			else if (r.RawData != null) m.Content = new ByteArrayContent(r.RawData);
			foreach (var h in r.Headers)
				if (!m.Headers.TryAddWithoutValidation(h.Key, h.Value) && m.Content != null) { m.Content.Headers.Remove(h.Key); m.Content.Headers.TryAddWithoutValidation(h.Key, h.Value); }
			if (r.Credentials != null)
				m.Headers.TryAddWithoutValidation("Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(r.Credentials.UserName + ":" + r.Credentials.Password)));
			if (r.DisableCache) m.Headers.TryAddWithoutValidation("Cache-Control", "no-cache");
			HttpClient c;
			lock (gate) c = client;
			using (var resp = await c.SendAsync(m, ct))
				return new HTTPResponse { StatusCode = (int)resp.StatusCode, Message = resp.ReasonPhrase, Data = await resp.Content.ReadAsByteArrayAsync(ct) };
		}
	}

	// Points fixed hosts at the stand-in server: TORDELIN_HOSTS="host=127.0.0.1:port;*=127.0.0.1:port",
	// or HTTPManager.HostMap. A mapped request goes to http://<target> with the same path and query.
	static class HostRedirect
	{
		internal static Uri Apply(Uri u)
		{
			var map = HTTPManager.HostMap.Count > 0 ? HTTPManager.HostMap : EnvMap();
			// An exact host entry wins over "*". A mapped request loses its original scheme and
			// port, and BestHTTP itself does no such redirect. While HostMap is empty,
			// TORDELIN_HOSTS is parsed again on every request.
			if (!(map.TryGetValue(u.Host, out var target) || map.TryGetValue("*", out target))) return u;
			return new Uri("http://" + target + u.PathAndQuery);
		}

		static Dictionary<string, string> EnvMap()
		{
			var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (var p in (Environment.GetEnvironmentVariable("TORDELIN_HOSTS") ?? "").Split(';'))
			{
				int i = p.IndexOf('=');
				if (i > 0) d[p.Substring(0, i).Trim()] = p.Substring(i + 1).Trim();
			}
			return d;
		}
	}
}
