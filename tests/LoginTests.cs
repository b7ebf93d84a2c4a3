using System;
using System.Collections.Generic;
using System.Reflection;
using Evmeria.Tordelin.Api;
using Evmeria.Tordelin.Models;
using UnityEngine;
using Xunit;

// LoginManager's flows against the stand-in server, and the local favourite albums across a restart.
public class LoginTests : SceneTest
{
	public LoginTests() { Start(); }

	public override void Dispose()
	{
		LoginManager.Logout();
		LoginManager.IsPremium = false;
		base.Dispose();
	}

	// As at a process start: the store's statics start afresh and load the data folder's file.
	// (What its static constructor does; the runtime runs that once per process.)
	static void FreshLocalStorage(Action meanwhile = null)
	{
		var t = typeof(ApiLocalStorage);
		t.GetField("favedAlbums", S).SetValue(null, new List<AlbumDataEntry>());
		t.GetField("syncing", S).SetValue(null, true);
		meanwhile?.Invoke();
		AsyncTaskExecutor.ConcurrentExecutor().EnqueueTask((AsyncTask)Activator.CreateInstance(t.GetNestedType("ApiLocalStorageLoadTask", S), true));
		WaitStorage();
	}

	const BindingFlags S = BindingFlags.Static | BindingFlags.NonPublic;
	// Until the load or save ends (the store drops saves asked for meanwhile).
	static void WaitStorage() => Assert.True(RunUntil(() => !(bool)typeof(ApiLocalStorage).GetField("syncing", S).GetValue(null)));

	[Fact]
	public void LocalFavouriteAlbumsSurviveARestart()
	{
		FreshLocalStorage();
		var a4 = Album("a4"); // a full album: each media points back to it
		Assert.True(ApiLocalStorage.AddLocalFavAlbum(a4));
		Assert.False(ApiLocalStorage.AddLocalFavAlbum(a4));
		Assert.True(ApiLocalStorage.AddLocalFavAlbum(Album("a1")));
		Assert.True(ApiLocalStorage.RemoveLocalFavAlbum("a1"));
		Assert.False(ApiLocalStorage.RemoveLocalFavAlbum("a1"));
		ApiLocalStorage.SyncLocalStorage();
		WaitStorage();

		Restart();
		// A favourite added before the file is read stays beside the stored ones.
		FreshLocalStorage(() => ApiLocalStorage.AddLocalFavAlbum(Album("a2")));
		Assert.True(ApiLocalStorage.IsAlbumInLocalFav("a2"));
		Assert.False(ApiLocalStorage.IsAlbumInLocalFav("a1"));
		var fav = ApiLocalStorage.AllLocalFavAlbum()[0];
		Assert.Equal(("a4", a4.title, a4.medias.Count, 2), (fav.id, fav.title, fav.medias.Count, ApiLocalStorage.AllLocalFavAlbum().Count));
	}

	[Fact]
	public void IosIapRegistrationGivesAnErrorOnlyWhenTheServerRejects()
	{
		(RegistrationResult r, string err) Register(GvrIap.CardboardIOSIapResponse iap)
		{
			(RegistrationResult, string)? got = null;
			LoginManager.AutoRegisterWithAppleIAP(iap, (r, e) => got = (r, e));
			Assert.True(RunUntil(() => got != null, 3000));
			return got.Value;
		}
		// No transaction id leaves the register path without a user: the server answers 404.
		var bad = Register(new GvrIap.CardboardIOSIapResponse { product_id = "ios_premium" });
		Assert.Null(bad.r);
		Assert.StartsWith("Server Reject: [404]", bad.err);
		Assert.False(LoginManager.isLogin);

		var ok = Register(new GvrIap.CardboardIOSIapResponse { product_id = "ios_premium", transaction_id = "t1", original_transaction_id = Guid.NewGuid().ToString("N") });
		Assert.Null(ok.err);
		Assert.True(LoginManager.isLogin);
		Assert.Equal(ok.r.user.id, LoginManager.MainUser.id);
		Assert.Equal((ok.r.user.id, ok.r.securityHash), (ApiCentral.ServiceUser.UserId, ApiCentral.ServiceUser.SecHash));
	}

	[Fact]
	public void LoginWithIdAndHashRefreshesUserAndUnpaidStatusUntilLogout()
	{
		var reg = Call<RegistrationResult>(cb => ApiCentral.SendOculusRegisterRequest(Random.Shared.NextInt64(1, long.MaxValue).ToString(), new Dictionary<string, string> { { "oculus_id", "cat" } }, cb)).result;

		LoginManager.LoginWithSharedData("{\"id\":\"" + reg.user.id + "\",\"hash\":\"" + reg.securityHash + "\"}");
		Assert.True(LoginManager.isLogin);
		LoginManager.RefreshMainUser();
		Assert.True(RunUntil(() => LoginManager.MainUser?.id == reg.user.id, 3000));
		Assert.Equal("cat", LoginManager.MainUser.userName);
		Assert.Contains("cat", PlayerPrefs.GetString("MainUser"));

		LoginManager.IsPremium = true; // a grant made on the device: the server's status decides
		LoginManager.RefreshPurchaseStatus();
		Assert.True(RunUntil(() => !LoginManager.IsPremium, 3000));

		LoginManager.Logout();
		Assert.False(LoginManager.isLogin);
		Assert.Null(ApiCentral.ServiceUser);
		Assert.Equal(("", "", ""), (PlayerPrefs.GetString("UserId"), PlayerPrefs.GetString("UserHash"), PlayerPrefs.GetString("MainUser")));
	}
}
