using UnityEngine;
using SimpleJSON;
using System.Collections;
using System.Collections.Generic;
using System;

// The song catalog read from the JSON catalog its delegate supplies (cached or bundled), with
// the player's songbook and playlist. Songs are loaded from the cache, or else downloaded and
// cached.
public class OnlineSongCatalog : SongCatalog
{
    public const string DefaultAppId = "guitar";
    const string PlaylistDisplayName = "Playlist";
    const string SongbookDisplayName = "My Songbook";

    [SerializeField]
    OnlineSongCatalogDelegate catalogDelegate;

    List<SongCategory> categories = new List<SongCategory>();
    List<SongCategory> additionalSearchCategories = new List<SongCategory>();
    SongCategory mySongbookCategory;
    SongCategory myPlaylistCategory;

    void Start()
    {
        UpdateCatalog();
    }

    public OnlineSongCatalogDelegate Delegate
    {
        get { return catalogDelegate; }
        set
        {
            catalogDelegate = value;
            UpdateCatalog();
        }
    }

    void UpdateCatalog()
    {
        SongCatalogParser.songTranslation = catalogDelegate.SongTranslation;
        categories = SongCatalogParser.ParseSongCategories(JSON.Parse(catalogDelegate.CatalogSource));
        foreach (var song in Songs)
        {
            song.shouldPreviewDelegate = ShouldPreview;
        }
        mySongbookCategory = null;
        myPlaylistCategory = null;
        onCatalogUpdate.Invoke(categories);
    }

    public override List<SongCategory> Categories
    {
        get { return categories; }
    }

    public override List<SongCategory> HiddenSearchCategories
    {
        get { return additionalSearchCategories; }
    }

    public override SongCategory MySongbookCategory
    {
        get
        {
            if (mySongbookCategory == null && catalogDelegate.EnableSongbook)
            {
                mySongbookCategory = CategoryWithSongIds(SongbookDisplayName, catalogDelegate.SongbookSongIds);
            }
            return mySongbookCategory;
        }
    }

    public override SongCategory MyPlaylistCategory
    {
        get
        {
            if (myPlaylistCategory == null)
            {
                myPlaylistCategory = CategoryWithSongIds(PlaylistDisplayName, PlayerProfile.PlaylistSongs);
            }
            return myPlaylistCategory;
        }
    }

    SongCategory CategoryWithSongIds(string name, IEnumerable<string> songIds)
    {
        var category = new SongCategory();
        category.SetName(name);
        category.IsAvailableOffline = true;
        foreach (var songId in songIds)
        {
            Song song = GetSongById(songId);
            if (song != null)
            {
                category.AddSong(song);
            }
        }
        return category;
    }

    public string MyPlaylistName
    {
        get { return PlaylistDisplayName; }
    }

    public void UpdateMyPlaylist()
    {
        myPlaylistCategory = null;
        onCatalogUpdate.Invoke(categories);
    }

    public void UpdateMySongbook()
    {
        mySongbookCategory = null;
        onCatalogUpdate.Invoke(categories);
    }

    public override void RemoveSongFromMySongbook(Song song)
    {
        catalogDelegate.RemoveSongbookSong(song.songIdInList);
        UpdateMySongbook();
    }

    public override void AddSongToMyPlaylist(Song song)
    {
        if (MyPlaylistCategory.Contains(song.songIdInList) == false)
        {
            PlayerProfile.AddPlaylistSong(song.songIdInList);
        }
        UpdateMyPlaylist();
    }

    public override void RemoveSongFromMyPlaylist(Song song)
    {
        if (MyPlaylistCategory.Contains(song.songIdInList))
        {
            PlayerProfile.RemovePlaylistSong(song.songIdInList);
        }
        UpdateMyPlaylist();
    }

    public override Song GetSongById(string id)
    {
        foreach (var category in categories)
        {
            Song song = category.GetSong(id);
            if (song != null)
            {
                return song;
            }
        }
        return null;
    }

    public override void RequestSong(Song song, Action<Song> success, Action failure = null, Action<float> progress = null)
    {
        StartCoroutine(RequestSongCoroutine(song, success, failure, progress));
    }

    IEnumerator RequestSongCoroutine(Song song, Action<Song> success, Action failure, Action<float> progress)
    {
        string xml = PlayerProfile.CheckCachedSong(song) ? PlayerProfile.GetXmlForSongId(song.songIdInList) : null;
        if (xml == null && !string.IsNullOrEmpty(song.downloadUrl))
        {
            using (WWW www = new WWW(song.downloadUrl))
            {
                while (!www.isDone)
                {
                    if (progress != null)
                    {
                        progress(www.progress);
                    }
                    yield return null;
                }
                xml = string.IsNullOrEmpty(www.error) ? www.text : null;
            }
        }

        if (string.IsNullOrEmpty(xml))
        {
            if (failure != null)
            {
                failure();
            }
            yield break;
        }

        song.Assign(xml);
        PlayerProfile.CacheSong(song);
        if (progress != null)
        {
            progress(1.0f);
        }
        if (success != null)
        {
            success(song);
        }
    }

    public override Song RequestSongWithAppleProductId(string appleProductId)
    {
        foreach (var song in Songs)
        {
            if (song.appleId == appleProductId)
            {
                return song;
            }
        }
        return null;
    }

    // A song is only previewed when it is neither free, owned nor covered by premium time.
    public override bool ShouldPreview(Song song)
    {
        return !song.isFree && !PlayerProfile.HasPermanentOwnership(song) && AccessManager.DaysToExpiration <= 0;
    }
}
