using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Evmeria.Youtube.Utils;
using Evmeria.Youtube.Support;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class VideoTests : SceneTest
{
	static void Tap(Component c) => ExecuteEvents.Execute(c.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
	static void TapMenu(string text) { Tap(Menu().First(b => b.text.text == text)); Host.Frames(5); }
	static List<YoutubeItem> Shown() => View.Cells.Where(c => c.gameObject.activeSelf).Select(c => c.item).OfType<YoutubeItem>().ToList();

	// Start, tap Youtube: the categories; Trending (selected on entry) lists the service's videos, and their thumbnails show.
	[Fact]
	public void YoutubeEntryListsCategoriesAndTrendingVideosWithThumbnails()
	{
		Start();
		TapMenu("Youtube");
		Assert.Equal(new[] { "Back", "Search", "Trending", "New Music", "Pop Music" }, Menu().Take(5).Select(b => b.text.text));
		Assert.True(RunUntil(() => Shown().Count == 6 && View.Cells.All(c => c.thumbImage.overrideSprite != null), 900));
		Assert.Equal("Stage view: summer concert", Shown()[1].title); // by views
		var item = Shown()[0];
		Assert.True(File.Exists(item.CachedFilePath));
		Assert.NotEqual(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(item.CachedFilePath).Take(2)); // cached encrypted
	}

	// Search, type a word: the Lua search script lists the videos whose text has it.
	[Fact]
	public void SearchThroughKeyboardListsMatchingVideos()
	{
		Start();
		TapMenu("Youtube");
		TapMenu("Search");
		Host.Command("type trailer");
		Assert.True(RunUntil(() => Shown().Count == 1, 900));
		var v = Shown()[0];
		Assert.Equal(("tdlnVid0005", "Space film trailer VR", "00:02:10", 990000L, "UCOpNcN46UbXVtpKMrmU4Abg"), (v.id, v.title, v.duration, v.viewCount, v.authorId));
	}

	// Tap a video: the Lua parser's links, the 720p one chosen, the player plays it; its details show beside it.
	[Fact]
	public void TappingVideoPlaysStreamTheParserChose()
	{
		Start();
		TapMenu("Youtube");
		Assert.True(RunUntil(() => Shown().Count > 0, 900));
		var item = Shown()[0];
		Tap(View.Cells[0]);
		var mp = Object.FindObjectOfType<MediaPlayer>();
		Assert.True(RunUntil(() => mp.Control.IsPlaying(), 900));
		Assert.Contains("/videoplayback?id=" + item.id + "&itag=22&duration=", mp.m_VideoPath);
		Assert.True(RunUntil(() => Object.FindObjectOfType<VideoInfoManager>().LeftText.text.EndsWith("channel:" + item.author))); // details off the watch page
	}

	// The Lua parser reads every muxed format off the watch page; the choice falls back in the asked direction.
	[Fact]
	public void ParserListsFormatsAndChoiceFallsBackByDirection()
	{
		Start();
		var vid = YtbExt.extract_video_id("https://www.youtube.com/watch?v=tdlnVid0003&list=PLx");
		Assert.Equal("tdlnVid0003", vid);
		var parse = Task.Run(() => Object.FindObjectOfType<LuaVideoParser>().FindVideoRes(vid)); // fetches block until the pump delivers
		Assert.True(RunUntil(() => parse.IsCompleted, 900));
		var all = parse.Result.Select(r => new ResolutionAndResource(r.resTag, r.url)).OrderBy(r => r.quality).ToList();
		Assert.Equal(new[] { 17, 18, 22, 36 }, all.Select(r => r.quality));
		Assert.All(all, r => Assert.Contains("id=tdlnVid0003&itag=" + r.quality + "&", r.url));
		int Pick(int target, ResolutionAndResource.FallbackType dir, params int[] have) =>
			YouTubeUrlDecipher.GetVideoUrlResources(all.Where(r => have.Contains(r.quality)).ToList(), target, dir).quality;
		Assert.Equal(18, Pick(22, ResolutionAndResource.FallbackType.NEXT_LOWEST_RESOLUTION, 17, 18, 36));
		Assert.Equal(22, Pick(18, ResolutionAndResource.FallbackType.NEXT_HIGHEST_RESOLUTION, 17, 22));
		Assert.Empty(HapExt.elements_of(HapExt.from_html("<p></p>"), "div")); // a selector the page lacks
	}

	// A video the site does not know: the parser's reason reaches the player's label and nothing is opened.
	[Fact]
	public void UnknownVideoShowsParserErrorAndOpensNothing()
	{
		Start();
		var item = new YoutubeItem(new YtbVideo { vid = "noSuchVideo", title = "Gone" });
		Sphere.LoadPanoForSourceAtIdx(item, 0);
		var label = Object.FindObjectOfType<PlayerController>().LoadingText;
		Assert.True(RunUntil(() => label.text.StartsWith("Error"), 900));
		Assert.Equal("Error\nreason=Video unavailable", label.text);
		Assert.Null(Object.FindObjectOfType<MediaPlayer>().m_VideoPath);
		// An answer of the video-feed service that is no model (a page, here) still calls back, with an error.
		string err = null;
		Evmeria.vTube.Api.SendApiRequest<Evmeria.vTube.Models.Feed>("/watch?v=tdlnVid0002", BestHTTP.HTTPMethods.Get, (f, e) => err = e);
		Assert.True(RunUntil(() => err != null, 900));
	}

	// TestDemo's GUI driven as the host drives it: type a word, press Search Videos, then Parser Test.
	[Fact]
	public void TestDemoButtonsSearchAndParse()
	{
		var sw = new StringWriter();
		var log = TextWriter.Synchronized(sw);
		string Log() { lock (log) return sw.ToString(); } // the synchronized writer locks itself
		Start();
		StandIn.Log = log;
		new GameObject("TestDemo").AddComponent<TestDemo>().VideoId = "tdlnVid0003";
		Host.Command("type trailer");
		Host.Command("gui Search Videos");
		Assert.True(RunUntil(() => Log().Contains("work end"), 900));
		Assert.Contains("  vid:tdlnVid0005 title:Space film trailer VR", Log());
		Host.Command("gui Parser Test");
		Assert.True(RunUntil(() => Log().Split("work end").Length == 3, 900));
		Assert.Matches(@"22 : http://\S+/videoplayback\?id=tdlnVid0003&itag=22&", Log());
	}
}
