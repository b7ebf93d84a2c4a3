/*
 * Decodes JPEG bytes held in memory with the native plugin in the background, keeping the RGBA
 * pixel pointer and the image size on the task, then passes the task to the callback.
 */
using System;

using UnityEngine;


public class JpegDecodeMemoryTask : AsyncTask
{
    public Action<JpegDecodeMemoryTask> Delegate;
    public byte[] Bytes;
    public int Width;
    public int Height;
    public IntPtr Rgba;

    public JpegDecodeMemoryTask (byte[] b, Action<JpegDecodeMemoryTask> d)
    {
        Bytes = b;
        Delegate = d;
    }

    public override void OnPreExecute ()
    {
    }

    public override void DoInBackground ()
    {
        // The same call fills Width and Height through out parameters.
        Rgba = TordelinPluginBase.JpegLoadFromMemory (Bytes, Bytes.Length, out Width, out Height);
    }

    public override void OnPostExecute ()
    {
        if (Delegate != null) {
            Delegate (this);
        }
    }
}
