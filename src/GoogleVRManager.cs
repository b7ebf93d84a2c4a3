/*
 * Runs the Google VR (Daydream or Cardboard) side: it logs in with Google on wake and, at start,
 * restores premium from a Google purchase stored through PrefsStorage. If premium is already set
 * it only refreshes purchase status after a short delay; otherwise it asks the server to verify
 * the stored purchase. Each frame it quits on Escape and repositions the canvases after a
 * controller recenter.
 */
using UnityEngine;
using System.Collections;
using BestHTTP;
using Evmeria.Tordelin.Models;
using Evmeria.Tordelin.Api;

public class GoogleVRManager : MonoBehaviour {
	
	public PhotoShpereBase photoShpere;
    private GvrIap.GoogleAccountInfo googleAccount;
    private GvrIap.IapResult iapResult;
    private SceneCanvas SceneCanvasRef {
        get {
            return photoShpere.SceneCanvasRef;
        }
    }

    void Awake () {

        TordelinPlugin.LogDebug("config for GoogleVR");
        TordelinPlugin.LogDebug("current msaa level:" + QualitySettings.antiAliasing);

        LoginManager.TryLogWithGoogle();

	}
			
	// Use this for initialization
	void Start () {

		googleAccount = PrefsStorage.GetObject<GvrIap.GoogleAccountInfo>("GOOGLE_ACCOUNT");
		iapResult = PrefsStorage.GetObject<GvrIap.IapResult> ("GOOGLE_IAP_RESULT");

		// Restore is attempted only when a stored account and a successful stored IAP result both
		// exist.
		bool shouldTryAutoRestorePurchase = (googleAccount != null
			&& iapResult != null
			&& iapResult.Success);


		if (shouldTryAutoRestorePurchase && LoginManager.IsPremium) {
            StartCoroutine (delayCheckPremiumStatus ());
        }
		else if (shouldTryAutoRestorePurchase && !LoginManager.IsPremium) {
			//check valid purchased and update LoginManager.IsPremium, if valid purchase is found
			tryAutoRestorePurchase ();
		}

	}

	private void tryAutoRestorePurchase()
	{
		TordelinPlugin.LogDebug ("tryAutoRestorePurchase");

		if (googleAccount != null
		    && iapResult != null
		    && iapResult.Success) {

			VerifyGooglePurchase ();
		}
	}

	void VerifyGooglePurchase()
	{		
		string albumId = PlayerPrefs.GetString(PhotoShpereBase.PREFS_PREMIUM_BUY_ALBUM_ID_KEY);
		string mediaId = PlayerPrefs.GetString(PhotoShpereBase.PREFS_PREMIUM_BUY_MEDIA_ID_KEY);

		// On failure nothing changes; on success premium is set, the result is saved under
		// GOOGLE_PURCHASE_RESULT and the scene canvas is told the restore worked.
		ApiCentral.SendGooglePurchaseVerificationRequest (iapResult.Response.productId, googleAccount.userId, iapResult.Response, iapResult.Data, albumId, mediaId, (req, resp, result) => {
            if (result != null && result.Success) {
				TordelinPlugin.LogDebug ("purchase verification success");
                LoginManager.IsPremium = true;
                PrefsStorage.SetObject("GOOGLE_PURCHASE_RESULT", result);
				SceneCanvasRef.OnIAPRestoreSuccess();				
			}

		});
	}

    /// <summary>
    /// Delays the refresh by 0.1 seconds of game time, so it runs after Start has returned.
    /// </summary>
    private IEnumerator delayCheckPremiumStatus()
    {
        yield return new WaitForSeconds(0.1f);

        checkPremiumStatus();
    }

    private void checkPremiumStatus()
    {
        LoginManager.RefreshPurchaseStatus();        
    }

	// Update is called once per frame
	void Update ()
    {

        if (Input.GetKeyUp(KeyCode.Escape))
        {
            Application.Quit();
        }

		if (GvrController.Recentered) {
			photoShpere.InfoCanvasRef.Reposition ();
			SceneCanvasRef.Reposition ();
		}
	}
}
