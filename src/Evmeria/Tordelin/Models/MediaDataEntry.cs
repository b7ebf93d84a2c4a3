/*
 * Holds one media item (a panorama image or video) together with its list of media files, and
 * picks which file to show on the sphere. BuildRelationship points each file back at this entry.
 * MediaFileForShpere chooses a file from fixed priority tables, capped by the static maxSubType,
 * and caches it in _MediaFileForShpere. The ChangeShpereMediaFile overloads replace that cached
 * file or step through it, and UpdateMediaFiles clears it. ExtraMeta decodes extraMetaJson on
 * first use and feeds IsPremiumContent and GetRotation.
 */
namespace Evmeria.Tordelin.Models
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using HashTable = System.Collections.Hashtable;
	using Newtonsoft.Json;
	using SimpleJSON;
	using UnityEngine;

	public class MediaDataEntry: BaseDataEntry, IPanoImageItem
	{
		/// <summary>
		/// TagLinkData scans this list in order, and the first audio or video link it finds wins.
		/// </summary>
		public List<TagLinkDataEntry> TagLinks = new List<TagLinkDataEntry>();

		[JsonProperty]
		public AlbumDataEntry Album { get; set; }

		[JsonProperty]
		public string title;

		[JsonProperty]
		public string mediaDesc;

		[JsonProperty]
		public MediaStatus mediaStatus;

		[JsonProperty]
		public MediaType mediaType;

		[JsonProperty]
		public PrivacyPolicy defaultPolicy;

		[JsonProperty]
		public string mediaMetaJson;

		[JsonProperty]
		public string extraMetaJson;

		[JsonProperty]
		public string tags;

		[JsonProperty]
		public string jsonMeta;

		[JsonProperty]
		public AccountDataEntry createdBy;

		[JsonProperty]
		public string creditAuthors;

		[JsonProperty]
		public int mediaOrder;

		[JsonProperty]
		public List<MediaFileEntry> mediaFiles;

		[JsonProperty]
		public int favCount;

		[JsonProperty]
		public int commentCount;

		[JsonIgnore]
		public bool DisplayOnce;

		[JsonIgnore]
		private MediaFileEntry _MediaFileForShpere = null;

		[JsonIgnore]
		private List<MediaFileEntry> _CubemapFiles = null;

		[JsonIgnore]
		private List<MediaFileEntry> _LeftEyeCubemapFiles = null;

		[JsonIgnore]
		private List<MediaFileEntry> _RightEyeCubemapFiles = null;

		[JsonIgnore]
		private MediaExtraMeta _extraMeta = null;

		/// <summary>
		/// Points each file's Media back at this entry, and mediaFiles must be non-null.
		/// UpdateMediaFiles does not call this, so files taken from another entry keep whatever
		/// Media they already had.
		/// </summary>
		public void BuildRelationship () {
			foreach(MediaFileEntry file in mediaFiles){
				file.Media = this;
			}
		}

		/// <summary>
		/// A title of "-" is treated the same as a missing title and gives an empty string.
		/// </summary>
		public string Title()
		{
			if(this.title == null || this.title.Equals("-")){
				return string.Empty;
			}else{
				return this.title;
			}
		}

		/// <summary>
		/// This entry keeps no local file path, so the result is null.
		/// </summary>
		public string LocalPath()
		{
			return null;
		}

		public MediaType GetMediaType()
		{
			return this.mediaType;
		}

		/// <summary>
		/// Scans the list in order; when several files share the type the earliest one is returned,
		/// and null when none match.
		/// </summary>
		public MediaFileEntry MediaFileWithComponentType(MediaComponentType type){
			foreach (MediaFileEntry item in this.mediaFiles) {
				if(item.ComponentType == type){
					return item;
				}
			}
			return null;
		}
		public List<MediaFileEntry> MediaFilesWithComponentType(MediaComponentType type){
			return this.mediaFiles.Where(file => file.ComponentType == type).ToList();
		}

		/// <summary>
		/// Both the component type and the resource sub type must match, and the first match in
		/// mediaFiles order is returned, else null. Every table lookup and right-eye pairing in
		/// this class goes through here.
		/// </summary>
		public MediaFileEntry MediaFileWithCompAndResSubType(
			MediaComponentType compType, MediaResourceSubType resType){
			foreach (MediaFileEntry item in mediaFiles) {
				if(item.ResourceSubType == resType
					&& item.ComponentType == compType){
					return item;
				}
			}
			return null;
		}

		public MediaFileEntry MediaFileForThumbnail(){
			return MediaFileWithComponentType(MediaComponentType.VR_THUMBNAIL);
		}
		/// <summary>
		/// These are static, so all instances share them. A table row in the choose methods is
		/// skipped when its Res compares greater than maxSubType, following the declared order of
		/// MediaResourceSubType. SetMaxSubType affects only later choices; a file already cached in
		/// _MediaFileForShpere stays until it is changed or cleared.
		/// </summary>
		static MediaResourceSubType preferredSubType = MediaResourceSubType.w_6144;
		static MediaResourceSubType maxSubType = MediaResourceSubType.w_6144;

		public static void SetMaxSubType(MediaResourceSubType t){
			MediaDataEntry.maxSubType = t;
		}

		[JsonIgnore]
		public bool IsPremiumContent {
			get {
				// False when extraMetaJson is absent or could not be decoded.
				return ExtraMeta != null && ExtraMeta.isPremium;
			}
		}

		/// <summary>
		/// Walks the priority table from top to bottom and returns the first file that passes the
		/// maxSubType cap and exists. For example, if a media has both VR_JPG and CUBE_VSTRIP at
		/// w_6144 within the cap, the cube strip wins because its row comes first. Returns null
		/// when no row matches, which leaves MediaFileForShpere to fall back.
		/// </summary>
		private MediaFileEntry chooseMonoscopicMedia(){
			var prioritySub = new [] {
				new { Type = MediaComponentType.CUBE_VSTRIP, Res = MediaResourceSubType.w_8192 },
				new { Type = MediaComponentType.CUBE_VSTRIP, Res = MediaResourceSubType.w_6144 },
				new { Type = MediaComponentType.VR_JPG, Res = MediaResourceSubType.w_6144 },

				new { Type = MediaComponentType.CUBE_VSTRIP, Res = MediaResourceSubType.w_4096 },
				new { Type = MediaComponentType.VR_JPG, Res = MediaResourceSubType.w_4096 },

				new { Type = MediaComponentType.CUBE_VSTRIP, Res = MediaResourceSubType.w_2048 },
				new { Type = MediaComponentType.VR_JPG, Res = MediaResourceSubType.w_2048 },

				new { Type = MediaComponentType.VR_JPG, Res = MediaResourceSubType.w_8192 },
				new { Type = MediaComponentType.VR_JPG, Res = MediaResourceSubType.w_10240 },

				new { Type = MediaComponentType.CUBE_VSTRIP, Res = MediaResourceSubType.w_16384 },
				new { Type = MediaComponentType.VR_JPG, Res = MediaResourceSubType.w_16384 },
			};
			MediaFileEntry mediaFile = null;
			foreach(var item in prioritySub){
				if(item.Res > maxSubType){
					continue;
				}
				mediaFile = MediaFileWithCompAndResSubType(item.Type, item.Res);
				if(mediaFile != null){
					break;
				}
			}
			return mediaFile;
		}
		/// <summary>
		/// Uses the same first-match walk as chooseMonoscopicMedia, over rows that name either a
		/// combined stereo strip or a left-eye file.
		/// </summary>
		private MediaFileEntry chooseStereoMedia(){
			MediaFileEntry mediaFile = null;
			MediaResourceSubType prefer = preferredSubType;
			if(DebugManager.isDebugMode){
				var sub = PlayerPrefs.GetString("Debug_PreferredSubType");
				if(!string.IsNullOrEmpty(sub)){
					prefer = sub.ParseEnum<MediaResourceSubType>();
				}
			}
			var prioritySub = new [] {
				new {Type = MediaComponentType.STEREO_CUBE_VSTRIP, Res = MediaResourceSubType.w_8192},
				new {Type = MediaComponentType.LEFT_EYE_CUBE_VSTRIP, Res = MediaResourceSubType.w_8192},

				new {Type = MediaComponentType.STEREO_CUBE_VSTRIP, Res = MediaResourceSubType.w_6144},
				new {Type = MediaComponentType.LEFT_EYE_CUBE_VSTRIP, Res = MediaResourceSubType.w_6144},
				new {Type = MediaComponentType.LEFT_EYE, Res = MediaResourceSubType.w_6144},

				new {Type = MediaComponentType.STEREO_CUBE_VSTRIP, Res = MediaResourceSubType.w_4096},
				new {Type = MediaComponentType.LEFT_EYE_CUBE_VSTRIP, Res = MediaResourceSubType.w_4096},
				new {Type = MediaComponentType.LEFT_EYE, Res = MediaResourceSubType.w_4096},

				new {Type = MediaComponentType.STEREO_CUBE_VSTRIP, Res = MediaResourceSubType.w_2048},
				new {Type = MediaComponentType.LEFT_EYE_CUBE_VSTRIP, Res = MediaResourceSubType.w_2048},
				new {Type = MediaComponentType.LEFT_EYE, Res = MediaResourceSubType.w_2048},

				new {Type = MediaComponentType.LEFT_EYE, Res = MediaResourceSubType.w_8192},
				new {Type = MediaComponentType.STEREO_CUBE_VSTRIP, Res = MediaResourceSubType.w_10240},
				new {Type = MediaComponentType.LEFT_EYE, Res = MediaResourceSubType.w_10240},

				new {Type = MediaComponentType.LEFT_EYE_CUBE_VSTRIP, Res = MediaResourceSubType.w_16384},
				new {Type = MediaComponentType.LEFT_EYE, Res = MediaResourceSubType.w_16384},
			};
			foreach(var item in prioritySub){
				if(item.Res > maxSubType){
					continue;
				}
				mediaFile = MediaFileWithCompAndResSubType(item.Type, item.Res);
				if(mediaFile != null){
					break;
				}
			}
			if(mediaFile == null){
				return null;
			}
			// A left-eye file needs its partner. The right-eye file with the same resource sub
			// type, found through RightEyeType, is attached as linkedMediaFile, and it is null if
			// that file is missing.
			if(mediaFile.ComponentType.IsLeftEye()){
				var rightType = mediaFile.ComponentType.RightEyeType();
				var rightFile = MediaFileWithCompAndResSubType(rightType, mediaFile.ResourceSubType);
				mediaFile.linkedMediaFile = rightFile;
			}

			return mediaFile;
		}

		/// <summary>
		/// Chooses once and caches the result; later calls return the cache until
		/// ChangeShpereMediaFile replaces it or UpdateMediaFiles clears it. The fallback chain is
		/// the type-specific table, then the original-size VR_THUMBNAIL, then the first file in
		/// mediaFiles.
		/// </summary>
		public MediaFileEntry MediaFileForShpere(){
			if(this._MediaFileForShpere == null){
				var fileCnt = mediaFiles.Count;
				// Nothing is cached for an empty list, so a later call chooses again.
				if(fileCnt == 0){
					return null;
				}
				MediaFileEntry mediaFile = null;
				var type = GetMediaType();
				if(!type.isStereo()){
					mediaFile = chooseMonoscopicMedia();
				}else{
					mediaFile = chooseStereoMedia();
				}


				if(mediaFile == null){
					mediaFile = MediaFileWithCompAndResSubType(
						MediaComponentType.VR_THUMBNAIL, MediaResourceSubType.original);
				}
				if (mediaFile == null) {
					mediaFile = mediaFiles.First();
				}
				if (mediaFile == null) {
					TordelinPlugin.LogWarn("[Warning] Coun't match media file for shpere");
					TordelinPlugin.LogWarn("media files:");
					foreach (var f in mediaFiles) {
						TordelinPlugin.LogWarn ("[MediaFile]compType: " + f.ComponentType + " res: " + f.ResourceSubType);
					}
				}

				this._MediaFileForShpere = mediaFile;
			}

			return this._MediaFileForShpere;
		}

		public bool IsStereo(){
			return GetMediaType().isStereo();
		}

		public bool HasResolution(MediaResourceSubType type, bool cubemap){
			var file = MediaFileWithResolution(type, cubemap);
			return file != null;
		}

		/// <summary>
		/// Maps the wanted shape to one component type. Stereo media use STEREO_CUBE_VSTRIP for a
		/// cubemap and LEFT_EYE otherwise; mono media use CUBE_VSTRIP or VR_JPG. It then looks up
		/// that type at exactly the given sub type, with no fallback to the nearest size.
		/// </summary>
		public MediaFileEntry MediaFileWithResolution(MediaResourceSubType type, bool cubemap){
			var comp = MediaComponentType.VR_JPG;
			if(this.IsStereo()){
				comp = cubemap ? MediaComponentType.STEREO_CUBE_VSTRIP : MediaComponentType.LEFT_EYE;
			}
			else{
				comp = cubemap ? MediaComponentType.CUBE_VSTRIP : MediaComponentType.VR_JPG;
			}
			return MediaFileWithCompAndResSubType(comp, type);
		}


		/// <summary>
		/// Replaces the cached sphere file only when that exact file exists; otherwise the current
		/// choice stays.
		/// </summary>
		public void ChangeShpereMediaFile(MediaResourceSubType type, bool cubemap)
		{
			var mediaFile = MediaFileWithResolution(type, cubemap);
			if(mediaFile != null)
			{
				this._MediaFileForShpere = mediaFile;
				// Pairs a right-eye file at the same sub type: RIGHT_EYE for a LEFT_EYE choice,
				// RIGHT_EYE_CUBE_VSTRIP for any other.
				if(this.IsStereo()){
					var rightType = _MediaFileForShpere.ComponentType == MediaComponentType.LEFT_EYE
						? MediaComponentType.RIGHT_EYE : MediaComponentType.RIGHT_EYE_CUBE_VSTRIP;
					var rightFile = MediaFileWithCompAndResSubType(rightType, _MediaFileForShpere.ResourceSubType);
					_MediaFileForShpere.linkedMediaFile = rightFile;
				}
			}
		}

		/// <summary>
		/// Steps the cached sphere file to the next candidate, or to the previous one when
		/// reversed, and wraps around at the end. Stereo media use their own candidate list.
		/// </summary>
		public void ChangeShpereMediaFile(bool reversed = false)
		{
			if(mediaType.isStereo()){
				changeStreoMediaFile(reversed);
				return;
			}
			// The candidates are non-original VR_JPG files whose image width is 6144 to 8192
			// inclusive, followed by the cached cube strips.
			var list = mediaFiles.Where(f => f.ComponentType == MediaComponentType.VR_JPG
				&& f.ResourceSubType != MediaResourceSubType.original
				&& f.file.imageWidth >= 6144 && f.file.imageWidth <= 8192)
				.ToList();
			list.AddRange(CubemapFiles);
			if(reversed){
				list.Reverse();
			}

			if(_MediaFileForShpere == null){
				_MediaFileForShpere = list[0];
			}else{
				try{
					// SkipWhile drops everything before the current file and Skip(1) drops the
					// file itself, leaving its successor. With list [A, B, C], current B gives C.
					// Current C, or a file no longer in the list, gives null, and the check below
					// then wraps to A.
					_MediaFileForShpere = list.SkipWhile(x => x != this._MediaFileForShpere).Skip(1).FirstOrDefault();
				}catch(Exception ex){}
			}

			if(_MediaFileForShpere == null){
				_MediaFileForShpere = list.First();
			}
		}
		/// <summary>
		/// Cycles through left-eye files, both equirect and cube strip, whose EquiWidth is above
		/// 4096 and at most 8192. It uses the same successor-and-wrap stepping as
		/// ChangeShpereMediaFile, then relinks the matching right-eye file.
		/// </summary>
		private void changeStreoMediaFile(bool reversed = false){
			var list = mediaFiles.Where(f => {
				return (f.ComponentType == MediaComponentType.LEFT_EYE || f.ComponentType == MediaComponentType.LEFT_EYE_CUBE_VSTRIP)
					&& f.EquiWidth() > 4096 && f.EquiWidth() <= 8192;
			})
				.ToList();
			if(reversed){
				list.Reverse();
			}
			if(_MediaFileForShpere == null){
				_MediaFileForShpere = list[0];
			}else{
				_MediaFileForShpere = list.SkipWhile(x => x != this._MediaFileForShpere).Skip(1).FirstOrDefault();
			}
			if(_MediaFileForShpere == null){
				_MediaFileForShpere = list[0];
			}

			var rightType = _MediaFileForShpere.ComponentType == MediaComponentType.LEFT_EYE
				? MediaComponentType.RIGHT_EYE : MediaComponentType.RIGHT_EYE_CUBE_VSTRIP;
			var rightFile = MediaFileWithCompAndResSubType(rightType, _MediaFileForShpere.ResourceSubType);
			_MediaFileForShpere.linkedMediaFile = rightFile;
		}

		/// <summary>
		/// Holds the mono cube strips whose EquiWidth is above 4096 and at most 8192. The list is
		/// built from mediaFiles on first access and then kept; UpdateMediaFiles does not clear it.
		/// </summary>
		[JsonIgnore]
		private List<MediaFileEntry> CubemapFiles{
			get {
				if(_CubemapFiles == null){
					_CubemapFiles = mediaFiles.Where(f => {return f.ComponentType == MediaComponentType.CUBE_VSTRIP
						&& f.EquiWidth() > 4096 && f.EquiWidth() <= 8192;}).ToList();
				}
				return _CubemapFiles;
			}
		}

		/// <summary>
		/// Built only for CardboardCameraPano media; for any other type it stays null.
		/// </summary>
		[JsonIgnore]
		private List<MediaFileEntry> LeftEyeCubemapFiles{
			get{
				if(_LeftEyeCubemapFiles == null && this.GetMediaType() == MediaType.CardboardCameraPano){
					_LeftEyeCubemapFiles = MediaFilesWithComponentType(MediaComponentType.LEFT_EYE_CUBE_VSTRIP);
				}
				return _LeftEyeCubemapFiles;
			}
		}
		[JsonIgnore]
		private List<MediaFileEntry> RightEyeCubemapFiles{
			get{
				if(_RightEyeCubemapFiles == null && this.GetMediaType() == MediaType.CardboardCameraPano){
					_RightEyeCubemapFiles = MediaFilesWithComponentType(MediaComponentType.RIGHT_EYE_CUBE_VSTRIP);
				}
				return _RightEyeCubemapFiles;
			}
		}

		/// <summary>
		/// True when at least one mono cube strip falls inside the EquiWidth window used by
		/// CubemapFiles.
		/// </summary>
		public bool hasCubmapFiles(){
			return CubemapFiles.Count > 0;
		}

		/// <summary>
		/// True when any file is a VR_PAN or VR_PAN360 component.
		/// </summary>
		public bool hasVideo(){
			foreach(var mf in mediaFiles){
				var compType = mf.ComponentType;
				if(compType == MediaComponentType.VR_PAN 
					|| compType == MediaComponentType.VR_PAN360){
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// True when any file is an AUDIO_TRACK or OPT_AUDIO_TRACK component.
		/// </summary>
		public bool hasAudio(){
			foreach (var mf in mediaFiles) {
				var compType = mf.ComponentType;
				if (compType == MediaComponentType.AUDIO_TRACK || compType == MediaComponentType.OPT_AUDIO_TRACK) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Decodes extraMetaJson with Newtonsoft first. If that throws or gives null, it tries
		/// SimpleJSON, reading initYaw and reading isPremium only when present. A successful result
		/// is cached; when both decoders fail nothing is cached, so the next access parses again. A
		/// null extraMetaJson gives null.
		/// </summary>
		[JsonIgnore]
		public MediaExtraMeta ExtraMeta {
			get {
				if (_extraMeta == null && extraMetaJson != null) {
					try {
						this._extraMeta = JsonConvert.DeserializeObject<MediaExtraMeta>(extraMetaJson);
					} catch (Exception ex) {
						TordelinPlugin.LogWarn ("[MediaDataEntry] Decode extra meta json failed: " + ex.Message);
					}
				}
				if (_extraMeta == null && extraMetaJson != null) {
					try {
						var jNode = JSON.Parse (extraMetaJson);
						if (jNode != null) {
							this._extraMeta = new MediaExtraMeta();
							this._extraMeta.initYaw = jNode["initYaw"].AsInt;
							var premiumNode = jNode["isPremium"];
							if (premiumNode != null) {
								this._extraMeta.isPremium = premiumNode.AsBool;
							}
						}
					} catch (Exception ex) {
						TordelinPlugin.LogWarn ("[MediaDataEntry] Decode extra meta json failed: " + ex.Message);
					}
				}
				return this._extraMeta;
			}
		}

		/// <summary>
		/// Returns 180 minus initYaw: initYaw 30 gives 150, and 0 gives 180. Without extra meta it
		/// returns 0.
		/// </summary>
		public float GetRotation(){
			if(this.ExtraMeta != null){
				var initYaw = this.ExtraMeta.initYaw;
				return 180 - initYaw;
			}
			return 0;
		}

		/// <summary>
		/// Returns the first tag link whose ObjectType is Binary_Audio, Link_Soundcloud_Audio or
		/// Link_YouTube_Video, or null if there is none.
		/// </summary>
		[JsonIgnore]
		public TagLinkDataEntry TagLinkData {
			get {
				foreach (var link in TagLinks) {
					if (link.ObjectType == TagLinkObjectType.Binary_Audio ||
					    link.ObjectType == TagLinkObjectType.Link_Soundcloud_Audio ||
					    link.ObjectType == TagLinkObjectType.Link_YouTube_Video) {
						return link;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Takes the other entry's list reference itself, so both entries share one list. It also
		/// clears the cached sphere file, so the next MediaFileForShpere call chooses again.
		/// </summary>
		public void UpdateMediaFiles(MediaDataEntry otherMedia){
			this._MediaFileForShpere = null;
			this.mediaFiles = otherMedia.mediaFiles;
		}

		public bool tagLinkChecked = false; //used for checking tag link content availiablity

		/// <summary>
		/// True when the audio or video tag link carries a binary file.
		/// </summary>
		[JsonIgnore]
		public bool hasTaglinkBinContent
		{
			get{
				return TagLinkData != null && TagLinkData.binContent != null;
			}
		}
	}
}
