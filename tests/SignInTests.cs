using System;
using System.Linq;
using System.Reflection;
using Evmeria.Tordelin.Api;
using Evmeria.Tordelin.Models;
using Oculus.Platform;
using UnityEngine;
using Xunit;

public class SignInTests : SceneTest
{
	public SignInTests() { Reset(); }

	// Sign-in state is static, as in one app run: each scene here starts it afresh and leaves none behind.
	static void Reset()
	{
		typeof(LoginManager).GetProperty("isLogin").SetValue(null, false);
		ApiCentral.ServiceUser = null;
		LoginManager.IsPremium = false;
		OCPlatformHelper.LoginProcessDone = false;
		OCPlatformHelper.LoginError = null;
		foreach (var f in typeof(GearVRManager).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
			if (!f.FieldType.IsValueType) f.SetValue(null, null);
		// The chain's handlers from earlier scenes' GearVRManagers go with their scene.
		foreach (var f in typeof(OCPlatformHelper).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
			if (f.GetValue(null) is Delegate d) f.SetValue(null, Delegate.Combine(d.GetInvocationList().Where(h => h.Target == null).ToArray()));
	}

	public override void Dispose()
	{
		StandIn.VRDeviceName = "Oculus";
		IAP.ConsumePurchase(GearVRManager.ACTIVE_SKU);
		IAP.ConsumePurchase("OC_OTHER_ITEM");
		base.Dispose();
		Reset();
	}

	// The server's purchase records for the signed-in user, through the app's own request.
	static PurchaseResult[] Records() => Call<PurchaseStatus>(cb => ApiCentral.SendPurchaseStatusRequest(cb)).result.purchaseRecords.ToArray();

	[Fact]
	public void OculusStartStopsAtRefusedEntitlementAndTapCheckoutEndsUnpaid()
	{
		Start();
		Assert.True(RunUntil(() => OCPlatformHelper.LoginProcessDone));
		Host.Frames(10);
		Assert.NotNull(OCPlatformHelper.LoginError);
		Assert.Null(GearVRManager.PlatformUser());
		Assert.False(LoginManager.isLogin);
		string bindError = null;
		GearVRManager.RequestBinding((k, r, e) => bindError = e); // needs the user proof
		Assert.NotNull(bindError);

		// DebugTigger: a lone tap starts the purchase; the store's checkout answers without one.
		Host.Command("tap SceneCanvas");
		Assert.True(RunUntil(() => IapProcess.Instance.Working));
		Assert.True(RunUntil(() => !IapProcess.Instance.Working));
		Assert.False(LoginManager.IsPremium);
	}

	[Fact]
	public void AfterEntitlementUserProofRegistersAndRestoredPurchaseIsVerifiedUnpaid()
	{
		IAP.TestSetPurchase(GearVRManager.ACTIVE_SKU);
		IAP.TestSetPurchase("OC_OTHER_ITEM"); // another SKU in the list: the restore still reports back
		Start();
		Assert.True(RunUntil(() => OCPlatformHelper.LoginProcessDone));
		// What the chain runs after a passed check, called directly: the logged-in user, then the proof.
		var next = typeof(OCPlatformHelper).GetMethod("OnLoggedInUserGot", BindingFlags.Static | BindingFlags.NonPublic);
		Users.GetLoggedInUser().OnComplete(m => next.Invoke(null, new object[] { m }));
		Assert.True(RunUntil(() => LoginManager.isLogin));
		Assert.Null(OCPlatformHelper.LoginError);
		Assert.StartsWith("usr", LoginManager.MainUser.id);
		Assert.Equal(Core.CurrentUserID, LoginManager.OculusID());
		string key = null;
		GearVRManager.RequestBinding((k, r, e) => key = k);
		Assert.True(RunUntil(() => key != null));

		// The restore grants premium while the server verifies; it answers unpaid and the status refresh takes it back.
		Assert.True(RunUntil(() => LoginManager.IsPremium));
		Assert.True(RunUntil(() => !LoginManager.IsPremium));
		var receipt = Assert.Single(Records());
		Assert.Equal(GearVRManager.ACTIVE_SKU, receipt.itemSku);
		Assert.False(receipt.Success);
	}

	[Fact]
	public void DaydreamBuildsGoogleRigRegistersThroughFragmentUnpaidAndRechecksCachedResult()
	{
		Start(() => StandIn.VRDeviceName = "daydream");
		var vr = GameObject.Find("VRSDKManager");
		Assert.Null(UnityEngine.Object.FindObjectOfType<OVRCameraRig>());
		Assert.Same(VRSDKManager.mainCameraObject, UnityEngine.Object.FindObjectOfType<GalaCameraRig>().centerEyeCamera.gameObject);
		Assert.Null(vr.GetComponent<GearVRManager>());
		Assert.NotNull(vr.GetComponent<GoogleVRManager>());
		Assert.NotNull(vr.GetComponent<GVRController>());
		// PlatformChecker prunes an object this device is not supported on.
		var pruned = new GameObject("OculusOnly");
		pruned.SetActive(false);
		pruned.AddComponent<PlatformChecker>().SupportDaydream = false;
		pruned.SetActive(true);
		Assert.False(pruned);

		Host.Command("tap SceneCanvas");
		Assert.True(RunUntil(() => LoginManager.isLogin && !IapProcess.Instance.Working));
		Assert.False(LoginManager.IsPremium);
		Assert.Empty(Records());

		// The next start finds the cached account and a purchase result (the test's own) and has the server check it.
		PrefsStorage.SetObject("GOOGLE_IAP_RESULT", new GvrIap.IapResult(true, null, "{\"productId\":\"gp_premium_03\",\"orderId\":\"GPA.1\"}"));
		Restart(() => { Reset(); StandIn.VRDeviceName = "daydream"; });
		Assert.True(LoginManager.isLogin);
		Assert.True(RunUntil(() => Records().Length > 0, 20));
		Assert.Equal("gp_premium_03", Records()[0].itemSku);
		Assert.False(LoginManager.IsPremium);
	}

	[Fact]
	public void CardboardAsksToRemoveHeadsetBeforeCheckout()
	{
		Start(() => StandIn.VRDeviceName = "cardboard");
		Host.Command("tap SceneCanvas");
		Assert.True(RunUntil(() => BlackScreenTips.Instance.display));
		Assert.False(LoginManager.isLogin);
		// The tip ends after five seconds of wall time; then checkout signs in.
		Assert.True(RunUntil(() => LoginManager.isLogin, 5000));
		Assert.True(RunUntil(() => !BlackScreenTips.Instance.display && !BlackScreenTips.Instance.BackgroundFader.gameObject.activeSelf));
		Assert.False(LoginManager.IsPremium);
	}
}
