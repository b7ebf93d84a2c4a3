/*
 * Replays avatar packets recorded for the current media from a cache file on a spawned Tourist
 * avatar. PlayRecordedData opens and version-checks the file, creates the avatar and test avatars
 * once, and starts a coroutine that queues one packet on the avatar's remote driver every 1/30 s.
 * A media change during playback reopens the file for the new media and keeps the avatars. A null
 * album stops playback, and StopPlay closes the file and destroys every spawned avatar.
 */
using Evmeria.Tordelin.Models;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System;
using Oculus.Avatar;
using Newtonsoft.Json;

public class TourPlayer : MonoBehaviour {

	AlbumRoomManager roomManager;
	GameObject AvatarPrefab;
	private byte RECORD_PACKET_FORMAT;

	AlbumDataEntry _album;
	MediaDataEntry _media;

	private PhotoShpereBase Photoshpere;

	FileStream inStream;
	BinaryReader inReader;


	Coroutine playingCoroutine;
	OvrAvatar tour_Avatar;
	List<OvrAvatar> testAvatars;

	bool avatarLoaded;

	public bool Playing;


	void Start () {
		roomManager = GetComponent<AlbumRoomManager>();
		AvatarPrefab = roomManager.AvatarPrefab;
		Photoshpere = GetComponent<PhotoShpereBase>();
		Photoshpere.OnAlbumChanged += OnAlbumChanged;
		Photoshpere.OnMediaChanged += OnMediaChanged;
		Photoshpere.OnMediaDisplayed += OnMediaDisplayed;

		PlaybackManager playbackManger = GetComponent<PlaybackManager>();
		playbackManger.PreventStart += PreventAudioStart;
	}

	void OnAlbumChanged(AlbumDataEntry album) {

		_album = album;
		if (album == null) {
			if (Playing) {
				StopPlay();
			}
		}
	}

	void OnMediaChanged(MediaDataEntry media) {
		_media = media;
		if (Playing) {
			SeekMedia();
		}
	}

	void OnMediaDisplayed(MediaDataEntry media) {
	}

	private bool PreventAudioStart() {
		return false;
	}

	public void TapPlayButton(LabeledStateButton b) {
		// Taps are ignored while the room is recording; otherwise playback toggles, and the button
		// shows Tapped while Playing.
		if (roomManager.Recording) {
			return;
		}
		if (Playing) {
			StopPlay();
		} else {
			PlayRecordedData();
		}
		if (b != null) {
			b.State = Playing ? LabeledStateButton.ButtonState.Tapped : LabeledStateButton.ButtonState.Normal;
		}
	}

	public void StopPlay() {
		if (!Playing) { return; }
		Playing = false;
		if (playingCoroutine != null) {
			StopCoroutine(playingCoroutine);
		}
		playingCoroutine = null;
		cleanUpPlaying();
	}

	IEnumerator DoPlaying() {
		OvrAvatarRemoteDriver driver = tour_Avatar.Driver as OvrAvatarRemoteDriver;
		driver.CurrentSequence = -1;

		// Each record is a 32-bit sequence, a 32-bit size and that many bytes, so a 120-byte
		// packet takes 128 bytes of the file; with no readable file the loop exits at once without
		// queuing anything.
		while (inReader != null && inReader.BaseStream.Position < inReader.BaseStream.Length) {
			int seq = inReader.ReadInt32();
			int size = inReader.ReadInt32();
			byte[] data = inReader.ReadBytes(size);

			IntPtr packet = CAPI.ovrAvatarPacket_Read((uint)data.Length, data);
			driver.QueuePacket(seq, new OvrAvatarPacket() { ovrNativePacket = packet });
			// Packets are paced at one per WaitForSeconds(1/30), so 300 packets take at least ten
			// seconds.
			yield return new WaitForSeconds(1f/30f);
		}
		playingCoroutine = null;
	}

	private void cleanUpPlaying() {
		if (inStream != null) {
			inStream.Close(); 
		}
		if (inReader != null) {
			inReader.Close();
		}
		inStream = null;
		inReader = null;

		if (tour_Avatar != null) {
			Destroy(tour_Avatar.gameObject);
			tour_Avatar = null;
		}
		// avatarLoaded is reset with the avatar, and AvatarDoneLoading sets it again when a new
		// avatar's assets finish loading.
		avatarLoaded = false;

		if (testAvatars != null) {
			foreach (OvrAvatar a in testAvatars) {
				Destroy(a.gameObject);
			}
			testAvatars = null;
		}
	}

	private void SeekMedia() {
		if (playingCoroutine != null) {
			StopCoroutine(playingCoroutine);
		} 
		// Only the file is closed here; tour_Avatar and testAvatars stay set, so PlayRecordedData
		// reuses them.
		playingCoroutine = null;
		
		if (inStream != null) {
			inStream.Close(); 
		}
		if (inReader != null) {
			inReader.Close();
		}
		inStream = null;
		inReader = null;

		PlayRecordedData();
	}
	
	public void PlayRecordedData() {
		LoadTour();

		ulong oculusUserID = 0;
		int block = 0;
		int slot = 3;

		// The Tourist avatar is placed at slot 3 of block 0 by the room manager and has the Base
		// capability flag cleared.
		if (tour_Avatar == null) {
			GameObject go = GameObject.Instantiate<GameObject>(AvatarPrefab, Vector3.zero, Quaternion.identity);
			OvrAvatar avatar = go.GetComponent<OvrAvatar>();
			avatar.CombineMeshes = true;
			avatar.oculusUserID = oculusUserID;
			go.GetComponent<AvatarNameLabel>().SetText("Tourist");
			avatar.transform.localPosition = roomManager.positionForSlot(slot, block);
			avatar.Capabilities &= ~ovrAvatarCapabilities.Base;

			avatar.AssetsDoneLoading.AddListener(AvatarDoneLoading);
			tour_Avatar = avatar;
		}

		if (testAvatars == null) {
			testAvatars = roomManager.test_create_avatars(0, 3);
		}

		playingCoroutine = StartCoroutine(DoPlaying());
		Playing = true;
	}

	private void AvatarDoneLoading() {
		avatarLoaded = true;
	}

	private void LoadTour() {
		string path = RecordedDataPath();
		if (!File.Exists(path)) {
			return;
		}
		inStream = new FileStream(path, FileMode.Open);
		inReader = new BinaryReader(inStream);

		// Read the format version (-1 for an empty file)
		int formatVersion = inStream.ReadByte();
		// A wrong or missing version closes and clears both handles, so nothing is replayed.
		if (formatVersion != RECORD_PACKET_FORMAT) {
			inStream.Close();
			inReader.Close();
			inReader = null;
			inStream = null;
			return;
		}
	}

	/// <summary>
	/// The path is built under AppCachePath from the current media's id, so each media item has its
	/// own recording.
	/// </summary>
	private string RecordedDataPath() {
		string obj_id = string.Empty;
		if (_media != null) {
		    obj_id = _media.id;
		}

		return Path.Combine(TordelinPluginBase.AppCachePath, "avatar_recorded_" + obj_id + ".bin");
	}



}
