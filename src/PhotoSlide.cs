/*
 * Fires OnChangeCallback every Interval seconds while playback is on. The on/off state is static,
 * shared by all instances and saved in PlayerPrefs as 1 or 0.
 */
using UnityEngine;

public class PhotoSlide : MonoBehaviour {

	public static bool IsStopped { get; private set; }

	public System.Action<PhotoSlide> OnChangeCallback;

	public float Interval = 15;

	private float TimePassed;
		
	private string IsEnabledPrefsKey = "PhotoSlideEnabled";

	public static readonly int ButtonStatePause = 1;

	public static readonly int ButtonStatePlay;
		
	void Awake()
	{		
		// A missing key counts as enabled, so a first run starts playing.
		if(!PlayerPrefs.HasKey(IsEnabledPrefsKey))
		{
			PlayerPrefs.SetInt (IsEnabledPrefsKey, 1);
		}
		IsStopped = true;
		if (PlayerPrefs.GetInt (IsEnabledPrefsKey) == 1) {
			IsStopped = false;
		}
	}

	void OnEnable ()
	{
		TimePassed = 0;
	}

	public void Stop()
	{
		PlayerPrefs.SetInt(IsEnabledPrefsKey, 0);
		IsStopped = true;
	}

	public void Play()
	{
		PlayerPrefs.SetInt(IsEnabledPrefsKey, 1);
		IsStopped = false;
	}

	public void Reset ()
	{
		TimePassed = 0;
	}

	// Update is called once per frame
	void Update () {

		if (IsStopped)
		{
			return;			
		}

		TimePassed += Time.deltaTime;
		// Fires on the first frame strictly past Interval and restarts from 0, dropping the
		// overshoot: with Interval 15 and 0.02 s frames, 15.00 does not fire but 15.02 does.
		if (TimePassed > Interval)
		{
			NotifyCallback ();
			Reset ();
		}					
	}

	private void NotifyCallback()
	{
		if (OnChangeCallback != null)
		{
			OnChangeCallback (this);
		}
	}
}
