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
	// The lesson manager never leaves the premium event: detach it so later tests' premium changes skip it.
	public void Dispose() => PlayerProfile.onPremiumStatusChanged -= MelnovelLessonManager.Instance().OnPremiumStatusChanged;

	static T Child<T>(GameObject parent, string name) where T : Component
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		return go.AddComponent<T>();
	}

	static MelnovelLessonManager LegacyPath()
	{
		Host.Reset();
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "path-" + Guid.NewGuid().ToString("N")));
		var lighter = new GameObject("Highlighter", typeof(RectTransform)).AddComponent<Highlighter>();
		lighter.highlight = new GameObject("highlight", typeof(RectTransform));
		lighter.image = lighter.highlight.AddComponent<Image>();
		var row = new GameObject("row", typeof(RectTransform));
		row.SetActive(false);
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
		manager.lessonListElementPrefab = row;
		manager.lessonListGapPrefab = new GameObject("gap");
		manager.lessonCompletePrefab = done;
		manager.contentRoot = new GameObject("content").transform;
		manager.onAvailableChordsUpdated = new UnityEngine.Events.UnityEventWithStringList();
		manager.onLessonCompleted = new UnityEngine.Events.UnityEvent();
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
}
