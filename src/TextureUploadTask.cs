/*
 * Uploads decoded image data to native textures in the background, either into existing textures
 * or by creating new ones, and then passes the task to the callback whether or not it succeeded.
 */
using System;

using UnityEngine;

public class TextureUploadTask : AsyncTask
{
    public IntPtr[] NativeTexIds;
    private string[] Paths;
    public IntPtr[] Datas;
    /// <summary>
    /// NativeTexIds, Datas and Size are parallel arrays indexed together, so Datas and Size need at
    /// least as many entries as NativeTexIds.
    /// </summary>
    public ImageSize[] Size;

    Action<TextureUploadTask> Delegate;

    public bool Success = false;

    public bool NeedsCreateNewTexture = false;

    public bool resize = false;

    public int mipmapLevel = 0;

    public TextureUploadTask (IntPtr[] texs, string[] paths, IntPtr[] datas, ImageSize[] size, Action<TextureUploadTask> d)
    {
        NativeTexIds = texs;
        Paths = paths;
        Datas = datas;
        Size = size;
        Delegate = d;
    }

    public TextureUploadTask (IntPtr aTex, string aPath, IntPtr aData, ImageSize aSize, Action<TextureUploadTask> d)
    {
        NativeTexIds = new IntPtr[] {aTex};
        Paths = new string[] {aPath};
        Datas = new IntPtr[] {aData};
        Size = new ImageSize[] {aSize};
        Delegate = d;
    }

    public override void DoInBackground ()
    {
        if (IsCancelled ()) {
            return;
        }
        // Cancellation is checked before each texture, so a cancel partway through leaves the
        // earlier textures done and Success false.
        for (int i = 0; i < NativeTexIds.Length; i++) {
            if (IsCancelled ()) {
                return;
            }

            TordelinPlugin.LogDebug ("will upload texture " + NativeTexIds[i]);
            if (NeedsCreateNewTexture) {
                // New texture handles replace the entries in NativeTexIds, which is how the
                // callback receives them; resize and mipmapLevel apply only to uploads into
                // existing textures.
                NativeTexIds[i] = TordelinPluginBase.NewTextureFromJpegData (Datas[i], Size[i].Width, Size[i].Height);
            } else {
                TordelinPluginBase.UploadTexture (NativeTexIds [i], Datas [i], Size [i].Width, Size [i].Height, resize, mipmapLevel);
            }
            TordelinPlugin.LogDebug ("done upload texture " + NativeTexIds[i]);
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
