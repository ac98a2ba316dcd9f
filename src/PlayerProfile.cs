/*
 * Keeps the player's persistent state in Unity's PlayerPrefs and in files under
 * Application.persistentDataPath: offline song XML with its id list and timestamps, songbook id
 * lists, integer and boolean settings, a playlist and a premium flag. Lists are stored as
 * comma-joined strings and read back by splitting, so ids must not contain commas. Writing an
 * integer through SetProperty, SetBool or SetBoolList notifies any handlers registered for that
 * key in nameToUpdateEvent. The cached-id list is seeded on its first read from an older list
 * under the key "songids", which is also the default songbook's key, and
 * MigrateLegacyPlayerOptions moves five old instrument keys into the instrument configuration and
 * then deletes them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public static class PlayerProfile
{
    public static string PathForCache
    {
        get
        {
            return Application.persistentDataPath;
        }
    }

    /// <summary>
    /// The catalog file name is the id followed by "catalog", e.g. id "abc" gives a file named
    /// abccatalog inside the persistent data path.
    /// </summary>
    public static string PathForCachedSongCatalog(string id)
    {
        return Path.Combine(PathForCache, string.Format("{0}catalog", id));
    }

    /// <summary>
    /// Each cached song's XML lives in one file named id + "cache"; CacheSong, ClearCachedSong,
    /// CheckCachedSong and GetXmlForSongId all find it through this path.
    /// </summary>
    static string PathForCachedSongXml(string id)
    {
        return Path.Combine(PathForCache, id + "cache");
    }

    #region Song IDs

    /// <summary>
    /// The empty name selects the default songbook, whose PlayerPrefs key is then just "songids".
    /// </summary>
    public const string DefaultSongbookId = "";

    /// <summary>
    /// This key and SongbookSongIdsKey hold the same string, so the older downloaded-id list and
    /// the default songbook's list share one PlayerPrefs entry.
    /// </summary>
    private const string DownloadedSongIdsKey = "songids";
    private const string CachedSongIdsKey = "cached_song_ids";
    private const string SongbookSongIdsKey = "songids";

    /// <summary>
    /// The list comes from splitting a stored string, so it is a fixed-size array and callers copy
    /// it before adding to it; assigning to this property replaces the whole stored list.
    /// </summary>
    public static IList<string> CachedSongIds
    {
        get
        {
            // This runs only on the first read: with no cached-id key yet, the older "songids"
            // list is copied in, so songs downloaded before this list existed count as cached. An
            // empty stored list still counts as present.
            if (!PlayerPrefs.HasKey(CachedSongIdsKey))
            {
                SetList(CachedSongIdsKey, GetList(DownloadedSongIdsKey));
            }

            return GetList(CachedSongIdsKey);
        }
        set
        {
            SetList(CachedSongIdsKey, value);
        }
    }

    private static void AddCachedSongId(string id)
    {
        // A set drops duplicates, so adding an id that is already listed still leaves one copy.
        var ids = new HashSet<string>(CachedSongIds);

        ids.Add(id);

        SetList(CachedSongIdsKey, ids);
    }

    private static void AddCachedSongIds(IList<string> ids)
    {
        var idSet = new HashSet<string>(CachedSongIds);

        foreach (var id in ids)
        {
            idSet.Add(id);
        }

        SetList(CachedSongIdsKey, idSet);
    }

    private static void RemoveCachedSongId(string id)
    {
        var ids = new List<string>(CachedSongIds);

        // List.Remove takes out only the first match; the add methods go through a set, so an id
        // is normally listed once.
        ids.Remove(id);

        SetList(CachedSongIdsKey, ids);
    }

    public static void CacheSong(Song song)
    {
        if (song == null)
        {
            return;
        }

        // Free songs get permanent ownership before anything is written.
        if (song.isFree)
        {
            GrantPermanentOwnership(song);
        }

        string songId = song.songIdInList;

        SetTimestampForSongId(songId, song.timestamp);

        WriteCachedSong(songId, song.xml);

        // The id is listed only after the XML file is written, so a write that throws leaves the
        // song unlisted as cached.
        AddCachedSongId(songId);

        Utility.Log.Message("Song " + song.title + " saved for offline access.");
    }

    /// <summary>
    /// Does nothing but log unless the id is in the cached list; otherwise it removes the id, then
    /// its timestamp key, then the XML file.
    /// </summary>
    public static void ClearCachedSong(string id)
    {
        if (!HasCachedSong(id))
        {
            Utility.Log.Message("Song already removed");
            return;
        }

        RemoveCachedSongId(id);

        PlayerPrefs.DeleteKey(id + "timestamp");

        File.Delete(PathForCachedSongXml(id));
    }

    public static void MoveCachedSongToFile(string id)
    {
        // Moves XML held in PlayerPrefs under the bare id into the cache file. It throws if the
        // key is missing or its value is empty, and it deletes the key only after the write
        // succeeds, so a failed write keeps the PlayerPrefs copy.
        if (!PlayerPrefs.HasKey(id))
        {
            throw new Exception("Unable to move song " + id + ". XML not found in PlayerPrefs");
        }

        var xml = PlayerPrefs.GetString(id);
        
        if (!String.IsNullOrEmpty(xml))
        {
            WriteCachedSong(id, xml);
            PlayerPrefs.DeleteKey(id);   
        }
        else
        {
            throw new Exception("Unable to move song " + id + ". Invalid XML.");
        }
    }


    private static void WriteCachedSong(string id, string xml)
    {
        File.WriteAllText(PathForCachedSongXml(id), xml);
    }
    
    private static string ReadCachedSong(string id)
    {
        return File.ReadAllText(PathForCachedSongXml(id));
    }

    // clears out song cache saved to playerprefs from earlier versions of the game
    public static void ClearLegacyCachedSong(string id)
    {
        // These three per-song keys are removed even when the id is not in the cached list and the
        // ClearCachedSong call below only logs.
        PlayerPrefs.DeleteKey(id + "similar");
        PlayerPrefs.DeleteKey(id + "category");
        PlayerPrefs.DeleteKey(id + "chordLevel");

        ClearCachedSong(id);
    }

    public static void ClearCachedSong(Song song)
    {
        if (song == null)
        {
            return;
        }

        ClearCachedSong(song.songIdInList);
    }

    /// <summary>
    /// Answers from the id list alone; CheckCachedSong looks at the file.
    /// </summary>
    public static bool HasCachedSong(string id)
    {
        return CachedSongIds.Contains(id);
    }

    public static bool CheckCachedSong(Song song)
    {
        return CheckCachedSong(song.songIdInList);
    }

    // does a simple check to ensure there is some xml data stored for the song
    // this is for minor validation only: it does not ensure the entire song is cached
    public static bool CheckCachedSong(string id)
    {
        if (!File.Exists(PathForCachedSongXml(id)))
        {
            Utility.Log.Warning("Song cache is missing xml for song id " + id);
            return false;
        }

        // Read errors are caught and reported as an invalid cache instead of being thrown.
        try
        {
            string xml = ReadCachedSong(id);

            if (string.IsNullOrEmpty(xml))
            {
                Utility.Log.Warning("Song cache has invalid xml for song id " + id);
                return false;
            }

        }
        catch (Exception e)
        {
            Utility.Log.Warning("Song cache has invalid xml for song id " + id + " : " + e.Message);
            return false;
        }

        return true;
    }

    public static void ClearCache()
    {
        // An empty list, not a deleted key, so that the legacy list is not copied in again. The
        // legacy key is also the default songbook's, so it stays.
        SetList(CachedSongIdsKey, new string[0]);
    }

    public static void ClearAll()
    {
        // Deletes every PlayerPrefs key, settings and playlist included; cached XML files, the
        // in-memory playlist and the premium flag stay as they are.
        PlayerPrefs.DeleteAll();
    }


    public static string GetSimilarSongsUrlForSongId(string id)
    {
        // PlayerPrefs.GetString returns an empty string when the key is absent.
        return PlayerPrefs.GetString(id + "similar");
    }

    public static string GetOriginalCategoryForSongId(string id)
    {
        return PlayerPrefs.GetString(id + "category");
    }

    public static DateTime GetTimestampForSongId(string id)
    {
        DateTime timestamp;

        // The result of TryParse is ignored: a missing or unparsable value leaves timestamp at
        // default(DateTime), which is DateTime.MinValue.
        DateTime.TryParse(PlayerPrefs.GetString(id + "timestamp"), out timestamp);

        return timestamp;
    }

    public static void SetTimestampForSongId(string id, DateTime timestamp)
    {
        // Written in the current culture's default format, the same culture that the parse above
        // reads with.
        PlayerPrefs.SetString(id + "timestamp", timestamp.ToString());
    }

    public static void SetIsProChordXmlForSongId(string id, bool isProChordXml)
    {
        // Stored as text: true becomes "Advanced" and false becomes "Hard"; IsProChordXmlForSongId
        // is true only for "Advanced", so a missing key reads as false.
        PlayerPrefs.SetString(id + "chordLevel", isProChordXml ? "Advanced" : "Hard");
    }

    public static bool IsProChordXmlForSongId(string id)
    {
        return PlayerPrefs.GetString(id + "chordLevel") == "Advanced";
    }

    public static string GetXmlForSongId(string id)
    {
        // A missing file and an empty one both give null, so callers need only one check.
        string xml = File.Exists(PathForCachedSongXml(id)) ? ReadCachedSong(id) : null;

        return !String.IsNullOrEmpty(xml) ? xml : null;
    }

    #endregion

    #region Songbook Song IDs

    /// <summary>
    /// Only the exact empty string counts as the default songbook; null does not.
    /// </summary>
    private static bool IsDefaultSongbook(string songbook)
    {
        return songbook == String.Empty;
    }

    private static bool HasSongbook(string songbook)
    {
        return PlayerPrefs.HasKey(SongbookSongIdsKey + songbook);
    }

    /// <summary>
    /// Same comma-joined format as SetList, but without PlayerPrefs.Save, so the value reaches disk
    /// the next time PlayerPrefs is saved.
    /// </summary>
    private static void SetSongbookSongIds(string songbook, IList<string> ids)
    {
        PlayerPrefs.SetString(SongbookSongIdsKey + songbook, Utility.Extensions.Join<string>(",", ids, null));
    }

    public static bool HasSongbookSongId(string songbook, string id)
    {
        var ids = GetSongbookSongIds(songbook);

        return ids.Contains(id);
    }

    public static void AddSongbookSongId(string songbook, string id)
    {
        var ids = GetSongbookSongIds(songbook);

        if (!ids.Contains(id))
        {
            // The stored list comes back as a string array, which has a fixed size, so it is
            // copied into a List before Add.
            ids = new List<string>(ids);
            ids.Add(id);
            SetList(SongbookSongIdsKey + songbook, ids);
        }
    }

    public static void RemoveSongbookSongId(string songbook, string id)
    {
        // Removing an id that is not in the list still rewrites the same list and saves it.
        var ids = new List<string>(GetSongbookSongIds(songbook));

        ids.Remove(id);

        SetList(SongbookSongIdsKey + songbook, ids);
    }

    public static IList<string> GetSongbookSongIds(string songbook)
    {
        // migrate the default list here
        if (IsDefaultSongbook(songbook) && !HasSongbook(DefaultSongbookId))
        {
            // For the default songbook, the songbook key and the downloaded-ids key are both
            // "songids", so this runs only while that key is absent; once it is written,
            // HasSongbook is true and the step is not repeated.
            SetSongbookSongIds(DefaultSongbookId, GetList(DownloadedSongIdsKey));
        }

        // A missing key gives an empty array, and the empty entries left by stray commas are
        // dropped.
        return PlayerPrefs.GetString(SongbookSongIdsKey + songbook).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
    }

    #endregion

    #region Properties

    public const string MELODY_VOLUME = "melody_volume";
    public const string PERCUSSION_VISUALS_ENABLED = "percussion_visuals_enabled";
    public const string TAPGUITAR_ENABLED = "tapguitar_enabled";
    public const string CLAPVISUALS_ENABLED = "clapvisuals_enabled";
    public const string SONGS_PLAYED = "songs_played";
    public const string FRETBOARD_ENABLED = "fretboard_enabled";
    public const string LYRICS_ENABLED = "lyrics_enabled";
    public const string SOLNETOR_INITIALIZED = "solnetor_initialized";
    public const string SOLNETOR_ENABLED = "solnetor_enabled";
    public const string SOLNETOR_SOUND = "solnetor_sound";
    public const string SOLNETOR_SETTINGS_HELP_DISPLAYED = "solnetor_settings_help_displayed";
    public const string SOLNETOR_PERFORMANCE_WARNING = "solnetor_performance_warning";
    public const string MYSONGBOOK_SHOWN = "songbook_has_been_shown";
    public const string MYPLAYLIST_SONGS = "playlist_songs";
    public const string BRANDED_BEHAVIOUR_ENABLED = "branded_behaviour_enabled";
    public const string CHORD_RECOGNITION_ENABLED = "chord_recognition_enabled";
    public const string ENABLED_NOTE_RANGES = "enabled_note_ranges";
    public const string PIANOKE_LEVEL = "pianoke_level";
    public const string DEFAULT_LOADING_SCENE = "default_loading_scene";
    public const int DefaultSolnetorSound = 2;

    /// <summary>
    /// Keys listed here start with no handler, and AddObserver adds any other key when it is first
    /// needed. SendPropertyUpdate looks handlers up here, so only integer writes through
    /// SetProperty notify them.
    /// </summary>
    public static Dictionary<string, PropertyUpdate> nameToUpdateEvent = new Dictionary<string, PropertyUpdate>
    {
        { LYRICS_ENABLED, null },
        { FRETBOARD_ENABLED, null},
        { SOLNETOR_SOUND, null },
        { BRANDED_BEHAVIOUR_ENABLED, null },
        { GUITAR_INSTRUMENT, null },
        { CHORD_RECOGNITION_ENABLED, null },
        { ENABLED_NOTE_RANGES, null },
        { PIANOKE_LEVEL, null }
    };

    public delegate void PropertyUpdate(string propertyName, int value);

    public static void AddObserver(string key, PropertyUpdate handler)
    {
        if (!nameToUpdateEvent.ContainsKey(key))
        {
            nameToUpdateEvent[key] = null;
        }

        // Using += on a null entry creates the invocation list; adding the same handler twice
        // makes it run twice on each update.
        nameToUpdateEvent[key] += handler;
    }

    public static void RemoveObserver(string key, PropertyUpdate handler)
    {
        if (nameToUpdateEvent.ContainsKey(key))
        {
            // Removing the last handler leaves the entry null, which SendPropertyUpdate treats as
            // having no observers.
            nameToUpdateEvent[key] -= handler;
        }
    }

    #endregion

    #region premium status

    public delegate void PremiumStatusUpdate(bool isActive);
    public static PremiumStatusUpdate onPremiumStatusChanged;

    private static bool _isPremium = false;
    public static bool isPremium
    {
        get
        {
            return _isPremium;
        }
        set
        {
            // Handlers run only when the value actually changes; assigning the current value does
            // nothing. The flag lives only in memory and starts false on every run.
            if (value != _isPremium)
            {
                _isPremium = value;
                if (onPremiumStatusChanged != null)
                {
                    onPremiumStatusChanged(_isPremium);
                }
            }
        }
    }
    #endregion

    #region Deprecated/Migrated Properties
    private const string RHYTHM_INSTRUMENT = "rhythm_instrument"; // Deprecated - see Percussion
    private const string GUITAR_INSTRUMENT = "guitar_instrument"; // Deprecated - see Guitar
    private const string MELODY_INSTRUMENT = "melody_instrument"; // Deprecated - see Vocal
    private const string BASS_ENABLED = "bass_enabled";           // Deprecated - see Bass
    private const string STRUMMING_ENABLED = "strumming_enabled"; // Deprecated - see Guitar

    private static int Vocal
    {
        get { return GetProperty(MELODY_INSTRUMENT); }
    }

    private static int Percussion
    {
        get { return GetProperty(RHYTHM_INSTRUMENT); }
    }

    private static bool Bass
    {
        get { return GetBool(BASS_ENABLED); }
    }

    private static int Guitar
    {
        get
        {
            // Strumming wins over guitar: strumming set gives 2, otherwise guitar set gives 1,
            // otherwise 0; GetBool counts only a stored 1 as set.
            if (GetBool(STRUMMING_ENABLED))
                return 2;
            else if (GetBool(GUITAR_INSTRUMENT))
                return 1;
            else
                return 0;
        }
    }

    private static AudioSessionInstrumentConfiguration LegacyOptions
    {
        get
        {
            // The vocal and percussion integers are cast straight to their enum types, and the
            // bass flag chooses between the two backing values.
            return new AudioSessionInstrumentConfiguration
            {
                LeadConfiguration = (LeadConfiguration)Vocal,
                GuitarConfiguration = (GuitarConfiguration)Guitar,
                BackingConfiguration = Bass ? BackingConfiguration.CommandedBackingBass : BackingConfiguration.CommandedBackingNone,
                PercussionConfiguration = (PercussionConfiguration)Percussion
            };
        }
    }

    public static void MigrateLegacyPlayerOptions()
    {
        // Migration needs all five legacy keys; if any one is missing, nothing is migrated or
        // deleted.
        var hasLegacyOptions = HasProperty(MELODY_INSTRUMENT) &&
                               HasProperty(GUITAR_INSTRUMENT) &&
                               HasProperty(RHYTHM_INSTRUMENT) &&
                               HasProperty(STRUMMING_ENABLED) &&
                               HasProperty(BASS_ENABLED);

        if (hasLegacyOptions)
        {
            // The keys are deleted only after Assign returns, so an exception there leaves them in
            // place for the next attempt.
            new PersistentAudioSessionInstrumentConfiguration(null).Assign(LegacyOptions);

            DeleteProperty(MELODY_INSTRUMENT);
            DeleteProperty(GUITAR_INSTRUMENT);
            DeleteProperty(RHYTHM_INSTRUMENT);
            DeleteProperty(STRUMMING_ENABLED);
            DeleteProperty(BASS_ENABLED);
        }
    }
    #endregion

    #region Generic Access Functions

    // generic access functions
    public static bool HasProperty(string name)
    {
        return PlayerPrefs.HasKey(name);
    }

    public static int GetProperty(string name, int defautValue = 0)
    {
        return PlayerPrefs.GetInt(name, defautValue);
    }

    public static void SetProperty(string name, int value)
    {
        PlayerPrefs.SetInt(name, value);
        // Every int and bool write fires that key's observers with the new value, even when it
        // equals the old one.
        SendPropertyUpdate(name, value);
    }

    public static void DeleteProperty(string name)
    {
        PlayerPrefs.DeleteKey(name);
        // Saves at once, unlike SetProperty, which leaves saving to PlayerPrefs.
        PlayerPrefs.Save();
    }

    public static bool GetBool(string name, bool defaultValue = false)
    {
        // Only a stored 1 is true; any other integer, such as 2, reads as false.
        return PlayerPrefs.GetInt(name, defaultValue ? 1 : 0) == 1;
    }

    public static void SetBool(string name, bool value)
    {
        SetProperty(name, value ? 1 : 0);
    }

    public static void SetList(string key, IEnumerable<string> items)
    {
        // Items are joined with commas, so an item that contains a comma comes back from GetList
        // split in two.
        PlayerPrefs.SetString(key, Utility.Extensions.Join<string>(",", items, null));
        PlayerPrefs.Save();
    }

    public static IList<string> GetList(string key)
    {
        return PlayerPrefs.GetString(key).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
    }

    public static void SetBoolList(string key, IList<bool> items)
    {
        var value = 0;

        for (int i = 0; i < items.Count; i++)
        {
            if (items[i])
            {
                // Item i sets bit i: [true, false, true] packs to 1 | 4 = 5.
                var mask = 1 << i;
                value |= mask;
            }
        }

        SetProperty(key, value);
    }

    public static IList<bool> GetBoolList(string key, IList<bool> defaultValue = null)
    {
        var value = 0;

        // A stored value wins; the default is used only when the key is absent, and it is packed
        // the same way as in SetBoolList.
        if (HasProperty(key))
        {
            value = GetProperty(key);
        }
        else if (defaultValue != null)
        {
            for (int i = 0; i < defaultValue.Count; i++)
            {
                if (defaultValue[i])
                {
                    var mask = 1 << i;
                    value |= mask;
                }
            }
        }

        // The result always has 32 entries, one per bit, whatever length was stored: 5 reads back
        // as true, false, true followed by 29 false.
        var list = new bool[32];

        for (var i = 0; i < list.Length; i++)
        {
            var mask = 1 << i;

            list[i] = (value & mask) != 0;
        }


        return list;
    }

    private static void SendPropertyUpdate(string name, int value)
    {
        PropertyUpdate update = nameToUpdateEvent.ContainsKey(name) ? nameToUpdateEvent[name] : null;

        if (update != null)
        {
            update.Invoke(name, value);
        }
    }
    #endregion

    #region Song Ownership

    public static bool HasPermanentOwnership(Song song)
    {
        // Stored through AESPlayerPrefs, not PlayerPrefs, under the song id followed by "free";
        // only a stored 1 counts as owned.
        return AESPlayerPrefs.GetInt(song.songIdInList + "free") == 1;
    }

    public static void GrantPermanentOwnership(Song song)
    {
        GrantPermanentOwnership(song.songIdInList);
    }

    public static void GrantPermanentOwnership(string songId)
    {
        AESPlayerPrefs.SetInt(songId + "free", 1);
    }

    #endregion

    #region Playlists

    // current play list
    private static List<string> _songPlayList = new List<string>();

    public static List<string> PlaylistSongs
    {
        get
        {
            string playlistSongsString = PlayerPrefs.GetString(MYPLAYLIST_SONGS, string.Empty);
            // Loads from PlayerPrefs only while the in-memory list is empty, and then keeps the
            // in-memory list as the working copy. RemovePlaylistSong, PlaylistMoveSong and
            // GetNextPlaylistSong read the field directly, so they see stored ids only after this
            // getter has run.
            if (_songPlayList.Count == 0 && !playlistSongsString.Equals(string.Empty))
            {
                // convert to list
                string[] idList = playlistSongsString.Split(new[] { ',' });
                for (int i = 0; i < idList.Length; i++)
                {
                    _songPlayList.Add(idList[i]);
                }
            }
            return _songPlayList;
        }
    }

    public static void AddPlaylistSong(string songId)
    {
        // Going through the getter first loads the stored ids, so the duplicate check covers them
        // too.
        if (!PlaylistSongs.Contains(songId))
        {
            _songPlayList.Add(songId);
            SavePlaylistSongs();
        }
    }

    public static void SavePlaylistSongs()
    {
        string listAsString = string.Join(",", _songPlayList.ToArray());
        // There is no PlayerPrefs.Save here; the string reaches disk the next time PlayerPrefs is
        // saved.
        PlayerPrefs.SetString(MYPLAYLIST_SONGS, listAsString);
    }

    public static void RemovePlaylistSong(string songId)
    {
        if (_songPlayList.Contains(songId))
        {
            _songPlayList.Remove(songId);
            SavePlaylistSongs();
        }
    }

    public static void PlaylistMoveSong(string songId, int direction)
    {
        if (_songPlayList.Contains(songId))
        {
            int index = _songPlayList.FindIndex(p => p == songId);
            _songPlayList.Remove(songId);
            // For example, with [a, b, c], moving c by -1 finds index 2, leaves [a, b], inserts at
            // 1 and gives [a, c, b]; moving a by -1 clamps to 0 and changes nothing; moving a by
            // +5 clamps to 2, the end.
            int insertAt = Mathf.Clamp(index + direction, 0, _songPlayList.Count);
            _songPlayList.Insert(insertAt, songId);
            SavePlaylistSongs();
        }
    }

    public static string GetNextPlaylistSong(string songId)
    {
        int index = _songPlayList.FindIndex(p => p.Equals(songId));
        // Returns null when the id is absent or is the last entry; the playlist does not wrap
        // around.
        if (index >= 0 && index < _songPlayList.Count - 1)
        {
            return _songPlayList[index + 1];
        }
        else
        {
            return null;
        }
    }
    #endregion
}
