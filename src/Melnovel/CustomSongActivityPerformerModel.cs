/*
 * Loads a custom exercise song chosen by the activity's key. The key is mapped to a file name, and
 * on first use the bundled MusicXML file is copied into a cache file under persistent storage. A
 * Song is then built from the cached text. Progress is reported as 0 and then 1 around this
 * synchronous work, and success receives the song.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Peldevio;
using Peldevio.Activity;
using UnityEngine;

namespace Melnovel
{
    public class CustomSongActivityPerformerModel : PlayerExerciseActivityPerformerModel
    {
        /// <summary>
        /// Maps activity keys to file base names. A key missing here makes the indexer in LoadSong
        /// throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<string, string> IdToUrl = new Dictionary<string, string>
        {
            { "12_bar_blues_in_a_major", "12_Bar_Blues_in_A_Major" },
            { "12_bar_blues_in_d_major", "12_Bar_Blues_in_D_Major" },
            { "12_bar_blues_in_e_major", "12_Bar_Blues_in_E_Major" }
        };

        /// <summary>
        /// Custom song activity
        /// </summary>
        public ICustomSongActivity CustomSongActivity { get { return Activity as ICustomSongActivity; } }

        /// <summary>
        /// Load the song
        /// </summary>
        /// <param name="success"></param>
        /// <param name="failure"></param>
        /// <param name="progress"></param>
        public override void LoadSong(Action<Song> success, Action failure, Action<float> progress)
        {
            // Downloaded content, file name
            string fileName = IdToUrl[CustomSongActivity.Key];

            // 0.0 progress
            if (progress != null)
            {
                progress(0f);
            }

            // Try loading from file cache
            string songPath = Path.Combine(Application.persistentDataPath, "Cached" + fileName + ".xml");
            // For example, the cache file for "12_bar_blues_in_a_major" is
            // "Cached12_Bar_Blues_in_A_Major.xml". Once that file exists, later loads skip the
            // bundle read.
            if (!File.Exists(songPath))
            {
                // Source path
                string sourcePath = FileUtils.GetBundlePathForLoadFromFile(Path.Combine("MusicXMLFiles", fileName + ".xml"));

                // Source
                using (WWW www = new WWW(sourcePath))
                {
                    // Spins until the request completes, which blocks the calling thread and keeps
                    // LoadSong synchronous.
                    while (!www.isDone)
                    {
                    }

                    // WriteAllLines adds a line terminator after the text.
                    File.WriteAllLines(songPath, new [] { www.text });
                }
            }

            Song song = new Song();
            song.originalCategory = null;
            // Reads the cached file, whether it was just written or left from an earlier load.
            song.Assign(File.ReadAllText(songPath));
            song.isFree = true;

            // 1.0 progress
            if (progress != null)
            {
                progress(1f);
            }

            // Start using song
            if (success != null)
            {
                success(song);
            }
        }
    }
}
