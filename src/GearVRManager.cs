/*
 * Runs the Oculus GearVR side of the app. On wake it tunes rendering and CPU/GPU levels, then
 * starts the Oculus platform through OCPlatformHelper and handles its login and user-proof
 * callbacks. OcUserGot stores the user and logs in by Oculus ID. OcUserProofGot stores the proof
 * and auto-registers when that login did not succeed. Both paths then fetch the viewer's
 * purchases, verify each premium one with the server and refresh purchase status. The user, proof
 * and product list sit in static fields so the static binding, checkout and verification methods
 * can use them once the callbacks have filled them.
 */
using UnityEngine;
using UnityEngine.VR;
using System.Collections;
using Oculus.Platform;
using Oculus.Platform.Models;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using BestHTTP;
using Evmeria.Tordelin.Models;
using Evmeria.Tordelin.Api;

public class GearVRManager : MonoBehaviour {
	
	static int DEBUG_ERROR_COUNT = 0;

	public PhotoShpereBase photoShpere;

	/// <summary>
	/// SKU identifiers as sent to the Oculus store. Only ACTIVE_SKU is requested in
	/// UpdateProductList, and only ACTIVE_SKU and SIX_MONTH_SKU count as premium in
	/// CheckPendingIAP.
	/// </summary>
	public static readonly string ONE_YEAR_SKU = "OC_PREMIUM_1_YEAR";
	public static readonly string SIX_MONTH_SKU = "OC_PREMIUM_6_MONTH";
	public static readonly string THREE_MONTH_SKU = "OC_PREMIUM_3_MONTH";
	public static readonly string SIX_MONTH_SKU_PROMOTE = "OC_PREMIUM_6_MONTH_PROMOTE";
	public static readonly string THREE_MONTH_SKU_PROMOTE = "OC_PREMIUM_3_MONTH_PROMOTE";

	public static readonly string LIFETIME_1_99_SKU = "OC_PREMIUM_01";
	public static readonly string LIFETIME_2_99_SKU = "OC_PREMIUM_02";
	public static readonly string LIFETIME_3_99_SKU = "OC_PREMIUM_03";
	public static readonly string LIFETIME_4_99_SKU = "OC_PREMIUM_04";
	public static readonly string LIFETIME_5_99_SKU = "OC_PREMIUM_05";
	public static readonly string LIFETIME_6_99_SKU = "OC_PREMIUM_06";
	public static readonly string LIFETIME_7_99_SKU = "OC_PREMIUM_07";
	public static readonly string LIFETIME_8_99_SKU = "OC_PREMIUM_08";
	public static readonly string LIFETIME_9_99_SKU = "OC_PREMIUM_09";

	/// <summary>
	/// The single product offered for price lookup, and the SKU that VerifyPurchase gives a
	/// six-month expiry from the grant time.
	/// </summary>
	public static readonly string ACTIVE_SKU = LIFETIME_3_99_SKU;
	
	public CubemapOverlay cubemapOverlay;
	public OVRCameraRig cameraRig;

	/// <summary>
	/// Reads through photoShpere, so photoShpere must be assigned before any IAP restore reaches
	/// SceneCanvasRef.
	/// </summary>
	private SceneCanvas SceneCanvasRef
	{
		get
		{ 
			return photoShpere.SceneCanvasRef;
		}
	}

	/// <summary>
	/// Filled by the platform callbacks and read by the static methods; each stays null until its
	/// callback reports success.
	/// </summary>
	static Oculus.Platform.Models.User OCPlatformUser;
	static Oculus.Platform.Models.UserProof OCPlatformUserProof;
	static Oculus.Platform.Models.ProductList products;

	public delegate void DeviceBindingCallback (string key, RegistrationResult r, string error);

	public delegate void VerifyPurchaseCallback (bool success, string errorMsg);
	public delegate void ProductListUpdateCallback ();

	public delegate void OCIAPCallback (bool success, string errMsg);

	public delegate void IAPCheckingCallback ();

	static IAPCheckingCallback oc_IapCheckingCallback;
	static IAPCheckingCallback ab_IapCheckingCallback;

	// Use this for initialization
	protected void Awake () {

		TordelinPlugin.LogDebug ("config for GearVR");

        VRSettings.renderScale = 1.5f;

		// setup for Oculus GearVR
		OVRPlugin.cpuLevel = 3;
		OVRPlugin.gpuLevel = 3;
		// CPU and GPU are both raised to level 3 just above; this coroutine lowers them to CPU 0
		// and GPU 2 after 15 seconds.
		StartCoroutine (ReducePowerLevel (15, 0, 2));

		OVRManager.instance.chromatic = false;
		OVRManager.instance.useRecommendedMSAALevel=true;
        
		TordelinPlugin.LogDebug ("recommendedMSAALevel: " +  OVRManager.display.recommendedMSAALevel);

		cubemapOverlay.enabled = true;


		TordelinPlugin.LogDebug ("Oculus platform starting.");
		OCPlatformHelper.LoginUserCheckCallback += OcUserGot;
		OCPlatformHelper.UserProofCheckCallback += OcUserProofGot;
		OCPlatformHelper.InitPlatform ();
	}

	/// <summary>
	/// Waits delay seconds of scaled game time, then applies the given levels; like any coroutine
	/// it stops if this GameObject is deactivated first.
	/// </summary>
	IEnumerator ReducePowerLevel(float delay, int cpuLevel, int gpuLevel)
	{
		yield return new WaitForSeconds (delay);
		OVRPlugin.cpuLevel = cpuLevel;
		OVRPlugin.gpuLevel = gpuLevel;
	}

	// Use this for initialization
	void Start () {
		// With overlay support, the skybox is removed, environment lighting is rebuilt without it,
		// and the left, right and center eye cameras clear to fully transparent.
		if (VRSDKManager.SupportOculusOverlay) 
        {
            RenderSettings.skybox = null;
            DynamicGI.UpdateEnvironment();

            Camera cam1 = cameraRig.leftEyeAnchor.GetComponent<Camera>();
			Camera cam2 = cameraRig.rightEyeAnchor.GetComponent<Camera>();
			cam1.backgroundColor = Color.clear;
			cam2.backgroundColor = Color.clear;

			Camera camCenter = cameraRig.centerEyeAnchor.GetComponent<Camera>();
			camCenter.backgroundColor = Color.clear;
		}
	}

	public static Oculus.Platform.Models.User PlatformUser()
	{
		return OCPlatformUser;
	}


	/// <summary>
	/// Returns success unchanged and stores nothing on failure. On success the user is kept for the
	/// static methods and a login by numeric Oculus ID is tried; pending purchases are checked
	/// right away only if that login succeeded.
	/// </summary>
	private bool OcUserGot(bool success, Oculus.Platform.Models.User u) 
	{
		TordelinPlugin.LogDebug ("Oculus user got, success? " + success);

		if (!success) {
			return success;
		}
        
        OCPlatformUser = u;

        ulong uid = u.ID;
		LoginManager.TryLogWithOculusID(uid.ToString());

 
		if (LoginManager.isLogin) {
			if (oc_IapCheckingCallback == null) {
				oc_IapCheckingCallback = (() => {
					LoginManager.RefreshPurchaseStatus ();
				});
			}
			CheckPendingIAP (oc_IapCheckingCallback);
		}
		
        return success;
	}

	/// <summary>
	/// Reads OCPlatformUser, so OcUserGot must have succeeded first. When not logged in it
	/// registers with ID, Oculus ID, image URL and proof, checks pending purchases once the server
	/// answers, and loads the product list meanwhile.
	/// </summary>
	private bool OcUserProofGot(bool success, Oculus.Platform.Models.UserProof p) 
	{
		TordelinPlugin.LogDebug ("On Oculus user proof got, success? " + success);
		if (!success) {
			return success;
		}

		OCPlatformUserProof = p;

		if (!LoginManager.isLogin) {
			ulong uid = OCPlatformUser.ID;	
			LoginManager.AutoRegisterWithOculusId(uid.ToString(), OCPlatformUser.OculusID, OCPlatformUser.ImageURL, OCPlatformUserProof.Value, (result, errMsg) => {
				if (ab_IapCheckingCallback == null) {
					ab_IapCheckingCallback = (() => {
						LoginManager.RefreshPurchaseStatus ();
					});
				}
				CheckPendingIAP (ab_IapCheckingCallback);
			});

			UpdateProductList ();
		}
		return success;
	}

	/// <summary>
	/// Needs the stored proof and user. The proof is masked as *** in the log. A response carrying
	/// a binding key also requests a new user proof; the callback gets the key and result, or null,
	/// null and an error text.
	/// </summary>
	public static void RequestBinding(DeviceBindingCallback callback)
	{
		if (OCPlatformUserProof == null) {
			callback (null, null, "Can't not get Oculus user info");
			return;
		}

		ulong uid = OCPlatformUser.ID;	
		
		string oid = uid.ToString();

		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add ("oculus_id", OCPlatformUser.OculusID);
		parameters.Add ("user_image", OCPlatformUser.ImageURL);
		parameters.Add ("user_small_image", OCPlatformUser.SmallImageUrl);
		parameters.Add ("user_proof", OCPlatformUserProof.Value);

		foreach (KeyValuePair<string, string> pair in parameters) 
		{
			string value = pair.Key.Equals ("user_proof") ? "***" : pair.Value;
			TordelinPlugin.LogDebug (string.Format ("{0} : {1}", pair.Key, value));
		}

		ApiCentral.SendOculusUserBindRequest (oid, parameters, (req, resp, r) =>
			{
				if(r != null)
				{
                    TordelinPlugin.LogDebug ("respone:\n" + resp.DataAsText);
					if (!string.IsNullOrEmpty (r.bindingKey)) {
						OCPlatformHelper.RequestGetUserProof();
					}
					callback(r.bindingKey, r, null);
				}
				else 
				{
					string error = ApiCentral.ErrorDescriptionForRequest(req, resp); 
					callback(null, null, error);
				}
			});
	}

	/// <summary>
	/// Linear search of the cached list; returns null for an empty SKU, before UpdateProductList
	/// has completed, or when nothing matches. Since only ACTIVE_SKU is requested, other SKUs are
	/// not found.
	/// </summary>
	public static Product ProductWithSku(string sku)
	{
		if (string.IsNullOrEmpty (sku)) {
			return null;
		}

		if (products == null) {
			return null;
		}

		foreach (Product product in products) 
		{
			if (product.Sku.Equals (sku)) {
				return product;
			}
		}

		return null;
	}

	/// <summary>
	/// Replaces the cached list with what the store returns for ACTIVE_SKU; the optional callback
	/// runs after the cache is updated.
	/// </summary>
	public static void UpdateProductList(ProductListUpdateCallback callback = null)
    {
        Oculus.Platform.Request<Oculus.Platform.Models.ProductList> request = Oculus.Platform.IAP.GetProductsBySKU(new string[] { ACTIVE_SKU });
        request.OnComplete(message => {
				ProductList l = message.GetProductList();
				products = l;
				if (callback != null) {
					callback ();
				}
			});
	}

	/// <summary>
	/// An empty or null list calls callback at once. Otherwise non-premium SKUs are subtracted from
	/// numItems. Example: three purchases, one ACTIVE_SKU, leave numItems at 1, so the check after
	/// the loop skips and callback fires when that verification replies. With no premium SKU,
	/// numItems reaches 0 and callback runs after the loop.
	/// </summary>
	private void CheckPendingIAP(IAPCheckingCallback callback)
	{
		Oculus.Platform.Request<Oculus.Platform.Models.PurchaseList> request = Oculus.Platform.IAP.GetViewerPurchases();
		request.OnComplete(message =>
		{
			PurchaseList result = message.GetPurchaseList();
			TordelinPlugin.LogDebug("puchase list:");
			if (result == null || result.Count == 0) {
				if (callback != null) {
					callback ();
				}
				return;
			}

			int numItems = result.Count;

			int checkCount = 0;
 
			foreach(Oculus.Platform.Models.Purchase p in result)
			{
				TordelinPlugin.LogDebug(string.Format("time:{0} id:{1} sku:{2}", p.GrantTime, p.ID, p.Sku));

				// Any matching SKU marks the user premium immediately, before its server
				// verification completes.
				if (p.Sku.Equals(ACTIVE_SKU) 
					|| p.Sku.Equals(SIX_MONTH_SKU)) 
				{


                    LoginManager.IsPremium = true;

					string albumId = PlayerPrefs.GetString(PhotoShpereBase.PREFS_PREMIUM_BUY_ALBUM_ID_KEY);
					string mediaId = PlayerPrefs.GetString(PhotoShpereBase.PREFS_PREMIUM_BUY_MEDIA_ID_KEY);

					GearVRManager.VerifyPurchaseCallback cb = (bool success, string errMsg) => 
					{
						if (success) {
							SceneCanvasRef.OnIAPRestoreSuccess();
						}

						// Every reply counts, successful or not, so one failed verification still
						// lets callback run.
						checkCount++;
						if (checkCount >= numItems && callback != null) {
							callback.Invoke ();
						}							
					};

					VerifyPurchase (p, albumId, mediaId, cb);
				} else {
					numItems--; // only the verified SKUs report back
				}

			}
			if (numItems == 0 && callback != null) {
				callback ();
			}
		});
	}



	/// <summary>
	/// Asks the store to consume a SKU and only logs the outcome.
	/// </summary>
	private static void TestOnly_ConsumeSku(string sku)
	{
		TordelinPlugin.LogDebug ("Request IAP Consume: " + sku);

		Oculus.Platform.Request request = Oculus.Platform.IAP.ConsumePurchase(sku);
		request.OnComplete (message =>
        {
            TordelinPlugin.LogDebug ("Finish IAP Consume Request for " + sku);
            TordelinPlugin.LogDebug("IsError: " + message.IsError);
			TordelinPlugin.LogDebug("RequestID: " + message.RequestID);
        });
	}

	/// <summary>
	/// Fetches an Oculus access token first; if that request fails, callback is never called. A
	/// missing or unsuccessful server result gives callback false and a description; otherwise
	/// premium, purchase date and expiry are stored before callback(true, null).
	/// </summary>
	public static void VerifyPurchase (Oculus.Platform.Models.Purchase purchase, string albumId, string mediaId, VerifyPurchaseCallback callback)
	{
		Oculus.Platform.Request<string> request = Oculus.Platform.Users.GetAccessToken ();
		request.OnComplete (message => {
			if (!message.IsError) {
				string accessToken = message.Data;

				if (DebugManager.isTestServer) {
					ulong pid = purchase.ID;
					TordelinPlugin.LogDebug(string.Format("oculus purchase: sku:{0} grantTime:{2} id:{1}", purchase.Sku, pid.ToString(), purchase.GrantTime));
				}

				ulong uid = OCPlatformUser.ID;	
				string uidString = uid.ToString();

				ApiCentral.SendPurchaseVerificationRequest (uidString, purchase, accessToken, albumId, mediaId, (req, resp, result) => {
                    if(result == null || !result.Success)
                    {
						TordelinPlugin.LogDebug ("purchase verification failed");
						string error = ApiCentral.DescriptionForRequest(req, resp);
						callback (false, error);
						return;
                    }

                    LoginManager.IsPremium = result.Success;

					if (result.Success) {
						LoginManager.Premium_Puchase_date = purchase.GrantTime;


						// Expiry starts at the grant time: ACTIVE_SKU adds six months,
						// ONE_YEAR_SKU one year, and any other SKU keeps the grant time. AddMonths
						// clamps to the target month's last day when the grant day does not exist
						// there.
						System.DateTime exp = purchase.GrantTime;
						
						if(purchase.Sku.Equals(ACTIVE_SKU)) {
							exp = exp.AddMonths (6);
						}
						else if(purchase.Sku.Equals(ONE_YEAR_SKU)) {
							exp = exp.AddYears (1);
						}

                        LoginManager.Premium_Expire_date = exp;


						TordelinPlugin.LogDebug ("premium jion at:" + LoginManager.Premium_Puchase_date.ToLongDateString());
						TordelinPlugin.LogDebug ("premium will expire at:" + LoginManager.Premium_Expire_date.ToLongDateString());
					}

					callback(result.Success, null);


				});		
			}
		});
	}



	/// <summary>
	/// Calls back with the first purchase whose SKU matches; if none matches, callback is never
	/// called.
	/// </summary>
	private static void FindViewerPurchase(string sku, System.Action<Purchase> callback)
	{
		Oculus.Platform.Request<Oculus.Platform.Models.PurchaseList> request = Oculus.Platform.IAP.GetViewerPurchases();
		request.OnComplete(message =>
                {
                    PurchaseList result = message.GetPurchaseList();
                    
					foreach(Oculus.Platform.Models.Purchase p in result)
					{
						if (p.Sku != null && p.Sku.Equals (sku)) {
							callback (p);
							break;
						}
					}
                });
	}


	/// <summary>
	/// Hands the raw store result to iapCallback before verification, then forwards the server's
	/// verdict to validationCallback.
	/// </summary>
	private static void OnComplete(Oculus.Platform.Models.Purchase purchase, 
		Message<Oculus.Platform.Models.Purchase> message,
		string albumId = null,
		string mediaId = null,
		System.Action<Message<Oculus.Platform.Models.Purchase>, Oculus.Platform.Models.Purchase> iapCallback = null, 
		OCIAPCallback validationCallback = null)
	{
		if (iapCallback != null) {
			iapCallback (message, purchase);
		}

		TordelinPlugin.LogDebug ("purchase: " + purchase);

		VerifyPurchase (purchase, albumId, mediaId, (bool success, string errMsg) => {
			if (validationCallback != null) {
				validationCallback(success, errMsg);
			}
		});
	}

	/// <summary>
	/// Returns the request at once. On a store error only iapCallback runs, with a null purchase.
	/// If the returned purchase has no SKU or a zero ID, the viewer's purchases are searched for
	/// the SKU and that entry is verified instead.
	/// </summary>
	public static Request<Oculus.Platform.Models.Purchase> CheckoutSku (string sku, 
	                                                                    string albumId = null,
	                                                                    string mediaId = null,
	                                                                    System.Action<Message<Oculus.Platform.Models.Purchase>, Oculus.Platform.Models.Purchase> iapCallback = null, 
	                                                                    OCIAPCallback validationCallback = null)
    {
        Oculus.Platform.Request<Oculus.Platform.Models.Purchase> request = Oculus.Platform.IAP.LaunchCheckoutFlow(sku);		
        request.OnComplete(message =>
			{
                TordelinPlugin.LogDebug (""+message);
				TordelinPlugin.LogDebug ("IsError: " + message.IsError);
                TordelinPlugin.LogDebug ("RequestID: " + message.RequestID);

                if (!message.IsError)
                {
                    Oculus.Platform.Models.Purchase p = message.GetPurchase();
					if (string.IsNullOrEmpty (p.Sku) || p.ID == 0) {
					
						FindViewerPurchase(sku, (Purchase obj) => {
							OnComplete(obj, message, albumId, mediaId, iapCallback, validationCallback);
						});

						return;
					}
                      

					OnComplete (p, message, albumId, mediaId, iapCallback, validationCallback);
                }
                else
                {                    
					if (iapCallback != null) {
						iapCallback (message, null);
					}
                }
            });
		return request;
	}
}
