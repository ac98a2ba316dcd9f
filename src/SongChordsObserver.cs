using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// SongChordsObserver is a PlaybackBehaviour which can be attached to a
/// component so that it binds a SongChordsUIBuilder to the chords specified
/// for the current song.
/// </summary>
public class SongChordsObserver : PlaybackBehaviour
{
	public UnityEventWithStringList onChordsChanged;
	
    protected override void Start()
    {
        base.Start();

        // setup first
        if (CurrentSong.song != null)
        {
            onChordsChanged.Invoke(ChordsForSong(CurrentSong.song));
        }

        // observe changes
        CurrentSong.OnSongChanged += OnSongChanged;
    }

    protected void OnSongChanged(Song song)
    {
        if (song != null)
        {
            onChordsChanged.Invoke(ChordsForSong(song));
        }
    }

    private void OnDestroy()
    {
        CurrentSong.OnSongChanged -= OnSongChanged;
    }

    protected override void OnSongTranspose(TransposeType transpose)
    {
        if (CurrentSong.song != null)
        {
            onChordsChanged.Invoke(ChordsForSong(CurrentSong.song));
        }
    }

    private static List<string> ChordsForSong(Song song)
    {
        List<string> cs = new List<string>();
        foreach (string chord in song.usedChords())
        {
            string name = ChordService.ChordForCurrentChordLevel(
                chord);
            if (!cs.Contains(name))
            {
                cs.Add(name);
            }
        }
        cs.Sort();
        return cs;
    }
}
