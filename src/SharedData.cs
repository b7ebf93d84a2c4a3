/*
 * Id and hash pair read from JSON; CreateFromJSON returns null for null input or for text that
 * fails to deserialize.
 */
using UnityEngine;
using System;
using Newtonsoft.Json;

public class SharedData {

	public string id;
	public string hash;

	public SharedData() {}

	public static SharedData CreateFromJSON(string data) {
		SharedData sd = null;
		if (data != null) {
			try {
				sd = JsonConvert.DeserializeObject<SharedData>(data);
			} catch (Exception) {
			}
		}

		return sd;
	}
}
