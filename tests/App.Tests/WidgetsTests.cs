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

	static Peldevio.View NewView(string name) => NewView(new GameObject(name));

	static Peldevio.View NewView(GameObject go)
	{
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

	internal static GameObject StandardOverlayPrefab()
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
	public void WidgetStartingHiddenMovesItsDragItemsAndKeepsDisabledChildrenDisabled()
	{
		Host.Reset();
		var go = new GameObject("panel", typeof(RectTransform));
		go.GetComponent<RectTransform>().sizeDelta = new Vector2(100f, 200f);
		var item = new GameObject("item", typeof(RectTransform)).GetComponent<RectTransform>();
		var disabled = Child(go, "disabled").AddComponent<Button>();
		disabled.interactable = false;
		var widget = go.AddComponent<HideableUIWidget>();
		widget.direction = HideableUIWidget.HideDirection.DOWN;
		widget.startHidden = true;
		widget.dragItemsList = new List<RectTransform> { item };
		widget.ignoreDisableList = new List<Selectable>();
		widget.onAnimationFinished = new OnAnimationFinised();

		Host.Frame();
		Assert.False(go.activeSelf);
		Assert.Equal(new Vector2(0f, -200f), item.anchoredPosition);

		widget.Show();
		Assert.True(Host.RunUntil(() => item.anchoredPosition == Vector2.zero, 2f));
		Host.Frame();
		Assert.False(disabled.interactable);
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
			Assert.Equal((3, 1), (Peldevio.Usage.UsageManager.SessionCountTotal, Peldevio.Usage.UsageManager.SessionCountSinceUpgrade));
			Assert.Equal((1, 1, 3), (installs, upgrades, sessions));
		}
		finally
		{
			Peldevio.Usage.UsageManager.OnInstall -= onInstall;
			Peldevio.Usage.UsageManager.OnUpgrade -= onUpgrade;
			Peldevio.Usage.UsageManager.OnBeginSession -= onSession;
		}
	}
	[Fact]
	public void MenuManagerShowsOneMenuWithItsOverlayAndStepsBackThroughBoth()
	{
		Host.Reset();
		var log = new List<string>();
		MenuManager.MenuObject Menu(string name, string parent, bool overlay)
		{
			var menu = new MenuManager.MenuObject { Name = name, ParentMenu = parent, Overlay = overlay, Menu = new GameObject(name).AddComponent<Canvas>(),
				OtherElements = new List<GameObject>(), OnEnter = new UnityEngine.Events.UnityEvent(), OnExit = new UnityEngine.Events.UnityEvent() };
			menu.OnEnter.AddListener(() => log.Add("enter " + name));
			menu.OnExit.AddListener(() => log.Add("exit " + name));
			return menu;
		}
		var manager = new GameObject("Menus").AddComponent<MenuManager>();
		manager.m_menus = new List<MenuManager.MenuObject> { Menu("Main", "", false), Menu("Songs", "Main", false), Menu("Settings", "", true) };
		manager.m_itemsToClose = new List<MenuManager.StepBackItems>();
		bool[] Shown() => manager.m_menus.ConvertAll(m => m.Menu.gameObject.activeSelf).ToArray();

		Assert.True(Host.RunUntil(() => log.Count > 0, 1f));
		Assert.Equal(new[] { true, false, false }, Shown());
		manager.ChangeMenuState("Songs");
		Assert.Equal(new[] { false, true, false }, Shown());
		manager.ChangeOrCloseOverlay("Settings");
		Assert.Equal(new[] { false, true, true }, Shown());
		Assert.True(MenuManager.SIsOverlayEnabled());

		manager.StepBack();
		Assert.Equal(new[] { false, true, false }, Shown());
		Assert.Equal("Songs", MenuManager.SCurrentMenu());
		manager.StepBack();
		Assert.Equal(new[] { true, false, false }, Shown());
		manager.StepBack();
		Assert.Equal("Main", MenuManager.SCurrentMenu());
		Assert.Equal(new[] { "enter Main", "exit Main", "enter Songs", "enter Settings", "exit Settings", "exit Songs", "enter Main" }, log);
	}
	[Fact]
	public void PaginationStepsSnapsAndLightsTheIndicatorOfTheNearestPage()
	{
		Host.Reset();
		var pager = new GameObject("Pager").AddComponent<Peldevio.PaginationController>();
		pager.positionScaler = 1f;
		pager.animationTime = 0.1f;
		pager.paginationRect = new GameObject("Content").AddComponent<RectTransform>();
		pager.paginationRect.sizeDelta = new Vector2(200f, 100f);
		pager.pages = new RectTransform[3];
		for (int i = 0; i < 3; i++)
			pager.pages[i] = new GameObject("Page" + i).AddComponent<RectTransform>();
		pager.pageIndicator = new GameObject("Indicator");
		Child(pager.pageIndicator, "Dot");
		pager.pageIndicatorRoot = new GameObject("Indicators").transform;
		int Lit()
		{
			var lit = new List<int>();
			for (int i = 0; i < pager.pageIndicatorRoot.childCount; i++)
				if (pager.pageIndicatorRoot.GetChild(i).GetChild(0).gameObject.activeSelf) lit.Add(i);
			return Assert.Single(lit);
		}
		bool Settled(float position) => Host.RunUntil(() => pager.activePosition == position, 2f);

		pager.Initialize();
		Assert.Equal(new[] { 0f, 200f, 400f }, Array.ConvertAll(pager.pages, p => p.anchoredPosition.x));
		Assert.Equal(0, Lit());

		pager.MoveToNext();
		Assert.True(Settled(1f));
		Assert.Equal(-200f, pager.paginationRect.anchoredPosition.x);
		Assert.Equal(1, Lit());
		pager.MoveToDirection(new Vector2(80f, 10f));
		Assert.True(Settled(0f));

		pager.SlowMove(new Vector2(-140f, 0f));
		Assert.Equal(0.7f, pager.activePosition, 3);
		Assert.Equal(1, Lit());
		pager.MoveToDirection(new Vector2(-5f, 20f));
		Assert.True(Settled(1f));
		pager.MoveToNext();
		pager.MoveToNext();
		Assert.True(Settled(2f));
		Assert.Equal(2, Lit());
	}
	[Fact]
	public void DefaultSkinDressesSkinnedImagesWithItsSpriteAndColor()
	{
		Host.Reset();
		string assets = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "widgets-skin-" + Guid.NewGuid().ToString("N"));
		string bundle = "skin_" + Guid.NewGuid().ToString("N");
		string folder = System.IO.Path.Combine(assets, "AssetBundles", bundle, "Sprites");
		System.IO.Directory.CreateDirectory(folder);
		var drawn = new Texture2D(1, 1);
		drawn.SetPixels(new[] { Color.red });
		System.IO.File.WriteAllBytes(System.IO.Path.Combine(folder, "PlayButton.png"), drawn.EncodeToPNG());
		string saved = Environment.GetEnvironmentVariable("UNITY_STREAMING_ASSETS");
		Environment.SetEnvironmentVariable("UNITY_STREAMING_ASSETS", assets);
		try
		{
			var managers = new GameObject("Managers");
			var settings = new GameObject("AppSettings").AddComponent<AppSettings>();
			settings.transform.SetParent(managers.transform);
			settings.defaultSkin = "night";
			var skins = new GameObject("SkinManager").AddComponent<SkinManager>();
			skins.transform.SetParent(managers.transform);
			skins.availableSkins = new[] { new SkinManager.Skin { name = "day" }, new SkinManager.Skin { name = "night", bundleName = bundle, mainIconColor = Color.yellow } };
			var button = new GameObject("Play");
			button.SetActive(false);
			var image = button.AddComponent<Image>();
			var skinned = button.AddComponent<SkinnedImageElement>();
			skinned.elementName = "playbutton";
			skinned.color = SkinManager.SkinnedColor.MainIcon;
			button.SetActive(true);
			Assert.False(image.enabled);

			bool changed = false;
			skins.onSkinWasChanged += () => changed = true;
			skins.LoadDefaultSkin();
			var clock = System.Diagnostics.Stopwatch.StartNew();
			while (!changed && clock.Elapsed.TotalSeconds < 10)
			{
				Host.Frame();
				System.Threading.Thread.Sleep(1);
			}
			Assert.True(changed);
			Assert.Equal("night", skins.currentSkin.name);
			Assert.True(image.enabled);
			Assert.Equal(new[] { Color.red }, image.sprite.texture.GetPixels());
			Assert.Equal(Color.yellow, image.color);
		}
		finally
		{
			Environment.SetEnvironmentVariable("UNITY_STREAMING_ASSETS", saved);
			System.IO.Directory.Delete(assets, true);
		}
	}
	[Fact]
	public void ProgressPopupShowsItsContentAfterASecondOrOnATapAndHidesOnDismiss()
	{
		Host.Reset();
		var go = new GameObject("ProgressPopup");
		go.SetActive(false);
		var popup = go.AddComponent<ProgressPopup>();
		popup.onDismiss = new UnityEngine.Events.UnityEvent();
		popup.veil = Child(go, "Veil").AddComponent<Button>();
		popup.content = Child(go, "Content");
		popup.infoText = Child(popup.content, "Info").AddComponent<Text>();
		popup.slider = Child(popup.content, "Bar").AddComponent<Slider>();
		popup.content.SetActive(false);
		int dismissed = 0;
		popup.onDismiss.AddListener(() => dismissed++);
		go.SetActive(true);

		ProgressPopup.Show("Downloading songs");
		Assert.True(popup.veil.gameObject.activeSelf);
		Assert.False(popup.content.activeSelf);
		Assert.Equal("Downloading songs", popup.infoText.text);
		Assert.True(Host.RunUntil(() => popup.content.activeSelf, 2f));
		Assert.False(popup.veil.gameObject.activeSelf);
		ProgressPopup.SetProgress(0.5f);
		Assert.Equal(0.5f, popup.slider.value);

		ProgressPopup.Dismiss();
		Assert.False(popup.content.activeSelf || popup.veil.gameObject.activeSelf);
		ProgressPopup.Show("Again");
		Assert.Equal(0f, popup.slider.value);
		popup.veil.onClick.Invoke();
		Assert.True(popup.content.activeSelf);
		ProgressPopup.Dismiss();
		Assert.Equal(2, dismissed);
	}
	[Fact]
	public void SettingRowOpensItsChoicesAndShowsTheOneChosen()
	{
		Host.Reset();
		var managers = new GameObject("Managers");
		var skins = new GameObject("SkinManager").AddComponent<SkinManager>();
		skins.transform.SetParent(managers.transform);
		skins.currentSkin.defaultStyle = new SkinManager.TextStyle { name = "default" };
		skins.currentSkin.textStyles = new[] { new SkinManager.TextStyle { name = "popupTitle", style = SkinManager.FontStyle.AllCaps } };
		var mapper = new GameObject("Audio").AddComponent<AudioOptionsMapper>();
		mapper.audioOptions = new[] { new AudioOptionsMapper.AudioOption("guitar_option", "Guitar", new[] { "Off", "Soft", "Loud" }) };

		var details = new GameObject("Details").AddComponent<DetailOptions>();
		details.animator = details.gameObject.AddComponent<Animator>();
		details.onDetailOptionSelected = new DetailOptions.OnDetailOptionSelected();
		details.onDetailOptionsOpened = new DetailOptions.OnDetailOptionsOpened();
		details.onDetailOptionsClosed = new DetailOptions.OnDetailOptionsClosed();
		details.contentRoot = Child(details.gameObject, "Choices");
		var title = Child(details.gameObject, "Title");
		details.titleText = title.AddComponent<Text>();
		var skinned = title;
		skinned.SetActive(false);
		skinned.AddComponent<SkinnedTextElement>().elementName = "popupTitle";
		details.skinnedText = skinned.GetComponent<SkinnedTextElement>();
		skinned.SetActive(true);
		details.choicePrefab = new GameObject("Choice");
		var prefabChoice = details.choicePrefab.AddComponent<DetailOptionsChoice>();
		prefabChoice.button = details.choicePrefab.AddComponent<Button>();
		prefabChoice.choiceNameText = Child(details.choicePrefab, "Name").AddComponent<Text>();
		int opened = 0, closed = 0;
		details.onDetailOptionsOpened.AddListener(() => opened++);
		details.onDetailOptionsClosed.AddListener(() => closed++);

		var go = new GameObject("GuitarRow");
		go.SetActive(false);
		var row = go.AddComponent<PopupSettingMultipleChoice>();
		row.audioOptionIdentifier = "guitar_option";
		row.onSettingSelected = new PopupSettingMultipleChoice.SelectedSetting();
		row.settingNameText = Child(go, "Name").AddComponent<Text>();
		row.currentSettingText = Child(go, "Current").AddComponent<Text>();
		row.detailOptions = details;
		var chosen = new List<int>();
		row.onSettingSelected.AddListener(chosen.Add);
		go.SetActive(true);

		row.SetupSetting("Guitar volume", 1, new[] { 2 });
		Assert.Equal("Soft", row.currentSettingText.text);
		row.GoToSelection();
		Host.Frame();
		Assert.Equal(1, opened);
		Assert.Equal("GUITAR VOLUME", details.titleText.text);
		var choices = details.contentRoot.GetComponentsInChildren<DetailOptionsChoice>();
		Assert.Equal(new[] { "Off", "Soft", "Loud" }, Array.ConvertAll(choices, c => c.choiceNameText.text));
		Assert.Equal(new[] { true, true, false }, Array.ConvertAll(choices, c => c.button.interactable));

		choices[0].button.onClick.Invoke();
		Assert.Equal("Off", row.currentSettingText.text);
		Assert.Equal(new[] { 0 }, chosen);
		Assert.Equal(1, closed);
	}
	[Fact]
	public void TabLoggerReportsTheOpenTabAsTheCurrentViewAndEachTabSwitch()
	{
		Host.Reset();
		var go = new GameObject("Songbook");
		go.SetActive(false);
		var switcher = go.AddComponent<TabSwitcher>();
		var items = new List<TabSwitcher.TabItem>();
		foreach (var name in new[] { "all", "favourites" })
			items.Add(new TabSwitcher.TabItem { TabButton = Child(go, name + "Button").AddComponent<NaviButton>(), Tab = Child(go, name), AnalyticsName = name, RunOnActivate = new UnityEngine.Events.UnityEvent() });
		SetField(switcher, "m_tabItems", items);
		SetField(switcher, "analyticsName", "Songs");
		switcher.m_runOnEnable = new UnityEngine.Events.UnityEvent();
		switcher.onTabChanged = new UnityEngine.Events.UnityEventWithInt();
		var logger = go.AddComponent<TabSwitcherAnalyticsLogger>();
		SetField(logger, "observableTabView", switcher);
		go.SetActive(true);

		Host.Frame();
		Assert.Equal(Tuple.Create("Songs_all", "TabSwitcher"), Peldevio.CurrentViewTracker.currentLoggedView);
		switcher.SwitchToTab(items[1].Tab);
		Assert.Equal(Tuple.Create("Songs_favourites", "TabSwitcher"), Peldevio.CurrentViewTracker.currentLoggedView);
	}
	[Fact]
	public void PresentedViewSlidesInFromTheRightAndIsDismissedToTheLeft()
	{
		Host.Reset();
		var nav = new GameObject("present").AddComponent<Peldevio.PresentNavigationController>();
		nav.onBeginTransition = new UnityEventWithView();
		nav.onEndTransition = new UnityEventWithView();
		nav.duration = 0.3f;
		var slide = nav.gameObject.AddComponent<Peldevio.SlideTransition>();
		slide.direction = Peldevio.SlideTransition.Direction.PresentFromRightDismissToLeft;
		SetBaseField(typeof(Peldevio.NavigationController), nav, "transitionController", nav.gameObject.AddComponent<Peldevio.TransitionController>());
		SetBaseField(typeof(Peldevio.PresentNavigationController), nav, "transition", slide);
		var go = new GameObject("popup");
		var rect = go.AddComponent<RectTransform>();
		rect.sizeDelta = new Vector2(300f, 500f);
		go.SetActive(false);
		var view = NewView(go);
		go.SetActive(true);
		Host.Frame();
		Assert.False(go.activeSelf);

		nav.PresentViewAnimated(view);
		Host.Frame();
		Assert.InRange(rect.anchoredPosition.x, 1f, 299f);
		Assert.True(Host.RunUntil(() => view.Interactive, 2f));
		Assert.Equal(Vector2.zero, rect.anchoredPosition);
		Assert.True(view.Visible);

		nav.DismissViewAnimated(view);
		Host.Frame();
		Assert.InRange(rect.anchoredPosition.x, -299f, -1f);
		Assert.True(Host.RunUntil(() => !go.activeSelf, 2f));
		Assert.Equal(Vector2.zero, rect.anchoredPosition);
		Assert.False(view.Visible);
	}

	[Fact]
	public void ColorKeyFramesHoldTheLastColourOnTheLastPage()
	{
		Host.Reset();
		var go = new GameObject("Background");
		var controller = go.AddComponent<ColorKeyFrameController>();
		controller.targetColor = go.AddComponent<Image>();
		controller.keyFrames = new[] { Color.red, Color.green, Color.blue };
		controller.paginationController = new GameObject("Pager").AddComponent<Peldevio.PaginationController>();
		controller.paginationController.activePosition = 2f;
		Host.Frame();
		Assert.Equal(Color.blue, controller.targetColor.color);
	}

	[Fact]
	public void IndexDiagramKeepsTheLabelsOfOneAxisWhileTheOtherIsEmpty()
	{
		Host.Reset();
		var diagram = new GameObject("Diagram", typeof(RectTransform), typeof(UnityEngine.UI.Extensions.UILineRenderer));
		diagram.GetComponent<RectTransform>().sizeDelta = new Vector2(600f, 400f);
		var instantiator = diagram.AddComponent<DiagramInstantiator>();
		var x = new GameObject("x").transform;
		var y = new GameObject("y").transform;
		SetField(instantiator, "_xParent", x);
		SetField(instantiator, "_yParent", y);
		instantiator.m_stringPrefab = new GameObject("Label").AddComponent<Text>();
		var mark = new GameObject("Mark", typeof(RectTransform), typeof(Image));
		new GameObject("Count").AddComponent<Text>().transform.SetParent(mark.transform);
		mark.AddComponent<DataPoint>();
		instantiator.m_markPrefab = mark;
		instantiator.MarkPositioningStyle = PositioningStyle.index;
		instantiator.GraphEnabled = true;

		instantiator.SetLabels(new List<string> { "Mon", "Tue", "Wed" });
		instantiator.CreateMark(new Vector3(2f, 1f, 20f), Color.white);
		Assert.Equal(3, x.childCount);
		Assert.Equal("Mon", x.GetChild(0).GetComponent<Text>().text);
		Assert.Equal(1, y.childCount);
		instantiator.SetLabels(new List<string>(), false);
		Assert.Equal(1, y.childCount);
		Assert.Equal(new Vector3(400f, 400f, 0f), diagram.GetComponentInChildren<DataPoint>().transform.localPosition);
	}

	[Fact]
	public void KeyboardStartingOnDBuildsItsKeysOnceWithBothEdgeBlackKeys()
	{
		Host.Reset();
		GameObject Key<T>(string name) where T : KeyboardButton
		{
			var key = new GameObject(name, typeof(RectTransform));
			key.AddComponent<T>().label = key.AddComponent<Text>();
			return key;
		}
		var go = new GameObject("Keyboard", typeof(RectTransform));
		go.SetActive(false);
		var keyboard = go.AddComponent<Keyboard>();
		var container = go.GetComponent<RectTransform>();
		container.sizeDelta = new Vector2(800f, 200f);
		SetField(keyboard, "container", container);
		SetField(keyboard, "ebonyPrefab", Key<EbonyKeyboardButton>("Ebony"));
		SetField(keyboard, "ivoryPrefabs", new[] { Key<IvoryKeyboardButton>("Ivory") });
		keyboard.onTriggerNote = new UnityEngine.Events.UnityEventWithInt();
		keyboard.onReleaseNote = new UnityEngine.Events.UnityEventWithInt();
		go.SetActive(true);

		// D4 to D5: 8 white keys, 5 black ones, and the C# and D# at the edges.
		keyboard.SetPitchRange(62, 74);
		Assert.Equal(15, container.childCount);
		keyboard.SetPitchRange(62, 74);
		Assert.Equal(15, container.childCount);
	}

	[Fact]
	public void ChordsButtonStartsPressedWhenThePracticeOverlayStartsOpen()
	{
		Host.Reset();
		var overlay = new GameObject("Practice").AddComponent<PracticeController>();
		overlay.OnPracticeOverlayOpened = new UnityEngine.Events.UnityEvent();
		overlay.OnPracticeOverlayClosed = new UnityEngine.Events.UnityEvent();
		var go = new GameObject("ChordsButton");
		var image = go.AddComponent<Image>();
		var navi = go.AddComponent<NaviButton>();
		var button = go.AddComponent<ChordsButton>();
		button.practiceOverlay = overlay;

		Host.Frame();
		Assert.Equal(navi.colors.pressedColor, image.color);
		button.ToggleChordsOverlay();
		Assert.False(overlay.gameObject.activeSelf);
		Assert.Equal(navi.colors.normalColor, image.color);
	}

	[Fact]
	public void GridListUnderTheDpadWaitsForItsRowsThenSelectsTheFirstAndScrollsItIntoView()
	{
		Host.Reset();
		var managers = new GameObject("Managers");
		new GameObject("SkinManager").AddComponent<SkinManager>().transform.SetParent(managers.transform);
		new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
		var prefab = new GameObject("Category", typeof(RectTransform));
		prefab.SetActive(false);
		prefab.GetComponent<RectTransform>().sizeDelta = new Vector2(300f, 400f);
		var row = prefab.AddComponent<ListElement>();
		row.rectTransform = prefab.GetComponent<RectTransform>();
		row.title = Child(prefab, "Title").AddComponent<Text>();
		row.actionButton = prefab.AddComponent<Button>();
		var categories = new GameObject("Categories").AddComponent<SongCategoryListCollection>();
		categories.elementPrefab = prefab;
		var go = new GameObject("Grid", typeof(RectTransform));
		go.GetComponent<RectTransform>().sizeDelta = new Vector2(300f, 350f);
		var grid = go.AddComponent<GridList>();
		grid.viewport = go.GetComponent<RectTransform>();
		grid.SetListCollection(categories);
		var log = new System.IO.StringWriter();
		var console = Console.Out;
		Console.SetOut(log);
		Input.SetAxis("Vertical", -1f);
		try
		{
			// The categories have not come yet: the list has no rows while the d-pad is held.
			Host.Frame();
			Assert.DoesNotContain("Exception", log.ToString());

			var category = new SongCategory();
			category.SetName("Rock");
			categories.Categories = new[] { category };
			grid.RebuildListFromPosition(0);
			Host.Frame();
			Host.Frame();
			var selected = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
			Assert.Equal("ROCK", selected.GetComponent<ListElement>().title.text);

			// The one row is a little taller than the view: keeping it on screen scrolls down by a finite step.
			grid.EnsureSelectedElementIsOnScreen(selected);
			Assert.InRange(grid.verticalNormalizedPosition, 0f, 0.999f);
		}
		finally
		{
			Input.SetAxis("Vertical", 0f);
			Console.SetOut(console);
		}
	}
}
