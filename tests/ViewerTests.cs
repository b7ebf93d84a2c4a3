using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Open a feed (grid, covers, pages) and view an online album (sphere, cubemap, stereo, premium gate).
public class ViewerTests : SceneTest
{
	const int Long = 3000; // downloads and decodes take wall time on a busy machine
	const string Grid = "SceneCanvas/MainContent/PageView/Cell";
	static string CellTitle(int i) => GameObject.Find(Grid + i + "/text")?.GetComponent<Text>().text;
	static Texture CellTex(int i) => GameObject.Find(Grid + i + "/thumbImage")?.GetComponent<Image>().overrideSprite?.texture;
	static Texture Shown(string path) => GameObject.Find("PhotoSphere/" + path).GetComponent<Renderer>().material.mainTexture;
	static InfoCanvas Info => UnityEngine.Object.FindObjectOfType<InfoCanvas>();
	static void Page(string button) => Host.Command("tap SceneCanvas/MainContent/PageControl/" + button + "/Button");

	void OpenAlbum(int cell, System.Action beforeBuild = null)
	{
		Start(beforeBuild);
		Assert.True(RunUntil(() => CellTex(cell) != null, Long));
		Host.Command("tap " + Grid + cell);
		Assert.True(RunUntil(() => Shown("Sphere/Left") != null, Long));
	}

	// Dismisses the first album's swipe guide, which holds the back key, then goes back to the menu.
	static void BackToMenu()
	{
		Host.Command("button One");
		Assert.True(RunUntil(() => !BlackScreenTips.Instance.display, Long));
		Host.Command("button Escape");
		Assert.True(UnityEngine.Object.FindObjectOfType<SceneCanvas>().IsVisible());
	}

	[Fact]
	public void FeedOpensWithCoversAndPagesMove()
	{
		Start();
		Assert.True(RunUntil(() => CellTex(0) != null && CellTex(5) != null, Long));
		Assert.Equal("Harbour at Dusk", CellTitle(0));
		Assert.Equal((240, 120), (CellTex(0).width, CellTex(0).height)); // the cover fitted into 240x160
		Page("Next");
		Assert.Equal("Bridge", CellTitle(0));
		Page("Prev");
		Assert.Equal("Harbour at Dusk", CellTitle(0));
		// The last of the four pages the first server page fills asks the server for the next one.
		Page("Last");
		Assert.True(RunUntil(() => View.DataSource.Count() == 25, Long));
		Page("Last");
		Assert.Equal("Skyline", CellTitle(0));
		Assert.Null(GameObject.Find(Grid + 1));
		Page("First");
		Assert.Equal("Harbour at Dusk", CellTitle(0));
	}

	[Fact]
	public void AlbumShowsOnSphereAndCubemapStepsAndGoesBackToMenu()
	{
		OpenAlbum(0);
		Assert.False(UnityEngine.Object.FindObjectOfType<SceneCanvas>().IsVisible());
		// Pier: the 6144 equirect (not the 8192 one), served at 1/16.
		Assert.Equal((384, 192), (Shown("Sphere/Left").width, Shown("Sphere/Left").height));
		Assert.Equal("Pier", Info.Title.text);
		Host.Command("button DpadLeft");
		// Lighthouse: its 6144 cube strip goes to the cubemap controller and the sphere lets go.
		Assert.True(RunUntil(() => Shown("Cubemap/leftEyeCube") != null, Long));
		Assert.Equal(96, Shown("Cubemap/leftEyeCube").width);
		Assert.Null(Shown("Sphere/Left"));
		Assert.Equal("Lighthouse", Info.Title.text);
		Host.Command("button DpadRight");
		Assert.True(RunUntil(() => Shown("Sphere/Left") != null && Info.Title.text == "Pier", Long));
		BackToMenu();
	}

	// Cardboard shows Back and Prev beside Fav and Slide; Night Market's video has its play button.
	[Fact]
	public void InfoCanvasButtonsAndTheVideosPlayButtonCallTheirHandlers()
	{
		OpenAlbum(0, () => StandIn.VRDeviceName = "cardboard");
		try
		{
			Host.Command("button One");
			Assert.False(PhotoSlide.IsStopped);
			Host.Command("tap InfoCanvas/Buttons/Slide/SlideButton");
			Assert.True(PhotoSlide.IsStopped);
			Host.Command("tap InfoCanvas/Buttons/Slide/SlideButton");
			Assert.False(PhotoSlide.IsStopped);
			Host.Command("tap InfoCanvas/Buttons/Fav/FavButton");
			Assert.True(Info.LikePanel.gameObject.activeSelf);
			Host.Command("button DpadLeft");
			Assert.True(RunUntil(() => Info.Title.text == "Lighthouse", Long));
			Host.Command("tap InfoCanvas/Buttons/Prev/PrevButton");
			Assert.True(RunUntil(() => Info.Title.text == "Pier", Long));
			Host.Command("tap InfoCanvas/Buttons/Back/BackButton");
			Assert.True(UnityEngine.Object.FindObjectOfType<SceneCanvas>().IsVisible());

			Host.Command("tap " + Grid + 4);
			var movie = Sphere.playback.androidMediaPlayer;
			Assert.True(RunUntil(() => movie.isPlaying(), Long));
			Host.Command("tap PhotoSphere/Movie/playButton");
			Assert.False(movie.isPlaying());
			Assert.True(movie.playButton.PlayIcon.activeSelf);
			Host.Command("tap PhotoSphere/Movie/playButton");
			Assert.True(movie.isPlaying());
		}
		finally { StandIn.VRDeviceName = "Oculus"; }
	}

	[Fact]
	public void StereoAlbumGivesEachEyeItsTexture()
	{
		OpenAlbum(3);
		Assert.True(RunUntil(() => Shown("Sphere/Right") != null, Long));
		Assert.NotSame(Shown("Sphere/Left"), Shown("Sphere/Right"));
		Assert.Equal((256, 128), (Shown("Sphere/Right").width, Shown("Sphere/Right").height));
	}

	// Roses is asked for while Pond's title holds Pond back: Pond is never shown after that.
	[Fact]
	public void StereoItemLeftDuringItsTitleWaitIsNotShown()
	{
		Start();
		Assert.True(RunUntil(() => CellTex(3) != null, Long));
		Host.Command("tap " + Grid + 3);
		Assert.True(RunUntil(() => Sphere.TexData.GetLoadTextureData() != null, Long));
		Host.Frames(10);
		Host.Command("button DpadLeft");
		Assert.True(RunUntil(() => Sphere.TexData.GetRenderTextureData()?.content != null, Long));
		Assert.Contains("m42", Sphere.TexData.GetRenderTextureData().content.Path);
	}

	[Fact]
	public void PremiumMediaShowsTheBuyPanelAndNextStaysBlocked()
	{
		OpenAlbum(0);
		Host.Command("button DpadLeft");
		Assert.True(RunUntil(() => Shown("Cubemap/leftEyeCube") != null, Long));
		Host.Command("button DpadLeft");
		Assert.True(RunUntil(() => Info.BuyPanel.gameObject.activeSelf && Shown("Sphere/Left") != null, Long));
		Assert.False(Info.InfoPanel.activeSelf);
		Assert.Equal(256, Shown("Sphere/Left").width); // the preview only
		Host.Command("button DpadLeft");
		Host.Frames(30);
		Assert.StartsWith("Fish market", Info.Title.text);
	}

	// Top/bottom stereo: the top half is eye 0 unless the right eye is on top; a file that does not decode fails.
	[Fact]
	public void StereoSplitFollowsLayoutAndFailedDecodeFails()
	{
		Start();
		string path = Path.Combine(Data, "tb.jpg");
		var px = new byte[32 * 32 * 3];
		for (int i = 0; i < 32 * 16; i++) px[i * 3] = 255; // top red, bottom black
		using (var f = File.Create(path))
			new StbImageWriteSharp.ImageWriter().WriteJpg(px, 32, 32, StbImageWriteSharp.ColorComponents.RedGreenBlue, f, 90);
		foreach (var (type, redEye) in new[] { (TordelinPluginBase.PanoMediaType.Stereo_TopLeftBottomRight, PhotoShpereBase.EYE_LEFT), (TordelinPluginBase.PanoMediaType.Stereo_TopRightBottomLeft, PhotoShpereBase.EYE_RIGHT) })
		{
			var pif = new PanoImageFile { Path = path, PanoType = type };
			bool done = false;
			pif.Decode(p => done = true);
			Assert.True(RunUntil(() => done, Long));
			Assert.Equal(16, pif.EyeSize[redEye].Height);
			Assert.True(Marshal.ReadByte(pif.EyeDatas[redEye]) > 200);
			Assert.True(Marshal.ReadByte(pif.EyeDatas[1 - redEye]) < 50);
		}
		JpegDecodingTask task = null;
		AsyncTaskExecutor.SequencialExecutor().EnqueueTask(new JpegDecodingTask(Path.Combine(Data, "none.jpg"), t => task = t));
		Assert.True(RunUntil(() => task != null, Long));
		Assert.False(task.Success);
	}

	// The next start lists the server's feeds (cached by the last one); one of them has no albums.
	[Fact]
	public void EmptyFeedShowsAnEmptyGridAndTheWelcomeText()
	{
		Start();
		Assert.True(RunUntil(() => CellTex(0) != null && File.Exists(Cached("feedlist.json")), Long));
		Restart();
		Assert.True(RunUntil(() => CellTitle(0) != null, Long));
		Host.Command("tap SceneCanvas/FeedList/Coming Soon");
		Assert.True(RunUntil(() => !((FeedSource)View.DataSource).Loading, Long));
		Assert.Null(GameObject.Find(Grid + 0));
		Assert.Equal((false, false), (View.hasPrevPage(), View.hasNextPage()));
		Assert.Equal("Welcome to Tordelin VR, the stand-in edition.", UnityEngine.Object.FindObjectOfType<MainContent>().BottomText.text);
		// The viewer's empty source has no next or previous item, looping or not.
		Sphere.Explorer.loop = true;
		Assert.Equal((null, null), (Sphere.Explorer.GetNextItem(), Sphere.Explorer.GetPrevItem()));
		Assert.Empty(StandIn.Exceptions);
	}

	[Fact]
	public void CachedFeedIsShownOnTheNextStartWithoutTheServer()
	{
		Start();
		Assert.True(RunUntil(() => CellTex(5) != null && File.Exists(Cached("feed_" + FeedList.RemoteIdNewStories + ".json")), Long));
		Restart(() => BestHTTP.HTTPManager.HostMap["*"] = "127.0.0.1:1");
		Assert.True(RunUntil(() => CellTex(0) != null && CellTex(5) != null, Long));
		Assert.Equal("Harbour at Dusk", CellTitle(0));
	}

	// Canal's second media lost its file on the server: the download error is logged and shown, and the viewer goes on.
	[Fact]
	public void MissingMediaFileShowsTheErrorAndTheViewerGoesOn()
	{
		var log = new StringWriter();
		StandIn.Log = log;
		OpenAlbum(5);
		Host.Command("button DpadLeft");
		Assert.True(RunUntil(() => Info.Title.text.StartsWith("404"), Long));
		Assert.Contains("download failed: 404", log.ToString());
		Host.Command("button DpadRight");
		Assert.True(RunUntil(() => Info.Title.text == "Canal", Long));
		BackToMenu();
		Assert.Empty(StandIn.Exceptions);
	}
}
