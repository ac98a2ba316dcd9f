/*
 * Serves a song catalog built from local asset bundles: the starter bundles named in
 * starterBundleFileNames and every file in a DLC folder under the working directory. Start calls
 * UpdateCatalog, which reads the bundles once, parses each bundle's SongPack text into categories
 * and fires onCatalogUpdate. Song lookups scan those categories in order. Song data is loaded from
 * the bundles on request and cached by bundle name, and the playlist category is rebuilt lazily
 * from the ids stored in PlayerProfile.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;

public class OfflineSongCatalog : SongCatalog
{
    public const string SongPacksResourcePath = "SongCatalog/SongPacks";
    const string PlaylistDisplayName = "Playlist";
    List<SongCategory> categories = new List<SongCategory>();
    List<SongCategory> additionalSearchCategories = new List<SongCategory>();
    /// <summary>
    /// Song text assets already pulled from bundles, keyed by asset name so repeat requests skip
    /// the bundle search.
    /// </summary>
    Dictionary<string, TextAsset> loadedSongs = new Dictionary<string, TextAsset>();

    public TextAsset xml;
    public string[] starterBundleFileNames;
    List<AssetBundle> starterBundles = new List<AssetBundle>();
    private bool starterBundlesRead;
    List<AssetBundle> dlcBundles = new List<AssetBundle>();
    private bool dlcBundlesRead;
    SongCategory myPlaylistCategory;

    void Start()
    {
        UpdateCatalog();
    }

    void ReadStarterAssetBundles()
    {
        foreach (var bundleFileName in starterBundleFileNames)
        {
            var bundle = AssetBundle.LoadFromFile(FileUtils.GetBundlePathForLoadFromFile("AssetBundles/" + bundleFileName));
            // Starter bundles without a SongPack asset are not kept in starterBundles.
            if (bundle.Contains("SongPack"))
            {
                starterBundles.Add(bundle);
            }
        }
        starterBundlesRead = true;
    }

    void ReadDlcAssetBundles()
    {
        var dlcDir = Path.Combine(Path.GetFullPath("./"), "DLC/");
        if (Directory.Exists(dlcDir))
        {
            var bundlePaths = Directory.GetFiles(dlcDir);
            foreach (var bundlePath in bundlePaths)
            {
                var bundle = AssetBundle.LoadFromFile(bundlePath);
                // Files that do not load as bundles are skipped; every loaded bundle is kept, and
                // UpdateCatalog expects each one to hold a SongPack asset.
                if (bundle == null)
                    continue;
                var identifier = -1;
                var idAsset = bundle.LoadAsset<TextAsset>("identifier");
                if (idAsset != null)
                {
                    int.TryParse(idAsset.text, out identifier);
                }
                dlcBundles.Add(bundle);
            }
            // The read flag is set only when the folder exists, so a missing folder is checked
            // again on the next UpdateCatalog.
            dlcBundlesRead = true;
        }
    }

    void UpdateCatalog()
    {
        // Categories are rebuilt from scratch in bundle order, starter packs first, so earlier
        // categories win in GetSongById.
        categories.Clear();
        if (!starterBundlesRead)
        {
            ReadStarterAssetBundles();
        }
        if (!dlcBundlesRead)
        {
            ReadDlcAssetBundles();
        }
        foreach (var bundle in starterBundles)
        {
            var catalogAsset = (TextAsset)bundle.LoadAsset("SongPack", typeof(TextAsset));
            categories.AddRange(SongCatalogParser.ParseSongCategoriesXml(catalogAsset.text));
        }
        foreach (var bundle in dlcBundles)
        {
            var catalogAsset = (TextAsset)bundle.LoadAsset("SongPack", typeof(TextAsset));
            categories.AddRange(SongCatalogParser.ParseSongCategoriesXml(catalogAsset.text));
        }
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
        get { return null; }
    }

    public override SongCategory MyPlaylistCategory
    {
        get
        {
            // Built on the first read after each UpdateMyPlaylist: each stored playlist id is
            // looked up in every category, and the song is added once for each category that
            // returns it.
            if (myPlaylistCategory == null)
            {
	            myPlaylistCategory = new SongCategory();
	            myPlaylistCategory.SetName(PlaylistDisplayName);
	            myPlaylistCategory.IsAvailableOffline = true;

                foreach (var songId in PlayerProfile.PlaylistSongs)
                {
                    foreach (var category in categories)
                    {
                        Song song = category.GetSong(songId);
                        if (song != null)
                        {
                            myPlaylistCategory.AddSong(song);
                        }
                    }
                }
            }

            return myPlaylistCategory;
        }
    }

    public string MyPlaylistName
    {
        get
        {
            return PlaylistDisplayName;
        }
    }

    public void UpdateMyPlaylist()
    {
        myPlaylistCategory = null;
        // Dropping the cached category makes the next MyPlaylistCategory read rebuild it from
        // PlayerProfile, and listeners are notified so they re-read it.
        onCatalogUpdate.Invoke(categories);
    }

    public override void RemoveSongFromMySongbook (Song song)
    {

    }

    public override void AddSongToMyPlaylist(Song song)
    {
        var songId = song.songIdInList;
        // Reading MyPlaylistCategory may rebuild it here; the catalog is refreshed and listeners
        // are told even when the song was already present.
        if (MyPlaylistCategory.Contains(songId) == false)
        {
            Debug.Log("Adding song: " + song.title);
            PlayerProfile.AddPlaylistSong(songId);
        }

        UpdateMyPlaylist();
    }

    public override void RemoveSongFromMyPlaylist(Song song)
    {
        var songId = song.songIdInList;
        if (MyPlaylistCategory.Contains(songId))
        {
            Debug.Log("Removing song: " + song.title);
            PlayerProfile.RemovePlaylistSong(songId);
        }

        UpdateMyPlaylist();
    }

    public override Song GetSongById(string id)
    {
        Song song = null;

        foreach (var category in categories)
        {
            song = category.GetSong(id);

            if (song != null)
            {
                return song;
            }
        }

        return null;
    }

    public override void RequestSong(Song song, Action<Song> success, Action failure = null, Action<float> progress = null)
    {
        TextAsset data = null;
        // Songs are found by the file name of the download URL without its extension, e.g. a URL
        // ending in songs/abc.bytes looks for an asset named abc.
        string bundleName = Path.GetFileNameWithoutExtension(song.downloadUrl);

        loadedSongs.TryGetValue(bundleName, out data);

        bool songLoaded = false;
        if (data == null)
        {

            // Starter bundles are searched before DLC bundles, and the first bundle containing the
            // name supplies the asset.
            foreach (AssetBundle assetBundle in starterBundles)
            {
                if (assetBundle.Contains(bundleName))
                {
                    data = (TextAsset)assetBundle.LoadAsset(bundleName, typeof(TextAsset));
                    loadedSongs.Add(bundleName, data);
                    songLoaded = true;
                    break;
                }
            }

            if (!songLoaded)
            {
                foreach (AssetBundle assetBundle in dlcBundles)
                {
                    if (assetBundle.Contains(bundleName))
                    {
                        data = (TextAsset)assetBundle.LoadAsset(bundleName, typeof(TextAsset));
                        loadedSongs.Add(bundleName, data);
                        songLoaded = true;
                        break;
                    }
                }
            }
            

        }

        // Everything runs synchronously: progress jumps straight to 1 and success is called before
        // RequestSong returns; an unknown name calls failure and caches nothing.
        if (data != null)
        {
            song.Assign(data.text);

            if (progress != null)
            {
                progress(1.0f);
            }

            if (success != null)
            {
                success(song);
            }
        }
        else
        {
            if (failure != null)
            {
                failure();
            }
        }
    }

    public override Song RequestSongWithAppleProductId(string appleProductId)
    {
        return null;
    }

    public override bool ShouldPreview(Song song)
    {
        return false;
    }
}
