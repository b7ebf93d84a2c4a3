/*
 * Wraps the BestHTTP client for one REST service: helpers build each request from a base URL,
 * attach basic-auth credentials and, when ServiceUser is set, two user headers, then send it.
 * Endpoint methods compose path strings and string dictionaries and pass them to a few senders for
 * GET, JSON POST, form POST, PATCH and DELETE. Typed results come back through ResponseProcess or
 * ArrayResponseProcess, which decode the body with Json.NET inside BackgroundTask and hand the
 * callback to MainThreadTask. Init should run before any request because it configures the HTTP
 * manager and proxy and picks the server. ServiceUser is shared static state that the API senders
 * read each time they build a request.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Oculus.Platform.Models;

using BestHTTP;
using BestHTTP.Authentication;
using BestHTTP.JSON;
using UnityEngine;
using Newtonsoft.Json;

using static GvrIap;
using Evmeria.Tordelin.Models;
using uAudio;
using Evmeria.Tordelin;

namespace Evmeria.Tordelin.Api
{
	// used to control all API endpoint info
	public static class ApiCentral
	{
        /// <summary>
        /// Prefix for every API path. ChangeServer replaces it, so this default only applies to
        /// requests built before Init selects a server.
        /// </summary>
        private static string API_BASE = "https://vrservice.example/api_v1";

        /// <summary>
        /// Prefix for the URLs that BlobFileUrl builds. ChangeServer also replaces it.
        /// </summary>
        private static string BLOB_FILE_BASE = "https://vrservice.example/blob/object";

        /// <summary>
        /// Holds the last server passed to ChangeServer. The senders read only the two base strings
        /// copied from it.
        /// </summary>
        private static ApiServer server;

        /// <summary>
        /// When non-null, its UserId and SecHash go into the user headers of each request built by
        /// the API senders; when null, those requests carry basic auth only. It is public and
        /// static, so a change affects every request built after it.
        /// </summary>
        public static ServiceUserAuth ServiceUser;

        /// <summary>
        /// Replaces both base strings together. Requests that already exist keep their URI, because
        /// each sender joins the base and the path when it constructs the HTTPRequest.
        /// </summary>
        public static void ChangeServer(ApiServer s)
        {
            server = s;

            // Endpoint paths start with "/" and are joined to this value as they are, so a Url
            // ending in "/" gives a double slash in every request.
            API_BASE = server.Url;

            BLOB_FILE_BASE = s.Blob_file_url;
        }

        /// <summary>
        /// Header name that carries the user id. SetServiceUserAuthHeader pairs it with the
        /// security hash header below.
        /// </summary>
        private static readonly string X_TORDELIN_USER_ID = "X-Tordelin-UserId";

        private static readonly string X_TORDELIN_SECURITY_HASH = "X-Tordelin-SecurityHash";

        /// <summary>
        /// Attaches the fixed basic-auth credentials. The GET, PATCH, JSON POST, form POST and
        /// DELETE senders call it; the blob download does not.
        /// </summary>
        private static void SetBasicAuthHeader(HTTPRequest request)
        {
            request.Credentials = new Credentials("<api-user>", "<api-password>");
        }

        /// <summary>
        /// Public so callers can add the same user headers to requests they build themselves. The
        /// values are set exactly as given.
        /// </summary>
        public static void SetServiceUserAuthHeader(HTTPRequest request, string userId, string secHash)
        {
            request.SetHeader(X_TORDELIN_USER_ID, userId);
            request.SetHeader(X_TORDELIN_SECURITY_HASH, secHash);
        }

        /// <summary>
        /// Maps the request's final state to a short error text. It returns an empty string when a
        /// finished request succeeded or when the state is not one of the listed cases. Unlike
        /// DescriptionForRequest it writes nothing to the log.
        /// </summary>
        public static string ErrorDescriptionForRequest(HTTPRequest req, HTTPResponse resp)
        {
            string errstring = string.Empty;
            switch (req.State)
            {
                // The request finished without any problem.
                case HTTPRequestStates.Finished:
                    // resp is read here without a null check, so this branch relies on a Finished
                    // request carrying a response. Example: status 404 with the message Not Found
                    // yields "404:Not Found".
                    if (!resp.IsSuccess)
                    {
                        errstring = string.Format("{0}:{1}", resp.StatusCode, resp.Message);
                    }
                    break;

                // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
                case HTTPRequestStates.Error:
                    // The Error state uses only the exception message. A missing exception yields
                    // the same empty string that a success returns.
                    errstring = string.Format("{0}", req.Exception == null ? string.Empty : req.Exception.Message);
                    break;

                // The request aborted, initiated by the user.
                case HTTPRequestStates.Aborted:
                    errstring = "Request Aborted!";
                    break;

                // Connecting to the server is timed out.
                case HTTPRequestStates.ConnectionTimedOut:
                    errstring = "Connection Timed Out!";
                    break;

                // The request didn't finished in the given time.
                case HTTPRequestStates.TimedOut:
                    errstring = "Timed Out!";
                    break;
            }

            return errstring;
        }

        /// <summary>
        /// Works like ErrorDescriptionForRequest, but it logs status details on success and returns
        /// longer texts, including the exception stack trace in the Error case. A successful
        /// request still returns an empty string.
        /// </summary>
        public static string DescriptionForRequest(HTTPRequest req, HTTPResponse resp)
        {
            string errstring = string.Empty;
            switch (req.State)
            {
                // The request finished without any problem.
                case HTTPRequestStates.Finished:
                    if (resp.IsSuccess)
                    {
                        TordelinPlugin.LogDebug("HTTP layer success.");
                        TordelinPlugin.LogDebug("HTTP status code: " + resp.StatusCode);
                        TordelinPlugin.LogDebug("HTTP message after status code: " + resp.Message);
                    }
                    else
                    {
                        // The log line includes the response body text, which the returned string
                        // leaves out.
                        TordelinPlugin.LogDebug(string.Format("Request finished Successfully, but the server sent an error. Status Code: {0}-{1} Message: {2}",
                                                             resp.StatusCode,
                                                             resp.Message,
                                                             resp.DataAsText));

                        // Example: status 401 with the message Unauthorized becomes "Server
                        // Reject: [401]Unauthorized".
                        errstring = string.Format("Server Reject: [{0}]{1}", resp.StatusCode, resp.Message);
                    }
                    break;

                // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
                case HTTPRequestStates.Error:
                    errstring = "Request Error! " + (req.Exception == null ? "No Exception" : req.Exception.Message + "\n" + req.Exception.StackTrace);
                    break;

                // The request aborted, initiated by the user.
                case HTTPRequestStates.Aborted:
                    errstring = "Request Aborted!";
                    break;

                // Connecting to the server is timed out.
                case HTTPRequestStates.ConnectionTimedOut:
                    errstring = "Connection Timed Out!";
                    break;

                // The request didn't finished in the given time.
                case HTTPRequestStates.TimedOut:
                    errstring = "Processing the request Timed Out!";
                    break;
            }

            return errstring;
        }

        /// <summary>
        /// For a successful request this logs an empty string after the status lines that
        /// DescriptionForRequest has already logged.
        /// </summary>
        public static void DebugHTTPRequest(HTTPRequest req, HTTPResponse resp)
        {
            TordelinPlugin.LogDebug(DescriptionForRequest(req, resp));
        }

		/// <summary>
		/// The threading flag and proxy are set before HTTPManager.Setup, and only then does
		/// ChangeServer overwrite the default base URLs with the server that DebugManager picks.
		/// </summary>
		public static void Init()
		{
            // With threaded updates, BestHTTP callbacks may run off the Unity main thread. The
            // result processors below pass their callbacks through MainThreadTask.
            HTTPUpdateDelegator.IsThreaded = true;

            proxySupportSetup();

            HTTPManager.Setup();
			HTTPManager.Logger = new HTTPLogger();

            ChangeServer(DebugManager.UsedServer());
		}

		/// <summary>
		/// Reads the JVM system properties http.proxyHost and http.proxyPort and, when both are
		/// non-empty, routes BestHTTP traffic through that proxy. Any exception is logged and
		/// caught here, so Init goes on without a proxy.
		/// </summary>
		private static void proxySupportSetup()
		{
			try
			{
				AndroidJavaClass systemClass = new AndroidJavaClass ("java.lang.System");
				string proxyHost = systemClass.CallStatic<string>("getProperty", "http.proxyHost");
				if (!string.IsNullOrEmpty (proxyHost)) 
				{
					string proxyPort = systemClass.CallStatic<string>("getProperty", "http.proxyPort");
					if (!string.IsNullOrEmpty (proxyPort)) 
					{
						string proxy = proxyHost + ":" + proxyPort;
						if (!proxy.StartsWith ("http"))
						{
							proxy = "http://" + proxy; 
						}

						TordelinPlugin.LogDebug ("use proxy:" + proxy);

						HTTPManager.Proxy = new HTTPProxy (new Uri (proxy));
					}
				}
			}		
			catch (Exception ex) 
			{
				TordelinPlugin.LogDebug ("configure proxy error:" + ex.Message);
			}
			 
		}

		/// <summary>
		/// Adds API_BASE to the path and delegates to SendGetRequest, so failures get logged and d
		/// runs for every outcome.
		/// </summary>
		public static HTTPRequest SendGetApiRequest(string apiPath, OnRequestFinishedDelegate d, bool disableCache = false)
		{
			string uri = API_BASE + apiPath;
			return SendGetRequest (uri, d, disableCache);
		}

        /// <summary>
        /// Builds an analytics event with the URI, the exception text when there is an exception,
        /// and the status code when a response exists. An empty response message is left out.
        /// response may be null here, for example on a connection error.
        /// </summary>
        private static void LogRequestFailed(string uri, HTTPRequest request, HTTPResponse response)
        {
            var d = new Dictionary<string, object>{
                {"uri", uri}
            };
            if (request.Exception != null)
            {
                d.Add("exception_stack_trace", request.Exception.StackTrace);
                d.Add("exception_message", request.Exception.Message);
            }
            if (response != null)
            {
                if (!string.IsNullOrEmpty(response.Message))
                {
                    d.Add("response_msg", response.Message);
                }
                d.Add("response_state_code", response.StatusCode);
            }
            MainThreadTask.ExecuteConcurrent(obj =>
            {
                // The dictionary is captured by the closure and is not changed after this point.
                Fabric.Answers.Answers.LogCustom("HTTPRequestFailed", d);
            });
        }

        /// <summary>
        /// Sends the get request. if failed log event, and always invoke user's callback
        /// </summary>
        /// <returns>The get request.</returns>
        /// <param name="uri">URI.</param>
        /// <param name="d">D.</param>
        /// <param name="disableCache">If set to <c>true</c> disable cache.</param>
        public static HTTPRequest SendGetRequest(string uri, OnRequestFinishedDelegate d, bool disableCache = false)
        {
            // The wrapper runs for every outcome. It first records a failure (a null response or a
            // non-success status) and then calls d anyway, so d must handle a null response.
            HTTPRequest request = new HTTPRequest(new Uri(uri), (originalRequest, response) =>
            {
                if (response == null || !response.IsSuccess)
                {
                    LogRequestFailed(uri, originalRequest, response);
                }
                d(originalRequest, response);
            });
            TordelinPlugin.LogDebug("request Uri: " + request.Uri);
            // Credentials and user headers are attached before Send, and they use ServiceUser as
            // it is at this moment.
            SetBasicAuthHeader(request);
            if (ServiceUser != null)
            {
                SetServiceUserAuthHeader(request, ServiceUser.UserId, ServiceUser.SecHash);
            }
            // true makes BestHTTP skip its cache for this request.
            request.DisableCache = disableCache;
            request.Send();

            TordelinPlugin.LogDebug("request sent.");
            // The request is returned so a caller can abort it. BestHTTP still invokes the
            // callback, with the Aborted state.
            return request;
        }

        /// <summary>
        /// PATCH with a JSON body. d is passed straight to BestHTTP, so failures are not sent to
        /// analytics. A null or empty dictionary sends no body and no Content-Type header.
        /// </summary>
        public static HTTPRequest SendPatchApiRequest(string apiPath, Dictionary<string, string> p , OnRequestFinishedDelegate d)
		{
			var request = new HTTPRequest(new Uri(API_BASE + apiPath), HTTPMethods.Patch, d);

			SetBasicAuthHeader(request);
            if (ServiceUser != null)
            {
                SetServiceUserAuthHeader(request, ServiceUser.UserId, ServiceUser.SecHash);
            }

			// Add body parameters to the request
			if (p != null && p.Count > 0) 
			{
				// Encodes the string map as a flat JSON object, for example {"name":"x"}.
				string json = Json.Encode(p);
				request.RawData = Encoding.UTF8.GetBytes(json);
				request.SetHeader("Content-Type", "application/json; charset=utf-8");
			}				

			request.Send();
			return request;
		}

        /// <summary>
        /// raw request of service api request
        /// </summary>
        /// <returns></returns>
        /// <param name="apiPath">Api path.</param>
        /// <param name="p">P.</param>
        /// <param name="d">D.</param>
        public static HTTPRequest PostApiRequest(string apiPath, Dictionary<string, string> p, OnRequestFinishedDelegate d)
        {
            // callback will always be invoked
            var request = new HTTPRequest(new Uri(API_BASE + apiPath), HTTPMethods.Post, (originalRequest, response) =>
            {
                // The failure log uses the request's absolute URI, which includes any query
                // string.
                if (response == null || !response.IsSuccess)
                {
                    LogRequestFailed(originalRequest.Uri.AbsoluteUri, originalRequest, response);
                }
                d(originalRequest, response);
            });

            // PostApiRequest only builds the request. Nothing goes out until the caller calls
            // Send, as SendPostApiRequest does.
            SetBasicAuthHeader(request);
            if (ServiceUser != null)
            {
                SetServiceUserAuthHeader(request, ServiceUser.UserId, ServiceUser.SecHash);
                TordelinPlugin.LogDebug("request auth with user:" + ServiceUser.UserId);
            }
            // URI and body logging happen only when DebugManager reports the test server.
            if (DebugManager.isTestServer)
            {
                TordelinPlugin.LogDebug("request Uri: " + request.Uri);
            }

            // Add body parameters to the request
            if (p != null && p.Count > 0)
            {

                // The body is JSON here. SendFormPostApiRequest is the variant that sends form
                // fields.
                string json = Json.Encode(p);
                if (DebugManager.isTestServer)
                    TordelinPlugin.LogDebug("post data: \n" + json);
                request.RawData = Encoding.UTF8.GetBytes(json);
                request.SetHeader("Content-Type", "application/json; charset=utf-8");
            }

            return request;
        }

        /// <summary>
        /// Builds the request with PostApiRequest and sends it right away, keeping the failure
        /// logging and the always-invoked callback.
        /// </summary>
        public static HTTPRequest SendPostApiRequest(string apiPath, Dictionary<string, string> p, OnRequestFinishedDelegate d)
        {
            var request = PostApiRequest(apiPath, p, d);
            request.Send();
            return request;
        }

        /// <summary>
        /// POST with form fields added through AddField. d is passed directly, so failures reach
        /// only the caller and not analytics. Fields are added in the order the dictionary
        /// enumerates them.
        /// </summary>
        public static HTTPRequest SendFormPostApiRequest(string apiPath, Dictionary<string, string> p, OnRequestFinishedDelegate d)
		{
			var request = new HTTPRequest(new Uri(API_BASE + apiPath), HTTPMethods.Post, d);

			SetBasicAuthHeader(request);
            if (ServiceUser != null)
            {
                SetServiceUserAuthHeader(request, ServiceUser.UserId, ServiceUser.SecHash);
            }
			if (DebugManager.isTestServer && ServiceUser != null)
			{
				TordelinPlugin.LogDebug("post request auth with user:" + ServiceUser.UserId);
				TordelinPlugin.LogDebug("post request Uri: " + request.Uri);
			}

			// Add body parameters to the request
			if (p != null && p.Count > 0) 
			{
				if (DebugManager.isTestServer)
					TordelinPlugin.LogDebug("post data: \n");
				
				foreach (var entry in p) 
				{
					// Each pair becomes one form field. Only the key and value are logged, and
					// only on the test server.
					request.AddField (entry.Key, entry.Value);					
					if (DebugManager.isTestServer)
						TordelinPlugin.LogDebug (entry.Key + " : " + entry.Value);
				}
			}

			request.Send();
			return request;
		}

		/// <summary>
		/// DELETE with no body. d receives the raw request and response without decoding.
		/// </summary>
		public static HTTPRequest SendDeleteApiRequest(string apiPath, OnRequestFinishedDelegate d)
		{
			var request = new HTTPRequest(new Uri(API_BASE + apiPath), HTTPMethods.Delete, d);

			SetBasicAuthHeader(request);
            if (ServiceUser != null)
            {
                SetServiceUserAuthHeader(request, ServiceUser.UserId, ServiceUser.SecHash);
            }
            request.Send();
			return request;
		}


        /// <summary>
        /// Sends the apple IAPR egister request.
        /// </summary>
        /// <returns>The apple IAPR egister request.</returns>
        /// <param name="p">P.</param>
        /// <param name="callback">Callback.</param>
        /// return  200	User has already been registered before.
		// 201	User successfully registered with this IAP.
		// 401	Error processing request, typically this means token is invalid.
		// 501	Login unsuccessful. Typically this means some server side problem.
        public static HTTPRequest SendAppleIAPRegisterRequest(CardboardIOSIapResponse iap, OnEndpointResult<RegistrationResult> callback)
        {
            // original_transaction_id falls back to transaction_id when it is empty, so the first
            // purchase sends the same id in both fields.
            var p = new Dictionary<string, string>
			{
                {"receipt_data_base64",iap.receipt_data_base64},
				{"transaction_id",iap.transaction_id},
				{"product_id",iap.product_id},
				{"original_transaction_id",
                   string.IsNullOrEmpty(iap.original_transaction_id)?iap.transaction_id:iap.original_transaction_id
                }
			
			};
            // The user id is added to the path as given. The status codes listed above are read
            // from resp, and ResponseProcess passes a default result for any non-success status.
            return SendEndpointPostApiRequest<RegistrationResult>("/register/iOS_IAP/"+iap.UserId, p, callback);
        }

        /// <summary>
        /// meta is sent unchanged as the JSON body, and the result is decoded into
        /// RegistrationResult.
        /// </summary>
        public static HTTPRequest SendGoogleRegisterRequest(string userid, Dictionary<string, string> meta, OnEndpointResult<RegistrationResult> callback)
        {
            return SendEndpointPostApiRequest<RegistrationResult>("/register/google/" + userid, meta, callback);
        }

		/// <summary>
        /// Sends the oculus user BindRequest, both user register and name will be processed
        /// </summary>
        /// <param name="ocUserId">Oculus user id.</param>
		/// <param name="meta">Meta.</param>
		/// <param name="callback">Callback.</param>
        /// <returns>The oculus user BindRequest.</returns>
		// 200	Login already executed sometime before in the past.
		// 201	If username was also sent, it will be claimed, if not (and thus random gamer tag is generated) this is always equal 201.
		// 421	A different username was already claimed so it is impossible for current user to claim this name.
		// 401	Error processing request, typically this means token is invalid.
		// 501	Login unsuccessful. Typically this means some server side problem.
        public static HTTPRequest SendOculusUserBindRequest(string ocUserId, Dictionary<string, string> meta, OnEndpointResult<RegistrationResult> callback)
        {
            // Same flow as registration but on the bind path. Per the codes above, a 421 is not a
            // success status, so the callback gets a default result and must check
            // resp.StatusCode.
            return SendEndpointPostApiRequest<RegistrationResult>("/bind/oculus/" + ocUserId, meta, callback);
        }

        public static HTTPRequest SendOculusRegisterRequest(string ocUserId, Dictionary<string, string> meta, OnEndpointResult<RegistrationResult> callback)
        {
            return SendEndpointPostApiRequest<RegistrationResult>("/register/oculus/" + ocUserId, meta, callback );
        }

        /// <summary>
        /// Adds only non-blank ids as query parameters, followed by unity=1. With no ids the URL
        /// has no query at all. Example: blob b1, media m2 and a blank album give
        /// BLOB_FILE_BASE/b1?mediaId=m2&amp;unity=1. Values are added as they are, without
        /// encoding.
        /// </summary>
        public static string BlobFileUrl(string blobFileId, string mediaId, string albumId)
        {
            string url = BLOB_FILE_BASE + "/" + blobFileId;
            var paramList = new List<string>();
            if (mediaId != null && mediaId.Trim().Length > 0)
            {
                string p = "mediaId=" + mediaId;
                paramList.Add(p);
            }
            if (albumId != null && albumId.Trim().Length > 0)
            {
                string p = "albumId=" + albumId;
                paramList.Add(p);
            }
            // The "&" after each parameter is followed by the final unity=1, so no empty parameter
            // is left at the end.
            if (paramList.Count > 0)
            {
                url = url + "?";
                foreach (var p in paramList)
                {
                    url = url + p + "&";
                }
                url = url + "unity=1";
            }
            return url;
        }

        /// <summary>
        /// Downloads a blob without basic auth, user headers or failure logging. Request.Timeout
        /// limits the processing time of the whole request, while connection setup has its own
        /// separate timeout.
        /// </summary>
        public static HTTPRequest SendBlobFileGetApiRequest(int timeoutSeconds, string blobFileId, string mediaId, string albumId, OnRequestFinishedDelegate d)
        {
            var uri = BlobFileUrl(blobFileId, mediaId, albumId);
            var request = new HTTPRequest(new Uri(uri), (originalRequest, response) =>
            {
                d(originalRequest, response);
            });
            request.Timeout = TimeSpan.FromSeconds(timeoutSeconds);
            TordelinPlugin.LogDebug("blog object request Uri: " + request.Uri);
            request.Send();

            TordelinPlugin.LogDebug("blob object request sent.");
            return request;
        }


        /// <summary>
        /// Typed result callback. result is default(T) when the request fails or the body does not
        /// decode.
        /// </summary>
        public delegate void OnEndpointResult<T>(HTTPRequest req, HTTPResponse resp, T result);

        /// <summary>
        /// On failure it logs the request and passes default(T) to MainThreadTask. On success it
        /// decodes inside BackgroundTask and then passes the callback to MainThreadTask. A decode
        /// exception is logged, and the callback still runs with default(T).
        /// </summary>
        public static void ResponseProcess<T>(HTTPRequest originalRequest, HTTPResponse response, OnEndpointResult<T> callback)
        {
            if (response == null || !response.IsSuccess)
            {
                DebugHTTPRequest(originalRequest, response);
                MainThreadTask.ExecuteConcurrent(mobj => {
                    callback(originalRequest, response, default(T));
                });
            }
            else
            { 
                BackgroundTask.ExecuteConcurrent(obj => {
                    T result = default(T);
                    try
                    {
                        // Json.NET leaves JSON members that are missing or unmatched at their
                        // defaults, so a body with the wrong shape can decode into a mostly empty
                        // object without throwing.
                        result = JsonConvert.DeserializeObject<T>(response.DataAsText);
                    }
                    catch (Exception ex)
                    {
                        TordelinPlugin.LogWarn("decode json error\n" + ex.Message);
                    }
                    MainThreadTask.ExecuteConcurrent(mobj => {
                        callback(originalRequest, response, result);
                    });
                });
            }
        }

        /// <summary>
        /// SendFeedListConfRequest sends the member names, not the numbers, because it puts
        /// Enum.GetName into the path. Renaming a member changes the URL.
        /// </summary>
        public enum UnityClientCategory
        {
            Oculus_Gear     = 0,
            Oculus_Rift     = 1,
            HTC_Vive        = 2,
            Android_Cardboard = 3,
            Android_Daydream = 4,
            IOS_Cardboard = 5
        }

        /// <summary>
        /// The body is passed as raw text instead of being decoded. The failure callback goes
        /// through MainThreadTask, while the success callback is invoked directly inside the
        /// BestHTTP callback.
        /// </summary>
        public static HTTPRequest SendFeedListConfRequest(UnityClientCategory category, OnFeedListResult callback)
        {
            // Example: Android_Daydream gives the path /conf/unity/Android_Daydream.
            var platformString = Enum.GetName(typeof(UnityClientCategory), category);
            return SendGetApiRequest("/conf/unity/" + platformString, (originalRequest, response) =>
            {
                if (response == null || !response.IsSuccess)
                {
                    DebugHTTPRequest(originalRequest, response);
                    MainThreadTask.ExecuteConcurrent(mobj => {
                        callback(originalRequest, response, null);
                    });
                }
                else
                {
                    callback(originalRequest, response, response.DataAsText);
                }
            }, false);
        }

        /// <summary>
        /// Sends the created album API request.
        /// </summary>
        /// <returns>The created album API request.</returns>
        /// <param name="usrId">Usr identifier.</param>
        /// <param name="d">Callback</param>
        public static HTTPRequest SendCreatedAlbumApiRequest(string usrId, int page, int size, OnEndpointResult<PagedAlbumData> d)
        {
            // page and size are added as query parameters. Example: user u, page 0 and size 20
            // give /album/owner/u?page=0&size=20.
            return SendEndpointGetApiRequest<PagedAlbumData>("/album/owner/" + usrId + "?page=" + page + "&size=" + size, d);
        }

        public static HTTPRequest SendAlbumFavRequest(string albumId, string emoji, OnEndpointResult<FavDataEntry> callback)
        {
            // Returns null without sending anything or invoking the callback when albumId is
            // empty, so callers must check the returned request.
            if (string.IsNullOrEmpty(albumId))
            {
                return null;
            }
            var p = new Dictionary<string, string>();
            p.Add("emoji", emoji);
            // The emoji is sent as a form field, and the result is decoded into FavDataEntry.
            return SendEndpointFormPostApiRequest<FavDataEntry> ("/album/" + albumId + "/fav", p, callback);

        }

        /// <summary>
        /// Sends the faved album API request.
        /// </summary>
        /// <returns>The faved album API request.</returns>
        /// <param name="usrId">Usr identifier.</param>
        /// <param name="d">Callback</param>
        public static HTTPRequest SendFavedAlbumApiRequest(string usrId, int page, int size, OnEndpointResult<PagedAlbumData> d)
        {
            // Same paging query as SendCreatedAlbumApiRequest, on the favourites path.
            return SendEndpointGetApiRequest<PagedAlbumData>("/album/fav/" + usrId + "?page=" + page + "&size=" + size, d);
        }

        public static HTTPRequest SendGetAlbumRequest(string albumId, OnEndpointResult<AlbumDataEntry> callback, bool disableCache = false)
        {
            // Wraps the callback so that a decoded album gets BuildRelationship before it is
            // handed on. The wrapper runs wherever ResponseProcess invokes it, and null results
            // skip the call.
            return SendEndpointGetApiRequest<AlbumDataEntry>("/album/" + albumId, (req, resp, result) =>
            {
                if (result != null)
                {
                    result.BuildRelationship();
                }
                callback(req, resp, result);
            }, disableCache);
        }



        /// <summary>
        /// Sends the get media request.
        /// </summary>
        /// <returns>The get media request.</returns>
        /// <param name="mediaId">Media identifier.</param>
        /// <param name="callback">Callback.</param>
        public static HTTPRequest SendGetMediaRequest(string mediaId, OnEndpointResult<MediaDataEntry> callback)
        {
            // Decoded through the shared GET path. The callback gets a default result on failure.
            return SendEndpointGetApiRequest<MediaDataEntry>("/media/" + mediaId, callback);
        }

        public static HTTPRequest SendGetAccountDataRequest(string userid, OnEndpointResult<AccountDataEntry> callback)
        {
            // Same shared GET path, decoding into AccountDataEntry.
            return SendEndpointGetApiRequest<AccountDataEntry>("/user/" + userid, callback);
        }


        public static HTTPRequest SendGetFeedDataApiRequest(string feedId, int page, int size, bool isLite, long ts, OnEndpointResult<FeedDataEntry> d)
        {
            // The client category comes from VRSDKManager and is sent as its string form.
            var clientCategory = VRSDKManager.ClientCategory;
            var  categoryString = ConstantEnumUtil.EnumAsString(clientCategory);
			string path = "/feed/" + feedId;
			if (isLite) {
				path = path + "/lite";
			}
            // Example: feed f with isLite, page 1 and size 10 gives
            // /feed/f/lite?page=1&size=10&category=C&ts=T, where C and T are the category string
            // and the ts value.
            path = path + "?page=" + page + "&size=" + size + "&category=" + categoryString + "&ts=" + ts;
            // Caching is disabled, so each page request goes to the server.
            return SendEndpointGetApiRequest<FeedDataEntry>(path, d, true);
        }

        /// <summary>
        /// Counter increment done with a GET. callback may be null here, and it receives only a
        /// success flag through MainThreadTask.
        /// </summary>
        public static HTTPRequest SendCounterIncRequest(string prefix, string objectId, OnApiStatusOnlyResult callback)
        {
            return SendGetApiRequest("/counter/" + prefix +"/inc/" + objectId, (originalRequest, response) =>
            {
                if (response == null || !response.IsSuccess)
                {
                    DebugHTTPRequest(originalRequest, response);
                    if (callback != null)
                    {
                        MainThreadTask.ExecuteConcurrent(mobj =>
                        {
                            callback(originalRequest, response, false);
                        });;
                    }
                }
                else
                {
                    if (callback != null)
                    {
                        MainThreadTask.ExecuteConcurrent(mobj =>
                        {
                            callback(originalRequest, response, true);
                        });;
                   }
                }
            }, false);
        }

        /// <summary>
        /// Mirrors the increment call, but it invokes callback without a null check, so callback
        /// must not be null.
        /// </summary>
        public static HTTPRequest SendCounterDecRequest(string prefix, string objectId, OnApiStatusOnlyResult callback)
        {
            return SendGetApiRequest("/counter/"+ prefix+ "/dec/" + objectId, (originalRequest, response) =>
            {
                if (response == null || !response.IsSuccess)
                {
                    DebugHTTPRequest(originalRequest, response);
                    MainThreadTask.ExecuteConcurrent(mobj =>
                    {
                        callback(originalRequest, response, false);
                    });
                }
                else
                {
                    MainThreadTask.ExecuteConcurrent(mobj =>
                    {
                        callback(originalRequest, response, true);
                    });
                }
            }, false);
        }

        /// <summary>
        /// Maps each id to a type tag, AVC for albums and MVC for media, and POSTs the map as JSON.
        /// Dictionary.Add throws on a repeated id, including an id found in both arrays, before any
        /// request is built.
        /// </summary>
        public static HTTPRequest SendCounterBatchRequest(bool increase, string[] albumIds, string[] mediaIds, OnApiStatusOnlyResult callback)
        {
            var dict = new Dictionary<string, string>();
            if (albumIds != null)
            {
                foreach (var a in albumIds)
                {
                    dict.Add(a, "AVC");
                }
            }
            if (mediaIds != null)
            {
                foreach (var m in mediaIds)
                {
                    dict.Add(m, "MVC");
                }
            }

            var path = increase ? "/counter/batch/increase" : "/counter/batch/decrease";
            return SendPostApiRequest(path, dict, (originalRequest, response) =>
            {
                // Success means a response with a success status. The callback runs through
                // MainThreadTask in both cases.
                var success = response != null && response.IsSuccess;
                if (!success)
                {
                    DebugHTTPRequest(originalRequest, response);
                }
                MainThreadTask.ExecuteConcurrent(obj =>
                {
                    callback(originalRequest, response, success);
                });
            });
        }

		/// <summary>
		/// Turns empty ids into null arrays. If both are empty the map is empty, and PostApiRequest
		/// then sends no body.
		/// </summary>
		public static HTTPRequest SendCounterBatchRequest(bool increase, string albumId, string mediaId, OnApiStatusOnlyResult callback)
		{
			return SendCounterBatchRequest (increase,
				string.IsNullOrEmpty(albumId) ? null : new string[]{albumId},
				string.IsNullOrEmpty(mediaId) ? null : new string[]{mediaId},
				callback);
		}

        /// <summary>
        /// Reports the user's VR state as a form POST. The platform field is set to the Oculus
        /// value whatever the arguments are.
        /// </summary>
        public static HTTPRequest SendUserStatusUpdateRequest(string userId, string platformId, Evmeria.Tordelin.Models.VrAppUserState state, string albumId, string mediaId, OnEndpointResult<VirtualRoomStatus> callback)
        {
            ThirdPartySns platform = ThirdPartySns.Oculus;
            var p = new Dictionary<string, string>
			{
                {"platform",ConstantEnumUtil.EnumAsString(platform)}, 
                {"pid", platformId}, 
				{"state",ConstantEnumUtil.EnumAsString(state)},
			};
			// album and media are added only when non-empty, so the server receives only the
			// fields that were supplied.
			if (!string.IsNullOrEmpty(albumId)) 
			{
				p.Add ("album", albumId);
			}
			if (!string.IsNullOrEmpty(mediaId))
			{
				p.Add ("media", mediaId);
			}
			return SendFormPostApiRequest("/virtual/reality/user/" + userId + "/status/update", p, (HTTPRequest originalRequest, HTTPResponse response) => {
                // Decoding is tried even when the request failed. vrs stays null if FromJson
                // throws, and the callback still runs when it is non-null.
                VirtualRoomStatus vrs = null;
                string responseText = response != null ? response.DataAsText : null;
                TordelinPlugin.LogDebug("VirtualRoomStatus response:\n" + responseText);
                try
                {
                     vrs = VirtualRoomStatus.FromJson(responseText);
                }
                catch(Exception e)
                {
                    TordelinPlugin.LogWarn("decode VirtualRoomStatus failed: " + e);
                }
                if (callback != null)
                {
                    MainThreadTask.ExecuteConcurrent (obj => {
                        callback (originalRequest, response, vrs);
                    });
                }
                });
		}

        /// <summary>
        /// Sends the sku, the order id and a JSON-encoded meta string as form fields, and decodes
        /// the reply into PurchaseResult.
        /// </summary>
        public static HTTPRequest SendGooglePurchaseVerificationRequest(string sku, string gUserId, GoogleIapResponse gResponse, string gResponseData, string fromAlbumId, string fromMediaId, OnEndpointResult<PurchaseResult> callback)
        {   
            string orderId = gResponse.orderId;
            if (string.IsNullOrEmpty(orderId))
			{
				// An empty orderId is replaced by a synthetic id built from purchaseTime, so
				// receiptId is never blank.
				orderId = "test_fake_order_id_" + gResponse.purchaseTime;
			}
            string path = "/purchase/receipt/create";
            var meta = new Dictionary<string, string>
            {
				{"user_id", gUserId},
				{"sku", sku},
				{"receipt_id", orderId},
                {"response_data",  gResponseData},
				{"album_id", fromAlbumId},
				{"media_id", fromMediaId}
			};
            string metaString = string.Empty;
            try{
             // If encoding throws, meta is sent as an empty string and the request still goes out.
             metaString = Json.Encode(meta);
            }
            catch(Exception e)
            {
                TordelinPlugin.LogWarn("create meta error:" + e.Message);
            }
            var p = new Dictionary<string, string>{
                    {"store", "google"},
                    {"sku", sku},
                    {"receiptId",orderId},
                    {"meta", metaString}
            };

			return SendEndpointFormPostApiRequest<PurchaseResult>(path, p, callback);
        }

        /// <summary>
        /// receiptId is taken from original_transaction_id, and meta carries the response's raw
        /// origin JSON unchanged.
        /// </summary>
        public static HTTPRequest SendCardboardIOSPurchaseVerficationRequest(CardboardIOSIapResponse iapResponse, OnEndpointResult<PurchaseResult> callback)
        {
            string path = "/purchase/receipt/create";
            var p = new Dictionary<string, string>{
                    {"store", "Apple"},
                    {"sku", iapResponse.product_id},
                    {"receiptId",iapResponse.original_transaction_id},
                    {"meta", iapResponse.origin_json}
            };
            return SendEndpointFormPostApiRequest<PurchaseResult>(path, p, callback);
        }

		public static HTTPRequest SendPurchaseVerificationRequest(string oid, Purchase purchase, string accessToken, string fromAlbumId, string fromMediaId, OnEndpointResult<PurchaseResult> callback)
		{
			// Joins the purchase ID and the grant time in Unix time with "|". Example: ID 123
			// granted at Unix time 1000 gives "123|1000" in the path.
			string receiptId = purchase.ID + "|" + EpocTimeUtil.ToUnixTime (purchase.GrantTime);
			string path = string.Format ("/purchase/receipt/oculus/{0}/{1}", purchase.Sku, receiptId);

            var p = new Dictionary<string,string>{
				{"oculus_id", oid},
				{"sku", purchase.Sku},
				{"receipt_id", purchase.ID.ToString()},
				{"grant_time", EpocTimeUtil.ToUnixTime(purchase.GrantTime).ToString()},
				{"access_token", accessToken},
				{"album_id", fromAlbumId},
				{"media_id", fromMediaId}
			};

            // JSON POST whose reply ResponseProcess decodes into PurchaseResult, the same route
            // SendEndpointPostApiRequest takes.
            return SendPostApiRequest (path, p, (originalRequest, response) => {
                ResponseProcess<PurchaseResult> (originalRequest, response, callback); 
            } );
		}

        public static HTTPRequest SendPurchaseQueryRequest(OnEndpointResult<PurchaseResult> callback)
        {
            // Caching is disabled, so each query reflects the server's current purchases.
            return SendEndpointGetApiRequest<PurchaseResult>("/purchase/receipt/oculus/", callback, true);
        }

        public static HTTPRequest SendPurchaseStatusRequest(OnEndpointResult<PurchaseStatus> callback)
        {
            // Caching is disabled here as well. The reply decodes into PurchaseStatus.
            return SendEndpointGetApiRequest<PurchaseStatus>("/purchase/status/self/", callback, true);
        }


        /// <summary>
        /// Generic GET endpoint. SendGetRequest logs failures to analytics, and then
        /// ResponseProcess decodes the body.
        /// </summary>
        public static HTTPRequest SendEndpointGetApiRequest<T>(string apiPath, OnEndpointResult<T> callback, bool disableCache = false)
        {
            return SendGetApiRequest(apiPath, (originalRequest, response) =>
            {
                ResponseProcess(originalRequest, response, callback);
            }, disableCache);
        }

        /// <summary>
        /// Generic form endpoint. The form sender does no analytics logging, so failures are only
        /// logged by ResponseProcess.
        /// </summary>
        public static HTTPRequest SendEndpointFormPostApiRequest<T>(string apiPath, Dictionary<string, string> data, OnEndpointResult<T> callback)
        {
            return SendFormPostApiRequest(apiPath, data, (originalRequest, response) =>
            {
                ResponseProcess(originalRequest, response, callback);
            });
        }

        /// <summary>
        /// Generic JSON endpoint. Failures are logged to analytics by PostApiRequest and then
        /// decoded by ResponseProcess.
        /// </summary>
        public static HTTPRequest SendEndpointPostApiRequest<T>(string apiPath, Dictionary<string, string> data, OnEndpointResult<T> callback)
        {
            return SendPostApiRequest(apiPath, data, (originalRequest, response) =>
            {
                ResponseProcess(originalRequest, response, callback);
            });
        }

        /// <summary>
        /// Array version of ResponseProcess. A failure or a parse error yields an empty array
        /// instead of null, so callers can check Length before indexing.
        /// </summary>
        public static void ArrayResponseProcess<T>(HTTPRequest originalRequest, HTTPResponse response, OnEndpointResult<T[]> callback)
        {
            if (response == null || !response.IsSuccess)
            {
                MainThreadTask.ExecuteConcurrent(mobj => {
                    callback(originalRequest, response, new T[0]);
                });
                
            }
            else
            {
                BackgroundTask.ExecuteConcurrent(obj => {
                    T[] data = new T[0];
                    // process of data
                    try
                    {
                        // A JSON null body makes tags null. The exception thrown by ToArray is
                        // caught below, and data stays empty.
                        List<T> tags = JsonConvert.DeserializeObject<List<T>>(response.DataAsText);
                        data = tags.ToArray();
                        if(data.Length > 0)
                        {                 
                            TordelinPlugin.LogDebug("empty link data :" + response.DataAsText);
                        }
                        TordelinPlugin.LogDebug("tag link:" + data);
                    }
                    catch (Exception ex)
                    {
                        TordelinPlugin.LogWarn("failed to parse data: " + ex);
                    }
                    MainThreadTask.ExecuteConcurrent(mobj => {
                        callback(originalRequest, response, data);
                    });
                    
                });
            }
        }

        public static HTTPRequest SendGetTagLinkRequest(string albumId, OnEndpointResult<TagLinkDataEntry> d)
        {
            // Passes on the first element of the returned list, or null when the list is empty or
            // the request failed.
            return SendGetApiRequest(string.Format("/taglink/list/album/{0}", albumId), (originalRequest, response) => {
                ArrayResponseProcess<TagLinkDataEntry>(originalRequest, response, (req, resp, result) => {
                    TagLinkDataEntry taglink = null;
                    if (result.Length > 0)
                    {
                        taglink = result[0];
                    }
                    // The outer request and response are the same objects that the inner callback
                    // receives as req and resp.
                    d(originalRequest, response, taglink);
                });
                
            }, false);
        }


        public static HTTPRequest SendQueryTagLinkRequest(string[] albumIds, OnTagLinkDataEntriesResult d)
        {
            // Joins the ids with commas into one form field. An empty array sends an empty value,
            // and a null array makes string.Join throw before any request is built.
            var p = new Dictionary<string, string>{
                    {"albumIds", string.Join(",", albumIds)}
            };
            return SendFormPostApiRequest("/taglink/query/albums", p, (originalRequest, response) => {
                ArrayResponseProcess<TagLinkDataEntry>(originalRequest, response, (req, resp, result) => {
                    d(req, resp, result);
                });
            });
        }

        public static HTTPRequest SendQueryMediaTagLinkRequest(string[] mediaIds, OnTagLinkDataEntriesResult d)
        {
            // Same comma-joined form field as the album query, under the name mediaIds.
            var p = new Dictionary<string, string>{
                    {"mediaIds", string.Join(",", mediaIds)}
            };
            return SendFormPostApiRequest("/taglink/query/medias", p, (originalRequest, response) => {
                ArrayResponseProcess<TagLinkDataEntry>(originalRequest, response, (req, resp, result) => {
                    d(req, resp, result);
                });
            });            
        }

        // sets the link of taglink with id taglinkId.
        public static HTTPRequest MediaTaglinkUpdate(string taglinkId, Dictionary<string, string> p, OnRequestFinishedDelegate d)
        {
            // Returns a JSON POST that has not been sent. The caller has to call Send on it.
            string path = "/media/taglink/" + taglinkId;
            return PostApiRequest(path, p, d);
        }
	}
}
