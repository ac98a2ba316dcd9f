using Peldevio;
using Peldevio.Activity;
using System;
using UnityEngine;

namespace Melnovel
{
    /// <summary>
    /// Song play activity performer model, loads the song from the catalog
    /// </summary>
    public class SongPlayActivityPerformerModel : PlayerExerciseActivityPerformerModel
    {
        /// <summary>
        /// Song catalog
        /// </summary>
        [SerializeField]
        private SongCatalog catalog;

        /// <summary>
        /// Song play activity
        /// </summary>
        public ISongPlayActivity SongPlayActivity { get { return (Activity as ISongPlayActivity); } }

        /// <summary>
        /// Load the song
        /// </summary>
        /// <param name="success"></param>
        /// <param name="failure"></param>
        /// <param name="progress"></param>
        public override void LoadSong(Action<Song> success, Action failure, Action<float> progress)
        {
            catalog.RequestSong(SongPlayActivity.Song, success, failure, progress);
        }
    }
}
