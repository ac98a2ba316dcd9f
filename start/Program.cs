// The start: does the host's part of launching the app. It points the engine stand-in at the app's data, builds
// in code the objects of the scenes that the launch classes use (there are no scene files), runs the frame loop
// and prints the app's log. It exits 0 once the entry screen is active, or after the seconds given as argument.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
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
	// The only address the start gives the app's network settings: nothing listens there, so the app runs offline.
	const string LocalUrl = "http://127.0.0.1:9/";

	public static GameObject EntryScreen { get; private set; }
	public static string KiiUser = "launch";

	public static int Main(string[] args)
	{
		float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 120f;
		UseAppData();
		Register();
		SceneManager.LoadScene(LoadingSceneIndex);
		bool done = Host.RunUntil(() => EntryScreen != null && EntryScreen.activeInHierarchy, seconds);
		if (done) Host.Frame();
		Console.WriteLine(done ? "Entry screen active." : "Entry screen not reached in " + seconds + " s.");
		return 0;
	}

	/// <summary>Points the engine stand-in at the app's data folders under src/.</summary>
	public static void UseAppData()
	{
		string src = FindSource();
		Environment.SetEnvironmentVariable("UNITY_RESOURCES", Path.Combine(src, "Resources"));
		Environment.SetEnvironmentVariable("UNITY_STREAMING_ASSETS", Path.Combine(src, "StreamingAssets"));
	}

	/// <summary>Registers the scenes: the loading scene, and the tuner and songbook scenes it loads.</summary>
	public static void Register()
	{
		EntryScreen = null;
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

		// The remoting prefab: kept under an inactive holder, as a prefab asset is not live in the scene.
		var prefabs = new GameObject("Prefabs");
		prefabs.SetActive(false);
		var remoting = Child(prefabs, "Remoting", true);
		var connectivity = remoting.AddComponent<Connectivity>();
		Set(connectivity, "url", LocalUrl);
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
		var managers = new GameObject("Managers");
		var settings = Child(managers, "AppSettings", true).AddComponent<AppSettings>();
		settings.registration = AppSettings.RegistrationType.FreeWithSkip;
		settings.kiiUsername_ = KiiUser;
		settings.kiiPassword_ = "launch";
		settings.apiUrl = settings.guitarDataBackendUrl = settings.baseUrlForBrandingGraphics = LocalUrl;
		settings.androidBundleId = Application.identifier;
		settings.androidVersion = Application.version;
		Child(managers, "BackendStoreManager", true).AddComponent<BackendStoreManager>();
		var killed = Child(managers, "KilledContent", false);
		Set(Child(managers, "KillSwitch", true).AddComponent<KillSwitch>(), "content", killed);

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
