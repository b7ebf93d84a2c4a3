/*
 * Holds a tag link's decoded metaJson: the start and end points, the album description, and the
 * source and audio type strings. The properties turn those strings into enums on first read and
 * cache them.
 */
using HashTable = System.Collections.Hashtable;
using Evmeria.Tordelin.Util;
using Newtonsoft.Json;

namespace Evmeria.Tordelin.Models
{
	public class TagLinkMedia
	{
		public int atm_start_point; //有些元素可能会有缺失
		public int atm_end_point;
		public string atm_album_desc;
		public string atm_source_type;
		public string audio_type;

		MediaAudioType _audioType;
		AtmSourceType souce_type;

		public TagLinkMedia() {
		}


		/// <summary>
		/// A negative start point is clamped to 0, so -3 gives 0.
		/// </summary>
		public int StartPoint ()
		{
			if (atm_start_point < 0) {
				return 0;
			}
			return atm_start_point;
		}

		public int EndPoint ()
		{
			if (atm_end_point < 0) {
				return 0;
			}
			return atm_end_point;
		}

		/// <summary>
		/// An empty audio_type defaults to Narration. A parsed value is cached unless it is
		/// Unknown, in which case it is parsed again on the next read.
		/// </summary>
		public MediaAudioType AudioType {
			get {
				if (_audioType == MediaAudioType.Unknown) {
					if (string.IsNullOrEmpty (audio_type)) {
						_audioType = MediaAudioType.Narration;
					} else {
						_audioType = this.audio_type.ParseEnum<MediaAudioType> ();
					}
				}
				return _audioType;
			}
		}
		public AtmSourceType SourceType {
			get {
				if (souce_type == AtmSourceType.Unknown) {
					souce_type = this.atm_source_type.ParseEnum<AtmSourceType> ();
				}
				return souce_type;
			}
		}
	}
}
