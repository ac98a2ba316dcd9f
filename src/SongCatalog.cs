/*
 * Defines the base class for song catalogs. Subclasses supply the category lists, songbook and
 * playlist handling, song lookup and song requests. This class derives a de-duplicated song
 * sequence from Categories and adds helpers for the device locale and for skipping empty
 * categories. onCatalogUpdate is the UnityEvent through which listeners receive a new category
 * list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public abstract class SongCatalog : MonoBehaviour
{
    public SongListEvent onCatalogUpdate;

    [System.Serializable]
    public class SongListEvent : UnityEvent<List<SongCategory>> { }

    protected SongCatalog() { }

    public virtual IEnumerable<Song> Songs
    {
        // Builds a new SongEnumerator on each access, so a song listed in several categories
        // appears once. Changes to Categories show up on the next enumeration.
        get { return new SongEnumerator(Categories); }
    }

    public abstract List<SongCategory> Categories { get; }
    public abstract List<SongCategory> HiddenSearchCategories { get; }
    public abstract SongCategory MySongbookCategory { get; }
    public abstract SongCategory MyPlaylistCategory { get; }
    public abstract void RemoveSongFromMySongbook(Song song);
    public abstract void AddSongToMyPlaylist(Song song);
    public abstract void RemoveSongFromMyPlaylist(Song song);
    public abstract Song GetSongById(string Id);
    public abstract void RequestSong(Song song, System.Action<Song> success, System.Action failure = null, System.Action<float> progress = null);
    public abstract Song RequestSongWithAppleProductId(string appleProductId);
    public abstract bool ShouldPreview(Song song);

    public static string Locale
    {
        get
        {
            // Builds language_country from Java's default Locale, for example en_US, through
            // Unity's Android Java bridge.
            using (AndroidJavaClass cls_Locale = new AndroidJavaClass("java.util.Locale")) {
                using (AndroidJavaObject obj_Locale = cls_Locale.CallStatic<AndroidJavaObject>("getDefault")) {
                    return obj_Locale.Call<string>("getLanguage") + "_" + obj_Locale.Call<string>("getCountry");
                }
            }
        }
    }

    /// <summary>
    /// Lazy: each category's NumSongs is checked only as the result is enumerated.
    /// </summary>
    public static IEnumerable<SongCategory> FilterEmpty(IEnumerable<SongCategory> categories)
    {
        foreach (SongCategory category in categories)
        {
            if (category.NumSongs() > 0) {
                yield return category;
            }
        }
    }

}
