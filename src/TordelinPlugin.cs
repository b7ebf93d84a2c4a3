using UnityEngine;

/// <summary>
/// The app-facing side of the native plugin: the app's log (through the engine's Debug log, which
/// adds the level) on top of everything TordelinPluginBase offers.
/// </summary>
public class TordelinPlugin : TordelinPluginBase
{
    public static void LogDebug(string msg) { Debug.Log("[Tordelin] " + msg); }
    public static void LogWarn(string msg) { Debug.LogWarning("[Tordelin] " + msg); }
    public static void LogError(string msg) { Debug.LogError("[Tordelin] " + msg); }
}
