/*
 * Defines enums with explicit integer values for media status, privacy, storage backend, social
 * networks, source types, counters and VR app user state.
 */
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Evmeria.Tordelin.Models {
	public enum MediaStatus {
		Unknown = 0,
		Processing = 1,
		ProcFailure = 2,
		Published = 3,
		Private = 4,
		InTrash = 5
	}

	/// <summary>
	/// Zero is Other, the value an unset PrivacyPolicy field takes.
	/// </summary>
	public enum PrivacyPolicy {
		Other = 0,
		Private = 1,
		Public = 2,
		FriendsOnly = 3
	}

	public enum StorageBackendType {
		LocalFileSystem = 0,
		AmazonS3 = 1
	}

	/// <summary>
	/// Numbering starts at zero, so a default ThirdPartySns value is Google.
	/// </summary>
	public enum ThirdPartySns {
		Google = 0,
		Facebook = 1,
		Instagram = 2,
		Oculus = 3
	}

	public enum AtmSourceType {
		Unknown = 0,
		Video = 1,
		Music = 2
	}

	public enum CounterType {
		MediaFavoriteCounter = 0,
		UserFavoriteMediaCounter = 1,
		AlbumFavoriteCounter = 2,
		UserFavoriteAlbumCounter = 3,
		UserUploadMediaCounter = 4,
		UserUploadAlbumCounter = 5,
		MediaViewCounter = 6,
		AlbumViewCounter = 7
	}

	public enum VrAppUserState {
		Unknow = 0,
		Browsing_Feed = 1,
		Watching_Album = 2
	}
}
