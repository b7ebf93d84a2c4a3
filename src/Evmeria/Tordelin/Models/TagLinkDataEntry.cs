
/*
 * Holds a tag link attached to a media or album: its text, its link, its metaJson and optional
 * binary content. Media and Hotspot decode metaJson on first use, and ObjectType comes from the
 * server string or from the media source type. GetDecodedLink turns the link into a playable URL,
 * using binary content, a cached link or an asynchronous YouTube or SoundCloud decoder.
 * DownloadBinContent fetches the binary file into a cache folder.
 */
namespace Evmeria.Tordelin.Models
{
	using HashTable = System.Collections.Hashtable;
	using Newtonsoft.Json;
	using System;
	using System.Collections;
	using UnityEngine;

	public class TagLinkDataEntry : BaseDataEntry
	{
		public string text;
		public string link;
		public string metaJson;
		public AccountDataEntry addedBy;
		public string privacy;
		public string ownerId;
		/// <summary>
		/// Cache for Media, filled from metaJson on first access.
		/// </summary>
		TagLinkMedia media;
		public string decodedLink;
		public FileDataEntry binContent;

		public string objectType; //服务器设置的类型，需要注意是否存在类型确实的问题
		/// <summary>
		/// Cache for ObjectType, worked out again while it equals Unknown.
		/// </summary>
		TagLinkObjectType _objectType;

		/// <summary>
		/// Decodes metaJson once. On failure it logs and returns null, and it tries again on the
		/// next access because nothing is cached.
		/// </summary>
		public TagLinkMedia Media {
			get {
				if (media == null && metaJson != null) {
					try {
						media = JsonConvert.DeserializeObject<TagLinkMedia>(metaJson);
					} catch (Exception ex) {
						TordelinPlugin.LogWarn ("[TagLinkDataEntry] Decode TagLinkMedia failed: " + ex.Message);
					}
				}
				return media;
			}
		}

		/// <summary>
		/// Only background music loops; missing meta means no loop.
		/// </summary>
		public bool ShouldLoop {
			get { return Media != null && Media.AudioType == MediaAudioType.BackgroundMusic; }
		}

		/// <summary>
		/// The cache file name is binContent.id followed by FileExt, placed in a bincontent folder
		/// under DownloadCachePath, and that path is stored on binContent before any check. A file
		/// with the same name directly in DownloadCachePath is deleted first. The callback gets
		/// false and null when there is no bin content. Otherwise it gets the bincontent path, with
		/// success taken from isDownloaded rather than from the error string.
		/// </summary>
		public void DownloadBinContent (string mediaId, string albumId, Action<bool, string> cb) {
			if (this.binContent == null) {
				cb (false, null);
				return;
			}
			var cacheName = this.binContent.id + this.binContent.FileExt;
			var binCachePath = System.IO.Path.Combine (System.IO.Path.Combine (TordelinPluginBase.DownloadCachePath, "bincontent"), cacheName);
			var downloadCachePath = System.IO.Path.Combine (TordelinPluginBase.DownloadCachePath, cacheName);
			this.binContent.CachedFilePath = binCachePath;
			if (System.IO.File.Exists (downloadCachePath)) {
				System.IO.File.Delete (downloadCachePath);
			}
			if (this.binContent.isDownloaded ()) {
				cb (true, binCachePath);
				return;
			}
			this.binContent.Download(mediaId, albumId,
				(FileDataEntry d, string error) => {
					cb (d.isDownloaded (), binCachePath);
				});
		}

		public BaseDataEntry Owner { get; set; }

		public delegate void LinkDecodeCallback(string link, string error);

		/// <summary>
		/// Tries, in order: a download URL for valid bin content, then an already decoded link,
		/// then an asynchronous decode chosen by Media.SourceType. The first two call back at once
		/// with a null error. The decoders call back later, with an empty error string on success.
		/// </summary>
		public void GetDecodedLink(
			LinkDecodeCallback callback){
			// Owner must be set on this path. The type checks match the exact runtime type, and a
			// media owner also needs its Album for the album id; an album owner passes a null
			// media id.
			if (HasValidBinContent ()) {
				string mediaId = null;
				string albumId = null;
				if (this.Owner.GetType () == typeof(MediaDataEntry)) {
					var media = this.Owner as MediaDataEntry;
					mediaId = media.id;
					albumId = media.Album.id;
				} else if (this.Owner.GetType () == typeof(AlbumDataEntry)) {
					var album = this.Owner as AlbumDataEntry;
					albumId = album.id;
				}
				this.decodedLink = this.binContent.DownloadUrl (mediaId, albumId);
			}

			if (this.decodedLink != null) {
				callback (this.decodedLink, null);
				return;
			}

			{
				string errInfo = string.Empty;
				if (Media != null && Media.SourceType == AtmSourceType.Video) {
					var task = new YoutubeDecodeTask (link, (YoutubeDecodeTask obj) => {
						if (obj.Success) {
							this.decodedLink = obj.ResultUrl;
						} else {
							errInfo = string.Format("Youtube decode error: {0}", obj.error);
						}
						callback (this.decodedLink, errInfo);
					});
					AsyncTaskExecutor.ConcurrentExecutor().EnqueueTask(task);
				} else if (Media != null && Media.SourceType == AtmSourceType.Music) {
					var decoder = new SoundCloudDecoder (link);
					decoder.Decode ((SoundCloudDecoder obj) => {
						if (obj.ResultUrl != null) {
							decodedLink = obj.ResultUrl;
						} else {
							errInfo = obj.errorDescription;
						}
						callback (this.decodedLink, errInfo);
					});
				} else {
					callback (null, "Unsupported source type");
				}
			}

		}


		/// <summary>
		/// Bin content counts only when it has a non-empty id.
		/// </summary>
		public bool HasValidBinContent(){
			return binContent != null && !string.IsNullOrEmpty(binContent.id);
		}

		/// <summary>
		/// A non-empty server objectType string wins. Otherwise the type comes from Media: music
		/// becomes Binary_Audio with valid bin content and Link_Soundcloud_Audio without it, and
		/// video becomes Link_YouTube_Video. Any other case stays Unknown and is worked out again
		/// on the next access.
		/// </summary>
		public TagLinkObjectType ObjectType {
			get {
				if (_objectType == TagLinkObjectType.Unknown) {
					if (!string.IsNullOrEmpty(this.objectType)) {
						_objectType = this.objectType.ParseEnum<TagLinkObjectType>();
					} else if (this.Media != null) {
						switch (this.Media.SourceType) {
						case AtmSourceType.Music:
							{
								if (HasValidBinContent ()) {
									_objectType = TagLinkObjectType.Binary_Audio;
								} else {
									_objectType = TagLinkObjectType.Link_Soundcloud_Audio;
								}
							}
							break;
						case AtmSourceType.Video:
							{
								_objectType = TagLinkObjectType.Link_YouTube_Video;
							}
							break;
						}
					}
				}
				return _objectType;
			}
		}

		/// <summary>
		/// Decoded from the same metaJson as Media, but only for Pano_Hotspot links; the hotspot's
		/// id is taken from this link's text.
		/// </summary>
		PanoHotspot hotspot;
		public PanoHotspot Hotspot {
			get {
				if (hotspot == null && !string.IsNullOrEmpty(this.metaJson) 
					&& ObjectType == TagLinkObjectType.Pano_Hotspot) {
					try {
						hotspot = JsonConvert.DeserializeObject<PanoHotspot>(this.metaJson);
						hotspot.id = text;
					} catch (Exception ex) {
						TordelinPlugin.LogWarn ("[TagLinkDataEntry] Decode TagLinkMedia failed: " + ex.Message);
					}
				}
				return hotspot;
			}
		}

        /// <summary>
        /// MemberwiseClone copies field values only, so the copy shares binContent, addedBy and any
        /// cached media or hotspot object with the original.
        /// </summary>
        public TagLinkDataEntry ShallowCopy()
        {
            return (TagLinkDataEntry)this.MemberwiseClone();
        }
	}
}
