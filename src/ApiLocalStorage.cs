/*
 * Keeps the user's favourite albums in a static list in memory, backed by a JSON file in the app
 * data folder. The static constructor queues a background load. The syncing flag starts true, so
 * no save can run before that load has merged its results. Add, remove and lookup change only the
 * list in memory; SyncLocalStorage must be called afterwards to write the list out on the
 * sequential executor.
 */
using System;
using System.Collections.Generic;
using Evmeria.Tordelin.Models;
using Newtonsoft.Json;
using System.IO;

public class ApiLocalStorage {
	public class ApiLocalData{
		public List<AlbumDataEntry> FavedAlbums;
	}

	static List<AlbumDataEntry> favedAlbums = new List<AlbumDataEntry>();
	/// <summary>
	/// This flag is true while the first load or a save is pending. SyncLocalStorage calls made
	/// then are dropped, not queued, so a change made during a save needs another sync once it
	/// ends.
	/// </summary>
	static bool syncing = true;

	static ApiLocalStorage(){
		AsyncTaskExecutor.ConcurrentExecutor().EnqueueTask(new ApiLocalStorageLoadTask());
	}

	/// <summary>
	/// The body is empty, but a first call still runs the static constructor, which queues the file
	/// load.
	/// </summary>
	public static void LoadData(){
	}


	/// <summary>
	/// Returns the live list, not a copy, so changes made through it are written by the next sync.
	/// </summary>
	public static List<AlbumDataEntry> AllLocalFavAlbum(){
		return favedAlbums;
	}

	/// <summary>
	/// Rejects an album whose id is already present, which keeps ids unique and lets removal stop
	/// at the first match.
	/// </summary>
	public static bool AddLocalFavAlbum(AlbumDataEntry a){
		if (IsAlbumInLocalFav(a.id))
			return false;

		favedAlbums.Add(a);
		return true;
	}

	public static bool RemoveLocalFavAlbum(string albumId){
		int favsCount = favedAlbums.Count;
		int targetIndex = -1;
		for (int i=0; i<favsCount; ++i) {
			if (albumId.Equals(favedAlbums[i].id)){
				targetIndex = i;
				break;
			}
		}
		if(targetIndex>=0){
			favedAlbums.RemoveAt(targetIndex);
			return true;
		}
		return false;
	}

	public static bool IsAlbumInLocalFav(string albumId){
		int favsCount = favedAlbums.Count;
		int targetIndex = -1;
		for (int i=0; i<favsCount; ++i) {
			if (albumId.Equals(favedAlbums[i].id)){
				targetIndex = i;
				break;
			}
		}
		return (targetIndex>=0);
	}

	static string DataStorageFilePath(){
		string cachePath = TordelinPluginBase.AppDataPath;
		return System.IO.Path.Combine(cachePath, "api-storage.json");
	}

	public static void SyncLocalStorage(){
		if (syncing)
			return;

		syncing = true;
		AsyncTaskExecutor.SequencialExecutor ().EnqueueTask (new ApiLocalStorageSyncTask ());
	}


	private class ApiLocalStorageLoadTask : AsyncTask  {
		List<AlbumDataEntry> loaded;
		public override void OnPreExecute(){}
		/// <summary>
		/// Loaded entries go in front, skipping ids added while the file was read. For example,
		/// file [A,B] with B added meanwhile gives [A,B], with B kept once.
		/// </summary>
		public override void OnPostExecute(){
			// Joined here on the main thread, after the favourites added while the file was read.
			if(loaded!=null)
				ApiLocalStorage.favedAlbums.InsertRange(0, loaded.FindAll(a => !IsAlbumInLocalFav(a.id)));
			ApiLocalStorage.syncing = false;
			TordelinPlugin.LogDebug("api local data store loaded.");
		}
		/// <summary>
		/// A missing, unreadable or null-valued file leaves loaded null, so nothing is merged.
		/// </summary>
		public override void DoInBackground(){
			string sourceFilePath = ApiLocalStorage.DataStorageFilePath();
			if (!File.Exists(sourceFilePath))
				return;

			try{
			string json = File.ReadAllText(sourceFilePath);
				ApiLocalData localData = JsonConvert.DeserializeObject<
					ApiLocalData> (json);
				if(localData!=null && localData.FavedAlbums!=null)
					loaded = localData.FavedAlbums;
			}catch (Exception e) {
				TordelinPlugin.LogDebug ("failed to load api local data store."+e);
			}
		}
	}

	private class ApiLocalStorageSyncTask : AsyncTask  {
		List<AlbumDataEntry> albums;
		// A copy taken on the main thread, so the worker never reads the list while it changes.
		public override void OnPreExecute(){ albums = new List<AlbumDataEntry>(favedAlbums); }
		public override void OnPostExecute(){
			ApiLocalStorage.syncing = false;
			TordelinPlugin.LogDebug("api local data store synced.");
		}
		public override void DoInBackground(){
			try{

				ApiLocalData localData = new ApiLocalData (){
					FavedAlbums = albums
				};
				// Null fields are left out and reference loops are skipped rather than thrown on.
				string json = JsonConvert.SerializeObject(localData, 
					new JsonSerializerSettings (){ NullValueHandling = NullValueHandling.Ignore, ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
				File.WriteAllText(DataStorageFilePath(), json);
			}catch (Exception e) {
				TordelinPlugin.LogDebug ("failed to load api local data store."+e);
			}
		}
	}
}
