/*
 * Base for strategies that decide how the song list controller groups, filters and gates songs. It
 * holds the shared filter state (search term, excluded chords, pro-only flag, selected category
 * index) that the controller writes and UpdateListCollections reads. Begin pushes this state into
 * the controller's filter popup and list collections. SetCategories installs a built category list
 * and selects one category by name, and the static helpers build category lists from songs. The
 * controller calls End and Begin around a policy switch, and Enter and Exit as its screen state
 * changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Utility;

public abstract class SongListPolicy : MonoBehaviour
{
    /// <summary>
    /// Selected category index, written both by the controller and by SetCategories.
    /// </summary>
    [HideInInspector]
    public int currentCategoryIndex;

    /// <summary>
    /// Not read in this class; the controller sets it before calling UpdateListCollections.
    /// </summary>
    [HideInInspector]
    public bool onlyProSongs;

    /// <summary>
    /// An empty string means no search filter (see HasSearchFilter).
    /// </summary>
    [HideInInspector]
    public string searchTerm = string.Empty;

    [SerializeField]
    private bool enableSongbook = true;

    [SerializeField]
    private bool enablePlaylist = true;

    [SerializeField]
    private bool showProIndicator = true;

    public UnityEvent onGoBack;

    /// <summary>
    /// Chords whose songs are filtered out; an empty set means no chord filter, and adding a chord
    /// twice has no effect.
    /// </summary>
    public HashSet<string> excludedChords = new HashSet<string>();

    public virtual bool HasChordFilter
    {
        get
        {
            return excludedChords.Count > 0;
        }
    }

    public virtual bool HasSearchFilter
    {
        get
        {
            return searchTerm.Length > 0;
        }
    }

    public virtual bool ShowProIndicator
    {
        get
        {
            return showProIndicator;
        }
    }

    public virtual bool EnableSongbook
    {
        get
        {
            return enableSongbook;
        }
    }

    public virtual bool EnablePlaylist
    {
        get
        {
            return enablePlaylist;
        }
    }

    /// <summary>
    /// The controller calls this after every filter, grouping or catalog change to rebuild its
    /// lists.
    /// </summary>
    public abstract void UpdateListCollections(SongListController controller);

    /// <summary>
    /// Clears the search and chord filters but leaves onlyProSongs and currentCategoryIndex
    /// unchanged.
    /// </summary>
    public virtual void Reset()
    {
        this.searchTerm = string.Empty;
        this.excludedChords.Clear();
    }

    /// <summary>
    /// Resets the filter popup and then switches off each excluded chord, so the popup matches
    /// excludedChords. It then applies the playlist and pro-indicator settings to the main list and
    /// to every horizontal list.
    /// </summary>
    public virtual void Begin(SongListController controller)
    {
        if (controller.filterPopup != null)
        {
            controller.filterPopup.ResetChordFilter();
            foreach (string chord in this.excludedChords)
            {
                controller.filterPopup.SetChordFilter(chord, false);
            }
        }

        if (controller.songListCollection != null)
        {
            controller.songListCollection.isPlaylistEnabled = EnablePlaylist;
            controller.songListCollection.showProIndicator = ShowProIndicator;
        }


        List<SongListCollection> horizontalScrollList = controller.GetHorizontalCategories();
        if(horizontalScrollList != null && horizontalScrollList.Count > 0)
        {
            for (int i = 0; i < horizontalScrollList.Count; i++)
            {
                horizontalScrollList[i].isPlaylistEnabled = EnablePlaylist;
                horizontalScrollList[i].showProIndicator = ShowProIndicator;
            }
        }
    }

    public virtual void End(SongListController controller)
    {
    }

    public virtual void Enter(SongListController controller)
    {
    }

    public virtual void Exit(SongListController controller)
    {
    }

    /// <summary>
    /// The default back behaviour only raises onGoBack.
    /// </summary>
    public virtual void GoBack(SongListController controller)
    {
        this.onGoBack.Invoke();
    }

    /// <summary>
    /// The defaults load every song, lock and dim none, and display every category; subclasses
    /// override them to gate songs.
    /// </summary>
    public virtual bool ShouldLoadSong(SongListController controller, SongCategory category, Song song)
    {
        return true;
    }

    public virtual bool ShouldLockSong(SongListController controller, SongCategory category, Song song)
    {
        return false;
    }

    public virtual bool ShouldDimSong(SongListController controller, SongCategory category, Song song)
    {
        return false;
    }

    public virtual bool ShouldDisplayCategory(SongListController controller, SongCategory category)
    {
        return true;
    }

    /// <summary>
    /// activeCategory is matched by name. When nothing matches, FindIndex gives -1 and Math.Max
    /// turns it into 0, so the first category is selected. When both category lists exist, the
    /// index computed for the vertical list is the one kept.
    /// </summary>
    protected void SetCategories(SongListController controller, List<SongCategory> categories, string activeCategory)
    {
        if(controller.horizontalCategoryListCollection != null)
        {
            this.currentCategoryIndex = Math.Max(0, categories.FindIndex(delegate (SongCategory category)
            {
                return category.GetName() == activeCategory;
            }));
            controller.horizontalCategoryListCollection.scrollList.SelectedPosition = this.currentCategoryIndex;
            controller.horizontalCategoryListCollection.Categories = categories;
        }

        if (controller.categoryListCollection != null)
        {
            controller.categoryListCollection.Categories = categories;
            this.currentCategoryIndex = Math.Max(0, categories.FindIndex(delegate(SongCategory category)
            {
                return category.GetName() == activeCategory;
            }));
            if (controller.categoryListCollection.scrollList != null)
            {
                controller.categoryListCollection.scrollList.SelectedPosition = this.currentCategoryIndex;
            }
        }
        // Assigning Category runs the controller's setter, which saves scroll positions and
        // refreshes the song lists; with no categories it is set to null.
        controller.Category = ((categories.Count > 0) ? categories[this.currentCategoryIndex] : null);
        if (controller.filterPopup != null)
        {
            // The found count is the controller's SongCount, which counts each songIdInList once
            // across the controller's categories.
            controller.filterPopup.SetFoundSongs(controller.SongCount);
        }
    }

    /// <summary>
    /// Groups songs by the first character of the artist's sortable title. A letter gives its
    /// upper-case form, so artists starting with "b" and "B" share "B"; anything else goes under
    /// "#".
    /// </summary>
    protected static List<SongCategory> AlphabetCategories(IEnumerable<Song> songs)
    {
        Dictionary<string, SongCategory> categoriesByInitial = new Dictionary<string, SongCategory>();
        List<SongCategory> list = new List<SongCategory>();
        foreach (Song song in songs)
        {
            string artist = song.artist.SortableTitle();
            string initial = char.IsLetter(artist, 0) ? artist.Substring(0, 1).ToUpper() : "#";
            if (!categoriesByInitial.ContainsKey(initial))
            {
                SongCategory songCategory = new SongCategory();
                songCategory.SetName(initial);
                songCategory.SetDownloaded(false);
                songCategory.isFreeCategory = false;
                categoriesByInitial.Add(initial, songCategory);
            }
            categoriesByInitial[initial].AddSong(song);
        }
        List<string> initials = new List<string>(categoriesByInitial.Keys);
        // Puts "#" last and orders the letters by string comparison; each bucket is then ordered
        // by artist.
        initials.Sort(delegate (string lhs, string rhs)
        {
            if (lhs == "#")
            {
                return 1;
            }
            if (rhs == "#")
            {
                return -1;
            }
            return lhs.CompareTo(rhs);
        });
        foreach (string initial in initials)
        {
            SongCategory initialCategory = categoriesByInitial[initial];
            initialCategory.OrderCategoryByArtist();
            list.Add(initialCategory);
        }
        return list;
    }

    /// <summary>
    /// Wraps all the given songs, in input order, in one "Search results" category; an empty input
    /// still yields a list holding one empty category.
    /// </summary>
    protected static List<SongCategory> SearchResultCategories(IEnumerable<Song> songs)
    {
        SongCategory songCategory = new SongCategory();
        songCategory.SetName("Search results");
        songCategory.SetDownloaded(false);
        songCategory.isFreeCategory = false;
        foreach (Song song in songs)
        {
            songCategory.AddSong(song);
        }
        List<SongCategory> list = new List<SongCategory>();
        list.Add(songCategory);
        return list;
    }
}
