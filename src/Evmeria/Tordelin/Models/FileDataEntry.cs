namespace Evmeria.Tordelin.Models
{
	using System;
	using System.IO;
	using Newtonsoft.Json;
	using Evmeria.Tordelin.Api;

	/// <summary>
	/// A blob file on the backend and its copy in the download cache, DownloadCachePath/id+FileExt
	/// unless CachedFilePath is pointed elsewhere. JPEGs are cached encrypted (the plugin's loaders
	/// read that form); other files, such as audio handed to a player, stay plain.
	/// </summary>
	public class FileDataEntry : BaseDataEntry
	{
		public int imageWidth;
		public int imageHeight;

		[JsonIgnore]
		public string FileExt = ".jpg";

		[JsonIgnore]
		public bool isDownloading { get; private set; }

		const int DownloadTimeoutSeconds = 120;
		string cachedFilePath;
		Action<FileDataEntry, string> downloadCallbacks;

		[JsonIgnore]
		public string CachedFilePath {
			get { return cachedFilePath ?? Path.Combine(TordelinPluginBase.DownloadCachePath, id + FileExt); }
			set { cachedFilePath = value; }
		}

		/// <summary>
		/// Where GenerateResizedImage writes the copy fitted into size, e.g. 240x160 gives
		/// DownloadCachePath/n240x160/&lt;id&gt;.jpg.
		/// </summary>
		public string NormalizedFilePath(ImageSize size)
		{
			string dir = Path.Combine(TordelinPluginBase.DownloadCachePath, string.Format("n{0}x{1}", size.Width, size.Height));
			return Path.Combine(dir, id + ".jpg");
		}

		public bool isDownloaded()
		{
			return File.Exists(CachedFilePath);
		}

		public string DownloadUrl(string mediaId, string albumId)
		{
			return ApiCentral.BlobFileUrl(id, mediaId, albumId);
		}

		/// <summary>
		/// Fetches the blob into CachedFilePath. Callbacks accumulate while a download runs, and each
		/// is called once on the main thread, with null or the error text. Success is isDownloaded().
		/// </summary>
		public void Download(string mediaId, string albumId, Action<FileDataEntry, string> callback)
		{
			if (callback != null)
				downloadCallbacks += callback;
			if (isDownloading)
				return;
			isDownloading = true;
			string path = CachedFilePath;
			ApiCentral.SendBlobFileGetApiRequest(DownloadTimeoutSeconds, id, mediaId, albumId, (req, resp) => {
				if (resp == null || !resp.IsSuccess || resp.Data == null) {
					string err = ApiCentral.ErrorDescriptionForRequest(req, resp);
					TordelinPlugin.LogWarn("[FileDataEntry] download failed: " + err);
					MainThreadTask.ExecuteConcurrent(t => FinishDownload(err));
					return;
				}
				// Saved aside and moved in when done, so isDownloaded never sees a partial file.
				string part = path + ".part";
				var save = new DataSaveTask(resp.Data, part, t => {
					if (File.Exists(part))
						File.Move(part, path, true);
					FinishDownload(null);
				});
				save.Encrypt = ".jpg".Equals(FileExt, StringComparison.OrdinalIgnoreCase);
				AsyncTaskExecutor.SequencialExecutor().EnqueueTask(save);
			});
		}

		void FinishDownload(string err)
		{
			isDownloading = false;
			var cbs = downloadCallbacks;
			downloadCallbacks = null;
			if (cbs != null)
				cbs(this, err);
		}

		/// <summary>
		/// Writes the cached image scaled to fit inside size, aspect kept, to NormalizedFilePath(size)
		/// in the background; callback runs afterwards on the main thread, also when nothing could be
		/// written (then the file stays missing).
		/// </summary>
		public void GenerateResizedImage(ImageSize size, Action callback)
		{
			string src = CachedFilePath;
			string dst = NormalizedFilePath(size);
			BackgroundTask.ExecuteConcurrent(t => {
				int w, h;
				if (!TordelinPluginBase.JpegLoadHeaderFromFile(src, out w, out h) || w <= 0 || h <= 0) {
					TordelinPlugin.LogWarn("[FileDataEntry] can not resize " + src);
					return;
				}
				// The thumbnail writer takes the longer side.
				float scale = Math.Min((float)size.Width / w, (float)size.Height / h);
				TordelinPlugin.GenerateJpegThumbnailToPath(src, Math.Max(1, (int)(Math.Max(w, h) * scale)), dst);
			}, t => {
				if (callback != null)
					callback();
			});
		}
	}
}
