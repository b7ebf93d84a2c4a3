/*
 * Fills existing native cubemap textures with image data in the background, then passes the task
 * to the callback whether or not it succeeded, so callers check Success.
 */
using System;

using UnityEngine;

public class CubemapTextureUploadTask : AsyncTask
{

    public IntPtr[] NativeTexIds;
    private string Path;
    public IntPtr[] Datas;
    public int SideLength;

    Action<CubemapTextureUploadTask> Delegate;

    public bool Success = false;

    /// <summary>
    /// Set this before the task runs; when true, all NativeTexIds are filled as one six-sided
    /// texture from Datas[0] alone.
    /// </summary>
    public bool is6Sided = false;

    public CubemapTextureUploadTask (IntPtr[] texs, string path, IntPtr[] aData, int aSize, Action<CubemapTextureUploadTask> d)
    {
        NativeTexIds = texs;
        Path = path;
        Datas = aData;
        SideLength = aSize;
        Delegate = d;
    }

    public CubemapTextureUploadTask (IntPtr aTex, string aPath, IntPtr aData, int aSize, Action<CubemapTextureUploadTask> d)
    {
        NativeTexIds = new IntPtr[] {aTex};
        Path = aPath;
        Datas = new IntPtr[] {aData};
        SideLength = aSize;
        Delegate = d;
    }

    public override void OnPreExecute ()
    {
    }

    public override void DoInBackground ()
    {
        // A task cancelled before it runs fills nothing and leaves Success false.
        if (IsCancelled ()) {
            return;
        }
        if (is6Sided) {
            TordelinPluginBase.Fill6SidedTexture (NativeTexIds, Datas [0], SideLength);
        } else {
            // Each texture pairs with the data at the same index, so Datas needs at least as many
            // entries as NativeTexIds.
            for (int i = 0; i < NativeTexIds.Length; i++) {
                TordelinPluginBase.FillCubemapTexture (NativeTexIds [i], Datas [i], SideLength, TordelinPluginBase.CubemapMipmapLevel);
            }
        }

        Success = true;
    }

    public override void OnPostExecute ()
    {
        if (Delegate != null) {
            Delegate (this);
        }
    }
}
