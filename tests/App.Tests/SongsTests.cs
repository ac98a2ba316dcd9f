using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("Engine")]
public class SongsTests
{
	// Sets a field that the scene would set through the inspector.
	static void SetSerialized<T>(T target, string field, object value) =>
		typeof(T).GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(target, value);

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

	const string Pack = @"<catalog>
  <category name='Rock'><song id='r1'><title>Stone</title><artist>Beatles</artist><chord>G</chord></song>
    <song id='r2'><title>Door</title><artist>3 Doors</artist><chord>C</chord></song></category>
  <category name='Pop'><song id='p1'><title>Dance</title><artist>abba</artist><chord>Am</chord></song>
    <song id='p2'><title>Queen</title><artist>Bono</artist><chord>D</chord></song></category>
</catalog>";

	static string WriteDlcPack()
	{
		string dlc = Path.Combine(Path.GetFullPath("./"), "DLC");
		Directory.CreateDirectory(dlc);
		using (var zip = System.IO.Compression.ZipFile.Open(Path.Combine(dlc, "pack1"), System.IO.Compression.ZipArchiveMode.Create))
		using (var writer = new StreamWriter(zip.CreateEntry("SongPack.xml").Open())) writer.Write(Pack);
		foreach (var id in PlayerProfile.PlaylistSongs.ToList()) PlayerProfile.RemovePlaylistSong(id);
		return dlc;
	}

	static OfflineSongCatalog NewOfflineCatalog()
	{
		var catalog = new GameObject("Catalog").AddComponent<OfflineSongCatalog>();
		catalog.starterBundleFileNames = new string[0];
		catalog.onCatalogUpdate = new SongCatalog.SongListEvent();
		return catalog;
	}

	[Fact]
	public void PlaylistButtonsAddMoveAndRemoveSongsOfThePlaylist()
	{
		Host.Reset();
		string dlc = WriteDlcPack();
		try
		{
			var catalog = NewOfflineCatalog();
			new GameObject("Categories").AddComponent<SongCategoryListCollection>();
			Host.Frame();
			var adds = new List<GameObject>();
			var handlers = new[] { "r2", "p1" }.Select(id =>
			{
				var handler = new GameObject("Row " + id).AddComponent<PlaylistHandler>();
				adds.Add(new GameObject("Add"));
				SetSerialized(handler, "_addToPlaylistGraphic", adds.Last());
				SetSerialized(handler, "_removeFromPlaylistGraphic", new GameObject("Remove"));
				SetSerialized(handler, "_sortingButtons", new GameObject("Sorting"));
				handler.SetSongID(catalog.GetSongById(id));
				return handler;
			}).ToList();
			Assert.True(adds[0].activeSelf);

			handlers[0].AddSong();
			handlers[1].AddSong();
			Assert.False(adds[0].activeSelf);
			Assert.Equal(new[] { "Door", "Dance" }, catalog.MyPlaylistCategory.GetSongs().Select(s => s.title));

			handlers[1].MoveSongInList(-1);
			Assert.Equal(new[] { "Dance", "Door" }, catalog.MyPlaylistCategory.GetSongs().Select(s => s.title));

			handlers[0].RemoveSong();
			Assert.True(adds[0].activeSelf);
			Assert.Equal(new[] { "Dance" }, catalog.MyPlaylistCategory.GetSongs().Select(s => s.title));
		}
		finally
		{
			foreach (var id in PlayerProfile.PlaylistSongs.ToList()) PlayerProfile.RemovePlaylistSong(id);
			Directory.Delete(dlc, true);
		}
	}

	[Fact]
	public void AddingAPlaylistSongKeepsTheStoredPlaylist()
	{
		Host.Reset();
		foreach (var id in PlayerProfile.PlaylistSongs.ToList()) PlayerProfile.RemovePlaylistSong(id);
		PlayerPrefs.SetString(PlayerProfile.MYPLAYLIST_SONGS, "r1,p2");
		PlayerProfile.AddPlaylistSong("p1");
		Assert.Equal("r1,p2,p1", PlayerPrefs.GetString(PlayerProfile.MYPLAYLIST_SONGS));
		foreach (var id in PlayerProfile.PlaylistSongs.ToList()) PlayerProfile.RemovePlaylistSong(id);
	}

	static SongListController NewSongList(SongCatalog catalog)
	{
		var list = new GameObject("SongList");
		var policy = list.AddComponent<NormalSongListPolicy>();
		SetSerialized<SongListPolicy>(policy, "enableSongbook", false);
		var controller = list.AddComponent<SongListController>();
		controller.catalog = catalog;
		controller.policy = policy;
		controller.searchBar = new GameObject("Search");
		controller.searchInputField = new GameObject("Field").AddComponent<InputField>();
		controller.clearButton = new GameObject("Clear").AddComponent<NaviButton>();
		controller.loadingIndicator = new GameObject("Loading");
		controller.filterStatusIndicator = new GameObject("FilterStatus");
		controller.categoryListCollection = new GameObject("Categories").AddComponent<SongCategoryListCollection>();
		var filter = new GameObject("Filter").AddComponent<FilterPopup>();
		filter.chordToggles = Enumerable.Range(0, 14).Select(i => new GameObject("T" + i).AddComponent<Toggle>()).ToArray();
		filter.foundSongsAmountText = new GameObject("Found").AddComponent<Text>();
		filter.proOnlyToggle = new GameObject("Pro");
		filter.songListController = controller;
		controller.filterPopup = filter;
		return controller;
	}

	[Fact]
	public void SearchingListsTheMatchingSongsInOneCategory()
	{
		Host.Reset();
		string dlc = WriteDlcPack();
		try
		{
			var controller = NewSongList(NewOfflineCatalog());
			Host.Frame();
			controller.searchInputField.text = "do";
			controller.SetSearchTermFromInputField(controller.searchInputField);
			var result = Assert.Single(controller.categoryListCollection.Categories);
			Assert.Equal(new[] { "Door" }, result.GetSongs().Select(s => s.title));
			Assert.True(controller.clearButton.naviInteractable);
		}
		finally
		{
			Directory.Delete(dlc, true);
		}
	}

	[Fact]
	public void ChordTogglesOfTheFilterHideSongsWithThoseChords()
	{
		Host.Reset();
		string dlc = WriteDlcPack();
		try
		{
			var controller = NewSongList(NewOfflineCatalog());
			var filter = controller.filterPopup;
			filter.onChordFilterChanged = new FilterPopup.OnChordFilterChanged();
			filter.onChordFilterChanged.AddListener(controller.SetChordFilter);
			Host.Frame();

			filter.chordToggles[4].isOn = false;
			filter.OnChordToggleChanged("G");
			Assert.True(controller.filterStatusIndicator.activeSelf);
			Assert.Equal("3", filter.foundSongsAmountText.text);
			var rock = controller.categoryListCollection.Categories.First(c => c.GetName() == "Rock");
			Assert.Equal(new[] { "Door" }, rock.GetSongs().Select(s => s.title));

			controller.SetIncludedChords(new List<string> { "Am" });
			Assert.Equal(new[] { "Playlist", "Pop" }, controller.categoryListCollection.Categories.Select(c => c.GetName()));
			Assert.Equal("1", filter.foundSongsAmountText.text);

			controller.ClearChordFilter();
			Assert.Equal("4", filter.foundSongsAmountText.text);
		}
		finally
		{
			Directory.Delete(dlc, true);
		}
	}

	[Fact]
	public void OfflineCatalogReadsItsDlcPacksAndTheListGroupsThemByArtist()
	{
		Host.Reset();
		string dlc = WriteDlcPack();
		try
		{
			var catalog = NewOfflineCatalog();
			var controller = NewSongList(catalog);
			var filter = controller.filterPopup;
			Host.Frame();

			Assert.Equal(new[] { "Playlist", "Rock", "Pop" }, controller.categoryListCollection.Categories.Select(c => c.GetName()));
			Assert.Equal("4", filter.foundSongsAmountText.text);
			// With the songbook disabled, the first catalog category is preselected.
			Assert.Equal("Rock", controller.Category?.GetName());

			controller.OnGroupingChanged(true);
			var groups = controller.categoryListCollection.Categories;
			Assert.Equal(new[] { "Playlist", "A", "B", "#" }, groups.Select(c => c.GetName()));
			Assert.Equal(new[] { "Beatles", "Bono" }, groups[2].GetSongs().Select(s => s.artist));

			controller.OnGroupingChanged(false);
			Assert.Equal(new[] { "Playlist", "Rock", "Pop" }, controller.categoryListCollection.Categories.Select(c => c.GetName()));

			// A list with the songbook enabled, over a catalog that has none, also preselects the first catalog category.
			var withSongbook = NewSongList(catalog);
			SetSerialized<SongListPolicy>(withSongbook.policy, "enableSongbook", true);
			Host.Frame();
			Assert.Equal("Rock", withSongbook.Category?.GetName());
		}
		finally
		{
			Directory.Delete(dlc, true);
		}
	}

	static FourChordsAudioSession NewAudioSession()
	{
		new GameObject("AudioRouting").AddComponent<AudioRouting>().OnRoutingChanged = new AudioRouting.UnityEventWithRouting();
		return new GameObject("Main Camera").AddComponent<FourChordsAudioSession>();
	}

	[Fact]
	public void TheSongsTempoShowsOnTheSliderAndThenFadesOut()
	{
		Host.Reset();
		var session = NewAudioSession();
		var observer = new GameObject("Tempo").AddComponent<TempoObserver>();
		observer.onTempoChanged = new UnityEngine.Events.UnityEventWithFloat();
		var display = observer.gameObject.AddComponent<TempoDisplay>();
		display.tempoSlider = new GameObject("Slider").AddComponent<Slider>();
		display.canvasGroup = display.gameObject.AddComponent<CanvasGroup>();
		display.backgroundFadeImage = new GameObject("Fade").AddComponent<Image>();
		display.targetFade = 0.2f;
		observer.onTempoChanged.AddListener(display.TempoChanged);
		Host.Frame();

		display.EnableFadeout(true);
		session.OnSongTempo.Invoke(125f);
		Assert.Equal(0.5f, display.tempoSlider.value, 3);
		Assert.Equal(1f, display.canvasGroup.alpha);
		Host.RunUntil(() => false, 1f);
		Assert.Equal(0.2f, display.canvasGroup.alpha, 3);
	}

	[Fact]
	public void ChordsOfTheCurrentSongFollowTheChordLevelAndTheSong()
	{
		Host.Reset();
		NewAudioSession();
		var level = ChordService.chordLevel;
		try
		{
			ChordService.chordLevel = ChordLevel.Hard;
			var song = new Song { chords = new List<List<Chord>> { new List<Chord> { new Chord("G", 1f, Chord.StrumDirection.Down), new Chord("Am7", 1f, Chord.StrumDirection.Down) },
				new List<Chord> { new Chord("_", 1f, Chord.StrumDirection.Down), new Chord("Am", 1f, Chord.StrumDirection.Down), new Chord("C", 1f, Chord.StrumDirection.Down) } } };
			CurrentSong.song = song;
			var observer = new GameObject("Chords").AddComponent<SongChordsObserver>();
			var shown = new List<IList<string>>();
			observer.onChordsChanged = new UnityEngine.Events.UnityEventWithStringList();
			observer.onChordsChanged.AddListener(shown.Add);
			Host.Frame();
			Assert.Equal(new[] { "Am", "C", "G" }, shown.Last());

			ChordService.chordLevel = ChordLevel.Advanced;
			FourChordsAudioSession.Instance.OnSongTranspose.Invoke(TransposeType.Normal);
			Assert.Equal(new[] { "Am", "Am7", "C", "G" }, shown.Last());

			CurrentSong.song = new Song { chords = new List<List<Chord>> { new List<Chord> { new Chord("D", 1f, Chord.StrumDirection.Down) } } };
			Assert.Equal(new[] { "D" }, shown.Last());
			Assert.Equal(3, shown.Count);
		}
		finally
		{
			ChordService.chordLevel = level;
			CurrentSong.song = null;
		}
	}

	static GameObject Labelled(string name)
	{
		var button = new GameObject(name);
		new GameObject("Label").AddComponent<Text>().transform.SetParent(button.transform);
		return button;
	}

	[Fact]
	public void QuickSearchScrollsTheSongListToTheNextInitial()
	{
		Host.Reset();
		var managers = new GameObject("Managers");
		var settings = new GameObject("AppSettings");
		settings.transform.SetParent(managers.transform);
		settings.AddComponent<AppSettings>();
		new GameObject("SkinManager").AddComponent<SkinManager>().transform.SetParent(managers.transform);
		var list = new GameObject("List").AddComponent<DynamicScrollList>();
		var songs = list.gameObject.AddComponent<SongListCollection>();
		list.listCollection = songs;
		songs.scrollList = list;
		var row = new GameObject("Row").AddComponent<ListElement>();
		row.rectTransform = row.GetComponent<RectTransform>();
		row.title = new GameObject("Title").AddComponent<Text>();
		row.description = new GameObject("Artist").AddComponent<Text>();
		songs.elementPrefab = row.gameObject;
		songs.ShouldDimSong = song => false;
		songs.Songs = new[] { "Abba", "Angie", "Blue", "Bolero", "Cake" }.Select(t => NewSong(t, t)).ToList();
		var go = new GameObject("QuickSearch");
		go.SetActive(false);
		go.AddComponent<SwipeDetector>();
		var search = go.AddComponent<QuickSearchList>();
		search.m_UpButton = Labelled("Up");
		search.m_CenterButton = Labelled("Center");
		search.m_DownButton = Labelled("Down");
		search.m_upArrow = new GameObject("UpArrow");
		search.m_downArrow = new GameObject("DownArrow");
		search.m_dynamicScrollListReference = list;
		go.SetActive(true);
		Host.RunUntil(() => false, 0.5f);

		// A touch on the quick search holds its position checks while the swipe moves it a letter down.
		search.ListenTouches(true);
		search.MoveList(1);
		Host.RunUntil(() => false, 1f);

		Assert.Equal(2f, list.ScrollPosition, 2);
		Assert.Equal("B", search.m_CenterButton.GetComponentInChildren<Text>().text);
	}
}
