/*
 * Resolves a SoundCloud page link into a playable stream URL by calling the public resolve API
 * over HTTP, with a client id picked at random for each instance. Decode sends the request and
 * returns at once. The response handler fills ResultUrl or errorDescription and then always
 * invokes the callback. A track gives its own stream URL, a playlist gives the URL of its first
 * streamable track, and any other kind leaves ResultUrl null.
 */
using System;

using BestHTTP;

using SimpleJSON;

public class SoundCloudDecoder
{
    public string linkUrl;
    public string ResultUrl;
    string clientId;
    public string errorDescription;

    public SoundCloudDecoder (string url)
    {
        linkUrl = url;
        var rand = new Random ();
        var index = rand.Next (CLIENT_IDS.Length);
        clientId = CLIENT_IDS [index];
    }

    public void Decode (Action<SoundCloudDecoder> callback)
    {
        // The link is escaped with Uri.EscapeDataString so that its own query characters stay
        // inside the url parameter.
        string requestUrl = string.Format ("https://api.soundcloud.com/resolve?url={0}&client_id={1}", Uri.EscapeDataString (linkUrl), clientId);
        var request = new HTTPRequest (new Uri (requestUrl), 
                          (originalRequest, response) => {
            if (response != null && response.IsSuccess) {
                JSONNode result = JSON.Parse (response.DataAsText);
                var kind = (string)result ["kind"];
                if (kind.Equals ("track")) {
                    ResultUrl = getTrackUrl (result);
                } else if (kind.Equals ("playlist")) {
                    var trackUrls = getPlaylistUrls (result);
                    if (trackUrls.Count > 0) {
                        ResultUrl = trackUrls [0];
                    }
                }
            } else {
                errorDescription = Evmeria.Tordelin.Api.ApiCentral.DescriptionForRequest (originalRequest, response);
                string strDebugDescription = errorDescription; 
                // The exception message and stack trace go only to the debug log; errorDescription
                // keeps the plain description.
                if (originalRequest.Exception != null) {
                    strDebugDescription = string.Format ("{0}\n{1}\n{2}", errorDescription, originalRequest.Exception.Message, originalRequest.Exception.StackTrace);
                }
                TordelinPlugin.LogDebug ("[SoundCloudDecoder] decode error:" + strDebugDescription);
            }

            if (callback != null) {
                callback (this);
            }
        });

        TordelinPlugin.LogDebug ("[SoundCloudDecoder] request Uri: " + request.Uri);

        request.Send ();
    }

    /// <summary>
    /// Example: stream_url "S" with client id C gives "S?client_id=C". A track not marked
    /// streamable returns the NOT_STREAMABLE text instead, so a single track can leave that text in
    /// ResultUrl.
    /// </summary>
    string getTrackUrl (JSONNode obj)
    {
        if (!obj ["streamable"].AsBool) {
            return NOT_STREAMABLE;
        }
        return string.Format ("{0}?client_id={1}", obj ["stream_url"].Value, clientId);
    }

    System.Collections.Generic.List<string> getPlaylistUrls (JSONNode obj)
    {
        var trackUrls = new System.Collections.Generic.List<string> ();
        var tracks = obj ["tracks"] as JSONArray;
        foreach (JSONNode track in tracks) {
            var trackUrl = getTrackUrl (track);
            // Unstreamable tracks are dropped; if none remain, ResultUrl stays null.
            if (!trackUrl.Equals (NOT_STREAMABLE)) {
                trackUrls.Add (trackUrl);
            }
        }
        return trackUrls;
    }

    static string[] CLIENT_IDS = {
        "YOUR_SOUNDCLOUD_CLIENT_ID_1", 
        "YOUR_SOUNDCLOUD_CLIENT_ID_2"
    };
    static string NOT_STREAMABLE = "Not streamable";
}
