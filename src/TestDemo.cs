/*
 * On-screen test harness for the Lua search and parse components. Start initialises BestHTTP and
 * looks up the scene's LuaSearchProvider and LuaVideoParser. OnGUI draws a keyword field and four
 * buttons. Each button queues its work on the thread pool, because the Lua functions reach the
 * blocking HTTP helper and would otherwise stall the frame. Results and any exception are written
 * to the log. If either component is missing from the scene, its field stays null, and the
 * worker's catch logs the NullReferenceException.
 */
using UnityEngine;
using UnityEngine.UI;
using Evmeria.Youtube.Support;
using System.Threading;
using System;
using HtmlAgilityPack;
using BestHTTP;

public class TestDemo : MonoBehaviour {
    private LuaSearchProvider searchProvider;
    private LuaVideoParser videoParser;

    /// <summary>
    /// Changed live through the text field in OnGUI; the worker threads read it when a search
    /// starts.
    /// </summary>
    public string keyword = "Miku";
    public string VideoId = "wT_GFTDpUno";
    void Start () {
        // Runs once at Start, before any button can queue a request.
        BestHTTP.HTTPManager.Setup();

        // FindObjectOfType returns null when no such component exists in the scene.
        searchProvider = FindObjectOfType<LuaSearchProvider> ();
        videoParser = FindObjectOfType<LuaVideoParser> ();
    }
    
    void OnGUI() {
        // Layout is anchored on the screen centre. On 1920x1080, cx=960 and cy=540: the field
        // spans x 810 to 1110 at y 525, the three buttons start at x 770, 900 and 1030 at y 580,
        // and the parser button sits at x 900, y 620.
        float cx = Screen.width / 2f;
        float cy = Screen.height / 2f;
        // Input is capped at 25 characters.
        keyword = GUI.TextField (new Rect(cx - 150, cy - 15, 300, 30), keyword, 25);
        float y = cy + 30 + 10;
        float x = cx - 60;
        int w = 120;
        if (GUI.Button (new Rect (x - w - 10, y, w, 30), "Search Videos")) {
            SearchVideos ();
        }
        if (GUI.Button (new Rect (x, y, w, 30), "Search Channels")) {
            SearchChannels ();
        }
        if (GUI.Button (new Rect (x + w + 10, y, w, 30), "Search Playlists")) {
            SearchPlaylists ();
        }
        if (GUI.Button (new Rect (x, y + 40, w, 30), "Parser Test")) {
            ParserTest ();
        }
    }

    private void SearchVideos() {
        // Running on a pool thread keeps OnGUI drawing while the search waits on the network.
        ThreadPool.QueueUserWorkItem ((state) => {            
            Debug.Log("work start");
            try {
                // No page token, safe search off, no time restriction.
                var r = searchProvider.SearchVideo (keyword, null, false, SearchTime.AllTime);
                Debug.Log(r);
                Debug.LogFormat("videos:{0}", r.videos);
                // The result lists can be null, so each one is checked before it is enumerated.
                if (r.videos != null) {
                    foreach (var v in r.videos) {                        
                        Debug.LogFormat("  vid:{0} title:{1}", v.vid, v.title);
                    }   
                }
                Debug.LogFormat("channels:{0}", r.channels);
            } catch(Exception e) {
                Debug.LogError(e);
            }
            Debug.Log("work end");

        });
    }

    private void SearchChannels() {
        ThreadPool.QueueUserWorkItem ((state) => {            
            Debug.Log("work start");
            try {
                // Same pattern as SearchVideos, without the time argument.
                var r = searchProvider.SearchChannel (keyword, null, false);
                Debug.Log(r);
                Debug.LogFormat("channels:{0}", r.videos);
                if (r.channels != null) {
                    foreach (var c in r.channels) {                        
                        Debug.LogFormat("  link:{0} title:{1}", c.link, c.title);
                    }   
                }
                Debug.LogFormat("channels:{0}", r.channels);
            } catch(Exception e) {
                Debug.LogError(e);
            }
            Debug.Log("work end");

        });
    }

    private void SearchPlaylists() {
        ThreadPool.QueueUserWorkItem ((state) => {            
            Debug.Log("work start");
            try {
                // Same pattern, listing each playlist's id and title.
                var r = searchProvider.SearchPlaylist (keyword, null, false);
                Debug.Log(r);
                Debug.LogFormat("playlists:{0}", r.playlists);
                if (r.playlists != null) {
                    foreach (var c in r.playlists) {                        
                        Debug.LogFormat("  id:{0} title:{1}", c.id, c.title);
                    }   
                }
                Debug.LogFormat("channels:{0}", r.channels);
            } catch(Exception e) {
                Debug.LogError(e);
            }
            Debug.Log("work end");

        });
    }

    /// <summary>
    /// Calls the parser with the VideoId field; FindVideoRes throws when it finds no entries, and
    /// the catch below logs that exception.
    /// </summary>
    private void ParserTest() {
        ThreadPool.QueueUserWorkItem ((state) => {            
            Debug.Log("work start");
            try {
                var r = videoParser.FindVideoRes (VideoId);
                foreach (var v in r) {
                    Debug.LogFormat("{0} : {1}", v.resTag, v.url);
                }
            } catch(Exception e) {
                Debug.LogError(e);
            }
            Debug.Log("work end");

        });
    }
}
