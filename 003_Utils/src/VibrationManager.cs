/*
 * Plays haptic patterns on Android through MMNVAndroid from static methods. Each method returns
 * early when the vibration preference is off. A vibration that comes less than 0.1 seconds after
 * the last recorded one is dropped. Amplitude support is detected once in Init, which is queued
 * with ResourceManager from Start.
 */
using MoreMountains.NiceVibrations;
using Singleton;
using UnityEngine;

public class VibrationManager : MonoBehaviour
{
	public static VibrationManager instance;

	[SerializeField]
	private VibrationConfig config;
	
	private const float ANDROID_VIBRATE_MIN_INTERVAL = 0.1f;

	/// <summary>
	/// Starting at -1 means the first call passes the throttle, because real time is never
	/// negative.
	/// </summary>
	private static float androidLastVibrate = -1;
	/// <summary>
	/// Stays false until Init runs, so Selection does nothing before then.
	/// </summary>
	private static bool androidAmplitudeSupported;
	
	// ----------------------------------------------------------------
	// Initialization Methods
	// ----------------------------------------------------------------
	private void Awake()
	{
		this.SetInstance(ref instance);
	}

	// ----------------------------------------------------------------
	void Start()
	{	
		ResourceManager.instance.AddToLoadingQueue(Init, GetType());
	}

	// ----------------------------------------------------------------
	private static void Init()
	{
		androidAmplitudeSupported = MMNVAndroid.AndroidSDKVersion() >= 26 && MMNVAndroid.AndroidHasAmplitudeControl();
	}

	// ----------------------------------------------------------------
	// Public Methods
	// ----------------------------------------------------------------
	public static void Win()
	{
		if (!Preferences.instance.IsVibrationOn())
		{
			return;
		}

        if (!AndroidIsReady())
        {
			return;
        }

		AndroidOnVibrate();
		// The timing and amplitude arrays have ten matching entries each.
		long[] pattern = new long[10] { 0, 40, 410, 40, 635, 40, 110, 40, 110, 40 };
		int[] amplitudes = new int[10] { 0, 255, 0, 255, 0, 255, 0, 255, 0, 255 };
		MMNVAndroid.AndroidVibrate(pattern, amplitudes, -1, false);
	}

	// ----------------------------------------------------------------
	public static void Fail()
	{
		if (!Preferences.instance.IsVibrationOn())
		{
			return;
		}
		
		// The preference is checked again inside Medium.
		Medium();
	}

	// ----------------------------------------------------------------
	public static void Selection()
	{
		if (!Preferences.instance.IsVibrationOn())
		{
			return;
		}

		if (!AndroidIsReady())
        {
			return;
        }

		// The throttle clock is updated even when amplitude control is missing and no vibration is
		// sent.
		AndroidOnVibrate();
		if (androidAmplitudeSupported)
        {
			MMNVAndroid.AndroidVibrate(30, 25);
		}
	}
	
	// ----------------------------------------------------------------
	public static void Light()
	{
		if (!Preferences.instance.IsVibrationOn())
		{
			return;
		}

		if (!AndroidIsReady())
		{
			return;
		}

		AndroidOnVibrate();
		// Light, Medium and Heavy differ only in the second argument passed: 63, 127 and 255.
		MMNVAndroid.AndroidVibrate(30, 63);
	}

	// ----------------------------------------------------------------
	public static void Medium()
	{
		if (!Preferences.instance.IsVibrationOn())
		{
			return;
		}

		if (!AndroidIsReady())
		{
			return;
		}

		AndroidOnVibrate();
		MMNVAndroid.AndroidVibrate(30, 127);
	}

	// ----------------------------------------------------------------
	public static void Heavy()
	{
		if (!Preferences.instance.IsVibrationOn())
		{
			return;
		}

		if (!AndroidIsReady())
		{
			return;
		}

		AndroidOnVibrate();
		MMNVAndroid.AndroidVibrate(30, 255);
	}

	// ----------------------------------------------------------------
	private static bool AndroidIsReady()
    {
		// For example, a last vibration at 5.00 and a call at 5.05 give 0.05, so that call is
		// skipped.
		return Time.realtimeSinceStartup - androidLastVibrate >= ANDROID_VIBRATE_MIN_INTERVAL;
    }

	// ----------------------------------------------------------------
	private static void AndroidOnVibrate()
	{
		androidLastVibrate = Time.realtimeSinceStartup;
	}
}
