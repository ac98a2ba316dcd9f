using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("Engine")]
public class PathTests : IDisposable
{
	readonly List<MelnovelLessonManager> legacy = new List<MelnovelLessonManager>();
	Highlighter lighter;

	// The manager stays on the app's static premium event for the app's life; a test's ends with the test.
	public void Dispose()
	{
		foreach (var manager in legacy)
			PlayerProfile.onPremiumStatusChanged -= manager.OnPremiumStatusChanged;
	}

	static T Child<T>(GameObject parent, string name) where T : Component
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		return go.AddComponent<T>();
	}

	MelnovelLessonManager LegacyPath(bool fresh = true)
	{
		if (fresh)
		{
			Host.Reset();
			Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "path-" + Guid.NewGuid().ToString("N")));
		}
		var lit = new GameObject("Highlighter", typeof(RectTransform));
		lit.SetActive(false);
		lighter = lit.AddComponent<Highlighter>();
		lighter.highlight = new GameObject("highlight", typeof(RectTransform));
		lighter.image = lighter.highlight.AddComponent<Image>();
		lit.SetActive(true);
		var row = new GameObject("row", typeof(RectTransform));
		var element = row.AddComponent<LessonListElement>();
		element.lessonClickedEvent = new LessonListElement.LessonClickedEvent();
		element.leftPart = new GameObject("left");
		element.backgroundImages = new[] { Child<Image>(row, "bg") };
		element.stateImage = Child<Image>(row, "state");
		element.iconImage = Child<Image>(row, "icon");
		element.gapImage = Child<Image>(row, "gap");
		element.gapTheoryImage = Child<Image>(row, "gapTheory");
		element.title = Child<Text>(row, "title");
		element.lessonButton = Child<Button>(row, "button");
		var done = new GameObject("complete");
		done.SetActive(false);
		var complete = done.AddComponent<PathCompleteElement>();
		complete.completeText = Child<Text>(done, "text");
		complete.mainImage = Child<Image>(done, "main");
		complete.solidBackgroundImages = new Image[0];
		complete.transparentBackgroundImages = new Image[0];
		complete.button = Child<Button>(done, "button");

		var go = new GameObject("path");
		go.SetActive(false);
		var manager = go.AddComponent<MelnovelLessonManager>();
		legacy.Add(manager);
		manager.lessonListElementPrefab = row;
		manager.lessonListGapPrefab = new GameObject("gap");
		manager.lessonCompletePrefab = done;
		manager.contentRoot = new GameObject("content").transform;
		manager.onAvailableChordsUpdated = new UnityEngine.Events.UnityEventWithStringList();
		manager.onLessonCompleted = new UnityEngine.Events.UnityEvent();
		manager.onVideoLessonSelected = new UnityEngine.Events.UnityEventWithString();
		manager.onOneMinuteLessonSelected = new UnityEngine.Events.UnityEvent();
		manager.m_stageElements = Enumerable.Range(1, 9).Select(i => new MelnovelLessonManager.StageElement { stageIndex = i, stageCompletionText = Child<Text>(go, "stage" + i) }).ToList();
		go.SetActive(true);
		Host.Frame();
		return manager;
	}

	[Fact]
	public void LegacyPathOpensTheFirstStageAndUnlocksChordsFromVideos()
	{
		var manager = LegacyPath();
		Assert.Equal(new[] { "A", "D" }, manager.AvailableChords);
		Assert.Equal(1, manager.HighestOpenStage());
		Assert.Equal(manager.lessons.Count, manager.lessonElements.Count);
		// The first open lesson is highlighted as the path opens: the highlighter moves in beside its row.
		Assert.Same(manager.contentRoot, lighter.transform.parent);

		manager.CompletedVideoPlay("learn_e");
		Assert.Equal(Lesson.State.Done, manager.lessons.Single(l => l.id == 13).CurrentState);
		Assert.Equal("A,D,E", PlayerPrefs.GetString("available_chords"));
	}

	const string SchemeJson = @"{""steps"":[
		{""uid"":""2"",""type"":""melnovel.step.ChordVideoLesson"",""title"":""A"",""videoId"":""how_to_play_A"",""chords"":[""A""],""requiredActivityCount"":1,""dependencies"":[]},
		{""uid"":""13"",""type"":""melnovel.step.ChordVideoLesson"",""title"":""E"",""videoId"":""learn_e"",""chords"":[""E""],""requiredActivityCount"":1,""dependencies"":[]},
		{""uid"":""3"",""type"":""melnovel.step.ChordVideoLesson"",""title"":""D"",""videoId"":""how_to_play_D"",""chords"":[""D""],""requiredActivityCount"":1,""dependencies"":[]},
		{""uid"":""4"",""type"":""melnovel.step.VideoLesson"",""title"":""Anchor"",""videoId"":""anchor_finger_changes"",""requiredActivityCount"":1,""dependencies"":[]},
		{""uid"":""5"",""type"":""melnovel.step.VideoLesson"",""title"":""Strum"",""videoId"":""strum_on_one"",""requiredActivityCount"":1,""dependencies"":[]},
		{""uid"":""stage_1"",""type"":""melnovel.step.Stage"",""title"":""Stage 1"",""requiredActivityCount"":0,""dependencies"":[""2"",""3"",""4"",""5"",""13""]},
		{""uid"":""22"",""type"":""melnovel.step.VideoLesson"",""title"":""Minor"",""videoId"":""intro_minor_chords"",""requiredActivityCount"":1,""dependencies"":[""stage_1""]},
		{""uid"":""stage_2"",""type"":""melnovel.step.Stage"",""title"":""Stage 2"",""requiredActivityCount"":0,""dependencies"":[""22""]}]}";

	[Fact]
	public void MigrationCarriesTheLegacyLessonsIntoTheNewPathOnce()
	{
		var manager = LegacyPath();
		manager.CompletedVideoPlay("learn_e");
		var catalog = new GameObject("catalog");
		catalog.SetActive(false);
		var songs = catalog.AddComponent<OfflineSongCatalog>();
		var scheme = new Melnovel.ProgressSchemeDeserializer { SchemeDefinition = SchemeJson };

		Peldevio.Serializer.ProgressPath path = null;
		Melnovel.ProgressMigration.Process(scheme, songs, (p, h) => path = p);
		Assert.True(Host.RunUntil(() => path != null, 5f));
		Assert.Equal(1, path.StepForUid("13").CompletedActivityCount);
		Assert.Equal(0, path.StepForUid("2").CompletedActivityCount);
		Assert.Equal(0, path.StepForUid("22").CompletedActivityCount);
		Assert.True(Melnovel.ProgressMigration.IsCurrentPathVersion);

		var again = false;
		Melnovel.ProgressMigration.Process(scheme, songs, (p, h) => again = p == null);
		Assert.True(again);
	}

	[Fact]
	public void SchemeNamingAnUnknownDependencyReportsTheFailure()
	{
		var scheme = new Melnovel.ProgressSchemeDeserializer { SchemeDefinition =
			@"{""steps"":[{""uid"":""1"",""type"":""melnovel.step.Stage"",""title"":""Stage 1"",""requiredActivityCount"":0,""dependencies"":[""9""]}]}" };
		Exception failure = null;
		var succeeded = false;
		scheme.Deserialize(s => succeeded = true, e => failure = e);
		Assert.False(succeeded);
		Assert.IsType<KeyNotFoundException>(failure);
	}

	static GameObject Prefab(string name, params Type[] components)
	{
		var go = new GameObject(name, components.Prepend(typeof(RectTransform)).ToArray());
		go.SetActive(false);
		return go;
	}

	static ChordMatrix Matrix(MelnovelLessonManager manager)
	{
		var go = Prefab("matrix");
		var facade = go.AddComponent<ChordMatrixFacade>();
		facade.onCellSelected = new ChordMatrixFacade.CellEvent();
		facade.onResult = new ChordMatrixFacade.ResultEvent();
		facade.onResult.AddListener(manager.CompletedOneMinuteExercise);
		var matrix = go.AddComponent<ChordMatrix>();
		typeof(ChordMatrix).GetField("facade", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(matrix, facade);
		matrix.m_labelPrefab = Prefab("label", typeof(Text), typeof(LayoutElement));
		matrix.m_columnPrefab = Prefab("column");
		var cellPrefab = Prefab("cell", typeof(Image), typeof(Button), typeof(LayoutElement));
		var info = cellPrefab.AddComponent<MatrixCellInfo>();
		info.m_cellText = Child<Text>(cellPrefab, "value");
		info.m_lockImageRef = Child<Image>(cellPrefab, "lock");
		matrix.m_cellPrefab = cellPrefab;
		matrix.m_horizontalLabelRef = new GameObject("top", typeof(RectTransform));
		matrix.m_verticalLabelRef = new GameObject("side", typeof(RectTransform));
		matrix.m_matrixRows = new GameObject("rows", typeof(RectTransform));
		matrix.m_horizontalLabels = new List<string> { "A", "D", "E" };
		matrix.m_thresholdMedium = 10;
		matrix.m_thresholdGood = 20;
		matrix.m_thresholdExcellent = 40;
		manager.oneMinuteMatrix = matrix;
		go.SetActive(true);
		return matrix;
	}

	[Fact]
	public void ChordMatrixResultsCompleteTheOneMinuteLessonOnceEveryPairIsFastEnough()
	{
		var manager = LegacyPath();
		var matrix = Matrix(manager);

		Assert.Equal(new[] { "A,D", "A,E", "D,E" }, matrix.m_matrixCells.Keys.OrderBy(k => k));
		Assert.False(matrix.m_matrixCells["A,D"].GetComponent<MatrixCellInfo>().Locked);
		Assert.True(matrix.m_matrixCells["D,E"].GetComponent<MatrixCellInfo>().Locked);
		var pair = manager.lessons.Single(l => l.id == 9);
		var triple = manager.lessons.Single(l => l.id == 16);

		matrix.UpdateCell(15, "A", "D", "OMC");
		Assert.Equal(Lesson.State.Open, pair.CurrentState);
		matrix.UpdateCell(25, "D", "A", "OMC");
		Assert.Equal(25, matrix.GetResultForCell("D", "A"));
		Assert.Equal("25", matrix.m_matrixCells["A,D"].GetComponent<MatrixCellInfo>().m_cellText.text);
		Assert.Equal(Lesson.State.Done, pair.CurrentState);
		Assert.Equal(Lesson.State.Open, triple.CurrentState);
	}

	[Fact]
	public void UnlockingEverythingOpensEveryStageAndListsEachChordOnce()
	{
		var manager = LegacyPath();
		manager.UnlockAll();
		Assert.Equal(9, manager.HighestOpenStage());
		Assert.DoesNotContain(manager.lessons, l => l.CurrentState == Lesson.State.Locked);
		Assert.Equal(MelnovelLessonManager.GetAllMelnovelChords().OrderBy(c => c), manager.AvailableChords.OrderBy(c => c));
		Assert.Equal(string.Join(",", manager.AvailableChords), PlayerPrefs.GetString("available_chords"));
	}

	[Fact]
	public void SongTranslationTransposesByFifthsAndKeepsToTheSongsStageChords()
	{
		Host.Reset();
		var translation = new GameObject("translation").AddComponent<MelnovelSongTranslation>();
		var early = translation.TranslatorForSong(new Song { transpose = 1, originalCategory = "Stage 1" });
		Assert.Equal(67, early.TranslatePitch(60));
		Assert.Equal("A", early.TranslateChord("D"));
		Assert.Equal("D", early.TranslateChord("G"));
		Assert.Equal("E", early.TranslateChord("A7"));
		var later = translation.TranslatorForSong(new Song { transpose = 1, originalCategory = "Stage 5" });
		Assert.Equal("E7", later.TranslateChord("A7"));
	}

	[Fact]
	public void SongPoolOffersTheStagesSongsThatUseOnlyItsChordsAndTwoStarsCompleteTheStep()
	{
		Host.Reset();
		var songs = new GameObject("catalog").AddComponent<OfflineSongCatalog>();
		songs.Categories.AddRange(SongCatalogParser.ParseSongCategoriesXml(@"<catalog>
  <category name='Stage 1'>
    <song id='ad'><title>AD</title><chord>A</chord><chord>D</chord></song>
    <song id='ae'><title>AE</title><chord>A</chord><chord>E</chord></song>
    <song id='ag'><title>AG</title><chord>A</chord><chord>G</chord></song>
  </category>
  <category name='Playground'><song id='de'><title>DE</title><chord>D</chord><chord>E</chord></song></category>
</catalog>"));
		var step = new Melnovel.SongPlayExerciseStep
		{
			Categories = new List<string> { "Stage 1" },
			RequirementChords = new List<string> { "E" },
			OptionalChords = new List<string> { "A", "D", "E" },
		};
		var pool = new Melnovel.ActivityPool { HistoryManager = new Peldevio.Activity.ActivityResultHistoryManager() };
		pool.SongPlayActivityPool.SongCatalog = songs;

		var activity = Assert.Single(pool.ActivitiesForStep(step));
		Assert.Equal("ae", activity.Key);
		Assert.False(step.IsCompletingActivityResult(activity, new Melnovel.Implementation.SongPlayActivityResult { Assessment = 1 }));
		Assert.True(step.IsCompletingActivityResult(activity, new Melnovel.Implementation.SongPlayActivityResult { Assessment = 2 }));
	}

	// The starter pack's catalog, as the start reads it.
	static OfflineSongCatalog StarterCatalog(bool fresh = true)
	{
		if (fresh)
		{
			Host.Reset();
			Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "path-" + Guid.NewGuid().ToString("N")));
			Program.UseAppData();
		}
		var catalog = new GameObject("catalog");
		catalog.SetActive(false);
		var songs = catalog.AddComponent<OfflineSongCatalog>();
		songs.onCatalogUpdate = new SongCatalog.SongListEvent();
		songs.starterBundleFileNames = new[] { "starter" };
		catalog.SetActive(true);
		Host.Frame();
		return songs;
	}

	[Fact]
	public void ShippedStageSongsCompleteTheStagesSongLessonAndAreOfferedByTheShippedScheme()
	{
		var manager = LegacyPath();
		var songs = StarterCatalog(fresh: false);
		Song song = null;
		songs.RequestSong(songs.Categories.Single(c => c.GetName() == "Stage 1").GetAllSongs().First(), s => song = s);
		Assert.Subset(new HashSet<string>(MelnovelLessonManager.StageChords[1]), song.usedChords());
		for (int i = 0; i < 3; i++)
			manager.CompletedSongPlay(song);
		Assert.Equal(Lesson.State.Done, manager.lessons.Single(l => l.id == 7).CurrentState);

		// The new path's scheme, set on its controller as the scene sets it.
		var go = new GameObject("progress");
		go.SetActive(false);
		var controller = go.AddComponent<Melnovel.ProgressController>();
		controller.ProgressManager = go.AddComponent<Peldevio.ProgressManager>();
		controller.onAccessDeniedForStep = new Peldevio.UnityEventWithProgressStep();
		typeof(Melnovel.ProgressController).GetField("schemeDefinition", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(controller, Resources.Load<TextAsset>("Melnovel/Scheme"));
		go.SetActive(true);
		Peldevio.IProgressScheme scheme = null;
		controller.SchemeDeserializer.Deserialize(x => scheme = x);
		var pool = new Melnovel.ActivityPool { HistoryManager = new Peldevio.Activity.ActivityResultHistoryManager() };
		pool.SongPlayActivityPool.SongCatalog = songs;
		// Every step offers activities, each song step as many different songs as it counts, and no chord change with no chord.
		Assert.All(scheme.Steps.Where(s => !(s is Melnovel.StageStep)), s =>
		{
			var keys = pool.ActivitiesForStep(s).Select(a => a.Key).Distinct().ToList();
			Assert.True(keys.Count >= Math.Max(1, s.RequiredActivityCount), s.Title);
			Assert.DoesNotContain(keys, k => k.StartsWith(","));
		});
	}

	static void Set(object target, string field, object value) =>
		target.GetType().GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(target, value);

	// Stage 1 of the shipped scheme as a subscriber takes it on the scene's controller: each step selected, its activities
	// taken from the app's pool and reported (videos watched, exercises at 20 changes a minute, songs played and rated 2 stars).
	[Fact]
	public void FirstStageOfTheShippedSchemeCompletesWithTheShippedSongsAndOpensStageTwoToASubscriber()
	{
		var songs = StarterCatalog();
		AppTests.EnsureAppSettings();
		AccessManager.IsOnFreeTrial = false;
		AccessManager.EnablePremium(30f, true);
		// The app's analytics, which follows each selection, and the audio session, on the main camera as in the scene.
		var remoting = new GameObject("Remoting");
		remoting.SetActive(false);
		var analytics = remoting.AddComponent<Peldevio.Remoting.RemotingManager>();
		Set(analytics, "analytics", new Peldevio.Remoting.Analytics.AnalyticsService());
		var instance = typeof(Peldevio.Remoting.RemotingManager).GetField("instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
		var launched = instance.GetValue(null);
		instance.SetValue(null, analytics);
		new GameObject("AudioRouting").AddComponent<AudioRouting>().OnRoutingChanged = new AudioRouting.UnityEventWithRouting();
		new GameObject("Main Camera").AddComponent<FourChordsAudioSession>();
		var pool = new GameObject("pool");
		pool.SetActive(false);
		Set(pool.AddComponent<Melnovel.ActivityPoolBehaviour>(), "songCatalog", songs);
		var model = pool.AddComponent<Melnovel.SongPlayActivityPerformerModel>();
		Set(model, "catalog", songs);
		pool.SetActive(true);
		var go = new GameObject("progress");
		go.SetActive(false);
		var controller = go.AddComponent<Melnovel.ProgressController>();
		controller.ProgressManager = go.AddComponent<Peldevio.ProgressManager>();
		controller.ActivityPool = pool.GetComponent<Melnovel.ActivityPoolBehaviour>();
		Set(controller, "schemeDefinition", Resources.Load<TextAsset>("Melnovel/Scheme"));
		go.SetActive(true);
		controller.ActivityPool.HistoryManager = new Peldevio.Activity.ActivityResultHistoryManager();
		controller.SchemeDeserializer.Deserialize(scheme => controller.ProgressManager.Initialize(scheme, new Peldevio.Serializer.ProgressPath()));
		var stageTwo = controller.ProgressManager.Steps.Single(s => s.Uid == "22");
		Assert.False(stageTwo.Unlocked);

		foreach (var step in controller.ProgressManager.Steps.TakeWhile(s => s.Uid != "stage_1"))
		{
			controller.OnSelectedStep(step);
			foreach (dynamic activity in controller.ActivityPool.ActivitiesForStep(step.Scheme).Take(step.Scheme.RequiredActivityCount))
			{
				controller.ProgressManager.OnSelectedActivity(activity);
				activity.IsActive = true;
				activity.Perform();
				if (activity is Melnovel.Implementation.SongPlayActivity)
				{
					Song played = null;
					model.Activity = activity;
					model.LoadSong(s => played = s, null, null);
					Assert.Equal(4, played.length);
					activity.Result = new Melnovel.Implementation.SongPlayActivityResult { Assessment = 2 };
				}
				else if (activity is Melnovel.Implementation.ChordChangeExerciseActivity)
					activity.Result = new Melnovel.Implementation.ChordChangeExerciseActivityResult { ChordsPerMinute = 20 };
				else
					activity.Result = new Melnovel.DurationActivityResult { Duration = 60f };
				activity.Complete();
				activity.IsActive = false;
			}
			Assert.True(step.IsComplete, step.Scheme.Title);
		}
		Assert.True(stageTwo.Unlocked && stageTwo.Access);
		instance.SetValue(null, launched);
		AccessManager.ClearPremium();
	}

	[Fact]
	public void ProgressButtonPressesItselfOnlyOnceItsStageIsOpen()
	{
		var manager = LegacyPath();
		var go = new GameObject("next", typeof(Button));
		var clicks = 0;
		go.GetComponent<Button>().onClick.AddListener(() => clicks++);
		go.AddComponent<MelnovelProgressButton>().requiredMinimumStage = 2;
		Host.Frame();
		Assert.Equal(0, clicks);

		manager.UnlockAll();
		go.SetActive(false);
		go.SetActive(true);
		Host.Frame();
		Assert.Equal(1, clicks);
	}

	class Access : Peldevio.ProgressManager.IAccess
	{
		public Action OnAccessChanged { get; set; }
		public bool AccessForStep(Peldevio.ProgressManager.IStep step) => true;
	}

	[Fact]
	public void LockedPanelTellsWhatUnlocksTheSong()
	{
		Host.Reset();
		Peldevio.IProgressScheme scheme = null;
		new Melnovel.ProgressSchemeDeserializer { SchemeDefinition = SchemeJson.Substring(0, SchemeJson.Length - 2) +
			@",{""uid"":""7"",""type"":""melnovel.step.SongPlayExercise"",""title"":""Songs"",""requirementChords"":[""E""],""optionalChords"":[""A"",""D"",""E""],""categories"":[""Stage 2""],""requiredActivityCount"":3,""dependencies"":[""stage_1"",""13"",""22""]}]}" }.Deserialize(x => scheme = x);
		var manager = new GameObject("progress").AddComponent<Peldevio.ProgressManager>();
		manager.Access = new Access();
		manager.Initialize(scheme, new Peldevio.Serializer.ProgressPath());
		var panel = new GameObject("locked").AddComponent<Melnovel.ActivityLockedPanel>();
		typeof(Melnovel.ActivityLockedPanel).GetField("bodyText", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(panel, Child<Text>(panel.gameObject, "body"));

		panel.Step = manager.Steps.Single(x => x.Uid == "7");
		Assert.Equal("This song will unlock when you complete Stage 1, complete other lessons and learn the E chord on the learning path.", panel.BodyText.text);
		panel.Step = manager.Steps.Single(x => x.Uid == "2");
		Assert.Equal(string.Empty, panel.BodyText.text);
	}

	[Theory]
	[InlineData(2)]
	[InlineData(1)]
	public void LegacyPathKeepsItsLessonsAcrossLaunchesAndCarriesThemIntoANewerList(int savedVersion)
	{
		LegacyPath().CompletedVideoPlay("learn_e");
		PlayerPrefs.SetInt("MELNOVEL_LESSON_PATH_VERSION", savedVersion);

		var relaunched = LegacyPath(fresh: false);
		Assert.Equal(Lesson.State.Done, relaunched.lessons.Single(l => l.id == 13).CurrentState);
		Assert.Equal(Lesson.State.Open, relaunched.lessons.Single(l => l.id == 14).CurrentState);
		Assert.Equal(new[] { "A", "D", "E" }, relaunched.AvailableChords);
		Assert.Equal(2, PlayerPrefs.GetInt("MELNOVEL_LESSON_PATH_VERSION"));
	}

	[Fact]
	public void TappedRowsOpenTheirLessons()
	{
		var manager = LegacyPath();
		var opened = new List<string>();
		manager.onVideoLessonSelected.AddListener(opened.Add);
		manager.onOneMinuteLessonSelected.AddListener(() => opened.Add("one minute"));

		manager.lessonElements[1].LessonClicked();
		manager.lessonElements[8].LessonClicked();
		Assert.Equal(new[] { "how_to_play_A", "one minute" }, opened);
	}

	[Fact]
	public void MigrationCarriesLegacyChordChangeResults()
	{
		var manager = LegacyPath();
		Matrix(manager).UpdateCell(25, "A", "D", "OMC");
		var catalog = new GameObject("catalog");
		catalog.SetActive(false);
		var scheme = new Melnovel.ProgressSchemeDeserializer { SchemeDefinition = SchemeJson.Replace("\"13\"]", "\"13\",\"9\"]").Substring(0, SchemeJson.Length + 2) +
			@",{""uid"":""9"",""type"":""melnovel.step.OneMinuteChangesExercise"",""title"":""A and D"",""requirementChords"":[""A"",""D""],""optionalChords"":[""A"",""D""],""requiredActivityCount"":1,""dependencies"":[""2"",""3""]}]}" };

		Peldevio.Serializer.ProgressPath path = null;
		Peldevio.Activity.ActivityResultHistoryManager history = null;
		Melnovel.ProgressMigration.Process(scheme, catalog.AddComponent<OfflineSongCatalog>(), (p, h) => { path = p; history = h; });
		Assert.True(Host.RunUntil(() => path != null, 5f));
		var done = Assert.Single(path.StepForUid("9").CompletedActivities);
		Assert.Equal("A,D", done.Key);
		Assert.Equal(25, Assert.IsType<Melnovel.Implementation.ChordChangeExerciseActivityResult>(done.Result).ChordsPerMinute);
	}

	[Fact]
	public void JammingExercisesLoadTheirShippedBluesSongs()
	{
		Host.Reset();
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "path-" + Guid.NewGuid().ToString("N")));
		var pool = new Melnovel.ActivityPool { HistoryManager = new Peldevio.Activity.ActivityResultHistoryManager() };
		var model = new GameObject("jam").AddComponent<Melnovel.CustomSongActivityPerformerModel>();
		// The jamming steps' song ids, as the shipped scheme gives them.
		Program.UseAppData();
		var keys = System.Text.RegularExpressions.Regex.Matches(Resources.Load<TextAsset>("Melnovel/Scheme").text, "\"songId\":\"(12_[^\"]*)\"");
		Assert.Equal(3, keys.Count);
		foreach (var (chords, key) in new[] { "A7 D7 E7", "D7 G7 A7", "E7 A7 B7" }.Zip(keys.Cast<System.Text.RegularExpressions.Match>()))
		{
			model.Activity = pool.CustomSongActivityPool.ActivityForKey<Peldevio.ICustomSongActivity>(key.Groups[1].Value);
			Song song = null;
			model.LoadSong(s => song = s, null, null);
			Assert.Equal(12, song.length);
			Assert.Equal(chords.Split(' ').OrderBy(c => c), song.usedChords().OrderBy(c => c));
		}
	}
}
