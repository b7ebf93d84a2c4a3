/*
 * Runs one native preload of a cc file into an output cache folder as a task. DoInBackground
 * creates a fresh GPanoMeta and EdgeAvgInfo and calls the plugin with a fixed 4096 render size.
 * The plugin fills both by reference and returns a cache id. OnPostExecute passes the id, meta,
 * average info and a success flag to the delegate. Cancel only logs, so this task's base cancel
 * flag is never set.
 */
using System;
using UnityEngine;

public class CcPreloadingTask : AsyncTask {

    private string CcFilePath;
    private string OutputCacheFolder;
	private CcPreLoadingTaskDelegate Delegate;

	private GPanoMeta Meta;
	private EdgeAvgInfo avgInfo;
	private int CacheIdAfterProcessing;
	/// <summary>
	/// Passed straight to the native preload, so it must be set before DoInBackground runs.
	/// </summary>
	public bool expandToFull;
	public CcPreloadingTask(string ccFilePath, string outputCacheFolder, CcPreLoadingTaskDelegate d)
	{
		this.CcFilePath	 	= ccFilePath;
		this.OutputCacheFolder  = outputCacheFolder;
		this.Delegate 		= d;
		expandToFull = false;
	}

	public override void OnPreExecute()
	{
		TordelinPlugin.LogDebug (this + " pre execute, empty impl, not implemented.");
	}

	public override void Cancel()
	{
		TordelinPlugin.LogDebug (this + " cancel op, empty impl, not implemented.");
	}

	public override void OnPostExecute()
	{
		TordelinPlugin.LogDebug (this + " post execute, cache id: " + CacheIdAfterProcessing);
		bool success = false;
		// Only a positive cache id counts as success; zero and negative ids do not.
		if (CacheIdAfterProcessing > 0) {
			success = true;
		}
		// Called without a null check, so the constructor must be given a non-null delegate.
		Delegate (this, CacheIdAfterProcessing, Meta, avgInfo, success);
	}

	public override void DoInBackground()
	{
		Meta = new GPanoMeta ();
		avgInfo = new EdgeAvgInfo ();
        var renderSize = 4096;
		CacheIdAfterProcessing =  TordelinPluginBase.PreloadCcFromPath(CcFilePath, OutputCacheFolder, renderSize, true, this.expandToFull, ref Meta, ref avgInfo);
		TordelinPlugin.LogDebug(this + " generated cache with id: " + CacheIdAfterProcessing);
        // Only negative ids log the paths, so an id of zero fails without this extra log.
        if (CacheIdAfterProcessing < 0) {
            TordelinPlugin.LogDebug("ccFilePath:" + this.CcFilePath + " outputCacheFolder" + this.OutputCacheFolder);
        }
	}

}
