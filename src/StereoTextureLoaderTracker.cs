/*
 * Loads a left-eye and a right-eye texture for a stereo sphere and reports once enough loads have
 * finished. LoadAll queues one JpgTextureLoadingTask per eye on the sequential executor, and each
 * task reports to OneTexLoadedFromPath. That method counts completions and stores each successful
 * texture by matching its path against TexUrls. When the count reaches EYE_MAX, the delegate gets
 * the urls, the textures and whether both eyes are set.
 */
using UnityEngine;

public class StereoTextureLoaderTracker {
    public string[] TexUrls = new string[PhotoShpereBase.EYE_MAX];
    public Texture2D[] TexLoaded = new Texture2D[PhotoShpereBase.EYE_MAX];
    public StereoTextLoadedFromPaths Delegate;
    private int Count;

    //pre execute
    //do in background ==> load jpeg
    //post exe. ==> UpdateTexure
    public void LoadAll()
    {
        var t0 = new JpgTextureLoadingTask(TexUrls[PhotoShpereBase.EYE_LEFT], OneTexLoadedFromPath);
        var t1 = new JpgTextureLoadingTask(TexUrls[PhotoShpereBase.EYE_RIGHT], OneTexLoadedFromPath);
        AsyncTaskExecutor.SequencialExecutor ().EnqueueTask (t0).EnqueueTask(t1);
        }

    public bool IsAllTexLoaded() {
        return Count >= PhotoShpereBase.EYE_MAX;
    }

    public void OneTexLoadedFromPath(string aPath, Texture2D tex, bool success) {
        TordelinPlugin.LogDebug(tex + " loaded from " + aPath + ", success? " + success);
        Count += 1;
        // Both checks run, so if the two urls are equal, one successful load fills both eyes.
        if (success && TexUrls[PhotoShpereBase.EYE_LEFT].Equals(aPath)) {
            TexLoaded[PhotoShpereBase.EYE_LEFT] = tex;
            TordelinPlugin.LogDebug("texture 0 ready.");
        }
        if (success && TexUrls[PhotoShpereBase.EYE_RIGHT].Equals(aPath)) {
            TexLoaded[PhotoShpereBase.EYE_RIGHT] = tex;
            TordelinPlugin.LogDebug("texture 1 ready.");
        }
        //delegate
        if (IsAllTexLoaded() && Delegate != null) {
            
            // The delegate is called on each completion once Count is at or past EYE_MAX. A failed
            // load still counts, so overall success depends on both slots being non-null.
            Delegate(this.TexUrls, this.TexLoaded, TexLoaded[PhotoShpereBase.EYE_LEFT] != null && TexLoaded[PhotoShpereBase.EYE_RIGHT] != null);
        }
   }
}
