/*
 * Writes either a string or a byte array to ThumbPath in the background, creating the parent
 * directory first, and by default encrypts what it writes. The callback then receives the task
 * whatever the outcome.
 */
using System;
using System.IO;

using Encryption;

using UnityEngine;


public class DataSaveTask : AsyncTask
{
	Action<DataSaveTask> Delegate;
	public byte[] FileData;
	public string StrData;
	public string ThumbPath;
	public bool Encrypt = true;

	static readonly string Prefs_Encryption_Key = "key";

	public DataSaveTask(byte[] data, string path, Action<DataSaveTask> d)
	{
		FileData = data;
		ThumbPath = path;
		Delegate = d;
	}

	public DataSaveTask(string str, string path, Action<DataSaveTask> d)
	{
		StrData = str;
		ThumbPath = path;
		Delegate = d;
	}

	/// <summary>
	/// Overridden with an empty body, so calling Cancel on this task has no effect here.
	/// </summary>
	public override void Cancel()
	{
	}

	public override void OnPreExecute()
	{
	}

	static byte[] _key = null;

	static DataSaveTask()
	{
		encryptionKey ();
	}

	/// <summary>
	/// Loads the key once from PlayerPrefs as Base64, or makes a new AES-GCM key and stores it
	/// there, then keeps it in _key for later calls. The static constructor calls this when the
	/// class is first used.
	/// </summary>
	public static byte[] encryptionKey()
	{
		if (_key == null) {
			if (PlayerPrefs.HasKey (Prefs_Encryption_Key)) {
				string keyStr = PlayerPrefs.GetString (Prefs_Encryption_Key);
				_key = Convert.FromBase64String (keyStr);
			} else {
				_key = AESGCM.NewKey ();
				string keyStr = Convert.ToBase64String (_key);
				PlayerPrefs.SetString (Prefs_Encryption_Key, keyStr);
			}
		}
		return _key;
	}

	public override void DoInBackground()
	{
		FileInfo fi = new FileInfo(ThumbPath);
		fi.Directory.Create ();
		// StrData is used when it is set. A string is encrypted before it is written, while bytes
		// are written first and then encrypted in place by the plugin.
		if (StrData != null) {
			if (Encrypt) {
				var key = encryptionKey ();
				var encrypted = AESGCM.SimpleEncrypt (StrData, key, null);
				File.WriteAllText (ThumbPath, encrypted);
			} else {
				File.WriteAllText (ThumbPath, StrData);
			}
		} else {
			File.WriteAllBytes (ThumbPath, FileData);
			if (Encrypt) {
				TordelinPluginBase.encryptionFile (ThumbPath);
			}
		}
	}

	public override void OnPostExecute()
	{
		if (Delegate != null) {
			Delegate (this);
		}
	}

}
