// Stand-in for Unity's Android bridge (UnityEngine.AndroidJavaObject/Class/Proxy, AndroidJNI): no Java VM; a small table answers the Java calls this app makes as a device would, other calls log and return default.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public struct jvalue { public IntPtr l; }

	public class AndroidJavaObject : IDisposable
	{
		const string Fragment = "team.evmeria.tordelinunity.gvr.iapsupport.GvrIapFragment";
		static readonly AndroidJavaObject activity = new AndroidJavaObject("android.app.Activity");
		readonly string cls;
		readonly Dictionary<string, object> state = new Dictionary<string, object>();
		bool playing, rendered; // android.media.MediaPlayer: a clock only, no media is decoded
		int posMs, durMs; // the length is the source's "duration=<seconds>" query value, else 60 s
		static readonly List<AndroidJavaObject> players = new List<AndroidJavaObject>();
		float startedAt;

		public AndroidJavaObject(string className, params object[] args) { cls = className.Replace('/', '.'); }
		public IntPtr GetRawObject() { return new IntPtr(1); }
		public IntPtr GetRawClass() { return new IntPtr(1); }
		public void Dispose() { }
		public override string ToString() { return cls; }
		public void Call(string methodName, params object[] args) { Answer(methodName, args); }
		public T Call<T>(string methodName, params object[] args) { return As<T>(Answer(methodName, args)); }
		public T CallStatic<T>(string methodName, params object[] args) { return As<T>(Answer(methodName, args)); }
		public T GetStatic<T>(string fieldName) { return As<T>(Answer(fieldName, null)); }
		static T As<T>(object o) { return o is T t ? t : default(T); }

		object Answer(string m, object[] a)
		{
			switch (cls + "." + m)
			{
				case "com.unity3d.player.UnityPlayer.currentActivity": return activity;
				case "android.app.Activity.startActivity": Debug.Log("[Android] startActivity " + a[0] + ": no other app here"); return null;
				case "android.content.Intent.setFlags":
				case "android.content.Intent.setComponent":
				case "android.content.Intent.setData":
				case "android.content.Intent.putExtra": return this;
				case "android.net.Uri.parse": return new AndroidJavaObject("android.net.Uri", a);
				case "java.lang.System.getProperty": return null; // no proxy (nor other property) is set on this device
				case Fragment + ".getInstance": return new AndroidJavaObject(Fragment, a);
				case Fragment + ".requestIap":
					// Google sign-in answers with a stand-in account without premium; the billing checkout is cancelled: unpaid.
					var cb = a[6] as AndroidJavaProxy;
					AndroidJavaProxy.Later(() => {
						cb.Invoke("OnLoginResult", true, null, "100000000000000000001", "standin-id-token", "standin@example.com", string.Empty, "Stand-in User");
						cb.Invoke("OnPremiumCheck", false);
						cb.Invoke("OnIapResult", false, "Purchase cancelled by the user.", null);
					});
					return null;
			}
			if (cls == "android.media.MediaPlayer")
				switch (m)
				{
					case "setOnPreparedListener": case "setOnInfoListener": case "setOnErrorListener":
					case "setOnCompletionListener": case "setOnSeekCompleteListener": state[m] = a[0]; return null;
					case "setDataSource":
						posMs = 0;
						var d = System.Text.RegularExpressions.Regex.Match(a[0] as string ?? "", @"[?&]duration=(\d+)");
						durMs = d.Success ? int.Parse(d.Groups[1].Value) * 1000 : 60000;
						if (!players.Contains(this)) players.Add(this);
						return null;
					case "prepareAsync": rendered = false; Fire("setOnPreparedListener", "onPrepared", this); return null;
					case "start":
						if (!playing) { playing = true; startedAt = Time.time; if (posMs >= durMs) posMs = 0; }
						if (!rendered) { rendered = true; Fire("setOnInfoListener", "onInfo", this, 3, 0); } // MEDIA_INFO_RENDERING_START
						return null;
					case "pause": posMs = Position(); playing = false; return null;
					case "stop": case "reset": playing = false; posMs = 0; return null;
					case "seekTo": posMs = (int)a[0]; startedAt = Time.time; Fire("setOnSeekCompleteListener", "onSeekComplete", this); return null;
					case "getCurrentPosition": return Position();
					case "isPlaying": return playing;
				}
			Debug.Log("[Android] no stand-in for " + cls + "." + m + "; default answered");
			return null;
		}

		int Position() { return posMs + (playing ? (int)((Time.time - startedAt) * 1000) : 0); }

		// Reaching the end stops the clock there and calls the completion listener.
		internal static void TickPlayers()
		{
			foreach (var p in players)
				if (p.playing && p.Position() >= p.durMs) { p.posMs = p.durMs; p.playing = false; p.Fire("setOnCompletionListener", "onCompletion", p); }
		}

		void Fire(string listener, string method, params object[] args)
		{
			AndroidJavaProxy.Later(() => {
				object p;
				if (state.TryGetValue(listener, out p) && p is AndroidJavaProxy proxy) proxy.Invoke(method, args);
			});
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}

	public class AndroidJavaProxy
	{
		public readonly string javaInterface;
		public AndroidJavaProxy(string javaInterface) { this.javaInterface = javaInterface; }

		// The Java side calling the interface method: the C# method of that name on this proxy.
		public virtual object Invoke(string methodName, params object[] args)
		{
			var mi = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (mi == null) { Debug.Log("[Android] " + javaInterface + " has no " + methodName); return null; }
			try { return mi.Invoke(this, args); }
			catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw(e.InnerException); throw; }
		}

		static readonly Queue<Action> pending = new Queue<Action>();
		internal static void Later(Action a) { lock (pending) pending.Enqueue(a); }
		// Host-facing: call once per frame on the main thread; delivers the Java side's callbacks queued before the call.
		public static void RunPending()
		{
			AndroidJavaObject.TickPlayers();
			int n;
			lock (pending) n = pending.Count;
			while (n-- > 0)
			{
				Action a;
				lock (pending) a = pending.Dequeue();
				try { a(); } catch (Exception e) { Debug.LogException(e); }
			}
		}
	}

	public static class AndroidJNI
	{
		public static IntPtr GetMethodID(IntPtr clazz, string name, string sig) { return new IntPtr(1); }
		public static void CallVoidMethod(IntPtr obj, IntPtr methodID, jvalue[] args) { } // e.g. MediaPlayer.setSurface: no surface here
	}
}
