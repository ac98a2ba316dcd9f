using System;
using System.Collections.Generic;
using System.Linq;
using Peldevio;
using Peldevio.Activity;
using Peldevio.Remoting;
using Peldevio.Remoting.User;
using Peldevio.Remoting.Utility;
using Peldevio.Serializer;
using Peldevio.Validation;
using Peldevio.Utility.Collections;
using Peldevio.Persistence;
using Melnovel;
using Melnovel.Implementation;
using UnityEngine;
using Xunit;

public class PeldevioTests
{
	class Step : IProgressSchemeStep
	{
		public string Uid { get; set; }
		public string Title => Uid;
		public string Description => Uid;
		public int RequiredActivityCount { get; set; } = 1;
		public IList<string> Requirements { get; } = new List<string>();
		public IList<IProgressSchemeStep> Dependencies { get; set; } = new List<IProgressSchemeStep>();
		public bool IsCompletingActivityResult(IActivity activity, IActivityResult result) => true;
	}

	class Scheme : IProgressScheme
	{
		public IList<IProgressSchemeStep> Steps { get; set; }
	}

	class Access : ProgressManager.IAccess
	{
		public Action OnAccessChanged { get; set; }
		public bool AccessForStep(ProgressManager.IStep step) => true;
	}

	class Pool : IActivityPool
	{
		public IActivityResultHistoryManager HistoryManager { get; set; }
		public T ActivityForKey<T>(string key) where T : class, IActivity => Activity(key) as T;
		public IEnumerable<IActivity> ActivitiesForStep(IProgressSchemeStep step) =>
			Enumerable.Range(0, step.RequiredActivityCount).Select(i => Activity(step.Uid + "/" + i));
		public IEnumerable<IActivity> ActivitiesUniverseForStep(IProgressSchemeStep step) => ActivitiesForStep(step);
	}

	static IActivity Activity(string key) => new BasicActivity<Melnovel.BooleanActivityResult> { Key = key, Title = key };

	// A <- B (two activities), A + B <- C
	static Scheme Diamond(out Step a, out Step b, out Step c)
	{
		a = new Step { Uid = "a" };
		b = new Step { Uid = "b", RequiredActivityCount = 2, Dependencies = new List<IProgressSchemeStep> { a } };
		c = new Step { Uid = "c", Dependencies = new List<IProgressSchemeStep> { a, b } };
		return new Scheme { Steps = new List<IProgressSchemeStep> { a, b, c } };
	}

	[Fact]
	public void ProgressManagerUnlocksStepsWhenDependenciesComplete()
	{
		var scheme = Diamond(out _, out _, out _);
		var manager = new GameObject("progress").AddComponent<ProgressManager>();
		manager.Access = new Access();
		manager.Initialize(scheme, new ProgressPath());
		var steps = manager.Steps;
		var unlocked = new List<string>();
		foreach (var s in steps) s.OnLockChangedForStep += x => unlocked.Add(x.Uid);

		Assert.Equal(new[] { true, false, false }, steps.Select(s => s.Unlocked));

		manager.OnCompletedActivityForStep(steps[0], Activity("a/0"));
		Assert.True(steps[0].IsComplete);
		Assert.Equal(new[] { "b" }, unlocked);

		manager.OnCompletedActivityForStep(steps[1], Activity("b/0"));
		manager.OnCompletedActivityForStep(steps[1], Activity("b/0"));
		Assert.False(steps[1].IsComplete);
		Assert.False(steps[2].Unlocked);

		manager.OnCompletedActivityForStep(steps[1], Activity("b/1"));
		Assert.True(steps[1].IsComplete);
		Assert.True(steps[2].Unlocked);
		Assert.Equal(new[] { "b", "c" }, unlocked);
	}

	[Fact]
	public void ProgressManagerRestoresUnlocksFromSavedPath()
	{
		var scheme = Diamond(out _, out _, out _);
		var path = new ProgressPath();
		path.CompletedActivityForUid("a", Activity("a/0"));
		var manager = new GameObject("progress").AddComponent<ProgressManager>();
		manager.Access = new Access();
		manager.Initialize(scheme, path);

		Assert.Equal(new[] { true, true, false }, manager.Steps.Select(s => s.Unlocked));
		Assert.Equal(new[] { true, false, false }, manager.Steps.Select(s => s.IsComplete));
	}

	[Fact]
	public void ProgressValidationWalksEveryStepToCompletion()
	{
		var validation = new ProgressValidation { CompleteActivity = activity => { } };
		validation.TestProgressManager(Diamond(out _, out _, out _), new ProgressPath(), new Pool());
	}

	[Fact]
	public void ProgressValidationRejectsDuplicateUidsAndMisorderedDependencies()
	{
		var validation = new ProgressValidation();
		var scheme = Diamond(out var a, out var b, out var c);
		validation.ValidateProgressScheme(scheme);

		c.Uid = "a";
		Assert.Throws<Exception>(() => validation.ValidateProgressScheme(scheme));

		c.Uid = "c";
		scheme.Steps = new List<IProgressSchemeStep> { b, a, c };
		Assert.Throws<Exception>(() => validation.ValidateProgressScheme(scheme));
	}

	[Fact]
	public void ProgressPathIsInvalidWhenALockedStepHasProgress()
	{
		var scheme = Diamond(out _, out _, out _);
		var path = new ProgressPath();
		path.CompletedActivityForUid("c", Activity("c/0"));
		Assert.False(ProgressValidation.IsValidProgressPath(scheme, path));

		path.CompletedActivityForUid("a", Activity("a/0"));
		path.CompletedActivityForUid("b", Activity("b/0"));
		Assert.False(ProgressValidation.IsValidProgressPath(scheme, path));

		path.CompletedActivityForUid("b", Activity("b/1"));
		Assert.True(ProgressValidation.IsValidProgressPath(scheme, path));
	}

	class Connector : IConnector
	{
		public List<IConnector> Deps = new List<IConnector>();
		public IEnumerable<IConnector> Dependencies => Deps;
		public List<string> Log;
		public string Name;
		public bool Fails;
		public Action Pending;

		public void Begin(Action onComplete, ErrorCallback onError)
		{
			Log.Add(Name);
			Pending = Fails ? () => onError(new AggregateException(new Exception(Name))) : onComplete;
		}
	}

	static List<Connector> Connectors(List<string> log)
	{
		var a = new Connector { Name = "a", Log = log };
		var b = new Connector { Name = "b", Log = log, Deps = { a } };
		var c = new Connector { Name = "c", Log = log, Deps = { a } };
		var d = new Connector { Name = "d", Log = log, Deps = { b, c } };
		return new List<Connector> { d, c, b, a };
	}

	[Fact]
	public void ConnectorInitializerBeginsConnectorsAfterTheirDependencies()
	{
		var log = new List<string>();
		var connectors = Connectors(log);
		var completed = 0;
		var succeeded = new List<IConnector>();
		ConnectorInitializer.Initialize(connectors, () => completed++, succeeded.Add, (x, e) => throw e);

		Assert.Equal(new[] { "a" }, log);
		connectors[3].Pending();
		Assert.Equal(new[] { "a", "c", "b" }, log);
		connectors[2].Pending();
		Assert.DoesNotContain("d", log);
		connectors[1].Pending();
		Assert.Equal("d", log.Last());
		Assert.Equal(0, completed);
		connectors[0].Pending();
		Assert.Equal(1, completed);
		Assert.Equal(4, succeeded.Count);
		Assert.Equal(4, log.Count);
	}

	[Fact]
	public void ConnectorInitializerFailsTheDependantsOfAFailedConnectorAndCompletes()
	{
		var log = new List<string>();
		var connectors = Connectors(log);
		connectors[2].Fails = true;
		var failed = new List<IConnector>();
		var completed = 0;
		ConnectorInitializer.Initialize(connectors, () => completed++, x => { }, (x, e) => failed.Add(x));

		connectors[3].Pending();
		connectors[1].Pending();
		Assert.Equal(0, completed);
		connectors[2].Pending();
		Assert.Equal(new IConnector[] { connectors[2], connectors[0] }, failed);
		Assert.DoesNotContain("d", log);
		Assert.Equal(1, completed);
	}

	[Fact]
	public void CollectionStatistics()
	{
		Assert.Equal(2.5f, new List<float> { 1, 2, 3, 4 }.Mean());
		Assert.Equal(3f, new List<float> { 5, 1, 3 }.Median());
		Assert.Equal(3f, new List<float> { 4, 1, 3, 2 }.Median());
		Assert.Equal(new List<float> { 0, 5, 7.5f }, new List<float> { 0, 10, 10 }.Smooth());
		Assert.Equal(new List<float> { 4, 7, 8.5f }, new List<float> { 4, 10, 10 }.Smooth());
	}

	[Fact]
	public void UserPropertyConvertsStoredValues()
	{
		var revenue = new UserProperty<float>();
		var changes = new List<float>();
		revenue.OnChanged += changes.Add;
		revenue.Assign((object)2.5d);
		revenue.Assign((object)2.5d);
		revenue.Assign((object)3L);
		Assert.Equal(3f, revenue.Get());
		Assert.Equal(new[] { 2.5f, 3f }, changes);

		var count = new UserProperty<int>();
		count.Assign((object)7L);
		Assert.Equal(7, count.Get());
	}

	[Fact]
	public void ChordChangePoolPairsRequiredWithOptionalChordsAndStepAcceptsFastChanges()
	{
		var pool = new OneMinuteChangesExerciseActivityPool();
		var step = new OneMinuteChangesExerciseStep
		{
			RequirementChords = new List<string> { "D", "A" },
			OptionalChords = new List<string> { "A", "D", "E" },
		};

		var activities = pool.ActivitiesForStep(step).ToList();
		Assert.Equal(new[] { "A,D", "D,E", "A,E" }, activities.Select(a => a.Key));
		Assert.Equal("One Minute Changes with D and E", activities[1].Title);
		Assert.Same(activities[0], pool.ActivityForKey<IOneMinuteChangesExerciseActivity>("D,A"));
		Assert.Null(pool.ActivityForKey<IChordBeatExerciseActivity>("A,D"));

		var fast = new ChordChangeExerciseActivityResult { ChordsPerMinute = 20 };
		var slow = new ChordChangeExerciseActivityResult { ChordsPerMinute = 19 };
		Assert.True(step.IsCompletingActivityResult(activities[0], fast));
		Assert.False(step.IsCompletingActivityResult(activities[0], slow));

		var other = new OneMinuteChangesExerciseStep { RequirementChords = new List<string> { "G" }, OptionalChords = new List<string> { "C" } };
		Assert.False(other.IsCompletingActivityResult(activities[0], fast));
	}

	[Fact]
	public void ApplicationPersistentValuesKeepTheirTypeAcrossInstances()
	{
		var key = "peldevio.test." + Guid.NewGuid();
		Assert.False(new ApplicationPersistentValue<bool>(key).Exists);
		new ApplicationPersistentValue<bool>(key) { Value = true };
		Assert.True(new ApplicationPersistentValue<bool>(key).Value);
		Assert.Equal(1, PlayerPrefs.GetInt(key));

		new ApplicationPersistentValue<string>(key + ".s") { Value = "x" };
		Assert.Equal("x", new ApplicationPersistentValue<string>(key + ".s").Value);
		Assert.Throws<Exception>(() => new ApplicationPersistentValue<DateTime>(key).Value);
	}

	const string SchemeJson = @"{""steps"":[
		{""uid"":""s1"",""type"":""melnovel.step.Stage"",""title"":""Stage 1"",""requiredActivityCount"":0,""dependencies"":[]},
		{""uid"":""v1"",""type"":""melnovel.step.ChordVideoLesson"",""title"":""Learn A"",""videoId"":""vid-a"",""chords"":[""A""],""requiredActivityCount"":1,""dependencies"":[""s1""]},
		{""uid"":""c1"",""type"":""melnovel.step.OneMinuteChangesExercise"",""title"":""A and D"",""requirementChords"":[""A""],""optionalChords"":[""D"",""E""],""requirements"":[""fast""],""requiredActivityCount"":2,""dependencies"":[""s1"",""v1""]}]}";

	[Fact]
	public void SchemeDeserializerBuildsTypedStepsWithSharedDependencies()
	{
		IProgressScheme scheme = null;
		new ProgressSchemeDeserializer { SchemeDefinition = SchemeJson }.Deserialize(s => scheme = s);

		Assert.IsType<StageStep>(scheme.Steps[0]);
		var video = Assert.IsType<ChordVideoLessonStep>(scheme.Steps[1]);
		Assert.Equal("vid-a", video.VideoId);
		Assert.Equal(new[] { "A" }, video.Chords);
		var changes = Assert.IsType<OneMinuteChangesExerciseStep>(scheme.Steps[2]);
		Assert.Equal(new[] { "D", "E" }, changes.OptionalChords);
		Assert.Equal(new[] { "fast" }, changes.Requirements);
		Assert.Equal(2, changes.RequiredActivityCount);
		Assert.Same(scheme.Steps[1], changes.Dependencies[1]);
		new ProgressValidation().ValidateProgressScheme(scheme);

		var bad = new ProgressSchemeDeserializer { SchemeDefinition = @"{""steps"":[{""uid"":""x"",""type"":""melnovel.step.Unknown""}]}" };
		Assert.ThrowsAny<Exception>(() => bad.Deserialize(s => { }));
	}

	[Fact]
	public void ProgressPathSurvivesSaveAndLoad()
	{
		var key = "peldevio.test.path." + Guid.NewGuid();
		var pool = new Melnovel.ActivityPool();
		var path = new ProgressPath();
		path.CompletedActivityForUid("v1", pool.ActivityForKey<IVideoActivity>("vid-a"));
		path.CompletedActivityForUid("c1", pool.ActivityForKey<IOneMinuteChangesExerciseActivity>("A,D"));
		path.CompletedActivityForUid("c1", pool.ActivityForKey<IOneMinuteChangesExerciseActivity>("A,E"));
		path.StepForUid("s1");

		new ProgressPathSerializer { PlayerPrefsKey = key, ActivityPool = pool }.Serialize(path);
		IProgressPath loaded = null;
		new ProgressPathDeserializer { PlayerPrefsKey = key, ActivityPool = new Melnovel.ActivityPool() }.Deserialize(p => loaded = p);

		Assert.Equal(new[] { "c1", "v1" }, loaded.Steps.Select(s => s.Uid).OrderBy(u => u));
		Assert.Equal(new[] { "A,D", "A,E" }, loaded.StepForUid("c1").CompletedActivities.Select(a => a.Key));
		Assert.All(loaded.StepForUid("c1").CompletedActivities, a => Assert.IsAssignableFrom<IOneMinuteChangesExerciseActivity>(a));
		Assert.IsAssignableFrom<IVideoActivity>(loaded.StepForUid("v1").CompletedActivities.Single());
		Assert.Equal(0, loaded.StepForUid("s1").CompletedActivityCount);
	}

	[Fact]
	public void ActivityResultHistorySurvivesSaveAndLoad()
	{
		var key = "peldevio.test.history." + Guid.NewGuid();
		var time = new DateTime(2020, 5, 1, 10, 0, 0, DateTimeKind.Utc).ToLocalTime();
		var pool = new Melnovel.ActivityPool { HistoryManager = new ActivityResultHistoryManager() };
		var changes = (OneMinuteChangesExerciseActivity)pool.ActivityForKey<IOneMinuteChangesExerciseActivity>("A,D");
		changes.Result = new ChordChangeExerciseActivityResult { ChordsPerMinute = 12, Timestamp = time, Duration = 60 };
		changes.Result = new ChordChangeExerciseActivityResult { ChordsPerMinute = 25, Timestamp = time.AddDays(1), Configuration = 2 };
		var video = (VideoActivity)pool.ActivityForKey<IVideoActivity>("vid-a");
		video.Result = new Melnovel.DurationActivityResult { Timestamp = time, Duration = 42 };
		Assert.Equal(new[] { 25, 12 }, changes.History.Cast<ChordChangeExerciseActivityResult>().Select(r => r.ChordsPerMinute));

		new ActivityResultHistoryManagerSerializer { PlayerPrefsKey = key }.Serialize(pool.HistoryManager);
		IActivityResultHistoryManager loaded = null;
		new ActivityResultHistoryManagerDeserializer { PlayerPrefsKey = key }.Deserialize(m => loaded = m);

		var reloaded = new Melnovel.ActivityPool { HistoryManager = loaded };
		var results = reloaded.ActivityForKey<IOneMinuteChangesExerciseActivity>("A,D").History.Cast<ChordChangeExerciseActivityResult>().ToList();
		Assert.Equal(new[] { 25, 12 }, results.Select(r => r.ChordsPerMinute));
		Assert.Equal(new[] { 2, 0 }, results.Select(r => r.Configuration));
		Assert.Equal(time.AddDays(1), results[0].Timestamp);
		Assert.Equal(60f, results[1].Duration);
		var watched = Assert.IsType<Melnovel.DurationActivityResult>(reloaded.ActivityForKey<IVideoActivity>("vid-a").History.Single());
		Assert.Equal(42f, watched.Duration);
	}

	[Fact]
	public void SyntheticCompletionsCompleteTheirStepsAcrossTheWholeScheme()
	{
		IProgressScheme scheme = null;
		new ProgressSchemeDeserializer { SchemeDefinition = SchemeJson }.Deserialize(s => scheme = s);
		var pool = new Melnovel.ActivityPool { HistoryManager = new ActivityResultHistoryManager() };

		foreach (var step in scheme.Steps.Skip(1))
		{
			foreach (var activity in pool.ActivitiesForStep(step))
			{
				Melnovel.ActivityCompletion.CompleteActivity(activity);
				Assert.True(step.IsCompletingActivityResult(activity, activity.Result), activity.Key);
			}
		}

		var path = new ProgressPath();
		new ProgressValidation { CompleteActivity = Melnovel.ActivityCompletion.CompleteActivity }.TestProgressManager(scheme, path, pool);
		Assert.True(ProgressValidation.IsValidProgressPath(scheme, path));
		Assert.Equal(1, path.StepForUid("v1").CompletedActivityCount);
	}

	class Tabs : TabNavigationController
	{
		public TabBar Bar { set { tabBar = value; } }
	}

	[Fact]
	public void TabNavigationShowsOnlyTheSelectedTab()
	{
		var bar = new GameObject("bar").AddComponent<TabBar>();
		var appeared = new List<int>();
		bar.tabItems = new List<TabItem>();
		for (int i = 0; i < 3; i++)
		{
			var index = i;
			var item = new TabItem { tabButton = new GameObject("button" + i).AddComponent<NaviButton>(), itemView = new GameObject("view" + i), itemViewWillAppear = new UnityEngine.Events.UnityEvent() };
			item.itemViewWillAppear.AddListener(() => appeared.Add(index));
			bar.tabItems.Add(item);
		}
		var tabs = new GameObject("tabs").AddComponent<Tabs>();
		tabs.Bar = bar;
		tabs.defaultTabIndex = 1;
		Host.Frame();
		Assert.Equal(new[] { false, true, false }, bar.tabItems.Select(t => t.itemView.activeSelf));

		tabs.SwitchToTab(0);
		Assert.Equal(0, tabs.currentTabIndex);
		Assert.Equal(new[] { true, false, false }, bar.tabItems.Select(t => t.itemView.activeSelf));

		tabs.SwitchToTab(bar.tabItems[2].itemView);
		tabs.SwitchToTab(new GameObject("elsewhere"));
		tabs.SwitchToTab(3);
		Assert.Equal(2, tabs.currentTabIndex);
		Assert.Equal(new[] { false, false, true }, bar.tabItems.Select(t => t.itemView.activeSelf));
		Assert.Equal(new[] { 1, 0, 2 }, appeared);
	}

	[Fact]
	public void UsageEventTriggerDispatchesItsEnterEventAfterTheDelay()
	{
		var name = "EnterTest" + Guid.NewGuid();
		var heard = new List<string>();
		Action<string> observer = heard.Add;
		Peldevio.Usage.UsageEventDispatcher.AddObserver(name, observer);
		var trigger = new GameObject("usage").AddComponent<Peldevio.Usage.UsageEventTrigger>();
		trigger.enter = name;
		trigger.delay = 0.2f;

		Host.Frame();
		Assert.Empty(heard);
		Assert.True(Host.RunUntil(() => heard.Count > 0, 2f));
		Assert.Equal(new[] { name }, heard);

		Peldevio.Usage.UsageEventDispatcher.RemoveObserver(name, observer);
		Peldevio.Usage.UsageEventDispatcher.TriggerUsageEvent(name);
		Assert.Single(heard);
	}

	class Rows : UniformScrollListCollection<string> { }

	[Fact]
	public void SnappingScrollListStaysWhereADragLeftItWhileNoRowIsSelected()
	{
		Host.Reset();
		var go = new GameObject("list", typeof(RectTransform));
		go.GetComponent<RectTransform>().sizeDelta = new Vector2(200f, 300f);
		var list = go.AddComponent<ScrollList>();
		typeof(ScrollList).GetField("isScrolling", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(list, true);
		var row = new GameObject("row", typeof(RectTransform));
		row.AddComponent<UniformScrollListItem>();
		list.Collection = new Rows { Data = Enumerable.Range(0, 20).Select(i => "row " + i).ToList(), ItemHeight = 100f, ItemPrefab = row };
		Host.Frame();

		// The finger pulls the rows up by four and a half rows and lets go.
		var drag = new UnityEngine.EventSystems.PointerEventData(null);
		list.OnBeginDrag(drag);
		drag.position = new Vector2(0f, 450f);
		list.OnDrag(drag);
		list.OnEndDrag(drag);
		for (int i = 0; i < 15; i++)
			Host.Frame();
		Assert.Equal(4.5f, list.ScrollPosition, 3);
	}
}
