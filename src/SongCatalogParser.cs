/*
 * Turns song catalog data into SongCategory lists of Song objects, from either a JSON document or
 * an XML catalog, and also parses a similar-songs XML list. The JSON path resolves artists, songs
 * and categories in three passes. The XML paths share ParseSongCatalogSong for each song element;
 * one runs synchronously and one as a coroutine. Chord names are translated when a SongTranslation
 * is available, and any chord outside the basic set marks the song as advanced. The static
 * songTranslation must be set before parsing for translations to apply.
 */
using UnityEngine;
using SimpleJSON;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using System.IO;
using System;

public class SongCatalogParser
{
    /// <summary>
    /// Shared by every parse call. When it is null, songs get no translator and chord names stay as
    /// written.
    /// </summary>
    public static SongTranslation songTranslation = null;
    
    private static Dictionary<string, int> aff;

    /// <summary>
    /// Expects top-level artists, songs and categories arrays. Songs that no category lists are
    /// built but not returned. A song listed in several categories is the same object in each, and
    /// its originalCategory ends as the last category that lists it.
    /// </summary>
    public static List<SongCategory> ParseSongCategories(JSONNode data)
    {
        List<SongCategory> categories = new List<SongCategory>();

        Dictionary<string, string> artistToName = new Dictionary<string, string>();

        JSONNode artist;
        foreach (JSONNode artistNode in data["artists"].AsArray)
        {
            artist = artistNode;
            // Maps artist uid to display name, since songs refer to artists only by uid.
            artistToName[artist["uid"]] = artist["name"].Value;
        }

        JSONNode song;
        Dictionary<string, Song> idToSong = new Dictionary<string, Song>();
        JSONNode.Enumerator songsEnum = data["songs"].AsArray.GetEnumerator();
        while (songsEnum.MoveNext())
        {
            song = (JSONNode)songsEnum.Current;
            Song s = new Song();

            s.songIdInList = song["uid"];
            // Dictionary indexing throws KeyNotFoundException when a song names an artist uid that
            // is not in the artists array.
            s.artist = artistToName[song["artist"]];
            s.title = song["title"];
            s.isFree = song["freeDownload"].AsBool;
            // The modification time is truncated to whole seconds, while publishedAt keeps its
            // full precision.
            s.timestamp = Utility.Extensions.TruncateToSeconds(DateTime.Parse((string)song["musicDataModifiedAt"]));
            s.published = DateTime.Parse((string)song["publishedAt"]);
            s.tempo = new Tempo(song["musicAttributes"]["tempo"].AsInt, (uint)song["musicAttributes"]["length"].AsInt);
            s.timeSignature = new TimeSignature(song["musicAttributes"]["timeSignature"]["beats"].AsInt, 
                                                song["musicAttributes"]["timeSignature"]["beatType"].AsInt); // eg: 4/4 = common 

            // this is where you fill up the list
            s.translation = songTranslation;
            foreach (JSONNode chordName in song["musicAttributes"]["chords"].AsArray)
            {
                s.chordNames.Add(chordName);
                // Once Advanced is set, the basic-chord lookup is skipped for the song's remaining
                // chords.
                if (s.chordLevel != ChordLevel.Advanced && !ChordService.IsBasicChord(chordName))
                {
                    s.chordLevel = ChordLevel.Advanced;
                }
            }

            if (song["musicAttributes"]["strum"] != null)
            {
                s.strumPattern = StrumCollection.Instance.getStrumByID(song["musicAttributes"]["strum"]);
            }

            s.chordChangeToStatistics = new Dictionary<Song.ChordChange, Song.ChordChangeStatistics>();
            foreach (var key in song["musicAttributes"]["chordChanges"].AsObject)
            {
                // Keys have the form from:to. For example, C:G becomes ChordChange(C, G), with the
                // weights and count taken from its value object.
                var chords = Utility.Extensions.Split(key.Key, ":");
                var chordChange = new Song.ChordChange(chords[0], chords[1]);
                s.chordChangeToStatistics[chordChange] = new Song.ChordChangeStatistics()
                {
                    fastWeight = key.Value["fastWeight"].AsFloat, 
                    slowWeight = key.Value["slowWeight"].AsFloat, 
                    maxWeight = key.Value["maxWeight"].AsFloat, 
                    count = key.Value["count"].AsInt
                };
            }

            var keySignatureJson = song["musicAttributes"]["keySignature"];
            // Any mode other than major, including a missing one, is treated as minor.
            s.keySignature = new Song.KeySignature(keySignatureJson["fifths"].AsInt, keySignatureJson["mode"].Value.Equals("major") ? Song.KeySignature.Mode.Major : Song.KeySignature.Mode.Minor);

            s.strumPattern = StrumCollection.Instance.getStrumByID(song["musicAttributes"]["strum"].Value);
            idToSong[song["uid"]] = s;
        }

        JSONNode category;
        foreach (JSONNode categoryNode in data["categories"].AsArray)
        {
            category = categoryNode;
            SongCategory cat = new SongCategory();
            cat.SetName(category["name"]);
            categories.Add(cat);
            foreach (JSONNode songIdNode in category["songs"].AsArray)
            {
                song = songIdNode;
                // Category entries are song uids, and a uid not found among the parsed songs
                // throws KeyNotFoundException.
                Song s = idToSong[song];
                s.originalCategory = cat.GetName();
                s.SetGenreWithCategory(s.originalCategory);
                if (s.translation != null)
                {
                    // The chord list is replaced with a new list of translated names. When the
                    // translator is null, the names are copied unchanged.
                    s.translator = s.translation.TranslatorForSong(s);
                    var l = s.chordNames;
                    s.chordNames = new List<string>();
                    foreach(var t in l)
                    {
                        s.chordNames.Add(s.translator != null ? s.translator.TranslateChord(t) : t);
                    }
                }
                cat.AddSong(s);
            }
        }

        return categories;
    }

    /// <summary>
    /// Gives the same result as ParseSongCategoriesXml but spreads the work over frames by yielding
    /// after each parsed song, so it must be run as a coroutine. completion receives the categories
    /// only after the whole document has been read.
    /// </summary>
    public static IEnumerator ParseSongCategoriesCoroutine(string xml, Action<List<SongCategory>> completion)
    {
        List<SongCategory> categories = new List<SongCategory>();
        using (XmlReader reader = XmlReader.Create(new StringReader(xml))) {
            while (reader.ReadToFollowing("category")) {
                //Filter out SONGPACKS.
                string catName = reader["name"];
                // Categories named SONGPACKS are left out along with their songs.
                if (catName == "SONGPACKS") {
                    continue;
                }
                SongCategory category = new SongCategory();
                category.SetName(catName);
                // Only a type attribute equal to offline marks the category as available offline;
                // a missing attribute gives false.
                category.IsAvailableOffline = (reader["type"] == "offline");

                // The subtree reader ends at this category's end tag, so ReadToFollowing cannot
                // pick up songs belonging to the next category.
                XmlReader songlist = reader.ReadSubtree();
                while (songlist.ReadToFollowing("song")) {
                    Song song = SongCatalogParser.ParseSongCatalogSong(songlist);
                    song.originalCategory = category.GetName();
                    song.SetGenreWithCategory(song.originalCategory);
                    yield return null;
                    category.AddSong(song);
                }

                // Categories that ended up without songs are dropped.
                if (category.NumSongs() > 0) {
                    Debug.Log("Added category " + category.GetName() + "\n");
                    categories.Add(category);
                }
            }
        }
        if (completion != null) {
            completion(categories);
        }
    }

    public static List<SongCategory> ParseSongCategoriesXml(string xml)
    {
        List<SongCategory> categories = new List<SongCategory>();
        using (XmlReader reader = XmlReader.Create(new StringReader(xml))) {
            while (reader.ReadToFollowing("category")) {
                //Filter out SONGPACKS.
                string catName = reader["name"];
                if (catName == "SONGPACKS") {
                    continue;
                }

                SongCategory category = new SongCategory();
                category.SetName(catName);

				// Determine if the category should be filtered 
				// when the user is offline or out-of-country.
				category.IsAvailableOffline = (reader["type"] == "offline");

                XmlReader songlist = reader.ReadSubtree();
                while (songlist.ReadToFollowing("song")) {
                    Song song = SongCatalogParser.ParseSongCatalogSong(songlist);
                    song.originalCategory = category.GetName();
                    song.SetGenreWithCategory(song.originalCategory);
                    category.AddSong(song);
                }

                if (category.NumSongs() > 0) {
                    categories.Add(category);
                }
            }
        }
        return categories;
    }

    /// <summary>
    /// Expects the reader to be on a song element. Attributes are read first, then a subtree reader
    /// walks the child elements. For each recognised element, Read moves onto its text node and
    /// that Value is taken; unknown elements are ignored. The free attribute must be exactly true
    /// to mark the song free.
    /// </summary>
    private static Song ParseSongCatalogSong(XmlReader reader) {
        Song song = new Song();
        song.isFree = (reader["free"] == "true");

        string ts = reader["timestamp"];
        if (ts != null)
        {
            // DateTime.Parse uses the current culture and throws FormatException on text it cannot
            // parse. A missing attribute leaves timestamp unchanged.
            song.timestamp = DateTime.Parse(ts);
        }

        song.songIdInList = reader["id"];

        XmlReader innerReader = reader.ReadSubtree();
        while (innerReader.Read())
        {
            if (innerReader.IsStartElement()) {
                switch (innerReader.Name) {
                    case "song":
                        break;
                    case "title":
                        innerReader.Read();
                        song.title = innerReader.Value;
                        break;
                    case "artist":
                        innerReader.Read();
                        song.artist = innerReader.Value;
                        break;
                    case "chord":
                    {
                        innerReader.Read();
                        song.chordNames.Add(innerReader.Value);
                        // Any chord that is not a basic chord makes the song use the advanced chords display.
                        if (song.chordLevel != ChordLevel.Advanced && !ChordService.IsBasicChord(innerReader.Value))
                        {
                            song.chordLevel = ChordLevel.Advanced;
                        }
                        break;
                    }
                    case "downloadUrl":
                        innerReader.Read();
                        song.downloadUrl = innerReader.Value;
                        break;
                    case "similarUrl":
                        innerReader.Read();
                        song.similarUrl = innerReader.Value;
                        break;
                    case "appleId":
                        innerReader.Read();
                        song.appleId = innerReader.Value;
                        break;
                    case "chordType":
                        innerReader.Read();
                        string chordType = innerReader.Value;
                        // Only the value pro sets isProChordXml; any other value clears it.
                        song.isProChordXml = (chordType == "pro");
                        break;
                    case "strum":
                        innerReader.Read();
                        string strum = innerReader.Value;
                        // An empty strum element leaves the song's current strum in place.
                        if (!string.IsNullOrEmpty(strum)) {
                            Utility.Log.Message("Override strum id " + strum + " for " + song.title + "\n");
                            song.originalStrumID = strum;
                            song.strumPattern = StrumCollection.Instance.getStrumByID(strum);                                                                            
                        }
                        break;
                    case "transpose":
                        innerReader.Read();
                        // A non-integer value leaves transpose at 0, because TryParse sets its out
                        // argument to zero on failure.
                        int.TryParse(innerReader.Value, out song.transpose);
                        break;
                }
            }
        }
        // Translation happens after all child elements are read, so TranslatorForSong sees title,
        // artist and the other fields. Chord names are then replaced in place.
        if (songTranslation != null)
        {
            song.translator = songTranslation.TranslatorForSong(song);

            if (song.translator != null)
            {
                for (int i = 0; i < song.chordNames.Count; i++)
                {
                    song.chordNames[i] = song.translator.TranslateChord(song.chordNames[i]);
                }
            }
        }

        return song;
    }

    /// <summary>
    /// Reads every song element in the document, whatever its parent, into one category named
    /// Similar Songs.
    /// </summary>
    public static SongCategory ParseSimilarSongsCategory(string xml) {
        SongCategory category = new SongCategory();
        category.SetName("Similar Songs");
        using (XmlReader songlist = XmlReader.Create(new StringReader(xml))) {
            while (songlist.ReadToFollowing("song")) {
                Song song = SongCatalogParser.ParseSongCatalogSong(songlist);
                song.originalCategory = category.GetName();
                song.SetGenreWithCategory(song.originalCategory);
                category.AddSong(song);
            }
        }
        return category;
    }

    public static Song ParseSongMetadata(string xml)
    {
        return SongCatalogParserExtensions.ParseSongMetadata(xml);
    }

    /// <summary>
    /// Standardizes each chord before checking validity. The first unknown chord is logged and ends
    /// the check with false, and a song with no chords passes.
    /// </summary>
    public static bool IsValidSongCatalogSong(Song song)
    {
        foreach(string chord in song.chordNames)
        {
            if(!ChordService.IsValid(ChordService.StandardizedChord(chord)))
            {
                Debug.LogError("Song " + song.title + " contains an unrecognized chord " + chord + ".\n");
                return false;
            }
        }

        return true;
    }
}
