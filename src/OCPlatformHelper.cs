/*
 * Drives Oculus platform sign-in as a chain of asynchronous requests. InitPlatform initializes the
 * core and checks entitlement, then the logged-in user is fetched, then a user proof. Each step
 * reports to a static event whose return value decides whether the next step runs. Every error
 * stops the chain, records LoginError and sets LoginProcessDone; a successful proof clears
 * LoginError and also sets the flag.
 */
using System.Linq;
using UnityEngine;
using Oculus.Platform;
using Oculus.Platform.Models;

public class OCPlatformHelper
{
    /// <summary>
    /// Polled state shared across the chain. It stays false if initialization throws or if a
    /// handler returns false to stop the chain.
    /// </summary>
    public static bool LoginProcessDone = false;
    public static Oculus.Platform.Models.Error LoginError;

    public static readonly ulong Tordelin_Gear_AppId = 0; // placeholder: Oculus Gear app id
    public static readonly ulong Tordelin_Rift_AppId = 0; // placeholder: Oculus Rift app id

    public delegate bool OnOcEntitlementCheckPassed(bool success);
    public delegate bool OnOcLoginUserGot(bool success, User u);
    public delegate bool OnOcUserProofGot(bool success, UserProof proof);

    private static bool DebugEntitlementCheckCallback(bool success)
    {
        TordelinPlugin.LogDebug("OC Entitlement check passed? " + success);
        return success;
    }
    private static bool DebugLoginUserCheckCallback(bool success, User u)
    {
        TordelinPlugin.LogDebug("OC login user check success? " + success);
        if (u != null)
        {
            TordelinPlugin.LogDebug("OC user id: " + u.ID);
            TordelinPlugin.LogDebug("OC user image url: " + u.ImageURL);
            TordelinPlugin.LogDebug("OC user invite token: " + u.InviteToken);
            TordelinPlugin.LogDebug("OC user oid: " + u.OculusID);
            TordelinPlugin.LogDebug("OC user presence: " + u.Presence);
            TordelinPlugin.LogDebug("OC user presence status: " + u.PresenceStatus);
            TordelinPlugin.LogDebug("OC user small image url: " + u.SmallImageUrl);
        }
        return success;
    }
    private static bool DebugUserProofCheckCallback(bool success, UserProof proof)
    {
        TordelinPlugin.LogDebug("OC user proof got? " + success);
        if (proof != null)
        {
            TordelinPlugin.LogDebug("OC user proof length: " + (proof.Value != null ? proof.Value.Length : 0));
        }
        return success;
    }

    /// <summary>
    /// Each event starts with a logging handler that returns its input. When several handlers are
    /// attached, invoking the event returns only the last handler's result, and that result alone
    /// decides whether the chain continues.
    /// </summary>
    public static event OnOcEntitlementCheckPassed EntitlementCheckCallback = new OnOcEntitlementCheckPassed(DebugEntitlementCheckCallback);
    public static event OnOcLoginUserGot LoginUserCheckCallback = new OnOcLoginUserGot(DebugLoginUserCheckCallback);
    public static event OnOcUserProofGot UserProofCheckCallback = new OnOcUserProofGot(DebugUserProofCheckCallback);
    public  static void InitPlatform()
    {
        TordelinPlugin.LogDebug("Oculus platform begin initialization.");
        
        // Any exception from initialization is caught and only logged, so no request is issued and
        // LoginProcessDone is not set.
        try
        {
            //Android must have appID explicitly pass to Initialize()
            //appID will get from oculus config file asset/Oculus/OctoRift_Config.asset
            //but that config works for Windows only
            string appID = Tordelin_Gear_AppId.ToString();
            
            Core.Initialize(appID);
            Request req = Entitlements.IsUserEntitledToApplication();
            if (req != null)
            {
                req.OnComplete(OcEntitlementCheck);
            }
        }
        catch
        {
            TordelinPlugin.LogDebug("Oculus platform initialize failed.");
        }
    }

    static void OcEntitlementCheck(Message msg)
    {
        // On error the failure is reported with false before LoginError is stored, so a handler
        // reading LoginError at that moment still sees the previous value.
        if(msg.IsError)
        {
            EntitlementCheckCallback(false);
            LoginError = msg.GetError();
            LoginProcessDone = true;
            return;
        }

        if (EntitlementCheckCallback(true))
        {
            Request<User> req = Users.GetLoggedInUser();
            req.OnComplete(OnLoggedInUserGot);
        }
    }

    static void OnLoggedInUserGot(Message<User> msg)
    {
        if(msg.IsError)
        {
            LoginUserCheckCallback(false, null);
            LoginError = msg.GetError();
            LoginProcessDone = true;
            return;
        }

        User u = msg.Data;
        if (LoginUserCheckCallback(true, u))
        {
            Request<UserProof> req = Users.GetUserProof();
            req.OnComplete(OnUserProofGot);
        }
    }
    static void OnUserProofGot(Message<UserProof> msg)
    {
        if (msg.IsError)
        {
            TordelinPlugin.LogWarn("get user proof failed: " + msg.GetError().Message);
            UserProofCheckCallback(false, null);
            LoginError = msg.GetError();
            LoginProcessDone = true;
            return;
        }


        UserProof proof = msg.Data;
        // The proof handler's return value is ignored because no step follows.
        UserProofCheckCallback(true, proof);
        LoginError = null;
        LoginProcessDone = true;
    }
    public static void RequestGetUserProof()
    {
        // Resets the flag and reruns only the proof step, reusing OnUserProofGot to set LoginError
        // and LoginProcessDone again.
        LoginProcessDone = false;
        Request<UserProof> req = Users.GetUserProof();
        req.OnComplete(OnUserProofGot);
    }
}
