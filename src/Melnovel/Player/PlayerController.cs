/*
 * Gives one front for song playback. The song goes to both the playback and the song player
 * controllers. Tempo, play, pause and reset go to playback only, and Policy switches the song
 * player between three serialized policy assets. The four On methods only raise the matching
 * public UnityEvents.
 */
using UnityEngine;
using UnityEngine.Events;
using Peldevio;

namespace Melnovel.Player
{

    public class PlayerController : BasicBehaviour
    {

        public enum PlayerPolicy
        {
            None,
            Full,
            Preview,
            Exercise
        }

        [SerializeField]
        private PlaybackController playbackController;
        [SerializeField]
        private SongPlayerController songPlayerController;
        [SerializeField]
        private SongPlayerPolicy fullSongPlayerPolicy;
        [SerializeField]
        private SongPlayerPolicy previewSongPlayerPolicy;
        [SerializeField]
        private SongPlayerPolicy exerciseSongPlayerPolicy;
        public UnityEvent onPlaybackBegin;
        public UnityEvent onPlaybackEnd;
        public UnityEvent onCountdownBegin;
        public UnityEvent onCountdownEnd;

        public Song Song
        {
            get
            {
                return playbackController.Song;
            }
            set
            {
                // The getter reads only the playback controller's song, but both controllers are
                // given it here.
                playbackController.Song = value;
                songPlayerController.Song = value;
            }
        }

        public float Tempo
        {
            get
            {
                // Tempo is read from and written to playback only; the song player controller gets
                // no tempo from here.
                return playbackController.Tempo;
            }
            set
            {
                playbackController.Tempo = value;
            }
        }

        public void Reset()
        {
            // Asks for a countdown before the next start, then rewinds the playback position.
            playbackController.ShouldStartWithCountdown = true;
            playbackController.ResetPlaybackPosition();
        }

        public PlayerPolicy Policy
        {
            get
            {
                // Compared by reference to the three serialized assets, so a policy set on the
                // song player from elsewhere reads back as None.
                if (songPlayerController.policy == fullSongPlayerPolicy)
                {
                    return PlayerPolicy.Full;
                }
                else if (songPlayerController.policy == previewSongPlayerPolicy)
                {
                    return PlayerPolicy.Preview;
                }
                else if (songPlayerController.policy == exerciseSongPlayerPolicy)
                {
                    return PlayerPolicy.Exercise;
                }
                else
                {
                    return PlayerPolicy.None;
                }
            }
            set
            {
                // Each case sets the matching asset. None passes null, which the getter reports as
                // None only if none of the serialized assets is also null.
                switch (value)
                {
                    case PlayerPolicy.Full:
                        songPlayerController.SetPolicy(fullSongPlayerPolicy);
                        break;
                    case PlayerPolicy.Preview:
                        songPlayerController.SetPolicy(previewSongPlayerPolicy);
                        break;
                    case PlayerPolicy.Exercise:
                        songPlayerController.SetPolicy(exerciseSongPlayerPolicy);
                        break;
                    case PlayerPolicy.None:
                        songPlayerController.SetPolicy(null);
                        break;
                }
            }
        }

        public void Play()
        {
            this.playbackController.Play();
        }

        public void Pause()
        {
            this.playbackController.Pause();
        }

        /// <summary>
        /// Raises onPlaybackBegin; the other three On methods do the same for their own events.
        /// </summary>
        public void OnPlaybackBegin()
        {
            this.onPlaybackBegin.Invoke();
        }

        public void OnPlaybackEnd()
        {
            this.onPlaybackEnd.Invoke();
        }

        public void OnCountdownBegin()
        {
            this.onCountdownBegin.Invoke();
        }

        public void OnCountdownEnd()
        {
            this.onCountdownEnd.Invoke();
        }
    }
}
