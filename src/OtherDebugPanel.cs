/*
 * Debug list whose first two rows open a store page for one of two app ids by sending an Android
 * intent to the VR shell. Other rows do nothing beyond the base hook.
 */
using UnityEngine;
using UnityEngine.UI;
using BestHTTP;

using Evmeria;
using System;

public class OtherDebugPanel : ListPanel
{
	public OtherDebugPanel()
	{
		
	}
    
    // Use this for initialization
    void Start()
    {

    }

    public override void OnSelectCell()
    {
        base.OnSelectCell();
        if(SelectedIndex == 0)
        {
            LaunchOculusStorePage(OCPlatformHelper.Tordelin_Gear_AppId);
        }else if(SelectedIndex == 1)
        {
            LaunchOculusStorePage(OCPlatformHelper.Tordelin_Rift_AppId);
        }

    }

    public static void LaunchOculusStorePage(ulong appId)
    {
        // On any non-Oculus platform the method returns without doing anything.
        if (!VRSDKManager.IsOculusPlatform)
        {
            return;
        }

        try
        {
            // The deep link payload is embedded as the intent_cmd query of the item URI, for
            // example "/item/123?intent_cmd={...}".
            string m_json = "{\"ovr_social_launch\":{\"type\":\"DEEPLINK\",\"launch_source\":\"OTHER_APP\",\"deeplink_message\":\"\"}}";
            string m_uri = string.Format("/item/{0}?intent_cmd={1}", appId, m_json);

            // Builds the intent through JNI. It targets the shell's main activity, sets a data URI
            // and passes the item URI as the "uri" extra, then starts the intent from Unity's
            // current activity.
            AndroidJavaObject m_intent = new AndroidJavaObject("android.content.Intent");
            m_intent.Call<AndroidJavaObject>("setFlags", 268435456);
            m_intent.Call<AndroidJavaObject>("setComponent", new AndroidJavaObject("android.content.ComponentName", "com.oculus.vrshell", "com.oculus.vrshell.MainActivity"));
            AndroidJavaClass m_Uri = new AndroidJavaClass("android.net.Uri");
            AndroidJavaObject m_dataURI = m_Uri.CallStatic<AndroidJavaObject>("parse", "com.oculus.vrshell.home");
            m_intent.Call<AndroidJavaObject>("setData", m_dataURI);
            m_intent.Call<AndroidJavaObject>("putExtra", "uri", m_uri);
            AndroidJavaClass m_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject m_curActivity = m_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            m_curActivity.Call("startActivity", m_intent);
        }
        catch (Exception e)
        {
            // Any JNI failure is only logged with its stack trace, and the caller gets no signal.
            TordelinPlugin.LogWarn("[Intent] " + e.StackTrace);
        }

    }
}
