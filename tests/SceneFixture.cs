using System;
using System.IO;
using System.Reflection;
using BestHTTP;
using Evmeria.Tordelin.Api;
using Evmeria.Tordelin.Models;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test builds the host's scene in a fresh data folder and shuts it down after.
public abstract class SceneTest : IDisposable
{
	protected readonly string Data = Path.Combine(Path.GetTempPath(), "tordelin-test-" + Guid.NewGuid().ToString("N"));

	protected void Start(Action beforeBuild = null)
	{
		StandIn.Exceptions.Clear();
		ServerProcess.Start();
		beforeBuild?.Invoke();
		Scene.Build(Data);
		Host.Frames(10);
	}

	// Runs frames until the condition holds (the executors' worker threads need wall time too).
	protected static bool RunUntil(Func<bool> done, int frames = 300)
	{
		for (int i = 0; i < frames && !done(); i++) Host.Frames(1);
		return done();
	}

	// Sends one of ApiCentral's requests and waits for its answer.
	protected static (HTTPRequest req, HTTPResponse resp, T result) Call<T>(Action<ApiCentral.OnEndpointResult<T>> send)
	{
		bool done = false;
		(HTTPRequest, HTTPResponse, T) r = default;
		send((q, p, x) => { r = (q, p, x); done = true; });
		Assert.True(RunUntil(() => done, 3000));
		return r;
	}

	protected static AlbumDataEntry Album(string id) => Call<AlbumDataEntry>(cb => ApiCentral.SendGetAlbumRequest(id, cb, true)).result;

	protected static ListButton[] Menu() => GameObject.Find("SceneCanvas/FeedList").GetComponentsInChildren<ListButton>();
	protected static PageView View => GameObject.Find("SceneCanvas/MainContent/PageView").GetComponent<PageView>();
	protected static PhotoShpereBase Sphere => GameObject.Find("PhotoSphere").GetComponent<PhotoShpereBase>();
	protected static string Cached(string name) => Path.Combine(TordelinPluginBase.AppCachePath, name);

	public virtual void Dispose()
	{
		StandIn.Log = null;
		HTTPManager.HostMap.Clear();
		Stop(true);
	}

	// The app's next start on the same data folder: this scene shuts down as at the end of a run.
	protected void Restart(Action beforeBuild = null) { Stop(false); Start(beforeBuild); }

	void Stop(bool delete)
	{
		StandIn.Shutdown();
		// Finalizers of this scene's textures queue on the executors, so they run before those go.
		GC.Collect();
		GC.WaitForPendingFinalizers();
		// The executors quit with their component, as at the end of a run; the next scene makes new ones.
		foreach (var f in typeof(AsyncTaskExecutor).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
			if (f.FieldType == typeof(AysncTaskExecutorBacker)) f.SetValue(null, null);
		// So do the data sources (their files and requests belong to this scene's data folder).
		typeof(DataSourceManager).GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		// The scene's FeedList subscribed to this static event; the next scene subscribes its own.
		typeof(DebugManager).GetField("OnDebugModeChanged", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		if (delete) try { Directory.Delete(Data, true); } catch (IOException) { }
	}
}
