using System.IO;
using System.Linq;
using Evmeria.Tordelin.Api;
using Evmeria.Tordelin.Models;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DebugTests : SceneTest
{
	const string Disc = "DebugRoot/DebugDisc/Scroll/";
	static void Do(params string[] commands) { foreach (var c in commands) Host.Command(c); }

	[Fact]
	public void TenTriggerTapsTurnDebugModeOnWithTheDebugEntry()
	{
		Start();
		for (int i = 0; i < 10; i++) Do("tap SceneCanvas");
		Assert.True(DebugManager.isDebugMode);
		Assert.Equal("DEBUG", Menu().Last().text.text);
		Assert.Equal(new Color(0.87058824f, 0.2f, 0.4117647f, 1), AppColor.MainColor);
	}

	[Fact]
	public void ServerSwitchSavesTheServerWipesCachesLogsOutAndQuits()
	{
		Start();
		DebugManager.ChangeDebugMode();
		var cached = new[] { TordelinPluginBase.AppCachePath, TordelinPluginBase.DownloadCachePath, TordelinPluginBase.ExtCachePath }.Select(d => Path.Combine(d, "old")).ToArray();
		foreach (var f in cached) File.WriteAllText(f, "x");
		Do("tap SceneCanvas/FeedList/DEBUG", "tap SceneCanvas/MainContent/SettingsObj/TestServer2Toggle");
		Assert.True(StandIn.QuitRequested);
		Assert.Equal(ApiServer.ServerList[2], ApiServer.FromJson(PlayerPrefs.GetString("DEBUG_USED_SERVER")));
		Assert.DoesNotContain(cached, File.Exists);
		Assert.False(LoginManager.isLogin);
	}

	[Fact]
	public void DiscMenuReachesEachPanelAndResConfirmsTheSelectedCell()
	{
		Start();
		DebugManager.ChangeDebugMode();
		var scroll = GameObject.Find(Disc.TrimEnd('/')).GetComponent<ScrollRect>();
		Sphere.GetComponent<PhotoSlide>().Stop(); // no slide show moving on while the menu is walked
		int shown = 0;
		Sphere.OnMediaDisplayed += m => shown++;
		Assert.True(RunUntil(() => GameObject.Find("SceneCanvas/MainContent/PageView/Cell0")?.GetComponent<PanoCell>().item != null, 1500));
		Do("tap SceneCanvas/MainContent/PageView/Cell0"); // the first feed's first album, a1
		Assert.True(RunUntil(() => shown == 1, 1500));
		Do("button PrimaryThumbstick");
		Assert.True(DebugDisc.AnyInstanceVisible);
		// Main list: Portal, Tour, Res, Attach, Other; each confirm opens its panel and Two comes back.
		foreach (var (downs, panel) in new[] { (0, "Portal"), (1, "Tour"), (1, "Res"), (2, "Other") })
		{
			for (int i = 0; i < downs; i++) Do("button DpadDown");
			Do("button One");
			Assert.Equal(panel, scroll.content.name);
			if (panel == "Portal") // the upload entry without an admin config
			{
				Do("button DpadUp", "button One");
				Assert.Equal("ERROR: No admin", GameObject.Find(Disc + "Portal/PortalInfo").GetComponent<Text>().text);
			}
			Do("button Two");
			Assert.Equal("Main", scroll.content.name);
		}
		// Res for m11 (sphere 8K/6K/4K): Cubemap, Sphere, 8K, 6K, 4K; the last reloads at 4K.
		Do("button DpadUp", "button DpadUp", "button One");
		var res = GameObject.Find(Disc + "Res").GetComponent<ResDebugPanel>();
		for (int i = 0; i < 4; i++) Do("button DpadDown");
		Do("button One");
		Assert.True(RunUntil(() => shown == 2, 1500));
		Assert.Equal(MediaResourceSubType.w_4096, ((MediaDataEntry)Sphere.Explorer.CurrentItem()).MediaFileForShpere().ResourceSubType);
		// A new media rebuilds the cells and selects the first; confirm must act on it (show/hide cubemap).
		Sphere.LoadNextPano();
		Assert.True(RunUntil(() => shown == 3, 1500));
		Assert.True(Sphere.cubemapController.Visible);
		Do("button One");
		Assert.Same(res.CubemapCell, res.Cells[res.SelectedIndex]);
		Assert.False(Sphere.cubemapController.Visible);
	}
}
