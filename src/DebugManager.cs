/*
 * Keeps the app's debug settings in PlayerPrefs and exposes them as static members. Init reads the
 * debug flag and loads the selected server into a cache. UsedServer fills that cache once, so a
 * server picked with ChangeServer is only written to prefs and takes effect on the next launch.
 * ChangeServer and ResetSettingsWithoutServer clear the cache directories, log the user out and
 * quit the app.
 */
using System;
using System.IO;
using Evmeria.Tordelin;
using Evmeria.Tordelin.Api;
using Evmeria.Tordelin.Models;
using UnityEngine;

public class DebugManager
{
    public delegate void DebugModeChanged(bool debug);

    private static readonly string DEBUG_MODE_KEY = "DEBUG";
    private static readonly string DEBUG_FPS_ENABLE_KEY = "DEBUG_FPS";
    private static readonly string DEBUG_VOIP_ENABLE_KEY = "DEBUG_VOIP_ENABLE";
    private static readonly string DEBUG_AVATAR_BASE_ENABLE_KEY = "DEBUG_AVATAR_BASE_ENABLE";
    private static readonly string DEBUG_USED_SERVER_KEY = "DEBUG_USED_SERVER";
	public static event DebugModeChanged OnDebugModeChanged;
    private static bool _debugMode = false;

    private static ApiServer _usedServer;

    public static void Init()
    {
        // GetInt returns 0 for a missing key, so debug mode starts off until it has been switched
        // on once.
        _debugMode = PlayerPrefs.GetInt(DEBUG_MODE_KEY) > 0;
        // Loads the server cache at start-up so later reads don't parse prefs.
        UsedServer();
    }

    /// <summary>
    /// Gets a value indicating whether this <see cref="DebugManager"/> is debug mode.
    /// </summary>
    /// <value><c>true</c> if is debug mode; otherwise, <c>false</c>.</value>
    public static bool isDebugMode {
        get {
            return _debugMode;
        }
    }

    public static bool isTestServer {
        get {
            // Any server whose Production flag is false counts as a test server.
            return (UsedServer().Production == false);
        }
    }

    public static void ChangeDebugMode()
    {
        // The saved value is set from the old state before the in-memory flag flips, so both end
        // up holding the new state.
        if (isDebugMode) {
            PlayerPrefs.SetInt(DEBUG_MODE_KEY, 0);
        } else {
            PlayerPrefs.SetInt(DEBUG_MODE_KEY, 1);
        }

        _debugMode = !_debugMode;

        FlurryInUnity.LogEvent(FlurryInUnity.EVENT_CHANGE_DEBUG_MODE);
        // The event is null when nothing has subscribed, so it is checked before being raised.
        if (OnDebugModeChanged != null)
            OnDebugModeChanged(_debugMode);
    }

    /// <summary>
    /// Uses the server.
    /// </summary>
    /// <returns>The server.</returns>
    public static ApiServer UsedServer()
    {
        // Filled on the first call and kept for the rest of the process; ChangeServer doesn't
        // reset it.
        if (_usedServer == null) {
            string usedServerString = PlayerPrefs.GetString(DEBUG_USED_SERVER_KEY);
            ApiServer usedServer = ApiServer.FromJson(usedServerString);
            // If parsing gives no server, the first entry of ServerList is used.
            if (usedServer == null) {
                usedServer = ApiServer.ServerList[0];
            }
            _usedServer = usedServer;
        }
        return _usedServer;
    }

    public static void ChangeServer(ApiServer server)
    {
        TordelinPlugin.LogDebug("will change to server:" + server.Url);
        // Saved as JSON so UsedServer can read it back with FromJson on the next launch.
        PlayerPrefs.SetString(DEBUG_USED_SERVER_KEY, server.ToJson());
        // Clean caches
        CleanCaches();
        LoginManager.Logout();
        Application.Quit();
    }

    static void CleanCaches()
    {
        CleanDirectory(TordelinPluginBase.ExtCachePath);
        CleanDirectory(TordelinPluginBase.DownloadCachePath);
        CleanDirectory(TordelinPluginBase.AppCachePath);
    }

    /// <summary>
    /// Deletes only the files directly inside the path and leaves subdirectories. Any exception,
    /// such as a missing directory, ends the loop and is logged as a warning, so files after the
    /// failing one stay.
    /// </summary>
    static void CleanDirectory(string path)
    {
        try {
            DirectoryInfo directory = new DirectoryInfo(path);
            FileInfo[] children = directory.GetFiles();
            foreach (var child in children) {
                child.Delete();
            }
        } catch (Exception ex) {
            TordelinPlugin.LogWarn("failed clean files at path:" + path + " exception:" + ex.Message);
        }
    }

    public static bool shouldDisplayFPS {
        get {
            // Any stored value of 1 or more counts as on; a missing key reads 0 and counts as off.
            return PlayerPrefs.GetInt(DEBUG_FPS_ENABLE_KEY) >= 1;
        }
        set {
            PlayerPrefs.SetInt(DEBUG_FPS_ENABLE_KEY, (value) ? 1 : 0);
        }
    }

    public static bool EnableVOIP {
        get {
            return PlayerPrefs.GetInt(DEBUG_VOIP_ENABLE_KEY) >= 1;
        }
        set {
            PlayerPrefs.SetInt(DEBUG_VOIP_ENABLE_KEY, (value) ? 1 : 0);
        }
    }

    public static bool EnableAvatarBase {
        get {
            return PlayerPrefs.GetInt(DEBUG_AVATAR_BASE_ENABLE_KEY) >= 1;
        }
        set {
            PlayerPrefs.SetInt(DEBUG_AVATAR_BASE_ENABLE_KEY, (value) ? 1 : 0);
        }
    }

    /// <summary>
    /// Clears the caches and the two saved purchase IDs but keeps the saved server choice.
    /// </summary>
    public static void ResetSettingsWithoutServer()
    {
        CleanCaches();

        PlayerPrefs.DeleteKey(PhotoShpereBase.PREFS_PREMIUM_BUY_ALBUM_ID_KEY);
        PlayerPrefs.DeleteKey(PhotoShpereBase.PREFS_PREMIUM_BUY_MEDIA_ID_KEY);

        LoginManager.Logout();
        Application.Quit();
    }
}
