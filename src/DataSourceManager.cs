/*
 * Finds, caches and decodes panorama images for a Unity app, and hands them out through shared
 * data sources. DataSourceManager is a lazily created singleton that owns one empty source, one
 * local FileExplorer, and a source per feed id or YouTube key, each created on first request and
 * reused. FileExplorer loads a JSON cache of known files and shows it first. It then scans its
 * search folders in background tasks, merges new files in at the head, rebuilds a PanoFolder tree
 * and saves the cache again. PanoImageFile decodes or loads one image on demand, queues callers'
 * callbacks until the decode finishes, and releases native buffers later through freeData.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using Evmeria.Tordelin.Models;

/// <summary>
/// Single access point for data sources; each keyed source is created once and returned again on
/// later requests.
/// </summary>
public class DataSourceManager
{
	public delegate void DataSourceContentsChanged(IPanoImageItemDataSource dataSource);
	static DataSourceManager _instance;
	EmptyDataSource emptySource;
	FileExplorer localSource;
	Dictionary<string, FeedSource> FeedSources = new Dictionary<string, FeedSource>();
	Dictionary<string, YoutubeSource> ytbSources = new Dictionary<string, YoutubeSource>();

	public DataSourceManager()
	{
		emptySource = new EmptyDataSource();

		localSource = new FileExplorer();
		// The local explorer scans these folders; it gets one directory scan task per entry.
		localSource.SearchFolders = new string[]{ TordelinPluginBase.ExtDcimPath, TordelinPluginBase.ExtPicturesPath, StandIn.ExternalStoragePath + "/Oculus/360Photos"};
	}

	/// <summary>
	/// Creates the manager on first access, so the explorer and empty source exist before any
	/// caller uses them.
	/// </summary>
	public static DataSourceManager Instance {
		get {

			if (_instance == null) {
				_instance = new DataSourceManager ();
			}

			return _instance;
		}
	}

	/// <summary>
	/// Returns the cached source for feedId, creating it on a miss; aoApi only matters on that
	/// first call, because later calls with another flag still get the existing instance.
	/// </summary>
	public FeedSource FeedSource(string feedId, bool aoApi = false){
		FeedSource target;
		if (!FeedSources.TryGetValue (feedId, out target)) {
			target = new FeedSource (feedId , aoApi);
			FeedSources [feedId] = target;
		}
		return target;
	}
	/// <summary>
	/// Keyed by data.Text, so two FeedData values with the same Text share one YoutubeSource.
	/// </summary>
	public YoutubeSource YoutubeSource(FeedData data){
		YoutubeSource target;
		if (!ytbSources.TryGetValue (data.Text,out target)) {
			target = new YoutubeSource (data);
			ytbSources [data.Text] = target;
		}
		return target;
	}
	public EmptyDataSource EmptySource(){
		return emptySource;
	}
	public FileExplorer LocalFilesSource(){
		return localSource;
	}

	/// <summary>
	/// Checks the feed sources in dictionary enumeration order and returns the first album whose id
	/// matches, or null; exceptions are swallowed and also yield whatever was found so far, which
	/// is null.
	/// </summary>
	public static AlbumDataEntry FindAlbumWithId(string id){
		AlbumDataEntry ret = null;
		try{
			foreach(KeyValuePair<string,FeedSource> kvps in Instance.FeedSources)
			{
				// Sources with no albums loaded yet are skipped rather than queried.
				if (kvps.Value.Albums != null && kvps.Value.Albums.Count > 0) {
					ret = kvps.Value.Albums.FirstOrDefault (x => x.id == id);
				}
				if (ret != null) {
					break;
				}
			}
		}catch(Exception){

		}
		return ret;

	}
}


/// <summary>
/// Image size. Used when decoding jpeg with gpano data
/// Covers 8k/6k/4k normal content, and 8k/4k ffcc content
/// </summary>
public struct ImageSize
{
	/// <summary>
	/// Normal (non-cubemap) 8K frame.
	/// </summary>
	public static readonly ImageSize Normal8K = new ImageSize { Width = 8192, Height = 4096 };

	/// <summary>
	/// Normal (non-cubemap) 6K frame.
	/// </summary>
	public static readonly ImageSize Normal6K = new ImageSize { Width = 6144, Height = 3072 };

	/// <summary>
	/// Normal (non-cubemap) 4K frame.
	/// </summary>
	public static readonly ImageSize Normal4K = new ImageSize { Width = 4096, Height = 2048 };

	/// <summary>
	/// 8K cubemap frame.
	/// </summary>
	public static readonly ImageSize Cubemap8K = new ImageSize { Width = 2048, Height = 12288 };

	/// <summary>
	/// 4K cubemap frame.
	/// </summary>
	public static readonly ImageSize Cubemap4K = new ImageSize { Width = 1024, Height = 6144 };

	public int Width;
	public int Height;

	public override string ToString()
	{
		return string.Format("[ImageSize] {0}x{1}", Width, Height);
	}

	/// <summary>
	/// Value comparison of both dimensions; for example Normal4K.Equals(new
	/// ImageSize{Width=4096,Height=2048}) is true.
	/// </summary>
	public bool Equals(ImageSize s){
		return Width == s.Width && Height == s.Height;
	}
}

public class DecodeOptions{
	public bool IsCubemap;
	public bool IsStereo;
}

/// <summary>
/// One panorama on disk; it can be stored in the JSON cache, except for members marked JsonIgnore,
/// such as native pointers, which are rebuilt by decoding.
/// </summary>
public class PanoImageFile:IComparable<PanoImageFile>,IPanoImageItem{
	public string Path;
	public string RelPathToVirtualRoot;
	/// <summary>
	/// One slot per eye, indexed by the PhotoShpereBase eye constants; filled by cache generation
	/// or SetPreDecodedFileUrls.
	/// </summary>
	public string[] EyeUrls = new string[ PhotoShpereBase.EYE_MAX];
	public TordelinPluginBase.PanoMediaType PanoType;
	public DateTime CreateTime;
	public DateTime ModTime;
	/// <summary>
	/// Multicast list of callers waiting for the current decode; DecodeFinish invokes it once and
	/// clears it.
	/// </summary>
	public Action<PanoImageFile> DecodeCallback;
	public GPanoMeta PanoMeta;
	public EdgeAvgInfo avgInfo;
	public MediaDataEntry media;
	[Newtonsoft.Json.JsonIgnore]
	public bool isCubemap { get; set; }
	public DecodingStatus decodingStatus;


	public ImageSize[] EyeSize;
	[Newtonsoft.Json.JsonIgnore]
	public IntPtr[] EyeDatas ;
	[Newtonsoft.Json.JsonIgnore]
	IntPtr[] FilePtrs;

	[Newtonsoft.Json.JsonIgnore]
	bool Stereo;

	public DecodeOptions decodeOptions;


	public enum DecodingStatus{
		None,
		Decoding,
		Decoded
	}

	// Sort by date, newest first for DateTime.Compare
	public int CompareTo(PanoImageFile that)
	{
		if (that == null)
		{
			return 1;
		}

		if (this.CreateTime > that.CreateTime)
		{
			return -1;
		}
		if (this.CreateTime < that.CreateTime)
		{
			return 1;
		}
		return 0;
	}

	/// <summary>
	/// Cardboard camera panos count as stereo along with the two top/bottom layouts; any other type
	/// is mono.
	/// </summary>
	public bool isStereoPanoType(){
		switch (PanoType) {
		case TordelinPluginBase.PanoMediaType.Stereo_TopLeftBottomRight:
		case TordelinPluginBase.PanoMediaType.Stereo_TopRightBottomLeft:
		case TordelinPluginBase.PanoMediaType.CardboardCameraPano:
			return true;
		case TordelinPluginBase.PanoMediaType.NormalPanoWithGMeta:
		case TordelinPluginBase.PanoMediaType.NormalPano:
			return false;
		}
		return false;
	}

	public string Title(){
		return System.IO.Path.GetFileNameWithoutExtension(Path);
	}

	public string LocalPath(){
		return Path;
	}
	/// <summary>
	/// If already decoded, c runs at once; otherwise c is queued, and only the first caller (status
	/// None) starts a decode, so concurrent callers share one decode.
	/// </summary>
	public void Decode(Action<PanoImageFile> c){
		if (decodingStatus == DecodingStatus.Decoded) {
			if (c != null) {
				c (this);
			}
		} else {
			// enqueue callback
			DecodeCallback += c;

			if (decodingStatus == DecodingStatus.None) {
				decodingStatus = DecodingStatus.Decoding;

				// Pre-decoded URLs take priority, then explicit decodeOptions, and only then the
				// detected PanoType picks the decoder.
				if (isPreDecodeded) {
					DecodePreDecodedCcPhoto(c);
				} else if (decodeOptions != null) {
					if (decodeOptions.IsStereo) {
						// The c argument passed down is not used by the decode methods; all
						// waiting callbacks fire through DecodeCallback in DecodeFinish.
						DecodeStereo(c);
					} else {
						DecodeNormal (c);
					}
				}else{
					switch (PanoType) {
					case TordelinPluginBase.PanoMediaType.CardboardCameraPano:
						DecodeCcPhoto (c);
						break;
					case TordelinPluginBase.PanoMediaType.Stereo_TopLeftBottomRight:
					case TordelinPluginBase.PanoMediaType.Stereo_TopRightBottomLeft:
						DecodeStereo (c);
						break;
					case TordelinPluginBase.PanoMediaType.NormalPanoWithGMeta:
					case TordelinPluginBase.PanoMediaType.NormalPano:
						DecodeNormal (c);
						break;
					default:
						TordelinPlugin.LogWarn ("unsupported pano type: " + PanoType + " on path: " + Path);
						break;
					}
				}
			}
		}
	}
	[Newtonsoft.Json.JsonIgnore]
	public bool isPreDecodeded{ get; private set; }

	/// <summary>
	/// Marks the file so later decodes read these per-eye JPEGs directly instead of generating a
	/// cache from Path.
	/// </summary>
	public void SetPreDecodedFileUrls(string[] urls){
		this.EyeUrls = urls;
		this.isPreDecodeded = true;
	}

	/// <summary>
	/// Decodes the per-eye files in EyeUrls on the sequential executor, with DecodeFinish as
	/// completion.
	/// </summary>
	protected void DecodePreDecodedCcPhoto(Action<PanoImageFile> c){
		JpegDecodingTask task = new JpegDecodingTask (EyeUrls, DecodeFinish);
		AsyncTaskExecutor.SequencialExecutor ().EnqueueTask (task);
	}
	/// <summary>
	/// Does nothing unless pre-decoded URLs were set.
	/// </summary>
	protected void DecodeCcShaderPhoto(Action<PanoImageFile> c){
		if (isPreDecodeded) {
			DecodePreDecodedCcPhoto (c);
		}
	}
	/// <summary>
	/// Two-stage decode: the preloading task first writes left/right JPEGs into the external cache,
	/// then its callback enqueues a decode of those files.
	/// </summary>
	protected void DecodeCcPhoto(Action<PanoImageFile> c){
		if (isPreDecodeded) {
			DecodePreDecodedCcPhoto (c);
		} else {
			string path = this.Path;
			string target = TordelinPluginBase.ExtCachePath;
			CcPreloadingTask task = new CcPreloadingTask (path, target, 
				delegate(CcPreloadingTask t, int cacheId, GPanoMeta meta, EdgeAvgInfo avg, bool success) {
					TordelinPlugin.LogDebug ("generated cache with id: " + cacheId);
					this.PanoMeta = meta;
					this.avgInfo = avg;
					// Cache file names depend on expandToFull; for example cacheId 7 without
					// expansion gives ExtCachePath + "/7_left.vr.jpg" and "/7_right.vr.jpg".
					var suffix = ".jpg";
					if(!t.expandToFull){
						suffix = ".vr.jpg";
					}
					// A cache id of zero or less enqueues no decode task.
					if (cacheId > 0) {
						this.EyeUrls [PhotoShpereBase.EYE_LEFT] = TordelinPluginBase.ExtCachePath + "/" + cacheId + "_left" + suffix;
						this.EyeUrls [PhotoShpereBase.EYE_RIGHT] = TordelinPluginBase.ExtCachePath + "/" + cacheId + "_right" + suffix;

						JpegDecodingTask jtask = new JpegDecodingTask (this.EyeUrls,DecodeFinish);
						AsyncTaskExecutor.SequencialExecutor ().EnqueueTask (jtask);
					}
				});
			AsyncTaskExecutor.SequencialExecutor ().EnqueueTask (task);
		}
	}

	protected void DecodeNormal(Action<PanoImageFile> c){
		JpegDecodingTask task = new JpegDecodingTask (Path, DecodeFinish);
		AsyncTaskExecutor.SequencialExecutor ().EnqueueTask (task);
	}

	/// <summary>
	/// Stereo is set here so DecodeFinish knows to treat the decoder output as one buffer split
	/// into two eyes.
	/// </summary>
	protected void DecodeStereo(Action<PanoImageFile> c){
		Stereo = true;
		JpegDecodingTask task = new JpegDecodingTask (Path, true, DecodeFinish);
		AsyncTaskExecutor.SequencialExecutor ().EnqueueTask (task);
	}

	/// <summary>
	/// Runs when the decoding task finishes; stores the sizes and pointers, marks the file Decoded,
	/// then notifies every queued caller.
	/// </summary>
	protected void DecodeFinish(JpegDecodingTask t){
		this.EyeSize = t.Size;
		this.EyeDatas = t.Datas;

		if (Stereo) {
			// Only the first returned pointer is kept for freeing in the stereo case, and it is
			// taken before any reversal changes the array order.
			FilePtrs = new IntPtr[]{ EyeDatas [0] };
			// A top-right/bottom-left pano has the right eye on top.
			if (PanoType == TordelinPluginBase.PanoMediaType.Stereo_TopRightBottomLeft) {
				Array.Reverse (EyeDatas);
			}
		} else {
			// For mono, the freeing list is the same array as EyeDatas.
			FilePtrs = EyeDatas;
		}

		this.decodingStatus = DecodingStatus.Decoded;
		// Status is set before the callbacks run, so a callback calling Decode again is answered
		// at once.
		if (DecodeCallback != null) {
			DecodeCallback (this);
			DecodeCallback = null;
		}		
	}

	/// <summary>
	/// Resets the status first so the next Decode starts afresh, then frees the native buffers on a
	/// background task.
	/// </summary>
	public void freeData(){
		if (decodingStatus == DecodingStatus.Decoding) {
			TordelinPlugin.LogWarn ("Attempt free data in decoding status");
		}
		this.decodingStatus = DecodingStatus.None;
		if (FilePtrs != null) {
			// A local copy lets the fields be cleared right away while the background task still
			// holds the pointers.
			var consumePtrs = FilePtrs;
			TordelinPlugin.LogDebug ("free data for: " + this.Path);
			BackgroundTask.ExecuteConcurrent (delegate(BackgroundTask obj) {
				for (int i=0;i<consumePtrs.Length;i++) {
					if (consumePtrs[i] != IntPtr.Zero) {
						TordelinPluginBase.FreeData(consumePtrs[i]);
					}
				}
			}, null);
		}
		FilePtrs = null;
		EyeDatas = null;
	}
	public delegate void TextureLoadingDelegate( PanoImageFile pif, string[] paths, Texture2D[] texs ,bool success );
	/// <summary>
	/// Loads Unity textures instead of native buffers; only cardboard and normal panos are handled
	/// here, other types just log a warning.
	/// </summary>
	public void LoadTexture( bool isPreload, TextureLoadingDelegate callback ){
		switch (PanoType) {
		case TordelinPluginBase.PanoMediaType.CardboardCameraPano:
			LoadCcPhoto (Path,isPreload,callback);
			break;
		case TordelinPluginBase.PanoMediaType.NormalPanoWithGMeta:
		case TordelinPluginBase.PanoMediaType.NormalPano:
			LoadNormalPano (Path,isPreload,callback);
			break;
		default:
			TordelinPlugin.LogWarn ("unsupported pano type: " + PanoType + " on path: " + Path);
			break;
		}
	}

	/// <summary>
	/// With isPreload the callback is never invoked; it only warms up loading. Otherwise the
	/// callback may fire twice: first with a quick eighth-scale texture, then with the full load.
	/// </summary>
	protected void LoadNormalPano(string aPath, bool isPreload,TextureLoadingDelegate callback){
		var cachedTex = JpgTextureLoadingTask.GetCachedTexForUrl (aPath);
		var tLoadFinish = new TexLoadedFromPath (
			delegate(string path, Texture2D tex, bool success) {
				callback(this,new string[]{path},new Texture2D[]{tex},success);
			});
		// A cached texture answers synchronously, or does nothing when preloading.
		if (cachedTex != null) {
			if (isPreload) {
				return;
			}
			tLoadFinish(aPath,cachedTex,true);
		} else {
			if (!isPreload) {
				// Runs the reduced-scale load synchronously on the calling thread by driving the
				// task's three steps by hand, so a preview is available before the queued full
				// load.
				var t = new JpgTextureLoadingTask(aPath,tLoadFinish);
				t.Scale = 0.125f;
				t.OnPreExecute();
				t.DoInBackground();
				t.OnPostExecute();
			}

			var task = new JpgTextureLoadingTask(aPath,tLoadFinish);
			if (isPreload) {
				// Preload tasks get no completion handler.
				task = new JpgTextureLoadingTask (aPath,null);
			}
			AsyncTaskExecutor.SequencialExecutor().EnqueueTask(task);
			TordelinPlugin.LogDebug("async task enqueued.");
		}
	}



	/// <summary>
	/// Generates the left/right cache files first; textures are loaded only if a positive cache id
	/// comes back.
	/// </summary>
	protected void LoadCcPhoto (string aPath,bool isPreload,TextureLoadingDelegate callback)
	{
		var t1 = new CcPreloadingTask(aPath, TordelinPluginBase.ExtCachePath, delegate (CcPreloadingTask t,int ccImgCacheId, GPanoMeta meta, EdgeAvgInfo info,bool success) {
			TordelinPlugin.LogDebug("generated cache with id: " + ccImgCacheId);
			if (ccImgCacheId > 0)
			{
				LoadTexturesFromCcCacheId(t,ccImgCacheId, isPreload,callback);
			}
		});
		AsyncTaskExecutor.SequencialExecutor().EnqueueTask(t1);
		TordelinPlugin.LogDebug("async task enqueued.");
	}
	/// <summary>
	/// Builds the per-eye cache paths with the same naming as DecodeCcPhoto, and uses cached
	/// textures only when both eyes are present.
	/// </summary>
	protected void LoadTexturesFromCcCacheId(CcPreloadingTask t, int ccImgCacheId, bool isPreload,TextureLoadingDelegate callback)
	{
		var suffix = ".jpg";
		if (!t.expandToFull) {
			suffix = ".vr.jpg";
		}
		var filePathLeft = TordelinPluginBase.ExtCachePath + "/" + ccImgCacheId + "_left" + suffix;
		var filePathRight = TordelinPluginBase.ExtCachePath + "/" + ccImgCacheId + "_right" + suffix;

		var cachedTexLeft = JpgTextureLoadingTask.GetCachedTexForUrl(filePathLeft);
		var cachedTexRight = JpgTextureLoadingTask.GetCachedTexForUrl(filePathRight);

		var singleTaskCompletionHandler = new StereoTextLoadedFromPaths(delegate(string[] aPathArr, Texture2D[] aTexArr, bool success) {
			callback(this, aPathArr ,aTexArr, success);
		});

		// Unity objects convert to false when null or destroyed, so this needs both textures to be
		// alive.
		if (cachedTexLeft && cachedTexRight)
		{
			if (isPreload){
				return;
			}
			singleTaskCompletionHandler( new string[]{ filePathLeft, filePathRight }, new Texture2D[]{ cachedTexLeft, cachedTexRight }, true);
			return;
		}

		// Otherwise the tracker loads both eyes; for preload it has no delegate, so nothing is
		// reported back.
		StereoTextureLoaderTracker tracker = new StereoTextureLoaderTracker();
		tracker.TexUrls [PhotoShpereBase.EYE_LEFT] = filePathLeft;
		tracker.TexUrls [PhotoShpereBase.EYE_RIGHT] = filePathRight;
		if (!isPreload) {
			tracker.Delegate = singleTaskCompletionHandler;
		}
		tracker.LoadAll();
	}

}

/// <summary>
/// Node of the virtual folder tree; as a data source it lists its files first and then its
/// subfolders, and as an item it stands for a folder.
/// </summary>
public class PanoFolder:IPanoImageItemDataSource,IPanoImageItem
{
	public string FolderName = string.Empty;
	public List<PanoImageFile> Panos = new List<PanoImageFile>();
	public List<PanoFolder> SubFolders = new List<PanoFolder>();

	public PanoFolder ()
	{
	}

	/// <summary>
	/// Find-or-create by exact, case-sensitive name; a miss appends a new empty folder, so
	/// SubFolders keeps insertion order.
	/// </summary>
	public PanoFolder SubFolderForName(string name){
		foreach (var f in SubFolders) {
			if (f.FolderName.Equals (name)) {
				return f;
			}
		}
		var newfolder = new PanoFolder ();
		newfolder.FolderName = name;
		SubFolders.Add (newfolder);
		return newfolder;
	}

	/// <summary>
	/// Debug log of the tree; folders are prefixed by depth dashes and their files by one more
	/// dash.
	/// </summary>
	public void DumpFolderNode(int currDepth){
		string g = "";
		if (currDepth > 0) {
			g = new string ('-', currDepth);
		}

		TordelinPlugin.LogDebug ("[DIR]"+new string ('-', currDepth) + FolderName);
		foreach (var f in SubFolders) {
			f.DumpFolderNode (currDepth + 1);
		}
		g += "-";
		foreach (var p in Panos) {
			TordelinPlugin.LogDebug ("[PAN]"+ g + System.IO.Path.GetFileName(p.Path));
		}
	}
	/// <summary>
	/// Walks or creates one level per parsed folder name; a null or empty result returns this
	/// folder itself.
	/// </summary>
	public PanoFolder SubFolderForPath(string s){
		PanoFolder current = this;
		string[] split = ParseFolderNames (s);
		if (split == null || split.Length == 0) {
			return current;
		} else {
			for (int i=0; i<split.Length; i++) {
				current = current.SubFolderForName (split [i]);
			}
		}
		return current;
	}
	/// <summary>
	/// Uses the primary separator only when it sits past index 0; otherwise it returns the
	/// alternate separator's index, which may be 0 or -1.
	/// </summary>
	public static int IndexOfSeperatorChar ( string s) {
		int i = s.IndexOf(System.IO.Path.DirectorySeparatorChar);
		if (i > 0) {
			return i;
		}else {
			return s.IndexOf(System.IO.Path.AltDirectorySeparatorChar);
		}
	}
	/// <summary>
	/// Strips leading separators, then splits at the next one; the tail keeps its leading separator
	/// and is stripped on the next call.
	/// </summary>
	public static string[] ParseNextFolderName(string aPath){
		while (IndexOfSeperatorChar (aPath) == 0) {
			aPath = aPath.Substring (1);
		}
		var first_slash = IndexOfSeperatorChar( aPath);
		// No separator left means the remaining text is a last segment and is not returned as a
		// folder.
		if (first_slash < 0) {
			return null;
		}
		var head = aPath.Substring (0, first_slash);
		var tail = aPath.Substring (first_slash);
		return new string[]{ head, tail };
	}
	/// <summary>
	/// Where both separator characters are '/', "DCIM/Camera/x.jpg" yields ["DCIM","Camera"]; the
	/// final segment is dropped and a path with no separator gives null.
	/// </summary>
	public static string[] ParseFolderNames(string aPath){
		List<string> names = new List<string> ();
		string[] folders = null;
		while ((folders=ParseNextFolderName(aPath)) != null) {
			names.Add (folders [0]);
			aPath = folders [1];
		}
		if (names.Count > 0) {
			return names.ToArray();
		}
		return null;
	}

	#region IPanoItemDataSource implementation

	public int Count ()
	{
		return Panos.Count + SubFolders.Count;
	}

	/// <summary>
	/// Indices below Panos.Count are files and the rest are subfolders; with 3 files and 2 folders,
	/// idx 4 gives SubFolders[1].
	/// </summary>
	public IPanoImageItem PanoImageItemAt (int idx)
	{
		if (idx < Panos.Count) {
			return Panos [idx];
		}

		return SubFolders [idx - Panos.Count];
	}

	/// <summary>
	/// Only files are found; a folder or any other item gives -1.
	/// </summary>
	public int IndexOfItem (IPanoImageItem item)
	{
		return Panos.IndexOf (item as PanoImageFile);
	}

	/// <summary>
	/// Lists files only, not subfolders.
	/// </summary>
	public List<IPanoImageItem> ItemsForExploration ()
	{
		return Panos.Cast<IPanoImageItem> ().ToList ();
	}
	#endregion
	#region IPanoImageItem implementation

	public string Title ()
	{
		return FolderName;
	}

	/// <summary>
	/// A folder's path is that of its representative pano, or null when the subtree holds no files.
	/// </summary>
	public string LocalPath ()
	{
		var firstPano = PresentPanoImageFile ();
		if (firstPano != null) {
			return firstPano.LocalPath ();
		}
		return null;
	}

	#endregion

	/// <summary>
	/// Depth-first: this folder's first file, otherwise the first file found in the subfolders in
	/// order.
	/// </summary>
	public PanoImageFile PresentPanoImageFile(){
		if (Panos.Count > 0) {
			return Panos [0];	
		} else {
			foreach (var f in SubFolders) {
				var p = f.PresentPanoImageFile ();
				if (p != null) {
					return p;
				}
			}
		}
		return null;
	}
}

/// <summary>
/// Local-storage source; ResultFiles is the flat list kept newest first for navigation, and
/// VirtualRoot is the tree rebuilt from it for browsing.
/// </summary>
public class FileExplorer:IPanoImageItemDataSource
{
	public List<PanoImageFile> ResultFiles = new List<PanoImageFile>();
	public PanoFolder VirtualRoot = new PanoFolder();

	List<PanoImageFile> ScaningFiles = new List<PanoImageFile>();
	string DbCacheFile;
	public string[] SearchFolders;
	/// <summary>
	/// Invoked without a null check whenever the list changes, so it must be assigned before
	/// loading starts.
	/// </summary>
	public Action<List<PanoImageFile>> ScanCompletionAction;
	int ScannedFolders = 0;
	public bool Loading = false;
	public bool Loaded = false;
	/// <summary>
	/// Cursor into ResultFiles shared by the navigation methods; reset to 0 on each scan.
	/// </summary>
	int CurrentItemIdx = 0;
	bool EnableDbCache = true;
	public FileExplorer(){
		DbCacheFile = TordelinPluginBase.AppCachePath + "/file_entires_v2.json_db";
	}

	#region IPanoItemDataSource implementation

	public int Count ()
	{
		return VirtualRoot.Count ();
	}

	public IPanoImageItem PanoImageItemAt (int idx)
	{
		return VirtualRoot.PanoImageItemAt (idx);
	}

	public int IndexOfItem (IPanoImageItem item)
	{
		return VirtualRoot.IndexOfItem (item);
	}

	public List<IPanoImageItem> ItemsForExploration ()
	{
		return VirtualRoot.ItemsForExploration ();
	}
	#endregion

	/// <summary>
	/// Needs read access to external storage; without it the request is made and loading only
	/// proceeds from the grant callback, while denial just logs.
	/// </summary>
	public void LoadAndRecheckDb(){
		if (!UniAndroidPermission.IsPermitted (AndroidPermission.READ_EXTERNAL_STORAGE)) {
			UniAndroidPermission.RequestPremission (AndroidPermission.READ_EXTERNAL_STORAGE, delegate {
				TordelinPlugin.LogDebug("premission got!");
				doLoadAndRecheckDb();
			},delegate{
				TordelinPlugin.LogDebug("Could not get premission ");
			});
			return;
		} else {
			TordelinPlugin.LogDebug("alread had premission");
			doLoadAndRecheckDb();
		}
	}


	/// <summary>
	/// The Loading flag drops repeat calls until the scan merge clears it. The saved cache, when
	/// non-empty, is shown first, and a rescan always follows.
	/// </summary>
	void doLoadAndRecheckDb ()
	{
		if (Loading) {
			return;
		}
		Loading = true;
		if (!EnableDbCache) {
			StartScanTasks ();
			return;
		}
		// The load callback starts the scans even when the cache is missing or empty, so scanning
		// does not depend on the cache.
		var dbload = new PanoDbLoadingTask (this.DbCacheFile, (List<PanoImageFile> panos) => {
			if (panos != null && panos.Count > 0) {
				ResultFiles.Clear ();
				ResultFiles.AddRange (panos);
				VirtualRoot = PopulateFolders (ResultFiles);
				ScanCompletionAction (ResultFiles);
			}
			StartScanTasks ();
		});
		AsyncTaskExecutor.SequencialExecutor ().EnqueueTask (dbload);
	}
	/// <summary>
	/// Writes the current ResultFiles through the sequential executor, so the write is queued
	/// behind earlier tasks.
	/// </summary>
	void SaveCurrentDb(){
		if (!EnableDbCache) {
			return;
		}
		var dbsave = new PanoDbSavingTask (this.DbCacheFile, delegate(bool success) {
			TordelinPlugin.LogDebug("saving local pano db success? " + success);
		},ResultFiles);
		AsyncTaskExecutor.SequencialExecutor().EnqueueTask(dbsave);
	}

	/// <summary>
	/// Builds a fresh tree from each file's relative path; files whose path yields no folder names
	/// land in the root.
	/// </summary>
	PanoFolder PopulateFolders(List<PanoImageFile> files){
		var root = new PanoFolder ();
		foreach (var p in files) {
			var folder = root.SubFolderForPath (p.RelPathToVirtualRoot);
			folder.Panos.Add (p);
		}
		root.DumpFolderNode (0);
		return root;
	}

	/// <summary>
	/// The first run adopts the sorted scan outright. Later runs add only files whose LocalPath is
	/// not already listed.
	/// </summary>
	void MergeScannedFileEntries()
	{	
		TordelinPlugin.LogDebug("current items: "+ResultFiles.Count + ", scanned files: " + ScaningFiles.Count);
		if (ResultFiles.Count <= 0) {
			ScaningFiles.Sort ();
			ResultFiles.AddRange (ScaningFiles);
			ScaningFiles.Clear ();
			VirtualRoot = PopulateFolders (ResultFiles);
			// let explorer reloads...
			ScanCompletionAction (ResultFiles);
			SaveCurrentDb ();
			return;
		}
		//------------ merge

		HashSet<string> existFiles = new HashSet<string> ();

		foreach(var f in ResultFiles){
			existFiles.Add(f.LocalPath());
		}

		List<PanoImageFile> newFiles = new List<PanoImageFile> ();

		foreach (var p in ScaningFiles) {
			// Existing entries are matched by path, so a known file keeps its position and stored
			// metadata.
			if (existFiles.Contains (p.LocalPath ())) {
				continue;
			}
			newFiles.Add(p);
		}		

		ScaningFiles.Clear ();

		if (newFiles.Count == 0) {
			TordelinPlugin.LogDebug("no new pano files found.");
		} else {
			TordelinPlugin.LogDebug("new pano files found, will always inserted at head, count: " + newFiles.Count);
			newFiles.Sort ();
			// New files go in front, newest first; for example if the list holds [B,A] and
			// scanning finds C and D with D newer, it becomes [D,C,B,A].
			ResultFiles.InsertRange (0,newFiles);
			VirtualRoot = PopulateFolders (ResultFiles);
			ScanCompletionAction(ResultFiles);
		}
		// The cache is saved even when nothing changed.
		SaveCurrentDb ();
	}

	/// <summary>
	/// Enqueues one scan per search folder; each completion adds its files and counts, and the last
	/// one triggers the merge and ends loading.
	/// </summary>
	void StartScanTasks(){
		CurrentItemIdx = 0;
		ScannedFolders = 0;
		ScaningFiles.Clear ();
		foreach (string folder in SearchFolders) {
			var t = new DirectoryScanTask (folder,GetPanoType,delegate(List<PanoImageFile> panos) {
				ScaningFiles.AddRange (panos);
				ScannedFolders++;

				if(ScannedFolders >= SearchFolders.Length){
					MergeScannedFileEntries();
					Loading = false;
					Loaded = true;
				};
			});
			AsyncTaskExecutor.SequencialExecutor().EnqueueTask(t);
		}
	}

	TordelinPluginBase.PanoMediaType GetPanoType(string aPath){
		return TordelinPluginBase.DetectPanoType (aPath);
	}
	/// <summary>
	/// Moves the cursor forward to the next file of type t, where Unspecified matches all; with
	/// loop it wraps via FirstPanoImageOfType. For types [A,B,A] and cursor 0, Next(A) gives index
	/// 2.
	/// </summary>
	public PanoImageFile NextPanoImageOfType(TordelinPluginBase.PanoMediaType t,bool loop){
		var n = ResultFiles.Count;
		for (int i = CurrentItemIdx + 1; i < n; i++) {
			if (t == TordelinPluginBase.PanoMediaType.Unspecified || t == ResultFiles [i].PanoType) {
				CurrentItemIdx = i;
				return ResultFiles [i];
			} else {
				continue;
			}
		}
		if (loop) {
			return FirstPanoImageOfType (t);
		} else {
			return null;
		}
	}
	/// <summary>
	/// Mirror of NextPanoImageOfType; with loop it wraps to the last match.
	/// </summary>
	public PanoImageFile PrevPanoImageOfType(TordelinPluginBase.PanoMediaType t,bool loop){
		var n = ResultFiles.Count;
		for (int i = CurrentItemIdx - 1; i >= 0; i--) {
			if (t == TordelinPluginBase.PanoMediaType.Unspecified || t == ResultFiles [i].PanoType) {
				CurrentItemIdx = i;
				return ResultFiles [i];
			} else {
				continue;
			}
		}
		if (loop) {
			return LastPanoImageOfType (t);
		} else {
			return null;
		}
	}
	/// <summary>
	/// Sets the cursor to the first match, or leaves it unchanged and returns null when nothing
	/// matches.
	/// </summary>
	public PanoImageFile FirstPanoImageOfType(TordelinPluginBase.PanoMediaType t){
		var n = ResultFiles.Count;
		for (int i = 0; i < n; i++) {
			if (t == TordelinPluginBase.PanoMediaType.Unspecified || t == ResultFiles [i].PanoType) {
				CurrentItemIdx = i;
				return ResultFiles [i];
			} else {
				continue;
			}
		}
		return null;
	}
	public PanoImageFile LastPanoImageOfType(TordelinPluginBase.PanoMediaType t){
		for (int i = ResultFiles.Count - 1; i >= 0; i--) {
			if (t == TordelinPluginBase.PanoMediaType.Unspecified || t == ResultFiles [i].PanoType) {
				CurrentItemIdx = i;
				return ResultFiles [i];
			} else {
				continue;
			}
		}
		return null;
	}

	public PanoImageFile CurrentPanoImage(){
		if (CurrentItemIdx < 0 || CurrentItemIdx >= ResultFiles.Count) {
			return null;
		}
		return ResultFiles [CurrentItemIdx];
	}

	public int CurrentPanoIndex ()
	{
		return CurrentItemIdx;
	}

	/// <summary>
	/// Out-of-range indices return null and leave the cursor where it was.
	/// </summary>
	public PanoImageFile GotoPanoImageAtIndex(int idx){
		if (idx < 0 || idx >= ResultFiles.Count) {
			return null;
		}
		CurrentItemIdx = idx;
		return ResultFiles [idx];
	}

	/// <summary>
	/// Exact, case-sensitive path match; moves the cursor on success.
	/// </summary>
	public PanoImageFile GotoPanoImageAtPath(string path){
		for (int i=0,n=ResultFiles.Count; i<n; i++) {
			if (ResultFiles [i].Path.Equals (path)) {
				return this.GotoPanoImageAtIndex (i);
			}
		}
		return null;
	}
}










/// <summary>
/// JSON root of the cache file: an object with a Panos array.
/// </summary>
public class PanoDb
{
	public List<PanoImageFile> Panos;
}
/// <summary>
/// Reads the cache on a background step and reports the list, or null when the file is missing or
/// unreadable, to the callback.
/// </summary>
public class PanoDbLoadingTask :AsyncTask
{

	public PanoDbLoadingTask (string aPath, Action<List<PanoImageFile>> aAction)
	{
		PanoDbPath = aPath;
		PanoDbLoadedAction = aAction;
	}

	Action<List<PanoImageFile>> PanoDbLoadedAction;
	string PanoDbPath;
	List<PanoImageFile> Panos;
	public override void OnPreExecute ()
	{
		TordelinPlugin.LogDebug(this+" pre execute, empty impl, not implemented.");
	}

	public override void Cancel ()
	{
		TordelinPlugin.LogDebug(this+" cancel op, empty impl, not implemented.");
	}

	public override void OnPostExecute ()
	{
		TordelinPlugin.LogDebug(this+" post execute.");
		PanoDbLoadedAction (Panos);
	}

	public override void DoInBackground ()
	{
		// A missing file leaves Panos null, which the caller treats as no cache.
		if (!System.IO.File.Exists (PanoDbPath)) {
			TordelinPlugin.LogDebug(this+" can not found target db file: " + PanoDbPath);
			return;
		}
		try {
			var content = System.IO.File.ReadAllText (PanoDbPath, System.Text.Encoding.UTF8);
			var txtmap = Newtonsoft.Json.JsonConvert.DeserializeObject<PanoDb> (content);
			var filtered = new List<PanoImageFile> ();
			foreach (var p1 in txtmap.Panos) {
				// Entries whose file no longer exists are dropped, so deleted photos leave the
				// list on the next load.
				if (!System.IO.File.Exists (p1.LocalPath ())) {
					continue;	
				}
				// The saved status is reset because native pointers are not saved, so a stored
				// Decoded would skip a needed decode.
				p1.decodingStatus = PanoImageFile.DecodingStatus.None;
				filtered.Add (p1);
			}
			Panos = filtered;
			TordelinPlugin.LogDebug ("after validation, panos loaded from db, count: " + filtered.Count);
		} catch (Exception ex) {
			TordelinPlugin.LogWarn(ex.Message);
		}
	}
}

/// <summary>
/// Writes the given list as JSON on a background step and reports success to the callback.
/// </summary>
public class PanoDbSavingTask :AsyncTask
{

	public PanoDbSavingTask (string aPath, Action<bool> aAction, List<PanoImageFile> aArray)
	{
		PanoDbPath = aPath;
		PanoDbSavedAction = aAction;
		Panos = aArray;

	}

	Action<bool> PanoDbSavedAction;
	string PanoDbPath;
	List<PanoImageFile> Panos;

	bool Success;

	public override void OnPreExecute ()
	{
		TordelinPlugin.LogDebug(this+" pre execute, empty impl, not implemented.");
	}

	public override void Cancel ()
	{
		TordelinPlugin.LogDebug(this+" cancel op, empty impl, not implemented.");
	}

	public override void OnPostExecute ()
	{
		TordelinPlugin.LogDebug(this+" post execute.");
		PanoDbSavedAction (Success);
	}

	public override void DoInBackground ()
	{
		try {
			TordelinPlugin.LogDebug ("items will saved to local db, count: " + Panos.Count);
			var dbtxtmap = new PanoDb ();
			dbtxtmap.Panos = Panos;
			// Null fields are left out of the file to keep it small; missing keys load back as
			// default values.
			System.IO.File.WriteAllText (PanoDbPath, Newtonsoft.Json.JsonConvert.SerializeObject (dbtxtmap,new Newtonsoft.Json.JsonSerializerSettings{
				NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
			}), System.Text.Encoding.UTF8);
			Success = true;
			TordelinPlugin.LogDebug ("panos saved to local db, count: " + dbtxtmap.Panos.Count);
		} catch (Exception ex) {
			// Any failure of the write is reported as false rather than thrown.
			Success = false;
			TordelinPlugin.LogWarn(ex.Message);
		}
	}
}
