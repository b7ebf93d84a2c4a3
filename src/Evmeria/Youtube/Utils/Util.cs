/*
 * Synchronous HTTP GET built on BestHTTP's callback API. The request carries a browser User-Agent
 * header and, when one is given, a Cookie header. After sending it, the calling thread sleeps in
 * 100 ms steps until the callback sets a completion flag. The result is the response text on
 * success and an empty string on any failure, which is logged.
 */
using System;
using System.Net;
using System.Threading;

using UnityEngine;
using BestHTTP;

namespace Evmeria.Youtube.Utils {
    public static class Util {
        // fake UA so we can get youtube to respond normally to our requests.
        private static readonly string UA = "Mozilla/5.0 (Macintosh; Intel Mac OS X 10_12_5) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.110 Safari/537.36";

        /// <summary>
        /// Same as the two-argument overload with no cookie header.
        /// </summary>
        public static string fetchURLAsString(string url)
        {
            return fetchURLAsString (url, null);
        }

        public static string fetchURLAsString(string aUrl, string cookieStr)
        {
            // Both locals are captured by the callback, which writes them; the wait loop below
            // reads them.
            bool completed = false;
            string body = string.Empty;
            Debug.LogFormat ("url:{0}", aUrl);
            // new Uri throws for a null or malformed URL before any request is made.
            HTTPRequest request = new HTTPRequest (new Uri (aUrl), (req, res) => {
                // A success status is required; otherwise the request state, any exception and the
                // status code are logged, and body stays empty.
                if (res != null && res.IsSuccess) {
                    body = res.DataAsText;
                } else {
                    Debug.LogError ("network failed.");
                    Debug.LogErrorFormat("state:{0} ex:{1}", req.State, req.Exception);
                    if (res != null) {
                        Debug.LogErrorFormat("response: code: {0}", res.StatusCode);
                    }
                }
                // Set on both paths, so the wait loop ends on failure as well as on success.
                completed = true;
            });
            request.AddHeader ("User-Agent", UA);
            if (!string.IsNullOrEmpty (cookieStr)) {
                request.AddHeader ("Cookie", cookieStr);
            }
            request.Send ();
            // There is no timeout: the thread waits as long as the callback takes to run.
            while (!completed) {
                Thread.Sleep (100);
            }
            Debug.LogFormat ("response:{0}", body);
            return body;
        }
    }
}
