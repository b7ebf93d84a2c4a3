/*
 * Completion callbacks for texture loading, each with a success flag: one for parallel arrays of
 * paths and textures, one for a single path and texture.
 */
using UnityEngine;

public delegate void StereoTextLoadedFromPaths(
                            string[] aPathArr,
                            Texture2D[] aTexArr,
                            bool success
);

public delegate void TexLoadedFromPath(
                            string aPath,
                            Texture2D tex,
                            bool success
);
