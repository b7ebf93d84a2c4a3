/*
 * Base component for media players: every playback method is an empty virtual hook for subclasses,
 * and isPlaying and IsMusicPlayer report false. The two delegate fields let other code decide
 * whether a player may start and learn when it finishes.
 */
using UnityEngine;

public class BasePlayer : MonoBehaviour {

	public delegate bool CanPlayerStartCallback(BasePlayer p);
	public CanPlayerStartCallback CanPlayerStart;

	public delegate void PlayerCompletionCallback(BasePlayer p);
	public PlayerCompletionCallback CompletionCallback;

	public string mediaFullPath;

	public virtual void Play() {
	}

	public virtual void Pause () {
	}

	public virtual void Stop () {
	}

	public virtual void PlayOrPause () {
	}

	public virtual void ResetPlay () {
	}

	public virtual bool isPlaying() {
		return false;
	}

	public virtual void playUrl(string url, int start, int end) {
	}

	public bool WaitingStart;

	public virtual bool IsMusicPlayer () {
	return false;
	}
}
