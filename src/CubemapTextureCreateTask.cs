/*
 * Creates one native cubemap texture for each entry of EyeDatas, from image data with side width
 * ImageWidth at the plugin's cubemap mipmap level, and passes the task to the callback only if
 * every texture was created.
 */
using System;

using UnityEngine;


public class CubemapTextureCreateTask : AsyncTask
{
    Action<CubemapTextureCreateTask> Delegate;

    public IntPtr[] TexIds;

    public IntPtr[] EyeDatas;

    public int ImageWidth;

    public bool Success = false;

    public CubemapTextureCreateTask (IntPtr[] datas, int sideWidth, Action<CubemapTextureCreateTask> cb)
    {
        EyeDatas = datas;
        ImageWidth = sideWidth;
        Delegate = cb;
    }

    public override void DoInBackground ()
    {
        // Cancellation is checked before each texture; on cancel, TexIds keeps the handles made so
        // far and Success stays false.
        TexIds = new IntPtr[EyeDatas.Length];
        for (int i = 0; i < EyeDatas.Length; i++) {
            if (IsCancelled ()) {
                Success = false;
                return;
            }
            TexIds [i] = TordelinPluginBase.NewCubemapTextureFromImageData (EyeDatas [i], ImageWidth, TordelinPluginBase.CubemapMipmapLevel);
        }
        Success = true;
    }

    public override void OnPostExecute ()
    {
        if (Success && Delegate != null) {
            Delegate (this);
        }
    }
}
