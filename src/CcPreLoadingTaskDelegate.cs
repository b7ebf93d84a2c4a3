/*
 * Callback type that reports a finished CcPreloadingTask with its cache id, panorama metadata,
 * edge colour values and a success flag.
 */
using Evmeria.Tordelin.Models;
using UnityEngine;

public delegate void CcPreLoadingTaskDelegate (CcPreloadingTask t, int cacheId, GPanoMeta meta, EdgeAvgInfo info, bool success);
