/*
 * Bridges Unity C# to an Android Java fragment that runs Google sign-in and an in-app purchase.
 * Instance builds the single GvrIap object and binds it to the Java fragment via the current
 * activity. RequestIap then passes the server URL, client id, license key, SKU and an IapCallback
 * proxy to that fragment. Java calls back into the proxy: login results go to one delegate and
 * purchase results to another. Purchase data arrives as raw JSON that IapResult decodes on demand,
 * while an iOS receipt path parses a status string into CardboardIOSIapResponse.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;


public class GvrIap
{
    /// <summary>
    /// Handle to the Java fragment from InitializeFragment; RequestIap calls it without a null
    /// check, so the object must come from Instance.
    /// </summary>
    private AndroidJavaObject iapFragment;

    private const string PACKAGE_UNITY_PLAYER = "com.unity3d.player.UnityPlayer";
    private const string METHOD_CURRENT_ACTIVITY = "currentActivity";
    private const string FRAGMENT_CLASSNAME = "team.evmeria.tordelinunity.gvr.iapsupport.GvrIapFragment";
    /// <summary>
    /// The '$' separator is how the JVM names a nested class, so this names the callback interface
    /// declared inside the fragment class.
    /// </summary>
    private const string CALLBACK_CLASSNAME = FRAGMENT_CLASSNAME + "$IapCallback";
    private static GvrIap theInstance;

    public string GP_PREMIUM_6_MONTH_SKU = "gp_premium_6_month";
    public string GP_TEST_3_MONTH_SKU = "test_premium_3_month";
    public string GP_PREMIUM_3_MONTH_SKU = "gp_premium_3_month";
    public string GP_PREMIUM_3_MONTH_PROMOTE_SKU = "gp_premium_3_month_promote";
    public string GP_PREMIUM_6_MONTH_PROMOTE_SKU = "gp_premium_6_month_promote";
    public string GP_PREMIUM_LIFETIME_3_SKU = "gp_premium_03";
    public string GP_TEST_SKU = "team.evmeria.tordelinunity.subscription.premium";

    public string DEV_KEY = "YOUR_GOOGLE_PLAY_LICENSE_KEY";
    private string DEV_KEY_CB = "YOUR_CARDBOARD_GOOGLE_PLAY_LICENSE_KEY";
    public string SERVER_CLIENT_ID = "YOUR_SERVER_CLIENT_ID.apps.googleusercontent.com";

    public GvrIap() { }

    /// <summary>
    /// Carries the purchase outcome from OnIapResult; Data holds the raw JSON that Response
    /// decodes.
    /// </summary>
    public class IapResult
    {
        public IapResult(bool success, string errMsg, string data)
        {
            Success = success;
            ErrMsg = errMsg;
            Data = data;
        }
        public bool Success;
        public string ErrMsg;
        public string Data;

        [JsonIgnore]
        private GoogleIapResponse _response = null;
        /// <summary>
        /// JsonIgnore keeps this computed property, and its cache, out of any JSON made from the
        /// result.
        /// </summary>
        [JsonIgnore]
        public GoogleIapResponse Response
        {
            get
            {
                // The decode runs once and is cached. A failed decode leaves _response null, so
                // the next read tries again and logs again; null Data always yields null.
                if (_response == null && Data != null)
                {
                    try
                    {
                        _response = JsonConvert.DeserializeObject<GoogleIapResponse>(Data);
                    }
                    catch (Exception)
                    {
                        TordelinPlugin.LogWarn("decode google iap response json failed.");
                    }

                }
                return _response;
            }
        }

        public bool LoginInSuccess;
        public GoogleAccountInfo account;
    }

    public class LoginInResult
    {
        public LoginInResult(bool success, string errMsg, GoogleAccountInfo info)
        {
            Success = success;
            ErrMsg = errMsg;
            Account = info;
        }

        public bool Success;
        public string ErrMsg;
        public GoogleAccountInfo Account;

        /// <summary>
        /// Stays false after OnLoginResult and is set only when OnPremiumCheck runs.
        /// </summary>
        public bool isPremium;
    }


    public class GoogleIapResponse
    {
        public string orderId;
        public string packageName;
        public string productId;
        public long purchaseTime;
        public string purchaseState;
        public string developerPayload;
        public string purchaseToken;

    }

    public class GoogleAccountInfo
    {
        public string userId;
        public string idToken;
        public string email;
        public string photoUrl;
        public string displayName;
    }

    /// <summary>
    /// The using block disposes only the UnityPlayer class handle; the returned activity object
    /// stays live for the caller.
    /// </summary>
    public static AndroidJavaObject GetActivity()
    {
        TordelinPlugin.LogDebug("GvrIap:GetActivity()");
        using (AndroidJavaClass jc = new AndroidJavaClass(PACKAGE_UNITY_PLAYER))
        {
            return jc.GetStatic<AndroidJavaObject>(METHOD_CURRENT_ACTIVITY);
        }
    }


    /// <summary>
    /// Lazy singleton. When the fragment cannot be bound, the field is reset so the next read
    /// retries, and this read returns null, which callers must handle.
    /// </summary>
    public static GvrIap Instance
    {
        get
        {
            if (theInstance == null)
            {
                theInstance = new GvrIap();
                if (!theInstance.InitializeFragment())
                {
                    TordelinPlugin.LogError("Cannot initialize iap fragment!");
                    theInstance = null;
                }
            }
            return theInstance;
        }
    }

    protected bool InitializeFragment()
    {
        AndroidJavaClass fragmentClass = new AndroidJavaClass(FRAGMENT_CLASSNAME);
        if (fragmentClass != null)
        {
            iapFragment = fragmentClass.CallStatic<AndroidJavaObject>("getInstance",
                GetActivity());
        }
        // Success means Java returned a real object: both a null wrapper and a zero raw pointer
        // count as failure.
        return iapFragment != null && iapFragment.GetRawObject() != IntPtr.Zero;
    }

    /// <summary>
    /// Always requests the fixed one-time SKU GP_PREMIUM_LIFETIME_3_SKU as a non-subscription
    /// purchase. One IapCallback carries both delegates, so login and purchase results for this
    /// request return through the same proxy.
    /// </summary>
    public void RequestIap(Action<LoginInResult> loginCallback,
        Action<IapResult> callback)
    {
        //iap sku
        string sku = GP_PREMIUM_LIFETIME_3_SKU;
        //for non-subscription purchases
        bool subscribe = false;
        // Cardboard devices use their own license key, and the same flag goes to Java so both
        // sides take the same branch.
        string key = !VRSDKManager.IsCardboardDevice ? DEV_KEY : DEV_KEY_CB;
        IapCallback cb = new IapCallback(loginCallback, callback);
        TordelinPlugin.LogDebug("will call requestIap");
        iapFragment.Call("requestIap",
                DebugManager.UsedServer().Url,
                SERVER_CLIENT_ID,
                key,
                VRSDKManager.IsCardboardDevice,
                sku, subscribe, cb);
        TordelinPlugin.LogDebug("did call requestIap");
    }

    /// <summary>
    /// AndroidJavaProxy implementing the Java callback interface; Java looks these methods up by
    /// name, so names and parameter order must match that interface.
    /// </summary>
    class IapCallback : AndroidJavaProxy
    {
        private Action<IapResult> callback;

        internal IapCallback(Action<LoginInResult> lcb, Action<IapResult> cb) : base(CALLBACK_CLASSNAME)
        {
            this.callback = cb;
            this.loginCallback = lcb;
        }

        void OnIapResult(bool success, string errMsg, string data)
        {
            TordelinPlugin.LogDebug("on iap result: " + success + " error:" + errMsg);
            // The delegate runs on whatever thread Java invokes this from.
            IapResult ret = new IapResult(success, errMsg, data);

            callback(ret);
        }

        //for GP login
        Action<LoginInResult> loginCallback;
        private LoginInResult mLoginResult;
        /// <summary>
        /// Copies the account fields into a GoogleAccountInfo even when success is false, so the
        /// fields may be null.
        /// </summary>
        void OnLoginResult(bool success, String errMsg, String userId, String idToken, String email,
            String photoUrl, String displayName)
        {
            GoogleAccountInfo info = new GoogleAccountInfo();
            info.userId = userId;
            info.idToken = idToken;
            info.email = email;
            info.photoUrl = photoUrl;
            info.displayName = displayName;

            LoginInResult ret = new LoginInResult(success, errMsg, info);


            // Kept so OnPremiumCheck can update this result and hand the same object to the login
            // delegate again.
            mLoginResult = ret;
            loginCallback(ret);
        }

        /// <summary>
        /// Relies on OnLoginResult having run first; the login delegate then fires a second time
        /// with isPremium filled in.
        /// </summary>
        void OnPremiumCheck(bool isPremium)
        {
            mLoginResult.isPremium = isPremium;

            loginCallback(mLoginResult);
        }
    }

    public static void finishIap()
    {
    }

    public class CardboardIOSIapResponse
    {
        public string product_id;
        public string receipt_data_base64;
        public string transaction_id;
        public string original_transaction_id;
        public string origin_json;

        [JsonIgnore]
        public string UserId
        {
            get
            {
                // Renewals share the first purchase's id, so that id is preferred: with original
                // "A" and transaction "B" this returns "A", and with an empty original it returns
                // "B".
                if (!String.IsNullOrEmpty(original_transaction_id))
                {
                    return original_transaction_id;
                }
                else
                {
                    return transaction_id;
                }
            }
        }
    }

    private static void requestIap(string server_client_id, string devKey, string sku, bool subscribe)
    {
    }

    private static string getIapStatus() { return null; }

    /// <summary>
    /// Returns null when the status string is null or empty or cannot be parsed, so null covers
    /// both "no purchase" and "bad data".
    /// </summary>
    public static CardboardIOSIapResponse GetiOSIapResponse()
    {
        var ret = getIapStatus();
        if (!string.IsNullOrEmpty(ret))
        {
            try
            {
                var response = JsonConvert.DeserializeObject<CardboardIOSIapResponse>(ret);
                // The unparsed status JSON is kept alongside the parsed fields so it can be passed
                // on as is.
                response.origin_json = ret;
                return response;
            }
            catch (Exception ex)
            {
                TordelinPlugin.LogWarn("Parser CardboardIOSIapResponse failed. " + ex.Message);
            }
        }
        return null;
    }
}
