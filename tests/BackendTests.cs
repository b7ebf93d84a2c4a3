/*
 * Drives ApiCentral's request groups end to end through the Call helper, whose answer carries the
 * request, the response and the parsed result. ApiCentral.ServiceUser is static, so every test
 * begins and ends with it cleared, and SignUp sets it so that later calls are signed as the new
 * user. Tests that act as more than one user reassign ServiceUser before each call. Each group is
 * checked for its successful answer and also for its failure shape: a 401, a 404, or an error
 * state with no response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using Evmeria.Tordelin.Api;
using Evmeria.Tordelin.Models;
using Newtonsoft.Json;
using Xunit;

// ApiCentral's call groups as the app calls them, against the stand-in server.
public class BackendTests : SceneTest
{
	/// <summary>
	/// ServiceUser is cleared after Start so that a sign-in left by an earlier test cannot sign
	/// this test's calls.
	/// </summary>
	public BackendTests() { Start(); ApiCentral.ServiceUser = null; }

	/// <summary>
	/// ServiceUser is cleared before the base teardown, so no user carries into the next test.
	/// </summary>
	public override void Dispose() { ApiCentral.ServiceUser = null; base.Dispose(); }

	// Registers a fresh Oculus user and signs ApiCentral's later calls with its id and hash.
	static RegistrationResult SignUp(string name = "ann")
	{
		// The Oculus id is a random positive value, so each registration is new and several SignUp
		// calls in one test or across runs do not collide.
		string oid = ((ulong)Random.Shared.NextInt64(1, long.MaxValue)).ToString();
		var reg = Call<RegistrationResult>(cb => ApiCentral.SendOculusRegisterRequest(oid, new Dictionary<string, string> { { "oculus_id", name } }, cb));
		Assert.Equal(201, reg.resp.StatusCode);
		// The Oculus account on the new user must carry exactly the id that was sent.
		Assert.Equal(oid, reg.result.accountWithPlatform(ThirdPartySns.Oculus).snsUserId);
		// Every ApiCentral call from here on is signed with this id and hash until ServiceUser is
		// reassigned or cleared.
		ApiCentral.ServiceUser = new ServiceUserAuth(reg.result.user.id, reg.result.securityHash);
		return reg.result;
	}

	[Fact]
	public void RegistrationIssuesIdAndHashThatAuthenticateLaterCalls()
	{
		// Before any sign-in, the purchase status call is refused with 401, so the success that
		// follows proves that the registration's credentials work.
		Assert.Equal(401, Call<PurchaseStatus>(cb => ApiCentral.SendPurchaseStatusRequest(cb)).resp.StatusCode);
		var reg = SignUp("ann");
		Assert.Equal("ann", reg.user.userName);
		var status = Call<PurchaseStatus>(cb => ApiCentral.SendPurchaseStatusRequest(cb));
		Assert.Equal(reg.user.id, status.result.userAccount);
		// Binding the same Oculus id again returns 200 with the existing user, not a new one, and
		// a non-empty binding key.
		var bind = Call<RegistrationResult>(cb => ApiCentral.SendOculusUserBindRequest(reg.localSnsId, null, cb));
		Assert.Equal((200, reg.user.id), (bind.resp.StatusCode, bind.result.user.id));
		Assert.False(string.IsNullOrEmpty(bind.result.bindingKey));

		// Appending a character keeps the user id but breaks the hash, so the server answers 401
		// and the result is null rather than a partly filled object.
		ApiCentral.ServiceUser = new ServiceUserAuth(reg.user.id, reg.securityHash + "0");
		var bad = Call<PurchaseStatus>(cb => ApiCentral.SendPurchaseStatusRequest(cb));
		Assert.Equal(401, bad.resp.StatusCode);
		Assert.Null(bad.result);
	}

	[Fact]
	public void FeedListConfDependsOnClientCategory()
	{
		// The three-argument callback is forwarded to Call, and the raw JSON text it delivers is
		// parsed by FeedSettings.FromJsonText.
		FeedSettings Conf(ApiCentral.UnityClientCategory c) =>
			FeedSettings.FromJsonText(Call<string>(cb => ApiCentral.SendFeedListConfRequest(c, (q, p, j) => cb(q, p, j))).result);
		var gear = Conf(ApiCentral.UnityClientCategory.Oculus_Gear);
		var cardboard = Conf(ApiCentral.UnityClientCategory.Android_Cardboard);
		// The Gear category gets the stereo feed and a virtual room, while Cardboard gets neither
		// but still gets the shared New Stories feed.
		Assert.Contains("3D Stereo", gear.FeedDatas().Select(f => f.Text));
		Assert.DoesNotContain("3D Stereo", cardboard.FeedDatas().Select(f => f.Text));
		Assert.Contains("New Stories", cardboard.FeedDatas().Select(f => f.Text));
		Assert.NotNull(gear.virtualRoomSettings);
		Assert.Null(cardboard.virtualRoomSettings);
		Assert.NotNull(gear.wallpaperMedia.MediaFileForShpere());
	}

	[Fact]
	public void FeedPageAndItsNextPage()
	{
		// Page 0 with two albums per page and cacheTs 0; with the fourth argument true, the albums
		// arrive without medias.
		var first = Call<FeedDataEntry>(cb => ApiCentral.SendGetFeedDataApiRequest("160727WtnH142936", 0, 2, true, 0, cb)).result;
		Assert.Equal(2, first.albums.Count);
		Assert.Null(first.albums[0].medias); // lite
		Assert.False(string.IsNullOrEmpty(first.createdBy.userName));
		FeedDataEntry second = null;
		// first.next is fetched with a plain GET and parsed by hand, and second is set only inside
		// that callback, which is what RunUntil polls.
		ApiCentral.SendGetRequest(first.next, (q, p) => second = JsonConvert.DeserializeObject<FeedDataEntry>(p.DataAsText));
		Assert.True(RunUntil(() => second != null, 3000));
		Assert.Equal(2, second.albums.Count);
		// No album id is shared between the two pages, so the next link really advances.
		Assert.Empty(first.albums.Select(a => a.id).Intersect(second.albums.Select(a => a.id)));
		// Page 1 asked for in full with first.cacheTs must list the same albums, in the same
		// order, as the next link returned, now with media files.
		var full = Call<FeedDataEntry>(cb => ApiCentral.SendGetFeedDataApiRequest("160727WtnH142936", 1, 2, false, first.cacheTs, cb)).result;
		Assert.Equal(second.albums.Select(a => a.id), full.albums.Select(a => a.id));
		Assert.NotEmpty(full.albums[0].medias[0].mediaFiles);
		// A feed with no page yet has no next page to ask for; a lite page's albums get their tag links.
		var none = DataSourceManager.Instance.FeedSource("nofeed");
		// NextPage on a source that never loaded a page is called with a null callback and must
		// return without throwing.
		none.NextPage(null);
		none.QueryTagLinks(first);
		// The page passed in is the one that gets checked, so every album of first ends with
		// tagLinkChecked set even though the source itself has no page.
		Assert.True(RunUntil(() => first.albums.All(a => a.tagLinkChecked), 3000));
	}

	[Fact]
	public void AlbumMediaAndOwnerAlbumsById()
	{
		var album = Album("a4");
		Assert.Equal(MediaType.Stereo_TLBR_EquiRectangularPano, album.medias[0].mediaType);
		Assert.Same(album.medias[0], album.medias[0].mediaFiles[0].Media); // BuildRelationship ran
		Assert.True(album.medias[1].IsPremiumContent);
		var media = Call<MediaDataEntry>(cb => ApiCentral.SendGetMediaRequest("m12", cb)).result;
		// The single-media request returns files that include an 8192-wide CUBE_VSTRIP component.
		Assert.Contains(media.mediaFiles, f => f.ComponentType == MediaComponentType.CUBE_VSTRIP && f.ResourceSubType == MediaResourceSubType.w_8192);
		// Albums listed by createdById must all belong to that same creator, and the account
		// lookup must give the same user name.
		var owner = Call<PagedAlbumData>(cb => ApiCentral.SendCreatedAlbumApiRequest(album.createdById, 0, 24, cb)).result;
		Assert.Contains(owner.albums, a => a.id == "a4");
		Assert.All(owner.albums, a => Assert.Equal(album.createdById, a.createdBy.id));
		Assert.Equal(album.createdBy.userName, Call<AccountDataEntry>(cb => ApiCentral.SendGetAccountDataRequest(album.createdById, cb)).result.userName);

		var missing = Call<AlbumDataEntry>(cb => ApiCentral.SendGetAlbumRequest("nope", cb));
		// An unknown album id yields 404 with a null result, not an empty entry.
		Assert.Equal((404, null), (missing.resp.StatusCode, missing.result));

		// A refresh whose answer no longer lists a media still calls back; no tag types, no video.
		album.medias.Add(new MediaDataEntry { id = "gone" });
		AlbumDataEntry refreshed = null;
		// refreshed is set only by this callback, so a timeout would mean Refresh stopped short on
		// the media the server no longer lists.
		album.Refresh(x => refreshed = x);
		Assert.True(RunUntil(() => refreshed != null, 3000));
		Assert.False(new AlbumDataEntry().HasVideo);
		// Stepping back through a stereo media's files starts from the far end.
		string Eye(int w) => "{componentType:'LEFT_EYE',resourceSubType:'w_" + w + "',file:{imageWidth:" + w + "}}";
		// Two left-eye files are listed, 6144 wide and then 8192 wide; stepping back from the
		// start wraps to the last one, so the sphere file becomes w_8192.
		var stereo = JsonConvert.DeserializeObject<MediaDataEntry>("{mediaType:'Stereo_TLBR_EquiRectangularPano',mediaFiles:[" + Eye(6144) + "," + Eye(8192) + "]}");
		stereo.ChangeShpereMediaFile(true);
		Assert.Equal(MediaResourceSubType.w_8192, stereo.MediaFileForShpere().ResourceSubType);
	}

	[Fact]
	public void FavouriteSetThenClearedPerUser()
	{
		var me = SignUp();
		// The count is read before faving, so the +1 and the later return to this value hold
		// whatever favourites other tests left.
		int before = Album("a2").favCount;
		// A non-empty emoji sets the favourite, and the answer names this user and album a2.
		var fav = Call<FavDataEntry>(cb => ApiCentral.SendAlbumFavRequest("a2", "👍", cb)).result;
		Assert.Equal((me.user.id, "a2"), (fav.favedAccId, fav.targetAlbumId));
		var a = Album("a2");
		// Read back, the album shows this user's favourite id and emoji and a count one higher.
		Assert.Equal((fav.id, "👍", before + 1), (a.favId, a.favEmojiChars, a.favCount));
		Assert.Equal(new[] { "a2" }, Call<PagedAlbumData>(cb => ApiCentral.SendFavedAlbumApiRequest(me.user.id, 0, 24, cb)).result.albums.Select(x => x.id));

		SignUp("ben"); // another user sees the count but not a favourite of its own
		Assert.Equal((null, before + 1), (Album("a2").favId, Album("a2").favCount));

		// The first user's credentials are restored so that the clearing applies to that user's
		// favourite.
		ApiCentral.ServiceUser = new ServiceUserAuth(me.user.id, me.securityHash);
		// An empty emoji clears the favourite: favId goes back to null, the count returns to
		// before, and the user's faved list empties.
		Assert.True(Call<FavDataEntry>(cb => ApiCentral.SendAlbumFavRequest("a2", "", cb)).resp.IsSuccess);
		a = Album("a2");
		Assert.Equal((null, before), (a.favId, a.favCount));
		Assert.Empty(Call<PagedAlbumData>(cb => ApiCentral.SendFavedAlbumApiRequest(me.user.id, 0, 24, cb)).result.albums);
	}

	[Fact]
	public void CountersGoUpAndDown()
	{
		// Adapts a status-only callback to Call and returns the bool it reports.
		bool Status(Action<OnApiStatusOnlyResult> send) => Call<bool>(cb => send((q, p, s) => cb(q, p, s))).result;
		int views = Album("a3").viewCount;
		// The trace goes views+1 after the batch with true, views+2 after the AVC increment,
		// views+1 after the decrement, and views after the batch with false.
		Assert.True(Status(cb => ApiCentral.SendCounterBatchRequest(true, "a3", "m31", cb)));
		Assert.Equal(views + 1, Album("a3").viewCount);
		Assert.True(Status(cb => ApiCentral.SendCounterIncRequest("AVC", "a3", cb)));
		Assert.Equal(views + 2, Album("a3").viewCount);
		Assert.True(Status(cb => ApiCentral.SendCounterDecRequest("AVC", "a3", cb)));
		Assert.True(Status(cb => ApiCentral.SendCounterBatchRequest(false, "a3", null, cb)));
		Assert.Equal(views, Album("a3").viewCount);
	}

	[Fact]
	public void RoomStatusSeatsUsersWatchingTheSameAlbum()
	{
		// Signs in as the given user before posting, because the status update is sent under
		// ServiceUser.
		VirtualRoomStatus Post(RegistrationResult u, VrAppUserState s)
		{
			ApiCentral.ServiceUser = new ServiceUserAuth(u.user.id, u.securityHash);
			return Call<VirtualRoomStatus>(cb => ApiCentral.SendUserStatusUpdateRequest(u.user.id, u.localSnsId, s, "a4", "m41", cb)).result;
		}
		var ann = SignUp("ann");
		var ben = SignUp("ben");
		// Other tests' users may still sit in a4's rooms: ben joins ann's room while it has a free seat.
		var first = Post(ann, VrAppUserState.Watching_Album);
		var both = Post(ben, VrAppUserState.Watching_Album);
		// Other tests may already have filled a4's room, so ben shares ann's room exactly when it
		// still had an empty seat value, and ann is online to him exactly then.
		Assert.Equal(first.Room.seats.ContainsValue(""), first.RoomId == both.RoomId);
		Assert.Equal(first.RoomId == both.RoomId, both.onlineUserIds.Contains(ann.user.id));
		Assert.Contains(ben.user.id, both.onlineUserIds);
		// The Users entry for ben carries his localSnsId, parsed as a ulong, as OculusId.
		Assert.Equal(ulong.Parse(ben.localSnsId), both.Users[ben.user.id].OculusId);
		// Two users in one room never get the same seat.
		Assert.NotEqual(both.Room.SeatIdForUser(ann.user.id), both.Room.SeatIdForUser(ben.user.id));
		// Switching to browsing the feed leaves no room, so ben's next update no longer lists ann
		// online.
		Assert.Null(Post(ann, VrAppUserState.Browsing_Feed).Room);
		Assert.DoesNotContain(ann.user.id, Post(ben, VrAppUserState.Watching_Album).onlineUserIds);
	}

	[Fact]
	public void PurchasesStayUnpaid()
	{
		var me = SignUp();
		var purchase = new Oculus.Platform.Models.Purchase { ID = 42, Sku = "premium_1", GrantTime = DateTime.UtcNow };
		var receipt = Call<PurchaseResult>(cb => ApiCentral.SendPurchaseVerificationRequest(me.localSnsId, purchase, "token", "a1", "m13", cb)).result;
		Assert.Equal(me.user.id, receipt.buyerId);
		// Verification records a purchase for this buyer but reports it unsuccessful; query and
		// status agree, showing premium false and that single record.
		Assert.False(receipt.Success);
		Assert.False(Call<PurchaseResult>(cb => ApiCentral.SendPurchaseQueryRequest(cb)).result.Success);
		var status = Call<PurchaseStatus>(cb => ApiCentral.SendPurchaseStatusRequest(cb)).result;
		Assert.False(status.premium);
		Assert.Equal(new[] { receipt.id }, status.purchaseRecords.Select(p => p.id));
	}

	[Fact]
	public void TagLinksByAlbumAndByQuery()
	{
		// Adapts the array callback to Call and returns the tag links it delivers.
		TagLinkDataEntry[] Query(Action<OnTagLinkDataEntriesResult> send) => Call<TagLinkDataEntry[]>(cb => send((q, p, d) => cb(q, p, d))).result;
		var video = Call<TagLinkDataEntry>(cb => ApiCentral.SendGetTagLinkRequest("a2", cb)).result;
		Assert.Equal(TagLinkObjectType.Link_YouTube_Video, video.ObjectType);
		// The YouTube video link's media starts at 5.
		Assert.Equal(5, video.Media.StartPoint());
		// Album a5 has no tag link and gives a null result rather than an error.
		Assert.Null(Call<TagLinkDataEntry>(cb => ApiCentral.SendGetTagLinkRequest("a5", cb)).result);
		// Of the two albums queried, only a2 has a link.
		Assert.Equal(new[] { "a2" }, Query(cb => ApiCentral.SendQueryTagLinkRequest(new[] { "a1", "a2" }, cb)).Select(t => t.ownerId));
		var media = Query(cb => ApiCentral.SendQueryMediaTagLinkRequest(new[] { "m21", "m31" }, cb));
		Assert.True(media.Single(t => t.ownerId == "m21").HasValidBinContent());
		// m31's link is a hotspot whose destination pano is m32.
		Assert.Equal("m32", media.Single(t => t.ownerId == "m31").Hotspot.destPanoId);
	}

	[Fact]
	public void BlobDownloadsIntoTheCacheAndMissingBlobFails()
	{
		var file = Album("a1").coverFile;
		// err starts as a sentinel because a successful download reports null.
		string err = "pending";
		file.Download(null, "a1", (f, e) => err = e);
		Assert.True(RunUntil(() => err != "pending", 3000));
		Assert.Null(err);
		// Reading only the JPEG header of the cached file, it must be exactly twice as wide as it
		// is high.
		Assert.True(TordelinPluginBase.JpegLoadHeaderFromFile(file.CachedFilePath, out int w, out int h) && w == 2 * h);

		var missing = new FileDataEntry { id = "nope" };
		err = "pending";
		missing.Download(null, null, (f, e) => err = e);
		Assert.True(RunUntil(() => err != "pending", 3000));
		// A missing blob reports an error starting with its 404 status and leaves the file marked
		// not downloaded.
		Assert.StartsWith("404", err);
		Assert.False(missing.isDownloaded());
	}

	[Fact]
	public void ServerDownGivesErrorAndNoResult()
	{
		// With every host redirected so that the connection fails, the request ends in Error with
		// a null response and result, yet ErrorDescriptionForRequest still yields text.
		HTTPManager.HostMap["*"] = "127.0.0.1:1";
		var r = Call<AlbumDataEntry>(cb => ApiCentral.SendGetAlbumRequest("a1", cb));
		Assert.Equal((HTTPRequestStates.Error, null, null), (r.req.State, r.resp, r.result));
		Assert.NotEmpty(ApiCentral.ErrorDescriptionForRequest(r.req, r.resp));
	}
}
