// Stand-in for the Flurry analytics service (FlurryInUnity): sends nothing, logs events to UnityEngine.Debug.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class FlurryInUnity
{
	public const string EVENT_APP_STARTED = "app_started", EVENT_CHANGE_DEBUG_MODE = "change_debug_mode", EVENT_IAP_BUTTON = "iap_button",
		EVENT_FIRST_PAGE_BUTTON = "first_page_button", EVENT_LAST_PAGE_BUTTON = "last_page_button", EVENT_PREV_PAGE_BUTTON = "prev_page_button", EVENT_NEXT_PAGE_BUTTON = "next_page_button",
		EVENT_FIRST_PAGE_SWIPE = "first_page_swipe", EVENT_LAST_PAGE_SWIPE = "last_page_swipe", EVENT_PREV_PAGE_SWIPE = "prev_page_swipe", EVENT_NEXT_PAGE_SWIPE = "next_page_swipe",
		EVENT_NEXT_PANO = "next_pano", EVENT_PREV_PANO = "prev_pano", EVENT_VIEW_PANO = "view_pano", EVENT_VIEW_MAIN_MENU = "view_main_menu", EVENT_RELOAD_FEED = "reload_feed",
		EVENT_SLIDE_AUTO_NEXT_PANO = "slide_auto_next_pano", EVENT_SLIDE_BUTTON = "slide_button", EVENT_RECOMMEND_BUTTON = "recommend_button", EVENT_MORE_RECOMMEND_BUTTON = "more_recommend_button",
		EVENT_PARAM_ISREMOTE_KEY = "is_remote", EVENT_PARAM_MEDIAID_KEY = "media_id", EVENT_PARAM_ALBUMID_KEY = "album_id";

	public static void LogEvent(string eventName) { LogEvent(eventName, null, false); }

	/// <summary>
	/// timed only tags the log line. No duration is measured, and EndTimedEvent below only logs,
	/// unlike Flurry.
	/// </summary>
	public static void LogEvent(string eventName, Dictionary<string, string> parameters, bool timed)
	{
		Debug.Log("[Flurry] " + eventName + (timed ? " (timed)" : "") + (parameters == null ? "" : " " + string.Join(", ", parameters.Select(kv => kv.Key + "=" + kv.Value))));
	}

	public static void EndTimedEvent(string eventName) { Debug.Log("[Flurry] end " + eventName); }
}
