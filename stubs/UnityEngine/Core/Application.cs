// Stand-in for the Unity engine: the application, screen, input and device.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXPlayer = 1, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, tvOS = 31 }
	public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
	public enum UserAuthorization { Microphone = 2 }
	public enum SystemLanguage { English = 10, French = 14, German = 15, Italian = 21, Portuguese = 28, Spanish = 34, Unknown = 42 }
	public enum DeviceType { Handheld = 1, Desktop = 3 }

	public static class Application
	{
		public static bool isPlaying => true;
		public static bool isEditor => false;
		public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
		public static string version => "1.0";
		public static string identifier => "com.app.player";
		public static string productName => "App";
		public static int targetFrameRate { get; set; } = -1;
		public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;

		public static SystemLanguage systemLanguage =>
			Enum.TryParse(CultureInfo.CurrentUICulture.Parent.EnglishName.Split(' ')[0], out SystemLanguage l) && Enum.IsDefined(typeof(SystemLanguage), l)
				? l : CultureInfo.CurrentUICulture.Name == "" ? SystemLanguage.English : SystemLanguage.Unknown;

		public static string persistentDataPath
		{
			get
			{
				var p = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(p))
					p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "app-data");
				Directory.CreateDirectory(p);
				return p;
			}
		}
		public static string temporaryCachePath
		{
			get { var p = Path.Combine(Path.GetTempPath(), "app-cache"); Directory.CreateDirectory(p); return p; }
		}
		public static string streamingAssetsPath => FromEnvOrRepo("UNITY_STREAMING_ASSETS", "StreamingAssets");

		internal static string RepoSrc
		{
			get
			{
				foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
					for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
						if (File.Exists(Path.Combine(d.FullName, "src", "App.csproj"))) return Path.Combine(d.FullName, "src");
				return null;
			}
		}
		internal static string FromEnvOrRepo(string env, string folder)
		{
			var p = Environment.GetEnvironmentVariable(env);
			return !string.IsNullOrEmpty(p) ? p : Path.Combine(RepoSrc ?? AppContext.BaseDirectory, folder);
		}

		public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
		public static void Quit() { Host.QuitRequested = true; Host.Broadcast("OnApplicationQuit"); }
		public static void Quit(int exitCode) => Quit();
		public static AsyncOperation RequestUserAuthorization(UserAuthorization mode) { var op = new AsyncOperation(); op.Complete(); return op; }
		public static bool HasUserAuthorization(UserAuthorization mode) => true;
	}

	public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
		public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
	}

	public static class Screen
	{
		static int w = 1080, h = 1920;
		static bool Landscape => orientation == ScreenOrientation.LandscapeLeft || orientation == ScreenOrientation.LandscapeRight;
		public static int width => Landscape ? Math.Max(w, h) : Math.Min(w, h);
		public static int height => Landscape ? Math.Min(w, h) : Math.Max(w, h);
		public static float dpi => 440f;
		static ScreenOrientation current = ScreenOrientation.Portrait;
		public static ScreenOrientation orientation
		{
			get => current;
			set { if (value != ScreenOrientation.AutoRotation && value != ScreenOrientation.Unknown) current = value; }
		}
		public static bool autorotateToPortrait { get; set; } = true;
		public static bool autorotateToPortraitUpsideDown { get; set; } = true;
		public static bool autorotateToLandscapeLeft { get; set; } = true;
		public static bool autorotateToLandscapeRight { get; set; } = true;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
		public static bool fullScreen { get; set; } = true;
		public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
		public static Resolution[] resolutions => new[] { currentResolution };
		public static void SetResolution(int width, int height, bool fullscreen)
		{
			w = width; h = height; fullScreen = fullscreen;
			current = width > height ? ScreenOrientation.LandscapeLeft : ScreenOrientation.Portrait;
		}
		public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate) => SetResolution(width, height, fullscreen);
	}

	public enum TouchPhase { Began = 0, Moved = 1, Ended = 3, Canceled = 4 }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum KeyCode
	{
		None = 0, Return = 13, Escape = 27, Space = 32, A = 97, L = 108, P = 112, Q = 113, S = 115, U = 117, W = 119,
		UpArrow = 273, DownArrow = 274, JoystickButton0 = 330, JoystickButton1 = 331, JoystickButton2 = 332, JoystickButton3 = 333,
		JoystickButton4 = 334, JoystickButton5 = 335, JoystickButton6 = 336, JoystickButton14 = 344, JoystickButton15 = 345
	}

	public static class Input
	{
		public static int touchCount => 0;
		public static Touch[] touches => new Touch[0];
		public static Touch GetTouch(int index) => throw new ArgumentException("Index out of bounds.");
		public static bool GetKey(KeyCode key) => false;
		public static bool GetKey(string name) => false;
		public static bool GetKeyDown(KeyCode key) => false;
		public static bool GetKeyDown(string name) => false;
		public static bool GetKeyUp(KeyCode key) => false;
		public static bool GetMouseButton(int button) => false;
		public static bool GetMouseButtonDown(int button) => false;
		public static bool GetMouseButtonUp(int button) => false;
		public static bool GetButton(string buttonName) => false;
		public static bool GetButtonDown(string buttonName) => false;
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		// A stick or d-pad axis held at a value (0 when let go), as the player moves it.
		internal static void SetAxis(string axisName, float value) => axes[axisName] = value;
		public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float value) ? value : 0f;
		public static bool anyKey => false;
		public static bool anyKeyDown => false;
		public static Vector3 mousePosition => Vector3.zero;
	}

	public static class Cursor
	{
		public static bool visible { get; set; } = true;
	}

	public static class SystemInfo
	{
		static string id;
		public static string deviceUniqueIdentifier
		{
			get
			{
				if (id != null) return id;
				string seed = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName + Environment.UserName;
				using (var sha = SHA1.Create())
					id = string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(seed)).Select(b => b.ToString("x2")));
				return id;
			}
		}
		public static string deviceModel => "PC";
		public static string deviceName => Environment.MachineName;
		public static DeviceType deviceType => DeviceType.Desktop;
		public static string operatingSystem => System.Runtime.InteropServices.RuntimeInformation.OSDescription;
		public static int systemMemorySize
		{
			get
			{
				var line = File.Exists("/proc/meminfo") ? File.ReadLines("/proc/meminfo").FirstOrDefault(l => l.StartsWith("MemTotal:")) : null;
				return line != null && long.TryParse(line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1], out long kb) ? (int)(kb / 1024) : 4096;
			}
		}
		public static int processorCount => Environment.ProcessorCount;
	}
}
