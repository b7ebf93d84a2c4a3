/*
 * Loads JPEG textures through the native plugin and keeps a small in-memory cache shared by all
 * tasks. JpgTextureLoadingTask checks the static cache in OnPreExecute and again in
 * DoInBackground. On a miss, the plugin decodes the file into a native texture id plus width and
 * height. OnPostExecute wraps that id in an external Texture2D, caches it and calls the delegate
 * with the path, texture and success. All cache access locks on TextureCache, and eviction keeps
 * the four newest full-scale entries, destroying the native textures of older ones.
 * CcDecodeForShaderTask checks cancellation and then passes itself to its delegate.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class JpgTextureLoadingTask : AsyncTask
{

    private string JpgPath;
    private Texture2D Tex;
    private TexLoadedFromPath Delegate;
    private bool Success;

    private int TexWidth;
    private int TexHeight;
    private int NativeTexId;

    /// <summary>
    /// Maps each url to its texture, while CachedUrls records the same urls in insertion order,
    /// oldest first, for eviction.
    /// </summary>
    private static Dictionary<string, Texture2D> TextureCache = new Dictionary<string, Texture2D>();
    private static List<string> CachedUrls = new List<string>();
    private static int MaxCacheCount = 4;
    public float Scale = 1.0f;

    public JpgTextureLoadingTask( string aPath, TexLoadedFromPath d )
    {
        JpgPath  = aPath;
        Delegate = d;
        Success = false;
    }


    protected void CacheTextureForUrl(Texture2D tex, string url) {
        //cache in memory for 4k textures only.
        if (Scale < 1.0f) {
            return;
        }
        lock (TextureCache) {
            // A url another task cached meanwhile keeps that texture; this one stays uncached.
            if (TextureCache.ContainsKey(url)) {
                return;
            }
            TextureCache.Add(url, tex);
            CachedUrls.Add(url);
            if (CachedUrls.Count > MaxCacheCount) {
                // Trims the oldest urls so that MaxCacheCount remain. With five cached urls, the
                // first is removed and its native texture destroyed.
                var urlsToRemove = CachedUrls.GetRange(0, CachedUrls.Count - MaxCacheCount);
                CachedUrls.RemoveRange(0, CachedUrls.Count - MaxCacheCount);
                foreach (var u in urlsToRemove) {
                    if (!CachedUrls.Contains(u)) {
                        var t = TextureCache[u];
                        TordelinPluginBase.DestroyNativeTexture(t.GetNativeTexturePtr());
                        TordelinPlugin.LogDebug("destroy tex for:" + u);
                        TextureCache.Remove(u);
                    }
                }
            }
        }
    }

    public static Texture2D GetCachedTexForUrl(string url) {
        lock (TextureCache) {
            TordelinPlugin.LogDebug("check texture cache cout: " + TextureCache.Count.ToString());
            if (TextureCache.ContainsKey(url)) {
                return TextureCache[url];
            } else {
                return null;
            }
        }
    }

    public override void OnPreExecute( )
    {
        TordelinPlugin.LogDebug(this + " pre execute, creating texture.");
        Tex = GetCachedTexForUrl(JpgPath);
        // A cache hit sets Success before background work, so DoInBackground returns at once and
        // OnPostExecute skips creating a texture.
        if (Tex) {
            Success = true;
        }
    }

	public override void Cancel( )
	{
		TordelinPlugin.LogDebug (this + " cancel op, empty impl, not implemented.");
	}

    public override void DoInBackground( )
    {
        if (Success) {
            return;
        }
        // Checked again to pick up a texture that another task cached after this task's
        // OnPreExecute.
        Tex = GetCachedTexForUrl(JpgPath);
         if (Tex) {
            Success = true;
            return;
        }
            
        //load the texture, but make sure it's ready to draw before sending to main loop to draw.
        //and there's no way to create texture from background thread. so choose to use native plugin to 
        //decode jpeg as well as 
        NativeTexId = TordelinPluginBase.NewTextureFromJpegImageAtPath(JpgPath, Scale, out TexWidth, out TexHeight);
        TordelinPlugin.LogDebug("got texture from native plugin, WxH=" + TexWidth + "x" + TexHeight + ", native id: " + NativeTexId);
        // Native ids of zero or below count as failure, and Tex then stays null for the delegate.
        Success = NativeTexId > 0 ;

    }

    public override void OnPostExecute( )
    {
        // Tex is null here only after a fresh decode, so a cached texture is passed on unchanged
        // and not added again.
        if (Success && Tex == null) {
            Tex = Texture2D.CreateExternalTexture(TexWidth, TexHeight, TextureFormat.ARGB32, false, false, new IntPtr(NativeTexId));
            CacheTextureForUrl(Tex, JpgPath);
        }
        if (Delegate != null) {
            Delegate(JpgPath, Tex, Success);
        }
    }
}

public class CcDecodeForShaderTask : AsyncTask
{
    public Action<CcDecodeForShaderTask> Delegate;
    public string FilePath;

    public IntPtr[] Datas;

    public CcDecodeForShaderTask(string ccFilePath, Action<CcDecodeForShaderTask> d)
    {
        FilePath = ccFilePath;
        Delegate = d;
    }

    override public void DoInBackground( )
    {
        if (IsCancelled())
            return;
    }

    override public void OnPostExecute( )
    {
        if (Delegate != null) {
            Delegate(this);
        }
    }
}
