/*
 * Drives the song browser screen. It mirrors the catalog's categories, forwards category and song
 * choices from its list collections, and leaves filtering and grouping to the current
 * SongListPolicy, calling UpdateListCollections after each change. The Category setter is the hub:
 * it saves the old category's scroll positions, toggles the songbook and playlist placeholders,
 * and fills every song list with the new category's songs. Choosing a song runs coroutines on a
 * separate SongLoader object that request the song, store it in CurrentSong, build it in the audio
 * session a frame later, then raise the load events and move to the player.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Utility.Collections;

public class SongListController : StateBehaviour
{
    /// <summary>
    /// Hosts the loading coroutines on a GameObject of its own, so they belong to that object
    /// rather than to this component.
    /// </summary>
    private class LoaderBehaviour : MonoBehaviour
    {
    }

    /// <summary>
    /// Chosen through OnGroupingChanged and read by policies through Grouping.
    /// </summary>
    public enum GroupingPolicy
    {
        GroupByCategory,
        GroupByArtist
    }

    private const string DefaultCategory = "what's hot";

    public SongCatalog catalog;

    public SongCategoryListCollection categoryListCollection;

    public HorizontalCategoryListCollection horizontalCategoryListCollection;

    public SongListCollection songListCollection;

    public GameObject loadingPopup;

    public GameObject DLCPopup;

    public GameObject searchBar;

    public GameObject editBar;

    public FilterPopup filterPopup;

    public GameObject filterButton;

    public GameObject filterStatusIndicator;

    public SongListPolicy policy;

    public Toggle editToggle;

    public GameObject mySongbookDummy;

    public GameObject myPlaylistDummy;

    public InputField searchInputField;

    public NaviButton clearButton;

    public GameObject loadingIndicator;

    public PlaylistSongChanger playlistSongChanger;

    /// <summary>
    /// When set, it is called instead of the AnimateScreenTransition component to move to the
    /// player.
    /// </summary>
    public Action transitionToPlayer;

    public UnityEventWithSong onSongSelected;

    public UnityEventWithSong onWillLoadSong;

    public UnityEventWithSong onDidLoadSong;

    public UnityEventWithSong onCancelLoadSong;

    public UnityEvent onTransitionToSongPlayer;

    private AnimateScreenTransition transition;

    private GroupingPolicy grouping;

    /// <summary>
    /// Replaced as a whole on each catalog update; at Start it is the catalog's own list.
    /// </summary>
    private List<SongCategory> categories = new List<SongCategory>();

    /// <summary>
    /// Taken from the catalog at Start and exposed through HiddenCategories and HiddenSongs.
    /// </summary>
    private List<SongCategory> hiddenSearchCategories = new List<SongCategory>();

    /// <summary>
    /// Extra song lists registered through AddSongListCollection. Each one gets the same songs,
    /// handlers and editing state as songListCollection, and keeps its own saved scroll position.
    /// </summary>
    private List<SongListCollection> horizontalSongListCollections = new List<SongListCollection>();

    private SongCategory category;

    private bool isEditing;

    /// <summary>
    /// Set at the end of Start; SetPolicy and SetSelectedCategoryIndex defer work until it is true.
    /// </summary>
    private bool isStarted;

    /// <summary>
    /// Category index requested before Start; it is applied and cleared in Enter, and null means
    /// nothing is pending.
    /// </summary>
    private Holder<int> startupCategoryIndex;

    /// <summary>
    /// Saved scroll positions, keyed by category name for the main list and by name plus "/" plus
    /// index for horizontal lists, so returning to a category restores its position.
    /// </summary>
    private Dictionary<string, float> categoryNameToSongScrollPosition = new Dictionary<string, float>();

    private LoaderBehaviour loader;

    private bool hasReinitializedSongList;

    private FCAudioSession _audioSession;

    /// <summary>
    /// True from a search field change until EndedEditingSearchString runs; it is static, so other
    /// components can read it without a reference.
    /// </summary>
    public static bool typingSearch = false;

    public AnimateScreenTransition Transition
    {
        get
        {
            return this.transition;
        }
    }

    /// <summary>
    /// Creates the SongLoader object on first use and reuses it afterwards.
    /// </summary>
    private LoaderBehaviour Loader
    {
        get
        {
            if (this.loader == null)
            {
                this.loader = new GameObject("SongLoader").AddComponent<LoaderBehaviour>();
            }
            return this.loader;
        }
    }

    public GroupingPolicy Grouping
    {
        get
        {
            return this.grouping;
        }
    }

    public List<SongCategory> Categories
    {
        get
        {
            return this.categories;
        }
    }

    public List<SongCategory> HiddenCategories
    {
        get
        {
            return this.hiddenSearchCategories;
        }
    }

    public SongCategory Category
    {
        get
        {
            return this.category;
        }
        set
        {
            // The outgoing category's scroll positions are stored before the new value replaces
            // it.
            if (this.category != null && this.songListCollection != null)
            {
                this.categoryNameToSongScrollPosition[this.category.GetName()] = this.songListCollection.scrollList.ScrollPosition;
            }
            if (this.category != null && horizontalSongListCollections.Count > 0)
            {
                for (int j = 0; j < horizontalSongListCollections.Count; j++)
                    this.categoryNameToSongScrollPosition[this.category.GetName() + "/" + j] = horizontalSongListCollections[j].horizontalScrollList.ScrollPosition;
            }
            this.category = value;
            // Also requires MySongbookCategory to be non-null, so a null category set while there
            // is no songbook does not count as the songbook.
            bool isUsingMySongbookCategory = this.category == catalog.MySongbookCategory && catalog.MySongbookCategory != null;
            if (songListCollection != null)
            {
                if (this.editBar != null)
                {
                    this.editBar.SetActive(isUsingMySongbookCategory);
                }
                // The songbook layout moves the list's top edge down to make room for the edit bar
                // (offset -51 instead of -1).
                songListCollection.GetComponent<RectTransform>().offsetMax = new Vector2(0f, (!isUsingMySongbookCategory) ? -1 : -51);
                // The empty-songbook placeholder shows only when the songbook is selected, holds
                // no songs and the loading indicator is off.
                this.mySongbookDummy.SetActive(isUsingMySongbookCategory && catalog.MySongbookCategory.NumSongs() == 0 && !loadingIndicator.activeSelf);
                this.editToggle.isOn = (isUsingMySongbookCategory && isEditing);
                songListCollection.isEditing = (isUsingMySongbookCategory && isEditing);
            }
            if (this.myPlaylistDummy != null)
            {
                var isUsingMyPlaylistCategory = this.category == catalog.MyPlaylistCategory && catalog.MyPlaylistCategory != null;
                this.myPlaylistDummy.SetActive(isUsingMyPlaylistCategory && catalog.MyPlaylistCategory.NumSongs() == 0 && !loadingIndicator.activeSelf);
            }
            if (categoryListCollection != null && categoryListCollection.scrollList != null)
            {
                // Keeps the policy's index in step with the vertical category list's selection.
                policy.currentCategoryIndex = categoryListCollection.scrollList.SelectedPosition;
            }

            if (songListCollection != null)
            {
                // A null category shows an empty list instead of leaving the previous songs in
                // place.
                songListCollection.Songs = ((category != null) ? category.GetSongs() : new List<Song>());
                if (category != null)
                {
                    // Categories that have never been left start at scroll position 0.
                    songListCollection.scrollList.ScrollPosition = this.categoryNameToSongScrollPosition.GetOrDefault(this.category.GetName(), 0);
                }
            }
            if (horizontalSongListCollections.Count > 0)
            {
                for (int i = 0; i < horizontalSongListCollections.Count; i++)
                {
                    horizontalSongListCollections[i].Songs = ((category != null) ? category.GetSongs() : new List<Song>());
                    if (category != null)
                    {
                        horizontalSongListCollections[i].horizontalScrollList.ScrollPosition = this.categoryNameToSongScrollPosition.GetOrDefault(this.category.GetName() + "/" + i, 0);
                    }
                }
            }
        }
    }

    public IEnumerable<Song> Songs
    {
        get
        {
            return new SongEnumerator(this.categories);
        }
    }

    public IEnumerable<Song> HiddenSongs
    {
        get
        {
            return new SongEnumerator(this.hiddenSearchCategories);
        }
    }

    /// <summary>
    /// Counts distinct songIdInList values, so a song in two categories counts once; categories
    /// {a,b} and {b,c} give 3.
    /// </summary>
    public int SongCount
    {
        get
        {
            int count = 0;
            HashSet<string> songIds = new HashSet<string>();
            foreach (SongCategory songCategory in this.categories)
            {
                foreach (Song song in songCategory.GetSongs())
                {
                    if (!songIds.Contains(song.songIdInList))
                    {
                        songIds.Add(song.songIdInList);
                        count++;
                    }
                }
            }
            return count;
        }
    }

    /// <summary>
    /// Looks up the FCAudioSession on "Main Camera" on first use and caches it. While none is
    /// found, it searches again on each access.
    /// </summary>
    private FCAudioSession AudioSession
    {
        get
        {
            if (_audioSession == null)
            {
                var camera = GameObject.Find("Main Camera");
                _audioSession = camera != null ? camera.GetComponent<FCAudioSession>() : null;
            }
            return _audioSession;
        }
    }

    /// <summary>
    /// Binds to the catalog and to each list collection that is present, then starts the policy.
    /// The loading indicator stays on until the catalog supplies a non-empty category list.
    /// </summary>
    private void Start()
    {
        this.categories = this.catalog.Categories;
        this.hiddenSearchCategories = this.catalog.HiddenSearchCategories;
        this.catalog.onCatalogUpdate.AddListener(new UnityEngine.Events.UnityAction<List<SongCategory>>(this.OnCatalogUpdate));
        if (this.categoryListCollection != null)
        {
            this.categoryListCollection.OnCategorySelected += new Action<SongCategory>(this.OnSelectCategory);
        }
        if (this.horizontalCategoryListCollection != null)
        {
            this.horizontalCategoryListCollection.OnCategorySelected += new Action<SongCategory>(this.OnSelectCategory);
        }
        if (songListCollection != null)
        {
            songListCollection.OnSongSelected += new Action<Song>(this.OnSelectSong);
            songListCollection.OnSongDeleted += new Action<Song>(this.OnDeleteSong);
            songListCollection.ShouldLockSong = new SongListCollection.SongLock(this.ShouldLockSong);
            songListCollection.ShouldDimSong = new SongListCollection.SongLock(this.ShouldDimSong);
        }
        this.transition = base.gameObject.GetComponent<AnimateScreenTransition>();
        this.isStarted = true;
        this.policy.Begin(this);
        this.loadingIndicator.SetActive(this.categories.Count == 0);
    }

    /// <summary>
    /// A category index requested before Start is applied here once, then cleared. Premium status
    /// is refreshed one second after entering, unless Exit cancels it first.
    /// </summary>
    public override void Enter()
    {
        if (this.loadingPopup != null)
        {
            this.loadingPopup.SetActive(false);
        }
        this.policy.Enter(this);
        if (this.startupCategoryIndex != null)
        {
            this.SetSelectedCategoryIndex(this.startupCategoryIndex.value);
            this.startupCategoryIndex = null;
        }

        Invoke("DelayedOnEnable", 1f);
    }

    public override void Exit()
    {
        this.policy.Exit(this);
        CancelInvoke("DelayedOnEnable");
    }

    private void DelayedOnEnable()
    {
        AccessManager.UpdatePremiumStatus();
    }

    public List<SongListCollection> GetHorizontalCategories()
    {
        return horizontalSongListCollections;
    }

    /// <summary>
    /// Adding the same collection again is ignored, so its handlers are never attached twice.
    /// </summary>
    public void AddSongListCollection(SongListCollection collection)
    {
        if(horizontalSongListCollections == null)
        {
            horizontalSongListCollections = new List<SongListCollection>();
        }
        if (!horizontalSongListCollections.Contains(collection))
        {
            collection.OnSongSelected += new Action<Song>(this.OnSelectSong);
            collection.OnSongDeleted += new Action<Song>(this.OnDeleteSong);
            collection.ShouldLockSong = new SongListCollection.SongLock(this.ShouldLockSong);
            collection.ShouldDimSong = new SongListCollection.SongLock(this.ShouldDimSong);
            horizontalSongListCollections.Add(collection);
        }

    }

    /// <summary>
    /// Before Start only the field changes, and Start later calls Begin on whichever policy is set.
    /// After Start, the old policy is ended before the new one begins.
    /// </summary>
    public void SetPolicy(SongListPolicy policy)
    {
        if (policy != this.policy)
        {
            if (this.isStarted)
            {
                this.policy.End(this);
            }
            this.policy = policy;
            if (this.isStarted)
            {
                this.policy.Begin(this);
            }
        }
    }

    public void GoBack()
    {
        this.policy.GoBack(this);
    }

    /// <summary>
    /// Each list redraws its visible elements so the new editing state shows at once.
    /// </summary>
    public void SetEditing(bool editing)
    {
        this.isEditing = editing;
        if (this.songListCollection != null)
        {
            this.songListCollection.isEditing = editing;
            this.songListCollection.scrollList.UpdateElements();
        }

        if (horizontalSongListCollections.Count > 0)
        {
            for (int i = 0; i < horizontalSongListCollections.Count; i++)
            {
                horizontalSongListCollections[i].isEditing = editing;
                horizontalSongListCollections[i].horizontalScrollList.UpdateElements();
            }
        }
    }

    public void ToggleOnlyProSongs(bool isOn)
    {
        this.policy.onlyProSongs = isOn;
        this.policy.UpdateListCollections(this);
    }

    /// <summary>
    /// Turns the included list into excluded chords measured against ChordService.BasicChords. With
    /// basics {A,C,D} and chords {A}, C and D are excluded, and chords outside the basic set are
    /// never excluded this way.
    /// </summary>
    public void SetIncludedChords(IList<string> chords)
    {
        Utility.Log.Message("Set included chords " + chords.Count);
        this.policy.excludedChords.Clear();
        foreach (string item in ChordService.BasicChords)
        {
            if (!chords.Contains(item))
            {
                this.policy.excludedChords.Add(item);
            }
        }
        this.UpdateChordFilters();
    }

    /// <summary>
    /// Turning a chord on removes it from the excluded set; turning it off adds it.
    /// </summary>
    public void SetChordFilter(string chordName, bool isOn)
    {
        if (isOn)
        {
            if (this.policy.excludedChords.Contains(chordName))
            {
                this.policy.excludedChords.Remove(chordName);
            }
        }
        else
        {
            this.policy.excludedChords.Add(chordName);
        }
        this.UpdateChordFilters();
    }

    /// <summary>
    /// After refiltering, an empty selected category is swapped for the first category in the
    /// vertical list that still has songs. If no category has songs, the selection stays as it is.
    /// </summary>
    public void UpdateChordFilters()
    {
        this.policy.UpdateListCollections(this);
        this.filterStatusIndicator.SetActive(this.policy.excludedChords.Count > 0);
        if (this.Category != null && this.Category.NumSongs() == 0)
        {
            for (int i = 0; i < this.categoryListCollection.Categories.Count; i++)
            {
                if (this.categoryListCollection.Categories[i].NumSongs() > 0)
                {
                    this.Category = this.categoryListCollection.Categories[i];
                    this.policy.currentCategoryIndex = i;
                    if (this.categoryListCollection.scrollList != null)
                    {
                        this.categoryListCollection.scrollList.SelectedPosition = i;
                    }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Unlike UpdateChordFilters, it neither updates the filter indicator nor moves away from an
    /// empty category.
    /// </summary>
    public void ClearChordFilter()
    {
        this.policy.excludedChords.Clear();
        this.policy.UpdateListCollections(this);
    }

    public void EndedEditingSearchString(string str)
    {
        typingSearch = false;
    }

    /// <summary>
    /// The clear button is enabled from searchInputField's text, while the search term comes from
    /// the field passed in.
    /// </summary>
    public void SetSearchTermFromInputField(InputField field)
    {
        typingSearch = true;
        clearButton.naviInteractable = searchInputField.text.Length > 0;
        this.policy.searchTerm = field.text;
        this.policy.UpdateListCollections(this);
    }

    /// <summary>
    /// A slider value of exactly 1 groups by artist; any other value groups by category.
    /// </summary>
    public void OnGroupingChanged(float value)
    {
        this.grouping = (value == 1f ? GroupingPolicy.GroupByArtist : GroupingPolicy.GroupByCategory);
        this.policy.UpdateListCollections(this);
    }

    public void OnGroupingChanged(bool value)
    {
        this.grouping = (value ? GroupingPolicy.GroupByArtist : GroupingPolicy.GroupByCategory);
        this.policy.UpdateListCollections(this);
    }

    /// <summary>
    /// An empty update turns the loading indicator back on.
    /// </summary>
    public void OnCatalogUpdate(List<SongCategory> categories)
    {
        this.loadingIndicator.SetActive(categories.Count == 0);
        this.categories = categories;
        this.policy.UpdateListCollections(this);
    }

    /// <summary>
    /// Once started, index must be valid for the vertical category list's Categories.
    /// </summary>
    public void SetSelectedCategoryIndex(int index)
    {
        this.policy.currentCategoryIndex = index;
        if (this.isStarted)
        {
            if (this.categoryListCollection.scrollList != null)
            {
                this.categoryListCollection.scrollList.SelectedPosition = index;
            }
            this.OnSelectCategory(this.categoryListCollection.Categories[index]);
        }
        else
        {
            this.startupCategoryIndex = new Holder<int>(index);
        }
    }

    /// <summary>
    /// Reselecting the current category is ignored, so its scroll positions are neither saved nor
    /// restored.
    /// </summary>
    private void OnSelectCategory(SongCategory category)
    {
        if (category != this.Category)
        {
            Utility.Log.Message("Selected category " + ((category != null) ? category.GetName() : "none"));
            this.Category = category;
        }
    }

    /// <summary>
    /// Loads the song without asking the policy's ShouldLoadSong.
    /// </summary>
    public void ForceSongLoad(Song song)
    {
        this.LoadSong(song);
    }

    private void OnSelectSong(Song song)
    {
        if (this.policy.ShouldLoadSong(this, this.Category, song))
        {
            this.LoadSong(song);
        }
    }

    private void LoadSong(Song song)
    {
        this.Loader.StartCoroutine(this.LoadSongCoroutine(song));
    }

    /// <summary>
    /// Shows the loading overlay and waits one frame before asking the catalog. On success the song
    /// becomes CurrentSong and activation continues in DelayedSongActivation. On failure the
    /// overlay is replaced by an error popup and onCancelLoadSong is raised.
    /// </summary>
    private IEnumerator LoadSongCoroutine(Song song)
    {
        this.onWillLoadSong.Invoke(song);
        OverlayController.Instance.ShowOverlay(OverlayType.Loading, string.Empty, string.Empty, string.Empty, string.Empty,"OK",string.Empty,false);
        yield return null;
        this.catalog.RequestSong(song, delegate(Song playbackSong)
        {
            CurrentSong.song = playbackSong;
            CurrentSong.isPreview = catalog.ShouldPreview(playbackSong);

            // In test group B, each non-preview play uses up one trial play.
            if (ABTestUtils.Instance.CurrentTestGroup == ABTestUtils.TestGroup.B && !CurrentSong.isPreview)
            {
                AccessManager.TrialSongPlays--;
            }
            Loader.StartCoroutine(this.DelayedSongActivation());
            if (this.loadingPopup != null)
            {
                this.loadingPopup.SetActive(true);
            }
            return;
        }, delegate
        {
            OverlayController.Instance.Dismiss();
            OverlayController.Instance.ShowOverlay(OverlayType.Standard, "songbook_songlist_error_popup", string.Empty, LocalizationFromScriptUtil.TryGetLocalizationForTerm("SongList_Unable to load song._Please try again later.", "Unable to load song. Please try again later."), string.Empty, "OK", string.Empty, false, null, null, null, () => { OverlayController.Instance.Dismiss(); });
            this.onCancelLoadSong.Invoke(song);
        });
    }

    public void FavoriteSong()
    {
    }

    /// <summary>
    /// When the songbook becomes empty, edit mode is switched off through the toggle.
    /// </summary>
    private void OnDeleteSong(Song song)
    {
        this.catalog.RemoveSongFromMySongbook(song);
        if (this.catalog.MySongbookCategory != null && this.catalog.MySongbookCategory.NumSongs() == 0)
        {
            this.editToggle.isOn = false;
        }
    }

    /// <summary>
    /// Waits one more frame, then builds the song in the audio session if a session exists. If that
    /// throws, an error popup is shown and the coroutine stops, so no selection events or
    /// transition happen. Otherwise the finally block dismisses the loading overlay.
    /// </summary>
    private IEnumerator DelayedSongActivation()
    {
        yield return null;

        bool loadFailed = false;
        try
        {
            // Uses UnityEngine.Object's bool conversion, which is false when no session was found
            // or it has been destroyed.
            bool hasAudioSession = this.AudioSession;
            if (hasAudioSession)
            {
                this.AudioSession.createSong(CurrentSong.song);
            }
        }
        catch (Exception ex)
        {
            Utility.Log.Warning(ex.Message + "\n\n" + ex.StackTrace + "\n");
            loadFailed = true;
            OverlayController.Instance.Dismiss();
            OverlayController.Instance.ShowOverlay(OverlayType.Standard, "songbook_song_list_error_popup", string.Empty, LocalizationFromScriptUtil.TryGetLocalizationForTerm("SongList_Unable to load song._Please try again later.", "Unable to load song. Please try again later."), string.Empty, "OK", string.Empty, false, null, null, null, () => { OverlayController.Instance.Dismiss(); });
            yield break;
        }
        finally
        {
            if (!loadFailed)
            {
                OverlayController.Instance.Dismiss();
            }
        }

        this.onSongSelected.Invoke(CurrentSong.song);
        this.onDidLoadSong.Invoke(CurrentSong.song);
        // transitionToPlayer takes priority; the transition component is used only when it is
        // unset.
        if (transitionToPlayer != null)
        {
            transitionToPlayer.Invoke();
        }
        else if (this.transition != null)
        {
            this.transition.Transition();
        }

        this.onTransitionToSongPlayer.Invoke();

        if (this.playlistSongChanger != null && policy.EnablePlaylist)
        {
            // The playlist song changer is enabled only when category index 0 is selected.
            this.playlistSongChanger.IsEnabled = (this.policy.currentCategoryIndex == 0);
        }

        // Every started song is logged as an analytics event, and a song started while a search
        // term is set is logged again with that term.
        MellevelAnalytics.Instance().FlurryLogEvent("SongStarted", new Dictionary<string, string>
        {
            {
                "song",
                CurrentSong.song.title
            },
            {
                "artist",
                CurrentSong.song.artist
            }
        });
        if (policy != null && policy.searchTerm != null && policy.searchTerm.Length > 0)
        {
            MellevelAnalytics.Instance().FlurryLogEvent("SongFoundThroughSearch", new Dictionary<string, string>
            {
                {
                    "searchTerm",
                    policy.searchTerm
                }
            });
        }
    }

    /// <summary>
    /// The lock and dim checks pass the current category to the policy, and are handed to each list
    /// collection as delegates.
    /// </summary>
    private bool ShouldLockSong(Song song)
    {
        return this.policy.ShouldLockSong(this, Category, song);
    }

    private bool ShouldDimSong(Song song)
    {
        return this.policy.ShouldDimSong(this, Category, song);
    }
}
