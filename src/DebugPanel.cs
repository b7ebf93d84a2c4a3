/*
 * Debug settings panel that shows DebugManager's state in UI toggles and writes the user's changes
 * back. Start sets each toggle from the stored settings and only then adds the change listeners.
 * Setting isOn raises onValueChanged, so this order keeps the first setup from calling
 * ChangeServer, which would quit the app. OnEnable rebuilds the account info text each time the
 * panel is shown. The resolution handlers save an enum name under "Debug_PreferredSubType", and
 * Start parses that name back to select the matching toggle.
 */
using Evmeria.Tordelin;
using Evmeria.Tordelin.Api;
using Evmeria.Tordelin.Models;
using UnityEngine;
using UnityEngine.UI;

public class DebugPanel : MonoBehaviour
{
    public Toggle OnlineServerToggle;
    public Toggle TestServerToggle;
    public Toggle TestServer2Toggle;
    public Toggle FPSToggle;
    public Text ExtraInfo;
    public Toggle R8kToggle;
    public Toggle R6kToggle;
    public Toggle R4kToggle;
    public Toggle VOIPToggle;
    public Toggle AvatarBaseToggle;

	void Start()
    {
        FPSToggle.isOn = DebugManager.shouldDisplayFPS;
        VOIPToggle.isOn = DebugManager.EnableVOIP;
        AvatarBaseToggle.isOn = DebugManager.EnableAvatarBase;
        ApiServer usedServer = DebugManager.UsedServer();
        Toggle[] serverToggles = new Toggle[] {
            OnlineServerToggle,
            TestServerToggle,
            TestServer2Toggle
        };
        // Toggle i matches ServerList[i]: 0 is online, 1 and 2 are the two test servers.
        for (int i = 0; i < 3; ++i) {
            serverToggles[i].isOn = (ApiServer.ServerList[i] == usedServer);
        }
        // With no saved value, the 6144 toggle is selected.
        MediaResourceSubType usedType = MediaResourceSubType.w_6144;
        string usedSubType = PlayerPrefs.GetString("Debug_PreferredSubType");
        if (!string.IsNullOrEmpty(usedSubType)) {
            // The stored string is one of the enum names written by the resolution handlers, such
            // as "w_8192".
            usedType = ConstantEnumUtil.ParseEnum<MediaResourceSubType>(usedSubType);
        }
        R8kToggle.isOn = (usedType == MediaResourceSubType.w_8192);
        R6kToggle.isOn = (usedType == MediaResourceSubType.w_6144);
        R4kToggle.isOn = (usedType == MediaResourceSubType.w_4096);
        // Added only after all isOn values are set; see the overview.
        TestServerToggle.onValueChanged.AddListener(OnTestServerToggleChanged);
        TestServer2Toggle.onValueChanged.AddListener(OnTestServer2ToggleChanged);
        OnlineServerToggle.onValueChanged.AddListener(OnOnlineServerToggleChange);
        FPSToggle.onValueChanged.AddListener(OnFPSToggleChanged);
        AvatarBaseToggle.onValueChanged.AddListener(OnAvatarBaseChange);
        VOIPToggle.onValueChanged.AddListener(OnVOIPChange);
    }

    void OnEnable()
    {
        // Each field stays empty when its source (purchase, main user or registration) is null, so
        // the text still formats.
        string snsUid = string.Empty;
        string galaId = string.Empty;
        string purchaseId = string.Empty;
        bool premium = LoginManager.IsPremium;
        if (LoginManager.VaildPurchase != null) {
            purchaseId = LoginManager.VaildPurchase.id;
        }
        AccountDataEntry account = LoginManager.MainUser;
        if (account != null) {
            galaId = account.id;
        }

        if (LoginManager.RegResult != null) {
            // Only the account linked for the ThirdPartySns platform named here is shown; its user
            // id goes on the first line.
            SnsAccount snsAccount = LoginManager.RegResult.accountWithPlatform(ThirdPartySns.Oculus);
            if (snsAccount != null) {
                snsUid = snsAccount.snsUserId;
            }
        }

        ExtraInfo.text = string.Format("oculus_id:{0}\ngala_id:{1}\npremium:{2}\npurchase_id:{3}\ndeviceName: {4}\ndeviceModel: {5}",
            snsUid, galaId, premium, purchaseId, SystemInfo.deviceName, SystemInfo.deviceModel);
    }

    void OnTestServerToggleChanged(bool isOn)
    {
        TordelinPlugin.LogDebug("OnTestServerToggleChanged");
        // A toggle being switched off is ignored, so only the newly chosen server causes a change.
        if (isOn == true) {
            ApiServer server = ApiServer.ServerList[1];
            // This call clears caches, logs out and quits, so nothing after it in this handler
            // matters.
            DebugManager.ChangeServer(server);
        }
    }

    void OnOnlineServerToggleChange(bool isOn)
    {
        TordelinPlugin.LogDebug("OnOnlineServerToggleChange");
        if (isOn == true) {
            ApiServer server = ApiServer.ServerList[0];
            DebugManager.ChangeServer(server);
        }
    }

    void OnTestServer2ToggleChanged(bool isOn)
    {
        TordelinPlugin.LogDebug("OnTestServerToggle2Changed");
        if (isOn == true) {
            ApiServer server = ApiServer.ServerList[2];
            DebugManager.ChangeServer(server);
        }
    }

    public void OnFPSToggleChanged(bool isOn)
    {
        TordelinPlugin.LogDebug("OnFPSToggleChanged");
        DebugManager.shouldDisplayFPS = isOn;

        // Besides saving the setting, this turns the on-screen display on or off at once: the
        // DebugInfo component and the Canvas on the object named "DebugUIManager", when each
        // exists.
        DebugInfo debugInfo = FindObjectOfType<DebugInfo>();
        if (debugInfo != null) {
            debugInfo.enabled = isOn;
        }

        GameObject uiManager = GameObject.Find("DebugUIManager");
        if (uiManager != null) {
            uiManager.GetComponent<Canvas>().enabled = isOn;
        }
    }

    public void ResetWithoutServer()
    {
        DebugManager.ResetSettingsWithoutServer();
    }

    public void OnResolution8kChanged(bool isOn)
    {
        if (isOn == true) {
            // Saved only when this option is turned on; Start reads it the next time the panel
            // starts.
            PlayerPrefs.SetString("Debug_PreferredSubType", "w_8192");
        }
    }

    public void OnResolution6kChanged(bool isOn)
    {
        if (isOn == true) {
            PlayerPrefs.SetString("Debug_PreferredSubType", "w_6144");
        }
    }

    public void OnResolution4kChanged(bool isOn)
    {
        if (isOn == true) {
            PlayerPrefs.SetString("Debug_PreferredSubType", "w_4096");
        }
    }

    public void OnVOIPChange(bool isOn)
    {
        DebugManager.EnableVOIP = isOn;
    }

    public void OnAvatarBaseChange(bool isOn)
    {
        DebugManager.EnableAvatarBase = isOn;
    }
}
