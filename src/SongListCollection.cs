/*
 * Supplies songs to a vertical and/or horizontal scroll list, and maps row index events back to
 * Song objects for OnSongSelected and OnSongDeleted. SetupElement styles each row from song flags,
 * AppConfig switches, the lock and dim callbacks, and self-assessment stars; rows redraw when
 * assessments change. GetInitials builds and caches a map from each leading character to the first
 * row starting with it, which the quick-jump list reads. The cache is rebuilt only after Songs is
 * assigned while a scroll list is attached.
 */
using System;
using System.Collections.Generic;
using Modules.Config;
using UnityEngine;

public class SongListCollection : ListCollection {
    /// <summary>
    /// Returns true when the song should be locked, or dimmed, depending on which field holds it.
    /// </summary>
    public delegate bool SongLock(Song song);

    /// <summary>
    /// Filter to select which songs to interact with.
    /// </summary>
    public SongLock ShouldLockSong = null;

    /// <summary>
    /// Filter to select which get dimmed.
    /// </summary>
    public SongLock ShouldDimSong = null;

    /// <summary>
    /// Action to be performed when a song is selected.
    /// </summary>
    public Action<Song> OnSongSelected;

    public Action<Song> OnSongDeleted;

    private List<Song> songs = null;
    private SortedList<char, int> cachedInitials = null;

    public bool showProIndicator = true;
    public bool isPlaylistEnabled = true;

    private bool songlistReset = true;
    /// <summary>
    /// The first ten characters are digits, which GetInitials folds into '#'.
    /// </summary>
    private string allowedCharacters = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZÅÄÖ";

    public IList<Song> Songs {
        get { return songs; }
        set {
            // Copied, then both attached lists rebuild from the top and the initials cache is
            // marked stale.
            songs = new List<Song>(value);

            // Requires resetting
            if (scrollList != null) {
                songlistReset = true;
                scrollList.RebuildListFromPosition(0);
            }
            if (horizontalScrollList != null) {
                songlistReset = true;
                horizontalScrollList.RebuildListFromPosition(0);
            }
        }
    }

    private void Start () {
        OnElementSelectedWithIndex += (int index) => {
            if (OnSongSelected != null) {
                OnSongSelected(songs[index]);
            }
        };

        OnElementDeletedWithIndex += (int index) => {
            if (OnSongDeleted != null) {
                OnSongDeleted(songs[index]);
            }
        };

        if (SelfAssessmentManager.Instance != null)
        {
            SelfAssessmentManager.Instance.onAssessmentsChanged.AddListener(OnAssessmentsChanged);
        }
    }

    private void OnAssessmentsChanged () {
        scrollList.UpdateElements();
    }

    /// <summary>
    /// Removes the listener added in Start.
    /// </summary>
    private void OnDestroy () {
        if (SelfAssessmentManager.Instance != null) {
            SelfAssessmentManager.Instance.onAssessmentsChanged.RemoveListener(OnAssessmentsChanged);
        }
    }

    public override SortedList<char, int> GetInitials () {
        if (songlistReset) {
            cachedInitials = new SortedList<char, int>();

            if (songs != null) {
                for (int i = 0; i < songs.Count; i++) {
                    // Leading characters outside the allowed set are skipped. Titles "ABBA hit",
                    // "abc", "'79" and "Ölet" give A→0, #→2 and Ö→3, and a title with no allowed
                    // character gets no entry.
                    string title = songs[i].title.Trim().ToUpper();

                    int firstIndex = title.IndexOfAny(allowedCharacters.ToCharArray());
                    if (firstIndex < 0)
                        continue;

                    char firstChar = title[firstIndex];

                    if (allowedCharacters.IndexOf(firstChar) < 10) {
                        firstChar = '#';
                    }

                    // Only the first row index per initial is kept.
                    if (!cachedInitials.ContainsKey(firstChar))
                        cachedInitials.Add(firstChar, i);
                }
            }
            songlistReset = false;
        }
        return cachedInitials;
    }

    protected override void SetupElement (ListElement element, int position) {
        base.SetupElement(element, position);

        Song song = songs[position];

        // Only one tag branch runs: the new tag wins over colour chords, which wins over the pro
        // indicator.
        if (song.isNew && AppConfig.SongbookOption.EnableNewSongTag) {
            element.isProSongElement = false;
            element.IsNewSongElement = true;
        } else if (song.isColorChords && AppConfig.SongbookOption.EnableColorChordsTag) {
            element.IsColorChordsSongElement = true;
        } else {
            element.IsNewSongElement = false;
            element.IsColorChordsSongElement = false;
            element.isProSongElement = song.chordLevel == ChordLevel.Advanced && showProIndicator && AppConfig.SongbookOption.EnableProChordsTag;
        }

        // With no lock callback, every row is interactable.
        element.IsInteractable = ShouldLockSong != null ? !ShouldLockSong(song) : true;

        // Dimming applies only to rows that are not locked.
        if (element.IsInteractable && ShouldDimSong != null && ShouldDimSong(song)) {
            element.SetStyle(ListElement.ElementStyle.Dimmed);
        }

        element.title.text = song.title;
        element.description.text = song.artist;

        element.IsDLC = song.isDLCSong;
        element.IsAddable = isPlaylistEnabled;
        if (SelfAssessmentManager.Instance != null)
        {
            element.SetStars(SelfAssessmentManager.Instance.GetAssessmentForSong(song.songIdInList));
        }

        PlaylistHandler pH = element.GetComponent<PlaylistHandler>();
        // Playlist buttons are set up only for non-DLC songs.
        if (pH != null && !song.isDLCSong) {
            pH.ToggleButtons(true);
            pH.SetSongID(song);
        }
    }

    public override int GetNumberOfAllItems () {
        return songs.Count;
    }
}
