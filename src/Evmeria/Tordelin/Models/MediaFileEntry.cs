namespace Evmeria.Tordelin.Models
{
	using System.Collections.Generic;
	using Newtonsoft.Json;

	/// <summary>
	/// One rendition of a media item: component type, resolution and blob file. A stereo pick with
	/// separate eye files links the right eye (linkedMediaFile), which downloads and decodes along
	/// with this one.
	/// </summary>
	public class MediaFileEntry
	{
		public delegate void MediaFileDownloadCallback(MediaFileEntry obj, string err);

		[JsonProperty("componentType")]
		public MediaComponentType ComponentType;
		[JsonProperty("resourceSubType")]
		public MediaResourceSubType ResourceSubType;
		public FileDataEntry file;

		[JsonIgnore]
		public MediaDataEntry Media;
		[JsonIgnore]
		public MediaFileEntry linkedMediaFile;
		PanoImageFile _panoImage;

		[JsonIgnore]
		public bool isDownloading {
			get { return file.isDownloading || (linkedMediaFile != null && linkedMediaFile.file.isDownloading); }
		}

		public bool isDownloaded()
		{
			return file.isDownloaded() && (linkedMediaFile == null || linkedMediaFile.file.isDownloaded());
		}

		/// <summary>
		/// Width of the equirectangular image this file stands for: a cube strip's face is a quarter
		/// of it, e.g. a 1536-wide strip gives 6144.
		/// </summary>
		public int EquiWidth()
		{
			return ComponentType.IsCubemap() ? file.imageWidth * 4 : file.imageWidth;
		}

		/// <summary>
		/// Downloads whichever of this file and the linked right eye is missing; the callback runs
		/// once on the main thread after all finished, with the first error or null.
		/// </summary>
		public void Download(string albumId, MediaFileDownloadCallback callback)
		{
			var files = new List<FileDataEntry>();
			if (!file.isDownloaded())
				files.Add(file);
			if (linkedMediaFile != null && !linkedMediaFile.file.isDownloaded())
				files.Add(linkedMediaFile.file);
			if (files.Count == 0) {
				if (callback != null)
					callback(this, null);
				return;
			}
			string mediaId = Media != null ? Media.id : null;
			int pending = files.Count;
			string error = null;
			foreach (var f in files) {
				f.Download(mediaId, albumId, (d, err) => {
					if (error == null)
						error = err;
					if (--pending == 0 && callback != null)
						callback(this, error);
				});
			}
		}

		/// <summary>
		/// The pano file for this rendition, made once and then returned each time: the cached
		/// path(s), cubemap or sphere, and one file holding both eyes for stereo cube strips.
		/// </summary>
		public PanoImageFile panoImage(MediaDataEntry media)
		{
			if (_panoImage == null) {
				var p = new PanoImageFile();
				p.Path = file.CachedFilePath;
				p.media = media;
				p.PanoType = PanoTypeOf(media.GetMediaType());
				p.isCubemap = ComponentType.IsCubemap();
				if (linkedMediaFile != null) {
					p.SetPreDecodedFileUrls(new string[] { file.CachedFilePath, linkedMediaFile.file.CachedFilePath });
				} else {
					p.decodeOptions = new DecodeOptions { IsCubemap = p.isCubemap, IsStereo = ComponentType.IsStereo() };
				}
				_panoImage = p;
			}
			return _panoImage;
		}

		static TordelinPluginBase.PanoMediaType PanoTypeOf(MediaType t)
		{
			switch (t) {
			case MediaType.CardboardCameraPano:
				return TordelinPluginBase.PanoMediaType.CardboardCameraPano;
			case MediaType.EquiRectangularPanoWithGMeta:
				return TordelinPluginBase.PanoMediaType.NormalPanoWithGMeta;
			case MediaType.Stereo_TLBR_EquiRectangularPano:
				return TordelinPluginBase.PanoMediaType.Stereo_TopLeftBottomRight;
			case MediaType.Stereo_TRBL_EquiRectangularPano:
				return TordelinPluginBase.PanoMediaType.Stereo_TopRightBottomLeft;
			default:
				return TordelinPluginBase.PanoMediaType.NormalPano;
			}
		}
	}
}
