/*
 * A singleton pool of CellTextures that cells have released. A request takes a matching texture
 * out of the pool, or creates a new one. Releasing a texture cancels its loading and adds it to
 * the end of the pool. The oldest entry is dropped once the pool holds more than 18. Instance is
 * assigned in Awake, so requests must come after this component has awoken.
 */
using System.Collections.Generic;
using UnityEngine;

public class TextureLoader: MonoBehaviour
{
    public static TextureLoader Instance;
    private List<CellTexture> cachedTextures = new List<CellTexture>();
    private readonly int cacheSize = 18;

    void Awake()
    {
        Instance = this;
    }

    public CellTexture requestTextureForFile(PanoImageFile pif) {
        CellTexture t = null;
        foreach (CellTexture ct in cachedTextures) {
            if (ct.IsMatch (pif)) {
                t = ct;
                // Removing inside the foreach is possible only because the break ends the loop
                // before the enumerator advances again.
                cachedTextures.Remove (ct);
                break;
            }
        }
        if (t == null) {
            t = new CellTexture (pif);
        }
        return t;
    }

    public CellTexture requestTextureForFile(string url) {
		CellTexture t = null;
		foreach (CellTexture ct in cachedTextures) {
			if (ct.IsMatch(url)) {
				t = ct;
				cachedTextures.Remove (ct);
				break;
			}
		}
		if (t == null) {
			t = new CellTexture(url);
		}
		return t;
    }

    public void EnqueueTexture(CellTexture ct) {
        ct.CancelLoading ();
        cachedTextures.Add (ct);
		// Adding the 19th texture drops the one at index 0; with no other references left, its
		// finalizer later frees its native resources.
		if (cachedTextures.Count > cacheSize) {
			cachedTextures.RemoveAt(0);
		}
    }
}
