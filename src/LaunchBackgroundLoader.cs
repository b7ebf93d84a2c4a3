using System.IO;
using Newtonsoft.Json;

/// <summary>
/// Keeps the wallpaper that the feed list conf names for the launch background: the media record
/// is saved (encrypted, like the other cached JSON) beside the feed list cache, so it survives to
/// the next start. Safe to call off the main thread.
/// </summary>
public class LaunchBackgroundLoader
{
	public static void SetWallpaperMedia (WallpaperMedia media)
	{
		string json = JsonConvert.SerializeObject (media, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
		AsyncTaskExecutor.ConcurrentExecutor ().EnqueueTask (new DataSaveTask (json, Path.Combine (TordelinPluginBase.AppCachePath, "wallpaper.json"), null));
	}
}
