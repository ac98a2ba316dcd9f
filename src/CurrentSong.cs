/*
 * Holds the selected song globally and raises OnSongChanged with the new value only when a
 * different song is assigned.
 */
using System;

public static class CurrentSong {
	public static Action<Song> OnSongChanged;

	public static Song song {
		get { return _song; }
		set {
			if (value != _song) {
				_song = value;
				if (OnSongChanged != null) {
					OnSongChanged(_song);
				}
			}
		}
	}
	public static bool isPreview = true;
    public static string similarSongsUrl = string.Empty;
	public static string xml = string.Empty;

    static Song _song;
}
