using Peldevio;
using Peldevio.Activity;
using System;
using UnityEngine;

namespace Melnovel
{
    /// <summary>
    /// Exercise activity performer model, contains choices for activity performance
    /// </summary>
    public abstract class PlayerExerciseActivityPerformerModel : BasicModelBehaviour
    {
        /// <summary>
        /// Activity
        /// </summary>
        public IActivity Activity { get; set; }

        /// <summary>
        /// Configuration, tempo, etc.
        /// </summary>
        private int configuration;

        /// <summary>
        /// Configuration, notifies the model change when set to a new value
        /// </summary>
        public int Configuration
        {
            get
            {
                return configuration;
            }
            set
            {
                if (value != configuration)
                {
                    configuration = value;
                    onModelChanged.Invoke();
                }
            }
        }

        /// <summary>
        /// Load song, implementations to define unique requirements
        /// </summary>
        /// <param name="success"></param>
        /// <param name="failure"></param>
        /// <param name="progress"></param>
        public abstract void LoadSong(Action<Song> success, Action failure, Action<float> progress);
    }
}
