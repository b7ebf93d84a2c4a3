// Stand-in for RenderHeads AVProVideo's MediaPlayer: a clock, state and events; decodes no media.
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
	public enum ErrorCode { None, LoadFailed }

	public class MediaPlayerEvent
	{
		public enum EventType { MetaDataReady, ReadyToPlay, Started, FirstFrameReady, FinishedPlaying, Closing, Error, SubtitleChange, Stalled, Unstalled }
		event Action<MediaPlayer, EventType, ErrorCode> listeners;
		public void AddListener(Action<MediaPlayer, EventType, ErrorCode> call) { listeners += call; }
		internal void Invoke(MediaPlayer mp, EventType type, ErrorCode code) { listeners?.Invoke(mp, type, code); }
	}

	// An http(s) URL or an existing file opens one frame after OpenVideoFromFile. Its length comes from a
	// "duration=<seconds>" query parameter, else DefaultDurationSeconds. Playing advances by Time.deltaTime.
	public class MediaPlayer : MonoBehaviour
	{
		public enum FileLocation { AbsolutePathOrURL }
		public const double DefaultDurationSeconds = 60;

		public string m_VideoPath;
		public bool m_AutoStart;
		public MediaPlayerEvent Events { get; } = new MediaPlayerEvent();
		public MediaControl Control => new MediaControl(this);

		int openFrame;
		internal bool opening, ready, playing, startSent, seeking;
		internal double time, duration;

		public bool OpenVideoFromFile(FileLocation location, string path, bool autoPlay)
		{
			if (ready) Events.Invoke(this, MediaPlayerEvent.EventType.Closing, ErrorCode.None);
			m_VideoPath = path;
			m_AutoStart = autoPlay;
			ready = playing = startSent = false;
			time = 0;
			opening = true;
			openFrame = Time.frameCount;
			return true;
		}

		public void Play() { if (ready) Begin(); else m_AutoStart = true; }
		public void Pause() { playing = false; if (!ready) m_AutoStart = false; }
		public void Rewind(bool pause) { time = 0; seeking = true; if (pause) Pause(); }

		void Begin()
		{
			if (time >= duration) time = 0;
			playing = true;
			if (startSent) return;
			startSent = true;
			Events.Invoke(this, MediaPlayerEvent.EventType.Started, ErrorCode.None);
		}

		void Update()
		{
			seeking = false;
			if (opening && Time.frameCount > openFrame)
			{
				opening = false;
				var p = m_VideoPath ?? "";
				// Any http(s) URL passes here without a request being made, and a file only has to
				// exist. The real AVPro player fetches and decodes the media, so an unreachable
				// URL or an unplayable file that it reports through Error opens here as ready.
				if (!Regex.IsMatch(p, "^https?://", RegexOptions.IgnoreCase) && !File.Exists(p.StartsWith("file://") ? new Uri(p).LocalPath : p))
				{
					Debug.LogWarning("[MediaPlayer] cannot open " + p);
					Events.Invoke(this, MediaPlayerEvent.EventType.Error, ErrorCode.LoadFailed);
					return;
				}
				var d = Regex.Match(p, @"[?&]duration=([\d.]+)");
				duration = d.Success ? double.Parse(d.Groups[1].Value, CultureInfo.InvariantCulture) : DefaultDurationSeconds;
				ready = true;
				Events.Invoke(this, MediaPlayerEvent.EventType.MetaDataReady, ErrorCode.None);
				Events.Invoke(this, MediaPlayerEvent.EventType.ReadyToPlay, ErrorCode.None);
				if (m_AutoStart) Begin();
				Events.Invoke(this, MediaPlayerEvent.EventType.FirstFrameReady, ErrorCode.None);
				return;
			}
			if (!playing) return;
			time += Time.deltaTime;
			if (time < duration) return;
			time = duration;
			playing = false;
			Events.Invoke(this, MediaPlayerEvent.EventType.FinishedPlaying, ErrorCode.None);
		}
	}

	public class MediaControl
	{
		readonly MediaPlayer mp;
		internal MediaControl(MediaPlayer mp) { this.mp = mp; }
		public bool IsPlaying() { return mp.playing; }
		public bool IsSeeking() { return mp.seeking; }
		public float GetCurrentTimeMs() { return (float)(mp.time * 1000); }
		// Takes effect at once; IsSeeking stays true until the player's next Update.
		public void Seek(float timeMs) { mp.time = Math.Clamp(timeMs / 1000.0, 0, mp.ready ? mp.duration : double.MaxValue); mp.seeking = true; }
	}
}
