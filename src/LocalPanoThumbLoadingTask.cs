/*
 * Runs in the background to produce RGBA pixels for a local pano thumbnail. It reuses a cached
 * JPEG thumbnail or generates one, then loads that file into a native buffer. Cancellation is
 * checked between the steps, and returning early leaves Success false. OnPostExecute reports the
 * result through the delegate.
 */
using System;
using UnityEngine;
using System.IO;

public class LocalPanoThumbLoadingTask : AsyncTask
{
    private IPanoImageItem ThumbSource;
	public IntPtr Data = IntPtr.Zero;
	public int Width;
	public int Height;
	private bool Success;
	public LocalPanoThumbLoadingTaskDelegate Delegate;

	public LocalPanoThumbLoadingTask(IPanoImageItem src, LocalPanoThumbLoadingTaskDelegate cb)
    {
        ThumbSource = src;
		Delegate = cb;
    }

    public override void DoInBackground()
    {
		if (IsCancelled ())
			return;
        string srcPath = ThumbSource.LocalPath();
        if (srcPath == null)
			return;
        // The cache file name is the plugin's hash of the source path, so the same path maps to
        // the same thumbnail file.
        int pathHash = TordelinPlugin.CStrHash(srcPath);
		string thumbPath = TordelinPlugin.ExtCachePath + "/" + pathHash + ".jpg";
        TordelinPlugin.LogDebug("checking thumbnail at: " + thumbPath);
		if (IsCancelled ())
			return;
        
		if (File.Exists(thumbPath))
        {
            TordelinPlugin.LogDebug("using existing thumbnail at: " + thumbPath);
        }
        else
        {
			// Builds a 256-sized JPEG thumbnail from the source image and writes it to the cache
			// path.
			TordelinPlugin.GenerateJpegThumbnailToPath(srcPath, 256, thumbPath);
            TordelinPlugin.LogDebug("created new thumbnail at: " + thumbPath);
        }
        if (IsCancelled())
			return;
		// Loads the thumbnail at scale 1 and returns its dimensions; the receiver of Data takes
		// ownership of this buffer.
		Data = TordelinPlugin.ImageLoadScaleFromFile (thumbPath,1f,out Width, out Height);
		Success = Data != IntPtr.Zero;
    }

    /// <summary>
    /// Passes Success, which is false whenever DoInBackground returned before loading pixels.
    /// </summary>
    public override void OnPostExecute()
	{
		if (Delegate != null) {
			Delegate (this, Success);
		}
    }

}
