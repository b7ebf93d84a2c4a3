using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using uAudio;

// Album media playback: a media's tag link (or the nearest earlier one's) decoded and played on AlbumAudio or MoviePlayerSample.
public class PlaybackTests : SceneTest
{
	PlaybackManager pm;

	// Taps the album's cell in the feed grid; the first album's swipe guide shows only when asked.
	void Open(string album, bool guide = false)
	{
		Start();
		if (!guide) PlayerPrefs.SetInt(GuideController.PREFS_SWIPE_GUIDE_SHOWN_KEY, 1);
		pm = Sphere.playback;
		Assert.True(RunUntil(() => UnityEngine.Object.FindObjectsOfType<Text>().Any(t => t.text == album), 900));
		Host.Command("tap SceneCanvas/MainContent/PageView/" + album);
	}

	[Fact]
	public void AudioSiteLinkResolvesAndWaitsForTheGuideThenPlaysOnAlbumAudioForLaterMediaToo()
	{
		Open("Harbour at Dusk", guide: true);
		Assert.True(RunUntil(() => pm.musicPlayer.WaitingStart, 900));
		Assert.Equal(Environment.GetEnvironmentVariable("TORDELIN_SERVER") + "/tracks/101/stream", pm.musicPlayer.mediaFullPath.Split('?')[0]);
		Assert.False(pm.musicPlayer.isPlaying());
		Host.Command("button One"); // dismisses the guide
		Assert.True(RunUntil(() => pm.musicPlayer.isPlaying(), 900));
		Assert.False(pm.androidMediaPlayer.isPlaying());

		var link = pm.CurrentData;
		Sphere.LoadNextPano(); // m12 has no tag link of its own
		Assert.True(RunUntil(() => pm.Media != null && pm.Media.id == "m12"));
		Assert.Same(link, pm.CurrentData);
		Assert.True(pm.musicPlayer.isPlaying());

		// Leaving the album pauses its music, coming back resumes it, and an album without links stops it.
		var state = uAudio_backend.PlayBackState.PLAY;
		pm.musicPlayer.player.sendPlaybackState += s => state = s;
		Host.Command("button Escape");
		Host.Frames(30);
		Assert.Equal(uAudio_backend.PlayBackState.PAUSE, state);
		Host.Command("tap SceneCanvas/MainContent/PageView/Harbour at Dusk");
		Assert.True(RunUntil(() => pm.musicPlayer.isPlaying(), 900));
		Host.Command("button Escape");
		Host.Command("tap SceneCanvas/MainContent/PageView/Old Town Tour");
		Assert.True(RunUntil(() => pm.Media != null && pm.Media.id == "m31", 900));
		Host.Frames(30);
		Assert.Equal(uAudio_backend.PlayBackState.STOP, state);
	}

	[Fact]
	public void BackgroundMusicLoopsAtItsEnd()
	{
		Open("Harbour at Dusk");
		Assert.True(RunUntil(() => pm.musicPlayer.isPlaying(), 900));
		bool ended = false;
		pm.musicPlayer.player.sendPlaybackState += s => ended |= s == uAudio_backend.PlayBackState.STOP;
		Assert.True(RunUntil(() => ended, 2 * 30 * (int)uAudioPlayer.DefaultDurationSeconds));
		Assert.True(pm.musicPlayer.isPlaying());
	}

	[Fact]
	public void BinAudioIsDownloadedToTheCacheAndPlaysAsMusic()
	{
		Open("Mountain Pass");
		var movie = pm.androidMediaPlayer;
		Assert.True(RunUntil(() => movie.isPlaying(), 900));
		Assert.True(movie.isMusicLink);
		Assert.False(movie.GetComponent<MeshRenderer>().enabled);
		Assert.StartsWith("file://" + TordelinPluginBase.DownloadCachePath, movie.mediaFullPath);
		Assert.True(File.Exists(movie.mediaFullPath.Substring("file://".Length)));
		Assert.False(pm.musicPlayer.isPlaying());
	}

	[Fact]
	public void LinkTheResolveServiceDoesNotKnowShowsItsErrorAndPlaysNothing()
	{
		Open("Mountain Pass");
		Assert.True(RunUntil(() => pm.androidMediaPlayer.isPlaying(), 900));
		Sphere.LoadNextPano(); // m22's own link is unknown to the resolve service
		Assert.True(RunUntil(() => Sphere.InfoCanvasRef.BodyText.text.StartsWith("Failed Decode URL:\nhttps://soundcloud.com/tordelin/no-such-track"), 900));
		Host.Frames(30);
		Assert.False(pm.musicPlayer.isPlaying());
	}

	[Fact]
	public void VideoLinkPlaysFromItsStartPointToItsEndPointAndResumesAfterPause()
	{
		Open("Night Market");
		var movie = pm.androidMediaPlayer;
		Assert.True(RunUntil(() => movie.isPlaying(), 900));
		float started = Time.time;
		Assert.Contains("/videoplayback?id=tdlnVid0002", movie.mediaFullPath);
		Assert.Equal(640, movie.GetComponent<Renderer>().sharedMaterial.mainTexture.width); // the surface's texture
		Assert.True(movie.playButton.PauseIcon.activeSelf);

		movie.Pause();
		Assert.False(movie.isPlaying());
		Assert.True(movie.playButton.PlayIcon.activeSelf);
		movie.Play();
		Assert.True(movie.isPlaying());
		Assert.True(movie.playButton.PauseIcon.activeSelf);

		// start 5 s, end 12 s: it stops once past 12 s, some 8 s after it started (not 13 s from 0)
		Assert.True(RunUntil(() => !movie.isPlaying(), 30 * 20));
		Assert.InRange(Time.time - started, 7f, 10f);
		Assert.True(movie.playButton.PlayIcon.activeSelf);
		Assert.DoesNotContain(StandIn.Exceptions, e => e.TargetSite?.DeclaringType == typeof(MoviePlayerSample));
	}

	[Fact]
	public void VerticalSwipesScaleTheVideoScreen()
	{
		Open("Night Market");
		var screen = pm.androidMediaPlayer.transform;
		Host.Command("swipe up");
		Assert.Equal(1.3f, screen.localScale.x, 2);
		Host.Command("swipe down");
		Assert.Equal(1f, screen.localScale.x, 2);
	}

	[Fact]
	public void HeldStartStaysHeldWhileTheMenuIsVisibleAndStartsWhenItHides()
	{
		Open("Harbour at Dusk", guide: true);
		var music = pm.musicPlayer;
		Assert.True(RunUntil(() => music.WaitingStart && pm.Media?.MediaFileForShpere().isDownloaded() == true, 900));
		Sphere.SceneCanvasRef.FadeIn(); // the menu (the back key itself is refused while the guide is up)
		Host.Command("button One"); // the guide goes: the black-screen change asks for the held start
		Assert.True(RunUntil(() => !BlackScreenTips.Instance.display));
		Host.Frames(10);
		Assert.True(music.WaitingStart);
		Assert.False(music.isPlaying());
		Host.Command("tap SceneCanvas/MainContent/PageView/Harbour at Dusk"); // back into the album: the menu hides
		Assert.True(RunUntil(() => music.isPlaying()));
	}
}
