/*
 * Supplies a song catalog component with its catalog text, update and songbook settings, and
 * persistence. The catalog text comes from a cached file when updates are enabled and the file's
 * MD5 matches a hash kept in PlayerPrefs; otherwise it comes from the bundled text asset. Songbook
 * song ids are stored through PlayerProfile. Every PlayerPrefs key and cache path is qualified by
 * the id field. Awake removes catalog copies left in PlayerPrefs under the older keys.
 */
using System.IO;
using UnityEngine;

public class OnlineSongCatalogDelegate : MonoBehaviour
{
    public const string SongCatalogPlayerPrefsKey = "song_catalog_json";
    public const string SongCatalogLegacyPlayerPrefsKey = "song_catalog";
    public const string SongCatalogHashPlayerPrefsKey = "song_catalog_hash";

    [SerializeField]
    private TextAsset offlineCatalogSource;

    [SerializeField, Tooltip("Legacy song catalog xml for builds not supporting JSON song catalog.")]
    private TextAsset offlineCatalogXml;

    [SerializeField]
    private SongTranslation songTranslation;

    /// <summary>
    /// Suffix added to every PlayerPrefs key and passed to PlayerProfile, so delegates with
    /// different ids keep separate caches and songbooks.
    /// </summary>
    [SerializeField]
    private string id = string.Empty;
    [SerializeField]
    private string appId = OnlineSongCatalog.DefaultAppId;

    [SerializeField]
    private bool enableSongCatalogUpdate = true;
    [SerializeField]
    private bool enableSongbook = true;

    public OnlineSongCatalogDelegate()
    {
    }

    /// <summary>
    /// Deletes both older PlayerPrefs entries so the full catalog text no longer sits in player
    /// prefs. After this, only the hash key is still used there.
    /// </summary>
    private void Awake()
    {
        // The song catalog is no longer cached in player prefs, but in a file.
        if (PlayerPrefs.HasKey(SongCatalogPlayerPrefsKey + this.id))
        {
            Utility.Log.Message("Erasing song catalog from player prefs.");
            PlayerPrefs.DeleteKey(SongCatalogPlayerPrefsKey + this.id);
        }
        if (PlayerPrefs.HasKey(SongCatalogLegacyPlayerPrefsKey + this.id))
        {
            Utility.Log.Message("Erasing legacy song catalog from cache.");
            PlayerPrefs.DeleteKey(SongCatalogLegacyPlayerPrefsKey + this.id);
        }
    }

    public SongTranslation SongTranslation
    {
        get { return this.songTranslation; }
        set { this.songTranslation = value; }
    }

    public bool EnableUpdate
    {
        get
        {
            return this.enableSongCatalogUpdate;
        }

        set
        {
            this.enableSongCatalogUpdate = value;
        }
    }

    public bool EnableSongbook
    {
        get
        {
            return this.enableSongbook;
        }

        set
        {
            this.enableSongbook = value;
        }
    }

    public string CatalogSource
    {
        get
        {
            // The cache is only considered when updates are enabled. If updates are off or no
            // cached file exists, the bundled offlineCatalogSource is returned.
            if (this.enableSongCatalogUpdate && (File.Exists(PlayerProfile.PathForCachedSongCatalog(this.id))))
            {
                string cachedCatalog = File.ReadAllText(PlayerProfile.PathForCachedSongCatalog(this.id));
                string cachedCatalogHash = PlayerPrefs.GetString(SongCatalogHashPlayerPrefsKey + this.id);

                // The cached text is used only if its MD5 equals the hash written by the setter. A
                // file whose contents differ from what was hashed falls back to the bundled
                // catalog.
                if (this.Hash(cachedCatalog).Equals(cachedCatalogHash))
                {
                    return cachedCatalog;
                }
                else
                {
                    return this.offlineCatalogSource.text;
                }
            }
            else
            {
                return this.offlineCatalogSource.text;
            }
        }
        set
        {
            // The hash is stored before the file is written. If the write then fails, the stored
            // hash no longer describes the old file, so the getter falls back to the bundled
            // catalog.
            PlayerPrefs.SetString(SongCatalogHashPlayerPrefsKey + this.id, this.Hash(value));
            File.WriteAllText(PlayerProfile.PathForCachedSongCatalog(this.id), value);
        }
    }

    public System.Collections.Generic.IList<string> SongbookSongIds
    {
        get
        {
            return PlayerProfile.GetSongbookSongIds(this.id);
        }
    }

    public string AppId
    {
        get
        {
            return this.appId;
        }
    }

    public bool IsSongbookSong(Song song)
    {
        // Membership is keyed by songIdInList and checked through PlayerProfile under this
        // delegate's id.
        return PlayerProfile.HasSongbookSongId(this.id, song.songIdInList);
    }

    public void AddSongbookSong(Song song)
    {
        PlayerProfile.AddSongbookSongId(this.id, song.songIdInList);
    }

    public void RemoveSongbookSong(string songId)
    {
        PlayerProfile.RemoveSongbookSongId(this.id, songId);
    }

    /// <summary>
    /// Returns the MD5 of the UTF-8 bytes as 32 uppercase hex characters, two per byte via X2. The
    /// setter and getter of CatalogSource both use this method, so their formats match.
    /// </summary>
    private string Hash(string input)
    {
        System.Security.Cryptography.MD5 md5Hasher = System.Security.Cryptography.MD5.Create();
        byte[] data = md5Hasher.ComputeHash(System.Text.Encoding.UTF8.GetBytes(input));

        System.Text.StringBuilder sBuilder = new System.Text.StringBuilder();

        for (int i = 0; i < data.Length; i++)
        {
            sBuilder.Append(data[i].ToString("X2"));
        }
        return sBuilder.ToString();
    }

}
