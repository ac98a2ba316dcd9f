using UnityEngine;

public class DevicePolicy
{
    private static DevicePolicy _instance;
    private bool shouldLimitMemory = false;
    private bool shouldLimitProcessing = false;

    private FCAudioSession _audioSession;

    private FCAudioSession.AudioPerformance performance = FCAudioSession.AudioPerformance.High;

    private DevicePolicy() {
		#if UNITY_ANDROID
		using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			var currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

			var yearClass = new AndroidJavaClass("com.facebook.device.yearclass.YearClass");
			int deviceAndroidYear = yearClass.CallStatic<int>("get", currentActivity);
			Debug.Log("Android device performance is around year " + deviceAndroidYear + "\n");

            if (deviceAndroidYear >= 2012)
            {
                performance = FCAudioSession.AudioPerformance.High;
                shouldLimitMemory = false;
                shouldLimitProcessing = false;
            }
            else if (deviceAndroidYear >= 2011)
            {
                performance = FCAudioSession.AudioPerformance.Medium;
                shouldLimitMemory = true;
                shouldLimitProcessing = true;
            }
            else
            {
                performance = FCAudioSession.AudioPerformance.Low;
                shouldLimitMemory = true;
                shouldLimitProcessing = true;
            }
		}
		#endif
    }

    public static bool ShouldLimitMemory
    {
        get
        {
            return Instance.shouldLimitMemory;
        }
    }

    public static bool ShouldLimitProcessing
    {
        get
        {
            return Instance.shouldLimitProcessing;
        }
    }

    public static bool IsNowSafeToProcess
    {
        get
        {
            return !Instance.shouldLimitProcessing || Instance.audioSession == null || Instance.audioSession.IsPaused();
        }
    }

    public static FCAudioSession.AudioPerformance Performance
    {
        get
        {
            return Instance.performance;
        }
    }

    public static bool IsIpad 
    {
        get {
            return false;
        }
    }

    public static Vector2 ScaleForDevice (Vector2 vector) {
        if (IsIpad)
        {
            return new Vector2 (1.25f * vector.x, vector.y);
        }
        return vector;
    }

    static  DevicePolicy Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new DevicePolicy();
            }

            return _instance;
        }
    }

    FCAudioSession audioSession
    {
        get
        {
            if (_audioSession == null)
            {
                var mainCamera = GameObject.Find("Main Camera");
                _audioSession = (mainCamera != null) ? mainCamera.GetComponent<FCAudioSession>() : null;
            }
            return _audioSession;
        }
    }
}
