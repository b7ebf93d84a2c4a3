/*
 * Declares callback delegates that pass the BestHTTP request and response along with each API
 * call's result.
 */
using BestHTTP;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Evmeria.Tordelin.Api;
using Evmeria.Tordelin.Models;

namespace Evmeria.Tordelin.Api {
	// Callback Receiver Deletates
	public delegate void OnApiStatusOnlyResult (HTTPRequest req, HTTPResponse resp, bool success);
	/// <summary>
	/// Receives the feed list as unparsed JSON text.
	/// </summary>
	public delegate void OnFeedListResult (HTTPRequest req, HTTPResponse resp, string json);
	public delegate void OnTagLinkDataEntriesResult(HTTPRequest req, HTTPResponse resp, TagLinkDataEntry[] d);	

	// Callback Receiver Deletates for VR
	public delegate void OnOculusUserIdResult(HTTPRequest req, HTTPResponse resp, ulong[] oids);
}
