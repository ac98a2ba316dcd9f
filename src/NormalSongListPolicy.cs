/*
 * Default song-list policy. It builds the shown categories from search results, from alphabetical
 * artist groups or from the catalog's own categories, and applies the current search, chord and
 * pro filters to them. When no search is active and they are enabled, the songbook and playlist
 * categories are put in front. Songbook songs that the catalog marks for preview are locked;
 * loading one shows a full-access prompt whose yes button raises onRequestUnlock. The first update
 * with a non-empty catalog may preselect a default category.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class NormalSongListPolicy : SongListPolicy {

    [Tooltip("Preselects this category when my songbook is empty or disabled."
            + " Indexing starts from the first catalog category")]
    public int defaultCategoryIndex;

    /// <summary>
    /// Ensures the default-category preselection runs at most once per policy instance.
    /// </summary>
    private bool hasInitializedCategoryListSelection = false;

    public UnityEvent onRequestUnlock;

    public override void Begin(SongListController controller) {
        base.Begin(controller);

        // Without a Transition, the controller keeps its existing transitionToPlayer.
        if (controller.Transition != null) {
            controller.transitionToPlayer = () => {
                controller.Transition.Transition();
            };
        }

        controller.searchBar.SetActive(true);

        controller.clearButton.naviInteractable = controller.searchInputField.text.Length > 0;

        UpdateListCollections(controller);
    }

    public override void Enter(SongListController controller) {
        base.Enter(controller);

        // The filter indicator is shown on entry whenever a chord filter is active.
        controller.filterStatusIndicator.SetActive(HasChordFilter);
    }

    public override void Exit(SongListController controller) {
        if (controller.searchInputField.text != string.Empty) {
            controller.searchInputField.text = string.Empty;
        }

        base.Exit(controller);
    }

    public override bool ShouldLoadSong(
            SongListController controller, SongCategory category, Song song) {
        if (ShouldLockSong(controller, category, song)) {
            OverlayController.Instance.ShowOverlay(
                OverlayType.Standard,
                "song_list_fullAccess_popup",
                description: LocalizationFromScriptUtil.TryGetLocalizationForTerm(
                    "UserPrompt_QueryFullAccess",
                    "Get Full Access to unlock this song"),
                confirmButtonText: LocalizationFromScriptUtil.TryGetLocalizationForTerm(
                    "ButtonOption_YES", "Yes"),
                subButtonText: LocalizationFromScriptUtil.TryGetLocalizationForTerm(
                    "ButtonOption_NO", "No, maybe later"),
                onConfirmButtonPressed: () => {
                    onRequestUnlock.Invoke();
                    OverlayController.Instance.Dismiss();
                },
                onSubButtonPressed: () => {
                    OverlayController.Instance.Dismiss();
                }
            );

            return false;
        }
        return true;
    }

    public override bool ShouldLockSong(
            SongListController controller, SongCategory category, Song song) {
        // Only songbook entries are locked, so the same song reached through another category
        // loads normally.
        return controller.catalog.ShouldPreview(song)
                && controller.catalog.MySongbookCategory != null
                && category == controller.catalog.MySongbookCategory;
    }

    public override void UpdateListCollections(SongListController controller) {
        string prevCategory = controller.Category != null
                ? controller.Category.GetName() : null;

        List<SongCategory> newCategories = null;
        bool hasSearchFilter = HasSearchFilter;
        bool isGroupingByArtist = controller.Grouping
                == SongListController.GroupingPolicy.GroupByArtist;
        // Search results replace everything else. Without a search, grouping by artist picks
        // alphabetical categories over catalog categories, and ShouldDisplayCategory can leave
        // catalog categories out.
        if (hasSearchFilter) {
            newCategories = SearchResultCategories(controller.Songs);
        } else {
            if (isGroupingByArtist) {
                newCategories = AlphabetCategories(controller.Songs);
            } else {
                newCategories = new List<SongCategory>();
                foreach (SongCategory category in controller.catalog.Categories) {
                    if (ShouldDisplayCategory(controller, category)) {
                        newCategories.Add(category);
                    }
                }
            }
        }

        // Filters are set on every built category before the FilterEmpty call below.
        foreach (SongCategory category in newCategories) {
            category.SetFilter(searchTerm, excludedChords, onlyProSongs);
        }

        if (!hasSearchFilter) {
            // With a chord filter, FilterEmpty runs over the filtered categories. The songbook and
            // playlist are filtered separately because they are prepended only after this step.
            if (HasChordFilter) {
                newCategories = new List<SongCategory>(SongCatalog.FilterEmpty(newCategories));
            }

            if (EnableSongbook && controller.catalog.MySongbookCategory != null) {
                controller.catalog.MySongbookCategory.SetFilter(
                        searchTerm, excludedChords, onlyProSongs);
            }
            if (EnablePlaylist && controller.catalog.MyPlaylistCategory != null) {
                controller.catalog.MyPlaylistCategory.SetFilter(
                        searchTerm, excludedChords, onlyProSongs);
            }

            newCategories = AugmentCategories(newCategories, controller);
        }

        SetCategories(controller, newCategories, prevCategory);

        // Preselection runs only when the songbook is disabled, missing or has no songs. The index
        // is shifted past the prepended songbook and playlist, so defaultCategoryIndex 1 with both
        // present selects index 3. It is used only when the catalog category count is at least
        // that index.
        if (!hasInitializedCategoryListSelection
                && controller.catalog.Categories.Count > 0) {
            //preselect a category when the catalog is new
            if (!EnableSongbook || controller.catalog.MySongbookCategory == null
                    || controller.catalog.MySongbookCategory.NumSongs() == 0) {
                int idx = defaultCategoryIndex;
                if (EnableSongbook && controller.catalog.MySongbookCategory != null) {
                    ++idx;
                }
                if (EnablePlaylist && controller.catalog.MyPlaylistCategory != null) {
                    ++idx;
                }
                if (controller.catalog.Categories.Count >= idx) {
                    controller.SetSelectedCategoryIndex(idx);
                }
            }
            // Set even when no category was selected, so the preselection never runs on a later
            // update.
            hasInitializedCategoryListSelection = true;
        }
    }

    /// <summary>
    /// The order is songbook, then playlist, then the given categories. The method is virtual, so
    /// subclasses can insert further categories.
    /// </summary>
    protected virtual List<SongCategory> AugmentCategories(
            IEnumerable<SongCategory> categories, SongListController controller) {
        List<SongCategory> augmented = new List<SongCategory>();

        if (EnableSongbook && controller.catalog.MySongbookCategory != null) {
            augmented.Add(controller.catalog.MySongbookCategory);
        }
        if (EnablePlaylist && controller.catalog.MyPlaylistCategory != null) {
            augmented.Add(controller.catalog.MyPlaylistCategory);
        }

        augmented.AddRange(categories);

        return augmented;
    }
}
