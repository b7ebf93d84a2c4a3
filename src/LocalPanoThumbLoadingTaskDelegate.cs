/*
 * Callback that reports a LocalPanoThumbLoadingTask together with whether it succeeded.
 */
using UnityEngine;

public delegate void LocalPanoThumbLoadingTaskDelegate (LocalPanoThumbLoadingTask t, bool success);
