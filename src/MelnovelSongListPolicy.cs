/*
 * Song-list policy that gates songs by the chords the player has available. UpdateListCollections
 * rebuilds per-song lock and dim maps: a playground song that uses chords outside AvailableChords
 * is dimmed but playable, and such a song in any other category is locked. ShouldLoadSong reads
 * those maps. It shows a locked overlay that highlights the lesson path button, or, for the first
 * dimmed song, a one-time explanation with a play option. Setting AvailableChords defers the
 * rebuild to the next Enter.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MelnovelSongListPolicy : SongListPolicy {

    /// <summary>
    /// PlayerProfile key that records that the dimmed-playground explanation was shown, so it
    /// appears once per profile.
    /// </summary>
    private const string HasExplainedDimmedPlaygroundSongsKey =
            "playground_song_prompt_seen";

    /// <summary>
    /// Names matched exactly but without regard to case by IsPlaygroundCategory.
    /// </summary>
    private static readonly List<string> PlaygroundCategoryNames = new List<string> {
        "playground", "christmas songs"
    };

    public RectTransform lessonPathButton;

    /// <summary>
    /// Keyed by songIdInList and filled by UpdateListCollections. ShouldLockSong and ShouldDimSong
    /// read these maps and throw for any id the last update did not cover.
    /// </summary>
    private Dictionary<string, bool> songToLock = new Dictionary<string, bool>();
    private Dictionary<string, bool> songToDim = new Dictionary<string, bool>();

    private IList<string> availableChords = new List<string>();
    private bool availableChordsNeedUpdate;

    /// <summary>
    /// The setter only marks a rebuild as needed. Enter applies it, so a change made while the list
    /// is showing takes effect on the next Enter.
    /// </summary>
    public IList<string> AvailableChords {
        get { return availableChords; }
        set {
            availableChords = value;
            availableChordsNeedUpdate = true;
        }
    }

    public override void Begin(SongListController controller) {
        base.Begin(controller);

        controller.transitionToPlayer = () => {
            controller.Transition.Transition();
        };

        controller.searchBar.SetActive(true);

        // The clear button starts enabled only when a search term is already typed.
        controller.clearButton.naviInteractable = controller.searchInputField.text.Length > 0;

        UpdateListCollections(controller);
    }

    public override void Enter(SongListController controller) {
        Debug.Log("Melnovel Song List Enter");

        base.Enter(controller);

        if (availableChordsNeedUpdate) {
            availableChordsNeedUpdate = false;
            UpdateListCollections(controller);
        }
    }

    public override void Exit(SongListController controller) {
        if (controller.searchInputField.text != string.Empty) {
            controller.searchInputField.text = string.Empty;
        }

        base.Exit(controller);
    }

    public override bool ShouldLoadSong(
            SongListController controller, SongCategory category, Song song) {
        // Locked takes precedence over dimmed. Returning false stops the normal load; a dimmed
        // song is then loaded only through ForceSongLoad from the overlay's confirm button.
        if (ShouldLockSong(controller, category, song)) {
            OverlayController.Instance.ShowOverlay(
                OverlayType.Standard,
                "compose_song_chords_locked_popup",
                description: ComposeSongChordsLockedMessage(song),
                confirmButtonText: "OK",
                onConfirmButtonPressed: () => {
                    Highlighter.HighlighterOptions options =
                            new Highlighter.HighlighterOptions();
                    options.stayOnTopOfAll = true;
                    options.timeToShow = 1f;
                    Highlighter.ShowHighlight(lessonPathButton, options);
                    OverlayController.Instance.Dismiss();
                }
            );

            return false;
        } else if (ShouldDimSong(controller, category, song)
                && !PlayerProfile.GetBool(HasExplainedDimmedPlaygroundSongsKey)) {
            // The flag is set right after the overlay is shown, so later dimmed songs load
            // directly whichever button is pressed.
            OverlayController.Instance.ShowOverlay(
                    OverlayType.Standard,
                    "compose_playground_song_chords_locked_popup",
                    description: ComposePlaygroundSongChordsLockedMessage(song),
                    confirmButtonText: "PLAY SONG",
                    subButtonText: "CANCEL",
                    onConfirmButtonPressed: () => {
                        OverlayController.Instance.Dismiss();
                        controller.ForceSongLoad(song);
                    },
                    onSubButtonPressed: () => {
                        Highlighter.HighlighterOptions options =
                                new Highlighter.HighlighterOptions();
                        options.stayOnTopOfAll = true;
                        options.timeToShow = 1f;
                        Highlighter.ShowHighlight(lessonPathButton, options);
                        OverlayController.Instance.Dismiss();
                    }
            );

            PlayerProfile.SetBool(HasExplainedDimmedPlaygroundSongsKey, true);
            return false;
        }
        return true;
    }

    public override bool ShouldLockSong(
            SongListController controller, SongCategory category, Song song) {
        return songToLock[song.songIdInList];
    }

    public override bool ShouldDimSong(
            SongListController controller, SongCategory category, Song song) {
        return songToDim[song.songIdInList];
    }

    public override void UpdateListCollections(SongListController controller) {
        Debug.Log("Melnovel songlist Update");
        bool hasSearchFilter = HasSearchFilter;
        string prevCategory = controller.Category != null
                ? controller.Category.GetName() : null;
        List<SongCategory> newCategories = new List<SongCategory>();

        // A set gives fast chord lookups in IsLockedSong across every song of every category.
        var availableChordsSet = new HashSet<string>(availableChords);

        songToLock.Clear();
        foreach (SongCategory category in controller.Categories) {
            foreach (Song song in category.GetAllSongs()) {
                // A category counts as playground when its lowercased name starts with
                // "playground" or exactly matches a listed name. For example, "Playground Rock"
                // matches by prefix and "Christmas Songs" matches by the list.
                if (category.GetName().ToLower().StartsWith("playground")
                        || IsPlaygroundCategory(category)) {
                    songToLock[song.songIdInList] = false;
                    songToDim[song.songIdInList] = IsLockedSong(song, availableChordsSet);
                } else {
                    songToLock[song.songIdInList] = IsLockedSong(song, availableChordsSet);
                    songToDim[song.songIdInList] = false;
                }
            }

            // Categories are filtered by search term and the pro flag only. An empty chord
            // exclusion list is passed, so locked songs stay listed instead of being filtered out.
            category.SetFilter(searchTerm, new List<string>(), onlyProSongs);
        }

        newCategories.AddRange(controller.Categories);

        // With a search, categories left without matching songs are dropped. Without one, the
        // playlist category is filtered and placed first.
        if (HasSearchFilter) {
            newCategories = new List<SongCategory>(
                SongCatalog.FilterEmpty(newCategories));
        }

        if (!hasSearchFilter) {
            if (EnablePlaylist && controller.catalog.MyPlaylistCategory != null) {
                controller.catalog.MyPlaylistCategory.SetFilter(
                        searchTerm, excludedChords, onlyProSongs);
            }

            newCategories = AugmentCategories(newCategories, controller);
        }

        SetCategories(controller, newCategories, prevCategory);
    }

    /// <summary>
    /// Places the playlist category ahead of the catalog categories when it is enabled and present.
    /// </summary>
    protected virtual List<SongCategory> AugmentCategories(
            IEnumerable<SongCategory> categories, SongListController controller) {
        List<SongCategory> augmented = new List<SongCategory>();
        if (EnablePlaylist && controller.catalog.MyPlaylistCategory != null) {
            augmented.Add(controller.catalog.MyPlaylistCategory);
        }
        augmented.AddRange(categories);
        return augmented;
    }

    /// <summary>
    /// A song is locked when any of its chords is outside the set, so a song with no chords is
    /// never locked.
    /// </summary>
    private bool IsLockedSong(Song song, HashSet<string> availableChords) {
        foreach (string chord in song.chordNames) {
            if (!availableChords.Contains(chord)) {
                return true;
            }
        }
        return false;
    }

    private bool IsPlaygroundCategory(SongCategory category) {
        foreach (string name in MelnovelSongListPolicy.PlaygroundCategoryNames) {
            if (name.Equals(category.GetName(),
                    System.StringComparison.OrdinalIgnoreCase)) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The song's missing chords are listed in sorted order. For example, chords G, Am and C with
    /// only C available give "Learn chords Am and G on the Learning Path to unlock this song."
    /// </summary>
    private string ComposeSongChordsLockedMessage(Song song) {
        List<string> missingChords = new List<string>();
        foreach (string chord in song.chordNames) {
            if (!availableChords.Contains(chord)) {
                missingChords.Add(chord);
            }
        }
        missingChords.Sort();

        string message = "This song is a part of " + song.originalCategory + ". Learn chord";
        if (missingChords.Count > 1) {
            message += "s ";
        } else {
            message += " ";
        }
        message += FormatChordListString(missingChords) + " on the Learning Path to unlock this song.";

        return message;
    }

    /// <summary>
    /// Builds the same sorted list of missing chords as the locked message, worded for playground
    /// songs that can still be played.
    /// </summary>
    private string ComposePlaygroundSongChordsLockedMessage(Song song) {
        List<string> missingChords = new List<string>();
        foreach (string chord in song.chordNames) {
            if (!availableChords.Contains(chord)) {
                missingChords.Add(chord);
            }
        }
        missingChords.Sort();

        string message = "Dimmed songs in playground contain chords you have not yet unlocked"
                + " on the learning path. This song contains chord";
        if (missingChords.Count > 1) {
            message += "s ";
        } else {
            message += " ";
        }
        message += FormatChordListString(missingChords) + ". You can still play the song.";

        return message;
    }

    /// <summary>
    /// Joins the chords with commas and puts "and" before the last one. For example, [A, B, C]
    /// gives "A, B and C", a single chord gives itself and an empty list gives an empty string.
    /// </summary>
    private static string FormatChordListString(IList<string> chords) {
        string list = string.Empty;
        for (int i = 0; i < chords.Count; i++) {
            if (i < chords.Count - 2) {
                list += chords[i] + ", ";
            } else if (i == chords.Count - 2) {
                list += chords[i] + " and ";
            } else if (i == chords.Count - 1) {
                list += chords[i];
            }
        }
        return list;
    }
}
