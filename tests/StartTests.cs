/*
 * Checks scene start-up, including the feed menu built from bundled and cached lists, forcing a
 * fade to finish, which thread each task executor phase runs on, and a feed cache written
 * encrypted and read back by FeedSource.
 */
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

public class StartTests : SceneTest
{
	[Fact]
	public void SceneStartsCleanWithBundledFeedsAndAddedEntries()
	{
		Start();
		// Start-up must log no exceptions.
		Assert.Empty(StandIn.Exceptions);
		Assert.Equal(new[] { "New Stories", "Cities", "Youtube", "My Photos" }, Menu().Select(b => b.text.text));
		GameObject.Find("SceneCanvas/FeedList").GetComponent<FeedList>().selectButtonWithId("feedCities000001");
		// Selecting by id marks only that button.
		Assert.Equal(new[] { "Cities" }, Menu().Where(b => b.selected).Select(b => b.text.text));
		// The menu's fade forced to its end shows that end and runs its finish.
		var menu = Sphere.SceneCanvasRef;
		menu.FadeOut();
		menu.GetComponent<Fader>().ForceFinish();
		// A forced fade-out leaves alpha at 0 and the canvas disabled.
		Assert.Equal((0f, false), (menu.GetComponent<Fader>().Group.alpha, menu.GetComponent<Canvas>().enabled));
		// A cached list of one feed still gets the added entries after it.
		Restart(() => File.WriteAllText(Cached("feedlist.json"), "{\"systemFeeds\":[{\"id\":\"160727WtnH142936\",\"title\":\"New Stories\"}]}"));
		Assert.Equal(new[] { "New Stories", "Youtube", "My Photos" }, Menu().Select(b => b.text.text));
	}

	class ProbeTask : AsyncTask
	{
		/// <summary>
		/// Each thread id stays 0 until its phase runs, which is what RunUntil polls.
		/// </summary>
		public int BackgroundThread, PostThread;
		public override void DoInBackground() { BackgroundThread = Thread.CurrentThread.ManagedThreadId; }
		public override void OnPostExecute() { PostThread = Thread.CurrentThread.ManagedThreadId; }
	}

	[Fact]
	public void ExecutorRunsBackgroundOffMainThreadAndPostOnThePump()
	{
		Start();
		int main = Thread.CurrentThread.ManagedThreadId;
		// Both executors must follow the same threading rule.
		foreach (var executor in new[] { AsyncTaskExecutor.SequencialExecutor(), AsyncTaskExecutor.ConcurrentExecutor() })
		{
			var task = new ProbeTask();
			executor.EnqueueTask(task);
			Assert.True(RunUntil(() => task.PostThread != 0));
			Assert.NotEqual(main, task.BackgroundThread);
			Assert.Equal(main, task.PostThread);
		}
	}

	[Fact]
	public void SavedFeedCacheIsEncryptedAndReadBackByFeedSource()
	{
		Start();
		string json = "{\"id\":\"f1\",\"title\":\"Cached\",\"albums\":[{\"id\":\"a1\",\"title\":\"Harbour\",\"totalNum\":1}]}";
		var save = new DataSaveTask(json, Cached("feed_f1.json"), null);
		AsyncTaskExecutor.ConcurrentExecutor().EnqueueTask(save);
		Assert.True(RunUntil(() => File.Exists(save.ThumbPath) && new FileInfo(save.ThumbPath).Length > 0));
		// The album title must not appear in plain text in the written cache.
		Assert.DoesNotContain("Harbour", File.ReadAllText(save.ThumbPath));

		var source = new FeedSource("f1");
		// A new FeedSource for f1 fills itself from that cache file.
		Assert.True(RunUntil(() => source.Count() > 0));
		Assert.Equal("a1", source.Albums[0].id);
	}
}
