// Stand-in for the uAudio streaming audio player (uAudioPlayer): a clock, state and events; decodes no audio.
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;

namespace uAudio
{
	public static class uAudio_backend
	{
		public enum PlayBackState { PLAY, PAUSE, STOP }
	}

	// A track's length comes from a "duration=<seconds>" query parameter, else DefaultDurationSeconds.
	// Every state change is sent through sendPlaybackState; reaching the end stops and rewinds (STOP).
	public class uAudioPlayer : MonoBehaviour
	{
		public const double DefaultDurationSeconds = 60;
		public event Action<uAudio_backend.PlayBackState> sendPlaybackState;
		string path;
		double time, duration;
		uAudio_backend.PlayBackState state = uAudio_backend.PlayBackState.STOP;

		public bool IsPlaying => state == uAudio_backend.PlayBackState.PLAY;

		public void LoadFile(string url)
		{
			Stop();
			path = url;
			var d = Regex.Match(url ?? "", @"[?&]duration=([\d.]+)");
			duration = d.Success ? double.Parse(d.Groups[1].Value, CultureInfo.InvariantCulture) : DefaultDurationSeconds;
		}

		public void Play() { if (path != null) Set(uAudio_backend.PlayBackState.PLAY); }
		public void Pause() { if (IsPlaying) Set(uAudio_backend.PlayBackState.PAUSE); }
		public void Stop() { time = 0; Set(uAudio_backend.PlayBackState.STOP); }

		void Set(uAudio_backend.PlayBackState s)
		{
			if (state == s) return;
			state = s;
			sendPlaybackState?.Invoke(s);
		}

		void Update()
		{
			if (IsPlaying && (time += Time.deltaTime) >= duration) Stop();
		}
	}
}
