using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("Engine")]
public class SongsTests
{
	static Song NewSong(string id, string title) => new Song { songIdInList = id, title = title, artist = "Band" };

	static SongCategory Category(params Song[] songs)
	{
		var category = new SongCategory();
		foreach (var song in songs) category.AddSong(song);
		return category;
	}

	[Fact]
	public void SongsOfAllCategoriesAreListedOnceEach()
	{
		var a = NewSong("1", "One");
		var b = NewSong("2", "Two");
		var categories = new List<SongCategory> { Category(a, b), Category(NewSong("1", "One again"), NewSong("3", "Three")) };
		Assert.Equal(new[] { "One", "Two", "Three" }, new SongEnumerator(categories).Select(s => s.title));
	}

	[Fact]
	public void StrumPatternsMapToTheFingerPickingPatternOfTheirBeat()
	{
		Assert.Equal(new[] { "pluck-8-3", "Applied Fingerstyle Pattern 2" }, StrumToFingerPickingMapper.Map("strum-8-1"));
		Assert.Equal(new[] { "pluck-6-0", "Basic 6/8 Fingerstyle Pattern" }, StrumToFingerPickingMapper.Map("strum-6-0"));
		Assert.Null(StrumToFingerPickingMapper.Map("strum-none")[0]);
	}

	static SelfAssessmentManager NewAssessmentManager()
	{
		var managers = GameObject.Find("/Managers") ?? new GameObject("Managers");
		if (GameObject.Find("/Managers/SkinManager") == null)
			new GameObject("SkinManager").AddComponent<SkinManager>().transform.SetParent(managers.transform);
		var manager = new GameObject("SelfAssessment").AddComponent<SelfAssessmentManager>();
		manager.onAssessmentsChanged = new UnityEngine.Events.UnityEvent();
		Host.Frame();
		return manager;
	}

	[Fact]
	public void SelfAssessmentsAreKeptPerSongAndRestoredOnTheNextStart()
	{
		Host.Reset();
		int changes = 0;
		var manager = NewAssessmentManager();
		manager.onAssessmentsChanged.AddListener(() => changes++);
		manager.SelfAssessSong(NewSong("s1", "One"), 3);
		manager.SelfAssessSong(NewSong("s2", "Two"), 1);
		Assert.Equal(2, changes);
		Assert.Equal(3, manager.GetAssessmentForSong("s1"));

		Object.Destroy(manager.gameObject);
		var next = NewAssessmentManager();
		Assert.Equal(3, next.GetAssessmentForSong("s1"));
		Assert.Equal(1, next.GetAssessmentForSong("s2"));
		Assert.Equal(SelfAssessmentManager.Unassessed, next.GetAssessmentForSong("s3"));

		next.Clear();
		Assert.Equal(SelfAssessmentManager.Unassessed, next.GetAssessmentForSong("s1"));
	}

	[Fact]
	public void StrummingOverlayLocksThePlaybackScreenUntilClosed()
	{
		Host.Reset();
		var tab = new GameObject("StrummingTab");
		tab.SetActive(false);
		var button = new GameObject("StrumButton");
		button.AddComponent<NaviButton>();
		var strum = button.AddComponent<StrumButton>();
		strum.strummingTab = tab.AddComponent<StrummingTab>();
		strum.bottomMenu = new GameObject("Playbar").AddComponent<AutoHidingPlaybar>();
		var other = new GameObject("Other").AddComponent<NaviButton>();
		strum.toggleableElements = new List<NaviButton> { other };
		strum.trackingBar = new GameObject("Bar").AddComponent<Slider>();
		strum.trackBarSelector = new GameObject("Selector").AddComponent<Button>();
		Host.Frame();

		strum.ToggleOverlay();
		Assert.True(StrumButton.IsOverlayOpen());
		Assert.True(tab.activeSelf);
		Assert.False(strum.trackingBar.interactable);
		Assert.False(other.naviInteractable);
		Assert.True(strum.bottomMenu.disableAutoHide);

		strum.ToggleOverlay();
		Assert.False(StrumButton.IsOverlayOpen());
		Assert.False(tab.activeSelf);
		Assert.True(strum.trackBarSelector.interactable);
		Assert.True(other.naviInteractable);
		Assert.False(strum.bottomMenu.disableAutoHide);
	}
}
