using System;
using System.Collections.Generic;
using System.Reflection;
using Peldevio;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("Engine")]
public class WidgetsTests
{
	static void SetField(object target, string name, object value) =>
		target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy).SetValue(target, value);

	static void SetBaseField(Type type, object target, string name, object value) =>
		type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);

	static Peldevio.View NewView(string name)
	{
		var go = new GameObject(name);
		go.AddComponent<CanvasGroup>();
		var view = go.AddComponent<Peldevio.View>();
		view.onWillAppear = new UnityEngine.Events.UnityEvent();
		view.onDidAppear = new UnityEngine.Events.UnityEvent();
		view.onWillDisappear = new UnityEngine.Events.UnityEvent();
		view.onDidDisappear = new UnityEngine.Events.UnityEvent();
		return view;
	}

	[Fact]
	public void StackNavigationFadesPushedViewsInAndPopsBackToTheRoot()
	{
		Host.Reset();
		var root = NewView("root");
		var second = NewView("second");
		var third = NewView("third");
		var nav = new GameObject("nav").AddComponent<Peldevio.StackNavigationController>();
		nav.onBeginTransition = new UnityEventWithView();
		nav.onEndTransition = new UnityEventWithView();
		var ended = new List<string>();
		nav.onEndTransition.AddListener(v => ended.Add(v != null ? v.name : "none"));
		var fade = nav.gameObject.AddComponent<Peldevio.FadeTransition>();
		SetBaseField(typeof(Peldevio.NavigationController), nav, "transitionController", nav.gameObject.AddComponent<Peldevio.TransitionController>());
		SetBaseField(typeof(Peldevio.StackNavigationController), nav, "initialView", root);
		SetBaseField(typeof(Peldevio.StackNavigationController), nav, "pushTransition", fade);
		SetBaseField(typeof(Peldevio.StackNavigationController), nav, "popTransition", fade);

		Host.Frame();
		Assert.Same(root, nav.CurrentView);
		Assert.True(root.Visible && root.Active);

		nav.PushViewAnimated(second);
		Host.Frame();
		Assert.True(second.Active);
		Assert.InRange(second.CanvasGroup.alpha, 0.01f, 0.99f);
		Assert.True(Host.RunUntil(() => nav.CurrentView == second, 2f));
		Assert.Equal(1f, second.CanvasGroup.alpha);
		Assert.True(second.Interactive);
		Assert.False(root.Active);

		nav.PushViewImmediate(third);
		Assert.Equal(new[] { root, second, third }, nav.Children);
		nav.PopToRoot();
		Assert.Equal(new[] { root }, nav.Children);
		Assert.True(nav.IsRootView(nav.CurrentView));
		Assert.True(root.Active && root.Visible);
		Assert.False(second.Active || third.Active);
		Assert.Equal(new[] { "root", "second", "third", "second", "root" }, ended);
	}

	static GameObject Child(GameObject parent, string name)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		return go;
	}

	static GameObject StandardOverlayPrefab()
	{
		var prefab = new GameObject("StandardOverlay");
		prefab.SetActive(false);
		prefab.AddComponent<StandardOverlay>();
		Child(prefab, "Title").AddComponent<Text>();
		Child(prefab, "Description").AddComponent<Text>();
		foreach (var name in new[] { "ConfirmButton", "SubButton", "CloseButton" })
			Child(Child(prefab, name).AddComponent<Button>().gameObject, "Label").AddComponent<Text>();
		return prefab;
	}

	[Fact]
	public void OverlaysStackAndEachDismissUncoversTheOneBelow()
	{
		Host.Reset();
		var controller = new GameObject("Overlays").AddComponent<OverlayController>();
		var standard = StandardOverlayPrefab();
		var loading = new GameObject("Loading");
		loading.SetActive(false);
		SetField(controller, "prefabs", new List<GameObject> { standard, null, null, loading });
		int confirmed = 0, sub = 0;

		controller.ShowOverlay(OverlayType.Standard, "offline", "No connection", "Try again later", confirmButtonText: "Retry",
			subButtonText: "Cancel", onConfirmButtonPressed: () => confirmed++, onSubButtonPressed: () => sub++);
		var shown = controller.transform.GetChild(0).GetComponent<StandardOverlay>();
		Assert.True(shown.gameObject.activeSelf);
		Assert.Equal("No connection", shown.Title.text);
		Assert.Equal("Try again later", shown.Description.text);
		Assert.Equal("Retry", shown.ConfirmButton.GetComponentInChildren<Text>().text);
		Assert.True(shown.SubButton.gameObject.activeSelf);
		Assert.False(shown.CloseButton.gameObject.activeSelf);
		shown.ConfirmButton.onClick.Invoke();
		shown.SubButton.onClick.Invoke();
		Assert.Equal((1, 1), (confirmed, sub));

		controller.ShowOverlay(OverlayType.Loading);
		Assert.Equal(2, controller.transform.childCount);
		controller.Dismiss();
		Host.Frame();
		Assert.Equal(1, controller.transform.childCount);

		controller.Dismiss();
		Host.Frame();
		Assert.Equal(0, controller.transform.childCount);
		Assert.False(shown);
	}

	[Fact]
	public void UsageManagerCountsSessionsSinceInstallAndSinceUpgrade()
	{
		Host.Reset();
		var settings = new GameObject("AppSettings").AddComponent<AppSettings>();
		settings.transform.SetParent(new GameObject("Managers").transform);
		settings.androidVersion = "2.1";
		int installs = 0, upgrades = 0, sessions = 0;
		Action onInstall = () => installs++, onUpgrade = () => upgrades++, onSession = () => sessions++;
		Peldevio.Usage.UsageManager.OnInstall += onInstall;
		Peldevio.Usage.UsageManager.OnUpgrade += onUpgrade;
		Peldevio.Usage.UsageManager.OnBeginSession += onSession;
		try
		{
			void Launch()
			{
				var go = new GameObject("Usage");
				go.AddComponent<Peldevio.Usage.UsageManager>();
				Host.Frame();
				UnityEngine.Object.DestroyImmediate(go);
			}

			Launch();
			Assert.Equal((1, 1), (Peldevio.Usage.UsageManager.SessionCountTotal, Peldevio.Usage.UsageManager.SessionCountSinceUpgrade));
			Assert.Equal(DateTime.Now.Date, Peldevio.Usage.UsageManager.InstallDate.Date);
			Launch();
			Assert.Equal((2, 2), (Peldevio.Usage.UsageManager.SessionCountTotal, Peldevio.Usage.UsageManager.SessionCountSinceUpgrade));
			PlayerPrefs.SetString("PlayerPrefsKeyInstalledVersion", "0.0.1");
			Launch();
			Assert.Equal((2, 1), (Peldevio.Usage.UsageManager.SessionCountTotal, Peldevio.Usage.UsageManager.SessionCountSinceUpgrade));
			Assert.Equal((1, 1, 3), (installs, upgrades, sessions));
		}
		finally
		{
			Peldevio.Usage.UsageManager.OnInstall -= onInstall;
			Peldevio.Usage.UsageManager.OnUpgrade -= onUpgrade;
			Peldevio.Usage.UsageManager.OnBeginSession -= onSession;
		}
	}
}
