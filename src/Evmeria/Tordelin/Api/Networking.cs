/*
 * Describes API endpoints and a user id and hash pair as plain JSON-serializable classes.
 * ApiServer gets value equality over its two URLs, JSON round-tripping that returns null instead
 * of throwing, and a fixed list of three known servers.
 */
using System;
using UnityEngine;
using UnityEngine;
using UnityEngine.Events;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BestHTTP;
using UnityEngine;


namespace Evmeria.Tordelin.Api
{
public class ServiceUserAuth {
	public string UserId;
	public string SecHash;
	public ServiceUserAuth(){}

    public ServiceUserAuth(string id, string hash)
    {
        UserId = id;
        SecHash = hash;
    }
}
public class ApiServer : IEquatable<ApiServer>{
    public string Url;
    public string Blob_file_url;
	public bool Production;

    public ApiServer()
    {

    }

    /// <summary>
    /// Returns null if serialization fails; null fields are left out of the output.
    /// </summary>
    public string ToJson()
    {
		string json = null;
		try {
			json = JsonConvert.SerializeObject(this, 
			new JsonSerializerSettings (){ NullValueHandling = NullValueHandling.Ignore });
		} catch (Exception e) {}
		return json;
    }

    /// <summary>
    /// Returns null for null or empty input and for JSON that fails to parse.
    /// </summary>
    public static ApiServer FromJson(string json)
    {
        ApiServer result = null;
        if (!string.IsNullOrEmpty(json))
        {
            try
            {
			result = JsonConvert.DeserializeObject<ApiServer>(json);
            } catch(Exception e) {}
        }
		return result;
    }

	/// <summary>
	/// Two servers are equal when both URLs match; Production is not compared.
	/// </summary>
	public bool Equals(ApiServer other) {
		if (other == null)
			return false;

		if (Url == other.Url && Blob_file_url == other.Blob_file_url)
			return true;
		else
			return false;
	}

	public override bool Equals(System.Object obj) {
		if (obj == null) {
			return false;
		}

		ApiServer apiComponent = obj as ApiServer;
		if (apiComponent == null) {
			return false;
		}
		else {
			return Equals(apiComponent);
		}
	}

	/// <summary>
	/// Hashes only Url, which stays consistent with Equals because equal servers share the same
	/// Url.
	/// </summary>
	public override int GetHashCode ()
	{
		return Url.GetHashCode ();
	}

	/// <summary>
	/// The casts to object keep this from calling itself. With a null operand the result is true
	/// only when both operands are null.
	/// </summary>
	public static bool operator == (ApiServer s1, ApiServer s2) {
		if (((object)s1 == null) || ((object)s2 == null))
			return object.Equals(s1, s2);
        return s1.Equals(s2);
	}

	public static bool operator != (ApiServer s1, ApiServer s2) {
		if (((object)s1 == null) || ((object)s2 == null))
			return !object.Equals(s1, s2);

		return !(s1.Equals(s2));
	}

	/// <summary>
	/// Only the first entry is marked Production.
	/// </summary>
	public static ApiServer[] ServerList =
		new ApiServer[]{ 
		new ApiServer(){Url="https://vr-photos.example/api_v1",
			Blob_file_url = "https://vr-photos.example/blob/object",
			Production = true},
		new ApiServer(){Url="https://vr-photos-cn.example/api_v1",
			Blob_file_url = "https://vr-photos-cn.example/blob/object",
			Production = false},
		new ApiServer(){Url="https://test.vr-photos.example/api_v1",
			Blob_file_url = "https://test.vr-photos.example/blob/object",
			Production = false}
		};
	}
}
