/*
 * Stores objects in PlayerPrefs as JSON via Newtonsoft.Json and loads them back, leaving out null
 * members when writing.
 */
using UnityEngine;
using Newtonsoft.Json;


public class PrefsStorage {

	/// <summary>
	/// Returns false without writing for a null key or value, or when serialization throws; true
	/// once the string is stored.
	/// </summary>
	public static bool SetObject(string key, object value)
	{
		if (key == null || value == null) {
			return false;
		}

		bool result = false;
		try 
		{
			JsonSerializerSettings jsonSettings = new JsonSerializerSettings();
			jsonSettings.NullValueHandling = NullValueHandling.Ignore;
            
			string jsonString = JsonConvert.SerializeObject (value, jsonSettings);
			PlayerPrefs.SetString (key, jsonString);

            result = true;
        }
		catch(System.Exception e)
		{
			TordelinPlugin.LogWarn ("PrefsStorage.SetObject falied: key:" + key + " exception:" + e.Message);
		}

		return result;
	}

	/// <summary>
	/// Returns default(T) for a null key, an absent or empty entry, or JSON that fails to parse.
	/// </summary>
	public static T GetObject<T>(string key) {
		if (key == null) {
			return default(T);
		}

		T result;
		string jsonString = PlayerPrefs.GetString(key);
		result = default(T);
		if (!string.IsNullOrEmpty (jsonString)) 
		{
			try 
			{                
                result = JsonConvert.DeserializeObject<T> (jsonString);
			}
			catch(System.Exception e)
			{
				TordelinPlugin.LogWarn ("PrefsStorage.GetObject decode json faled: key: " + key +  " json: " + jsonString + " exception: " + e.Message);
			}
		}
		return result;
	}

	public static void DeleteKey(string key)
	{
		PlayerPrefs.DeleteKey (key);
	}
}
