/*
 * Pool of song play activities drawn from a SongCatalog, with one cached activity per song id.
 * ActivitiesForStep filters the catalog by the step's categories and chords through the static
 * Songs overloads and IsIncludedByChords. ActivitiesUniverseForStep ignores the step and returns
 * every catalog song. The iterators are lazy, so activities are created only as results are
 * enumerated, and SongCatalog must be set before any lookup.
 */
using System.Collections;
using System.Collections.Generic;
using Peldevio;
using Peldevio.Activity;
using Peldevio.Utility.Collections;

namespace Melnovel
{
    public class SongPlayActivityPool : CachedActivityPool
    {
        public SongPlayActivityPool()
        {
        }

        public SongCatalog SongCatalog { get; set; }

        public override T ActivityForKey<T>(string key)
        {
            // The cache key is the found song's songIdInList, not the key passed in.
            return ActivityForSong(SongCatalog.GetSongById(key)) as T;
        }

        public override IEnumerable<IActivity> ActivitiesForStep(IProgressSchemeStep step)
        {
            if (step is ISongPlayExerciseStep songStep)
            {
                return Songs(songStep);
            }
            else
            {
                // Unlike the other pools, a step of another kind throws here rather than returning
                // null.
                throw new IncompatibleStepException { step = step };
            }
        }

        public override IEnumerable<IActivity> ActivitiesUniverseForStep(IProgressSchemeStep step)
        {
            return Songs();
        }

        private IActivity ActivityForSong(Song song)
        {
            // Every id the catalog cannot resolve shares one cached activity under "invalid", with
            // a null Song.
            string key = song != null ? song.songIdInList : "invalid";
            if (!CacheContainsActivityForKey(key))
            {
                CacheActivity(new Melnovel.Implementation.SongPlayActivity()
                {
                    Key = key,
                    Song = song,
                    HistoryManager = HistoryManager
                });
            }
            return CachedActivityForKey(key);
        }

        private IEnumerable<IActivity> Songs()
        {
            foreach (Song song in SongCatalog.Songs)
            {
                yield return ActivityForSong(song);
            }
        }

        private IEnumerable<IActivity> Songs(ISongPlayExerciseStep step)
        {
            foreach (var song in Songs(SongCatalog, step))
            {
                yield return ActivityForSong(song);
            }
        }

        public static IEnumerable<Song> Songs(SongCatalog songCatalog, ISongPlayExerciseStep step)
        {
            return Songs(songCatalog, step.Categories, step.RequirementChords, step.OptionalChords);
        }

        public static IEnumerable<Song> Songs(SongCatalog songCatalog, IEnumerable<string> categories, IEnumerable<string> requirementChords, IEnumerable<string> optionalChords)
        {
            return Songs(songCatalog, new HashSet<string>(categories), new HashSet<string>(requirementChords), new HashSet<string>(optionalChords));
        }

        public static IEnumerable<Song> Songs(SongCatalog songCatalog, HashSet<string> categories, HashSet<string> requirementChords, HashSet<string> optionalChords)
        {
            // Songs come out in catalog category order, and a song listed in two matching
            // categories is yielded twice, as the same cached activity.
            foreach (var category in songCatalog.Categories)
            {
                if (categories.Contains(category.Name))
                {
                    foreach (Song song in category.Songs)
                    {
                        if (IsIncludedByChords(song, requirementChords, optionalChords))
                        {
                            yield return song;
                        }
                    }
                }
            }
        }

        public static bool IsIncludedByChords(Song song, HashSet<string> requirementChords, HashSet<string> optionalChords)
        {
            // Chords are compared after ChordService.StandardizedChord. For example, with optional
            // {C, G, D} and requirement {D}: [C, D] passes, [C, G] fails the requirement check,
            // and [C, Am] fails here because Am is not optional. A requirement chord must
            // therefore also be optional for a song to pass.
            foreach (var chord in song.chordNames)
            {
                if (!optionalChords.Contains(ChordService.StandardizedChord(chord)))
                {
                    return false;
                }
            }
            // An empty requirement set accepts any song whose chords are all optional, including a
            // song with no chords.
            if (requirementChords.IsEmpty())
            {
                return true;
            }
            foreach (var chord in song.chordNames)
            {
                if (requirementChords.Contains(ChordService.StandardizedChord(chord)))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
