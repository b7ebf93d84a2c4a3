/*
 * Resolves a YouTube link to a media URL by running a LuaYoutubeDecodeBackend in the background
 * and copying its result and error onto the task. On the main thread it then calls the backend's
 * OnPost before the callback.
 */
using System;

using UnityEngine;


public class YoutubeDecodeTask : AsyncTask
{
    public const int TAG_720P = 22;
    public const int TAG_360P = 18;
    public const int TAG_240P = 36;
    public const int TAG_144P = 17;

    public const int TAG_V_WEBM_1080P = 248;
    public const int TAG_V_MP4_1080P = 137;
    public const int TAG_A_1080P = 140;

    Action<YoutubeDecodeTask> Delegate;

    public string LinkUrl;
    public string ResultUrl = null;
    public bool Success = false;
    /// <summary>
    /// The constructor always overwrites this initial value, and the two-argument constructor
    /// passes TAG_720P.
    /// </summary>
    int targetResolution = TAG_360P;
    public string error;
    private LuaYoutubeDecodeBackend backend;
    public YoutubeDecodeTask (string linkUrl, Action<YoutubeDecodeTask> d): this(linkUrl, TAG_720P, d)
    {
        
    }
    public YoutubeDecodeTask (string linkUrl, int resolution, Action<YoutubeDecodeTask> d)
    {
        LinkUrl = linkUrl;
        Delegate = d;
        targetResolution = resolution;
        backend = new LuaYoutubeDecodeBackend (linkUrl, resolution);
    }

    public override void DoInBackground ()
    {
        if (IsCancelled ()) {
            return;
        }
        backend.DoInBackground ();
        error = backend.error;
        ResultUrl = backend.ResultUrl;
        TordelinPlugin.LogDebug ("[YoutubeDecodeTask] Result: " + ResultUrl);
        // Success is true only when the backend produced a URL.
        Success = (ResultUrl != null);
    }

    public override void OnPostExecute ()
    {
        // The backend's OnPost runs before the callback, so the callback sees the backend's
        // main-thread work already done.
        backend.OnPost ();
        if (Delegate != null) {
            Delegate (this);
        }
    }

}
