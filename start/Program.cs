// The start: does the host's part of launching the app. It points the engine stand-in at the app's data, builds
// in code the objects of the scenes that the launch classes use (there are no scene files), runs the frame loop
// and prints the app's log. It exits 0 once the entry screen is active, or after the seconds given as argument.
// It runs online: the guitar data backend's replacement (stubs/GuitarDataBackend) runs in this process on a free loopback
// port, and the launch goes on until remoting operates, the diary has logged in and the free trial is checked.
// The setting START_OFFLINE=1 runs it offline.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using Firebase.Functions;
using FourChords.Remoting;
using Modules.Config;
using Peldevio.Remoting;
using Peldevio.Remoting.Utility;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
	public const int LoadingSceneIndex = 0;
	// The address the start gives the app's other network settings: nothing listens there.
	const string LocalUrl = "http://127.0.0.1:9/";
	// The root address of the guitar data backend's replacement when online; LocalUrl when offline.
	static string serverUrl = LocalUrl;

	public static GameObject EntryScreen { get; private set; }
	public static string KiiUser = "launch";

	public static int Main(string[] args)
	{
		float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 120f;
		UseAppData();
		using var backend = Environment.GetEnvironmentVariable("START_OFFLINE") == "1" ? null : new GuitarDataBackend();
		Register(backend);
		SceneManager.LoadScene(LoadingSceneIndex);
		bool done = Run(() => EntryScreen != null && EntryScreen.activeInHierarchy && (backend == null || OnlineLaunchDone), seconds);
		if (done) Host.Frame();
		if (backend != null)
			Console.WriteLine("Online at " + backend.Url + ": remoting " + RemotingManager.CurrentState + ", diary logged in: " + UserManager.IsLoggedIn + ", store " + Peldevio.Monetization.PurchasingManager.Instance.CurrentState + ".");
		Console.WriteLine(done ? "Entry screen active." : "Entry screen not reached in " + seconds + " s.");
		return 0;
	}

	/// <summary>Points the engine stand-in and cloud storage (unless a storage folder is set) at the app's data folders under src/.</summary>
	public static void UseAppData()
	{
		string src = FindSource();
		Environment.SetEnvironmentVariable("UNITY_RESOURCES", Path.Combine(src, "Resources"));
		Environment.SetEnvironmentVariable("UNITY_STREAMING_ASSETS", Path.Combine(src, "StreamingAssets"));
		if (Environment.GetEnvironmentVariable("FIREBASE_STORAGE_PATH") == null)
			Environment.SetEnvironmentVariable("FIREBASE_STORAGE_PATH", Path.Combine(src, "StreamingAssets", "Storage"));
	}

	/// <summary>True once the online launch's jobs are done: remoting operates, the diary has logged in, the free trial is checked, the store has answered.</summary>
	public static bool OnlineLaunchDone =>
		RemotingManager.CurrentState == RemotingManager.State.Operating && UserManager.IsLoggedIn && AccessManager.HasUsedFreeTrial
		&& Peldevio.Monetization.PurchasingManager.Instance.CurrentState != Peldevio.Monetization.PurchasingState.Initializing;

	/// <summary>Runs frames until done or the seconds (frame clock) run out, pausing a millisecond after each frame so that
	/// the replies of servers on this machine come in while frames pass.</summary>
	public static bool Run(Func<bool> done, float seconds)
	{
		float end = Time.time + seconds;
		while (!done() && Time.time < end) { Host.Frame(); Thread.Sleep(1); }
		return done();
	}

	/// <summary>Registers the scenes: the loading scene, and the tuner and songbook scenes it loads. With a backend, the
	/// app's backend settings, the connectivity and internet checks and the kill switch list point at it, and the sign-in
	/// function is registered.</summary>
	public static void Register(GuitarDataBackend backend = null)
	{
		EntryScreen = null;
		serverUrl = backend != null ? backend.Url : LocalUrl;
		if (backend != null)
		{
			InternetChecker.checkUrl = backend.Url;
			KillSwitch.Url = backend.Url + "appversioninfo";
			FirebaseFunctions.DefaultInstance.Register(SignIn.GetTokenName, SignIn.GetToken);
		}
		SceneManager.Register(LoadingSceneIndex, "Loading", BuildLoadingScene);
		SceneManager.Register(LaunchSceneChooser.TunerSceneIndex, "Tuner", BuildLaunchScene);
		SceneManager.Register(LaunchSceneChooser.SongbookSceneIndex, "Songbook", BuildLaunchScene);
	}

	static void BuildLoadingScene()
	{
		var loading = new GameObject("LoadingScene", typeof(CanvasGroup));
		var scene = loading.AddComponent<LoadingScene>();
		scene.cGroup = loading.GetComponent<CanvasGroup>();
		scene.fadeoutCurve = new AnimationCurve(new Keyframe(0f, 1f, -1f, -1f), new Keyframe(1f, 0f, -1f, -1f));
		scene.loadingText = Child(loading, "LoadingText", false).AddComponent<Text>();
		scene.tipText = Child(loading, "TipText", true).AddComponent<Text>();
		scene.tipIcon = Child(loading, "TipIcon", true).AddComponent<Image>();
		var landscape = new[] { ScreenOrientation.LandscapeLeft, ScreenOrientation.LandscapeRight };
		scene.sceneOrientations = new[]
		{
			new LoadingScene.SceneOrientation { sceneId = LaunchSceneChooser.TunerSceneIndex, orientations = landscape },
			new LoadingScene.SceneOrientation { sceneId = LaunchSceneChooser.SongbookSceneIndex, orientations = landscape },
		};

		new GameObject("AppConfig").AddComponent<AppConfig>();
		// The store begins while this scene is loaded, and reads the app's settings.
		BuildManagers();

		// The remoting prefab: kept under an inactive holder, as a prefab asset is not live in the scene.
		var prefabs = new GameObject("Prefabs");
		prefabs.SetActive(false);
		var remoting = Child(prefabs, "Remoting", true);
		var connectivity = remoting.AddComponent<Connectivity>();
		Set(connectivity, "url", serverUrl);
		var users = remoting.AddComponent<FourChordsUserModelFactory>();
		var identity = remoting.AddComponent<UserIdentityConnector>();
		var firebase = remoting.AddComponent<FirebaseConnector>();
		Set(firebase, "firebaseUrl", LocalUrl);
		Set(firebase, "profileFactory", users);
		var purchasing = remoting.AddComponent<PurchasingConnector>();
		Child(remoting, "PurchasingManager", true).AddComponent<Peldevio.Monetization.PurchasingManager>();
		var manager = remoting.AddComponent<RemotingManager>();
		Set(manager, "remotingServices", new List<MonoBehaviour> { identity, firebase, purchasing });
		Set(manager, "userModelFactory", users);
		Set(new GameObject("RemotingInitializer").AddComponent<RemotingInitializer>(), "remotingPrefab", remoting);
	}

	static void BuildLaunchScene()
	{
		var managers = BuildManagers();
		Child(managers, "BackendStoreManager", true).AddComponent<BackendStoreManager>();
		var killed = Child(managers, "KilledContent", false);
		Set(Child(managers, "KillSwitch", true).AddComponent<KillSwitch>(), "content", killed);
		Set(Child(managers, "CodeProductManager", true).AddComponent<CodeProductManager>(), "FirebaseCodeProductFilename", "fourchordsdemo_android_codeproducts.json");

		var root = new GameObject("Launch");
		var launch = root.AddComponent<Launch>();
		var wizard = Child(root, "RegisterAndLoginWizard", true).AddComponent<RegisterAndLoginWizard>();
		wizard.wizardBase = Child(wizard.gameObject, "WizardBase", false);
		launch.registerAndLoginWizard = wizard;

		EntryScreen = launch.entryScreen = new GameObject("EntryScreen");
		EntryScreen.SetActive(false);
		var switcher = EntryScreen.AddComponent<TabSwitcher>();
		var tabs = new List<TabSwitcher.TabItem>();
		var sections = new List<MainNavigationInitializer.Section>();
		foreach (var id in new[] { "default", "tuner", "songbook" })
		{
			var tab = Child(EntryScreen, id, false);
			tabs.Add(new TabSwitcher.TabItem { Tab = tab, TabButton = Child(EntryScreen, id + "Button", true).AddComponent<NaviButton>(), AnalyticsName = id, RunOnActivate = new UnityEvent() });
			sections.Add(new MainNavigationInitializer.Section { id = id, section = tab });
		}
		Set(switcher, "m_tabItems", tabs);
		var navigation = EntryScreen.AddComponent<MainNavigationInitializer>();
		Set(navigation, "tabSwitcher", switcher);
		Set(navigation, "sections", sections);

		var catalog = new GameObject("SongCatalog").AddComponent<OfflineSongCatalog>();
		catalog.starterBundleFileNames = new[] { "starter" };
		catalog.onCatalogUpdate.AddListener(categories => launch.OnSongCatalogAvailable());
	}

	/// <summary>The scenes' Managers object with the app's settings, the same in each scene.</summary>
	static GameObject BuildManagers()
	{
		var managers = new GameObject("Managers");
		var settings = Child(managers, "AppSettings", true).AddComponent<AppSettings>();
		settings.registration = AppSettings.RegistrationType.FreeWithSkip;
		settings.kiiUsername_ = KiiUser;
		settings.kiiPassword_ = "launch";
		settings.apiUrl = settings.baseUrlForBrandingGraphics = LocalUrl;
		settings.guitarDataBackendUrl = serverUrl + "api";
		settings.androidBundleId = Application.identifier;
		settings.androidVersion = Application.version;
		return managers;
	}

	static GameObject Child(GameObject parent, string name, bool active)
	{
		var child = new GameObject(name);
		child.transform.SetParent(parent.transform, false);
		child.SetActive(active);
		return child;
	}

	/// <summary>Sets a serialized field, as the scene file would.</summary>
	static void Set(object target, string field, object value)
	{
		for (var type = target.GetType(); type != null; type = type.BaseType)
		{
			var info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
			if (info != null) { info.SetValue(target, value); return; }
		}
		throw new MissingFieldException(target.GetType().Name, field);
	}

	static string FindSource()
	{
		for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
			if (File.Exists(Path.Combine(dir.FullName, "src", "App.csproj"))) return Path.Combine(dir.FullName, "src");
		return Path.GetFullPath("src");
	}
}
