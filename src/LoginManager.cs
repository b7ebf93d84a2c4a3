/*
 * Keeps the app's single signed-in session in static state. Every login path ends in
 * LoginWithIdAndHash, which installs a ServiceUserAuth on ApiCentral and sets isLogin. PlayerPrefs
 * holds the account id and security hash, the serialized MainUser and the raw registration
 * responses. TryLoginFromPrefs, TryLogWithOculusID and TryLogWithGoogle read these to restore a
 * session on a later start without registering again. Registration methods call the server, log in
 * from the returned RegistrationResult and then report to a callback. Logout deletes the stored
 * keys and clears the API user.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

public class LoginManager {
    /// <summary>
    /// Assigned only in Debug_LogPurchaseStatus, which runs only on test servers, so otherwise it
    /// stays null.
    /// </summary>
    public static Evmeria.Tordelin.Models.PurchaseResult VaildPurchase;
    /// <summary>
    /// Set from the server in RefreshPurchaseStatus, and set to true by TryLogWithGoogle when a
    /// stored purchase succeeded. Logout does not reset it.
    /// </summary>
    public static bool IsPremium;
	public static DateTime Premium_Puchase_date;
    public static DateTime Premium_Expire_date;

    #region Login data persistent

    /// <summary>
    /// SaveLoginInfo and SaveMainAccount write these keys. TryLoginFromPrefs, RefreshMainUser and
    /// LoadMainAccount read them, and Logout deletes them.
    /// </summary>
    static string PREFS_USER_ID_KEY = "UserId";
    static string PREFS_USER_HASH_KEY = "UserHash";
    static string PREFS_MAIN_USER_KEY = "MainUser";

    private static void SaveLoginInfo(string id, string hash) {
        PlayerPrefs.SetString(PREFS_USER_ID_KEY, id);
        PlayerPrefs.SetString(PREFS_USER_HASH_KEY, hash);
    }

    #endregion

    #region  Login observers
    public delegate void LoginStateChangeCallback(bool isLogin);
    /// <summary>
    /// Starts as a no-op handler, so invoking it never meets null unless a caller assigns null.
    /// Only the Oculus and Google login paths raise it, always with true; LoginWithIdAndHash and
    /// Logout never raise it.
    /// </summary>
    public static LoginStateChangeCallback OnLoginStateChanged = loginStateChanged;

    public static Evmeria.Tordelin.Models.RegistrationResult bindResult;

    static void loginStateChanged(bool login) {
    }
    #endregion

    public static void Init() {
    }

    #region MainUser

    /// <summary>
    /// These keys hold the full response text of a registration, which the TryLog methods
    /// deserialize again to rebuild RegResult.
    /// </summary>
    static string PREFS_OCULUS_RESPONSE_KEY = "PREFS_OCULUS_RESPONSE";
    static string PREFS_GOOGLE_RESPONSE_KEY = "PREFS_GOOGLE_RESPONSE";
    static string PREFS_APPLE_RESPONSE_KEY = "PREFS_APPLE_RESPONSE";

    public static Evmeria.Tordelin.Models.RegistrationResult RegResult;

    /// <summary>
    /// Does nothing when not logged in, or when neither prefs nor MainUser supply an id. After a
    /// failed request, MainUser keeps its old value.
    /// </summary>
    public static void RefreshMainUser() {
        if (isLogin) {
            string accountId = PlayerPrefs.GetString(PREFS_USER_ID_KEY);
            if (string.IsNullOrEmpty(accountId) && MainUser != null) {
                accountId = MainUser.id;
            }
            if (string.IsNullOrEmpty(accountId)) {
                return;
            }

            // Get MainUser from networks
            Evmeria.Tordelin.Api.ApiCentral.SendGetAccountDataRequest
                (accountId, (req, resp, account) => {
                if (account != null) {
                    MainUser = account;
                    SaveMainAccount();
                }
            });
        }
    }

    /// <summary>
    /// Also writes id and hash to prefs so TryLoginFromPrefs can restore this login. It does not
    /// raise OnLoginStateChanged.
    /// </summary>
    public static void LoginWithRegistrationResult(Evmeria.Tordelin.Models.RegistrationResult r) {
        TordelinPlugin.LogDebug("LoginWithRegistrationResult");
        MainUser = r.user;
        RegResult = r;
        LoginWithIdAndHash(r.user.id, r.securityHash);
        SaveLoginInfo(r.user.id, r.securityHash);
        SaveMainAccount();
    }

    public static void BindMainUserToOculus(string ocUserId, Dictionary<string, string> meta) {
        // Binding is skipped once logged in.
        if (isLogin == true) {
            return;
        }
        Evmeria.Tordelin.Api.ApiCentral.SendOculusUserBindRequest(ocUserId, meta, (req, resp, r) => {
            TordelinPlugin.LogDebug("bind resp:" + resp.DataAsText);
            TordelinPlugin.LogDebug(string.Format("result:{0}", r));
            bindResult = r;
            // Credentials are saved only when the result carries a security hash, and no login
            // happens here. The binding takes effect the next time TryLoginFromPrefs reads them.
            if (r != null && !string.IsNullOrEmpty(r.securityHash)) {
                SaveLoginInfo(r.user.id, r.securityHash);
            }
        });
    }

    public static void SaveMainAccount() {
        if (MainUser != null) {
            try {
                // Null fields are left out of the JSON. A serialization error is logged and leaves
                // any previously stored text in place.
                string json = JsonConvert.SerializeObject(
                        MainUser,
                        new JsonSerializerSettings {
                            NullValueHandling = NullValueHandling.Ignore
                        }
                    );
                PlayerPrefs.SetString(PREFS_MAIN_USER_KEY, json);
            } catch (Exception e) {
                TordelinPlugin.LogWarn("Encode MainUser failed: " + e.Message);
            }
        }
    }

    public static void LoadMainAccount() {
        string json = PlayerPrefs.GetString(PREFS_MAIN_USER_KEY);
        if (json != null) {
            try {
                // A decode error is logged, and MainUser keeps its current value.
                MainUser = JsonConvert.DeserializeObject<Evmeria.Tordelin.Models.AccountDataEntry>(json);
            } catch (Exception e) {
                TordelinPlugin.LogWarn("Decode MainUser failed: " + e.Message);
            }
        }
    }

    public delegate void OculusRegisterCallback(Evmeria.Tordelin.Models.RegistrationResult result, string errMsg);

    public static void AutoRegisterWithOculusId(string oid, string oculus_id,
                    string user_image, string user_proof, OculusRegisterCallback callback) {
        TordelinPlugin.LogDebug("AutoRegisterWithOculusId:" + oid);
        Dictionary<string, string> args = new Dictionary<string, string>();
        args.Add("oculus_id", oculus_id);
        args.Add("user_image", user_image);
        args.Add("user_proof", user_proof);

        Evmeria.Tordelin.Api.ApiCentral.SendOculusRegisterRequest(oid, args, (req, resp, d) => {
            string err_msg = null;

            // An error text is built for any missing or failed response, so the callback can
            // receive it together with a non-null result.
            if (resp == null || !resp.IsSuccess) {
                err_msg = Evmeria.Tordelin.Api.ApiCentral.DescriptionForRequest(req, resp);
            }

            if (d != null) {
                // Storing the raw response lets TryLogWithOculusID log in again later without
                // calling the server.
                PlayerPrefs.SetString(PREFS_OCULUS_RESPONSE_KEY, resp.DataAsText);
                LoginWithOculusRegistrationResult(d);
            } else {
                TordelinPlugin.LogDebug("auto reg failed.");
            }

            if (callback != null) {
                callback(d, err_msg);
            }
        });
    }

    /// <summary>
    /// Does not call SaveLoginInfo; this path persists only through the response stored under
    /// PREFS_OCULUS_RESPONSE_KEY.
    /// </summary>
    public static void LoginWithOculusRegistrationResult(Evmeria.Tordelin.Models.RegistrationResult r) {

        TordelinPlugin.LogDebug("LoginWithOculusRegistrationResult");
        MainUser = r.user;
        RegResult = r;
        LoginWithIdAndHash(r.user.id, r.securityHash);

        //for debug, print id
        if (DebugManager.isTestServer) {
            TordelinPlugin.LogDebug("gala user id:" + MainUser.id);
        }

        if (OnLoginStateChanged != null) {
            OnLoginStateChanged(true);
        }
    }

    public static ulong OculusID() {
        ulong id = 0;
        if (RegResult != null) {
            var oc_account = RegResult.accountWithPlatform(Evmeria.Tordelin.Models.ThirdPartySns.Oculus);
            if (oc_account != null) {
                // TryParse leaves id at 0 on failure. So 0 means no registration, no Oculus
                // account or a non-numeric snsUserId, while "123" gives 123.
                ulong.TryParse(oc_account.snsUserId, out id);
            }
        }
        return id;
    }

    #region Google Reg
    public static void AutoRegisterWithGoogleAccount(GvrIap.GoogleAccountInfo googleAccount, OculusRegisterCallback callback) {
        TordelinPlugin.LogDebug("AutoRegisterWithGoogleAccount:" + googleAccount.userId);

        Dictionary<string, string> args = new Dictionary<string, string>();
        args.Add("user_id", googleAccount.userId);
        args.Add("user_id_token", googleAccount.idToken);
        args.Add("user_picture", googleAccount.photoUrl);
        args.Add("user_email", googleAccount.email);
        args.Add("user_nick", googleAccount.displayName);

        Evmeria.Tordelin.Api.ApiCentral.SendGoogleRegisterRequest(googleAccount.userId, args, (req, resp, d) => {
            string err_msg = null;

            if (resp == null || !resp.IsSuccess) {
                err_msg = Evmeria.Tordelin.Api.ApiCentral.DescriptionForRequest(req, resp);
            }

            if (d != null) {
                PlayerPrefs.SetString(PREFS_GOOGLE_RESPONSE_KEY, resp.DataAsText);
                LoginWithGoogleRegistrationResult(d);
                TordelinPlugin.LogDebug("google register:\n gala id: " + d.user.id);
            } else {
                TordelinPlugin.LogDebug("auto reg failed.");
            }

            if (callback != null) {
                callback(d, err_msg);
            }
        });
    }

    public static void AutoRegisterWithAppleIAP(GvrIap.CardboardIOSIapResponse iap, OculusRegisterCallback callback) {
        Evmeria.Tordelin.Api.ApiCentral.SendAppleIAPRegisterRequest(
			iap, (req, resp, d) => {
            string err_msg = null;
            if (resp == null || !resp.IsSuccess) {
                err_msg = Evmeria.Tordelin.Api.ApiCentral.DescriptionForRequest(req, resp);
            }

            if (d != null) {
                // The result is stored under the same key as the Google path and logged in through
                // LoginWithGoogleRegistrationResult, so TryLogWithGoogle replays it as well.
                PlayerPrefs.SetString(PREFS_GOOGLE_RESPONSE_KEY, resp.DataAsText);
                LoginWithGoogleRegistrationResult(d);
                TordelinPlugin.LogDebug("google register:\n gala id: " + d.user.id);
            } else {
                TordelinPlugin.LogDebug("auto reg failed.");
            }

            if (callback != null) {
                callback(d, err_msg);
            }
        });
    }

    public static void LoginWithGoogleRegistrationResult(Evmeria.Tordelin.Models.RegistrationResult r) {
        TordelinPlugin.LogDebug("LoginWithGoogleRegistrationResult");
        MainUser = r.user;
        RegResult = r;
        LoginWithIdAndHash(r.user.id, r.securityHash);

        //for debug, print id
        if (DebugManager.isTestServer) {
            TordelinPlugin.LogDebug("gala user id:" + MainUser.id);
        }

        if (OnLoginStateChanged != null) {
            OnLoginStateChanged(true);
        }

    }
    #endregion

    public static void TryLogWithGoogle() {
        TordelinPlugin.LogDebug("TryLogWithGoogle");
        string response = PlayerPrefs.GetString(PREFS_GOOGLE_RESPONSE_KEY);
        if (string.IsNullOrEmpty(response)) {
            return;
        }
        // A stored response that cannot be turned into a result is logged rather than thrown.
        try {
            var j = JsonConvert.DeserializeObject<Evmeria.Tordelin.Models.RegistrationResult>(response);
            var account = j.accountWithPlatform(Evmeria.Tordelin.Models.ThirdPartySns.Oculus);
            LoginWithGoogleRegistrationResult(j);

            // The stored purchase can only raise IsPremium to true here; a missing or failed
            // record leaves it unchanged.
            Evmeria.Tordelin.Models.PurchaseResult p = PrefsStorage.GetObject<Evmeria.Tordelin.Models.PurchaseResult>("GOOGLE_PURCHASE_RESULT");
            if (p != null && p.Success) {
                LoginManager.IsPremium = true;
            }
        } catch (Exception e) {
            TordelinPlugin.LogWarn("failed login with oculusid: " + e.Message);
        }
    }

    public static void TryLogWithOculusID(string oculus_id) {
        string response = PlayerPrefs.GetString(PREFS_OCULUS_RESPONSE_KEY);
        if (string.IsNullOrEmpty(response)) {
            return;
        }
        try {
            var j = JsonConvert.DeserializeObject<Evmeria.Tordelin.Models.RegistrationResult>(response);
            var account = j.accountWithPlatform(Evmeria.Tordelin.Models.ThirdPartySns.Oculus);
            // The stored response is reused only when its Oculus account matches the given
            // oculus_id, so a response saved for another user on the device is ignored.
            if (account != null && account.snsUserId.Equals(oculus_id)) {
                LoginWithOculusRegistrationResult(j);
            }
        } catch (Exception e) {
            TordelinPlugin.LogWarn("failed login with oculusid: " + e.Message);
        }
    }

    #endregion

    #region Service user
    public static void TryLoginFromPrefs() {
        string accountId = PlayerPrefs.GetString(PREFS_USER_ID_KEY);
        string authHash = PlayerPrefs.GetString(PREFS_USER_HASH_KEY);

        // Both id and hash must be non-empty; a half-written pair is ignored.
        if (accountId != null && authHash != null && accountId.Length > 0 && authHash.Length > 0) {
            LoginWithIdAndHash(accountId, authHash);
        }
    }

    /// <summary>
    /// JSON that fails to parse gives null, and the call does nothing. Otherwise the pair is used
    /// to log in and is also saved.
    /// </summary>
    public static void LoginWithSharedData(string data) {
        SharedData sd = SharedData.CreateFromJSON(data);
        if (sd != null) {
            LoginWithIdAndHash(sd.id, sd.hash);
            SaveLoginInfo(sd.id, sd.hash);
        }
    }

    /// <summary>
    /// Only sets local state. The pair is not checked against the server, and MainUser is left as
    /// it is.
    /// </summary>
    public static void LoginWithIdAndHash(string id, string hash) {
        Evmeria.Tordelin.Api.ApiCentral.ServiceUser = new Evmeria.Tordelin.Api.ServiceUserAuth(id, hash);
        isLogin = true;
    }

    #endregion	

    /// <summary>
    /// Only stored data and the API user are cleared; MainUser, RegResult and IsPremium keep their
    /// in-memory values.
    /// </summary>
    public static void Logout() {
        PlayerPrefs.DeleteKey(PREFS_MAIN_USER_KEY);
        PlayerPrefs.DeleteKey(PREFS_USER_HASH_KEY);
        PlayerPrefs.DeleteKey(PREFS_USER_ID_KEY);
        PlayerPrefs.DeleteKey(PREFS_OCULUS_RESPONSE_KEY);
        PlayerPrefs.DeleteKey(PREFS_GOOGLE_RESPONSE_KEY);
        PlayerPrefs.DeleteKey("GOOGLE_ACCOUNT");
        PlayerPrefs.DeleteKey("GOOGLE_IAP_RESULT");
        Evmeria.Tordelin.Api.ApiCentral.ServiceUser = null;
        isLogin = false;
    }

    private static void Debug_LogPurchaseStatus(Evmeria.Tordelin.Models.PurchaseStatus status) {
        TordelinPlugin.LogDebug("isPremium? " + status.premium);
        foreach (Evmeria.Tordelin.Models.PurchaseResult x in status.purchaseRecords) {
            TordelinPlugin.LogDebug("records: " + x.id);
            TordelinPlugin.LogDebug("\t id: " + x.id);
            TordelinPlugin.LogDebug("\t sku: " + x.itemSku);
            TordelinPlugin.LogDebug("\t receiptId: " + x.receiptId);
            TordelinPlugin.LogDebug("\t purchaseStatus: " + x.purchaseStatus);
            TordelinPlugin.LogDebug("===== ");
            if (x.Success) {
                // With several successful records, the last one in purchaseRecords wins.
                VaildPurchase = x;
            }
        }
        if (status.premium) {
            TordelinPlugin.LogDebug("startFrom: " + status.StartFrom.ToLongDateString());
            TordelinPlugin.LogDebug("endTo: " + status.EndTo.ToLongDateString());
        }
    }

    #region IAP
    public static void RefreshPurchaseStatus() {
        Evmeria.Tordelin.Api.ApiCentral.SendPurchaseStatusRequest((req, resp, status) => {
            if (status != null) {
                if (DebugManager.isTestServer) {
                    Debug_LogPurchaseStatus(status);
                }
                // A null status leaves IsPremium at its previous value.
                IsPremium = status.premium;
            }

            // Runs even when the status request failed, so UpdateProductList is called for a
            // non-premium Oculus user either way.
            if (VRSDKManager.IsOculusPlatform && !IsPremium) {
                GearVRManager.UpdateProductList(null);
            }
        });
    }
    #endregion

    #region Login Manager

    public static bool isLogin
    {
        // Only LoginWithIdAndHash sets it, and only Logout clears it.
        get; private set;
    }

    public static Evmeria.Tordelin.Models.AccountDataEntry MainUser
    {
        // Set by the login methods, RefreshMainUser and LoadMainAccount.
        get; private set;
    }

    #endregion
}
