using UnityEngine;
using Evmeria.Tordelin.Api;

/// <summary>
/// Joins PhotoShpereBase.DoIap to the platform's checkout: GearVRManager.CheckoutSku on Oculus,
/// the GvrIap fragment (Google sign-in, then the purchase) on Google VR. The purchase is verified
/// with the backend before premium is granted. Working holds from launch until the store or the
/// verification answered; a verified purchase reloads the premium contents.
/// </summary>
public class IapProcess
{
	static IapProcess _instance;

	public static IapProcess Instance {
		get {
			if (_instance == null)
				_instance = new IapProcess ();
			return _instance;
		}
	}

	public bool Working { get; private set; }

	GvrIap.GoogleAccountInfo googleAccount;

	public void LaunchCheckoutFlow ()
	{
		if (Working)
			return;
		// DoIap stored where the purchase was started from.
		string albumId = PlayerPrefs.GetString (PhotoShpereBase.PREFS_PREMIUM_BUY_ALBUM_ID_KEY);
		string mediaId = PlayerPrefs.GetString (PhotoShpereBase.PREFS_PREMIUM_BUY_MEDIA_ID_KEY);
		if (VRSDKManager.IsOculusPlatform) {
			Working = true;
			GearVRManager.CheckoutSku (GearVRManager.ACTIVE_SKU, albumId, mediaId, (message, purchase) => {
				// Without a purchase nothing goes to verification.
				if (purchase == null) {
					TordelinPlugin.LogDebug ("[IapProcess] checkout ended without purchase");
					Working = false;
				}
			}, Finish);
		} else if (VRSDKManager.IsGoogleVRPlatform) {
			GvrIap iap = GvrIap.Instance;
			if (iap == null)
				return;
			Working = true;
			googleAccount = null;
			iap.RequestIap (OnGoogleLogin, r => OnGoogleIap (r, albumId, mediaId));
		} else {
			TordelinPlugin.LogWarn ("[IapProcess] no store on this platform");
		}
	}

	/// <summary>
	/// Called after sign-in and again after the fragment's premium check; the account is kept and
	/// registered with the backend once per checkout.
	/// </summary>
	void OnGoogleLogin (GvrIap.LoginInResult r)
	{
		if (!r.Success) {
			TordelinPlugin.LogWarn ("[IapProcess] google sign-in failed: " + r.ErrMsg);
			Working = false;
			return;
		}
		if (googleAccount != null)
			return;
		googleAccount = r.Account;
		PrefsStorage.SetObject ("GOOGLE_ACCOUNT", googleAccount);
		LoginManager.AutoRegisterWithGoogleAccount (googleAccount, null);
	}

	void OnGoogleIap (GvrIap.IapResult r, string albumId, string mediaId)
	{
		if (!r.Success || r.Response == null || googleAccount == null) {
			TordelinPlugin.LogDebug ("[IapProcess] google purchase not made: " + r.ErrMsg);
			Working = false;
			return;
		}
		PrefsStorage.SetObject ("GOOGLE_IAP_RESULT", r);
		ApiCentral.SendGooglePurchaseVerificationRequest (r.Response.productId, googleAccount.userId, r.Response, r.Data, albumId, mediaId, (req, resp, result) => {
			bool success = result != null && result.Success;
			if (success) {
				LoginManager.IsPremium = true;
				PrefsStorage.SetObject ("GOOGLE_PURCHASE_RESULT", result);
			}
			Finish (success, success ? null : ApiCentral.DescriptionForRequest (req, resp));
		});
	}

	void Finish (bool success, string errMsg)
	{
		Working = false;
		TordelinPlugin.LogDebug ("[IapProcess] purchase verified: " + success + (errMsg != null ? " " + errMsg : ""));
		if (success) {
			SceneCanvas canvas = Object.FindObjectOfType<SceneCanvas> ();
			if (canvas != null)
				canvas.OnIAPRestoreSuccess ();
		}
	}
}
