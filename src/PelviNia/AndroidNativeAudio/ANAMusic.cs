/*
 * Bridges Android audio callbacks into C#. Each listener proxy implements a Java listener
 * interface and forwards the callback's id to a C# delegate. ANAMusicBackgroundPause passes
 * Unity's pause event on to ANAMusic, and AndroidMediaPlayer pairs a Java MediaPlayer with an ID
 * and playback flags.
 */
using UnityEngine;
using System;

namespace PelviNia.AndroidNativeAudio
{
    #region Listeners

    public class OnPreparedListener : AndroidJavaProxy
    {
        public Action<int> Callback;

        public OnPreparedListener(Action<int> callback) : base("android.media.MediaPlayer$OnPreparedListener")
        {
            Callback = callback;
        }

        /// <summary>
        /// Unity finds this method by name when the Java interface is called, so the name must
        /// match onPrepared exactly. Callback is called without a null check and receives the
        /// player's audio session id.
        /// </summary>
        void onPrepared(AndroidJavaObject mediaPlayer)
        {
            Callback(mediaPlayer.Call<int>("getAudioSessionId"));
        }
    }

    public class OnCompletionListener : AndroidJavaProxy
    {
        public Action<int> Callback;

        public OnCompletionListener(Action<int> callback) : base("android.media.MediaPlayer$OnCompletionListener")
        {
            Callback = callback;
        }

        void onCompletion(AndroidJavaObject mediaPlayer)
        {
            Callback(mediaPlayer.Call<int>("getAudioSessionId"));
        }
    }

    public class OnLoadCompleteListener : AndroidJavaProxy
    {
        public Action<int> Callback;

        public OnLoadCompleteListener(Action<int> callback) : base("android.media.SoundPool$OnLoadCompleteListener")
        {
            Callback = callback;
        }

        void onLoadComplete(AndroidJavaObject soundPool, int sampleId, int status)
        {
            // Only the sample id is passed on; the load status is dropped.
            Callback(sampleId);
        }
    }

    #endregion Listeners

    #region ANAMusicBackgroundPause

    public class ANAMusicBackgroundPause : MonoBehaviour
    {

        private void OnApplicationPause(bool isPaused)
        {
            ANAMusic.OnApplicationPause(isPaused);
        }
    }

    #endregion ANAMusicBackgroundPause

    /// <summary>
    ///     Simple class that holds reference data to the MediaPlayers
    /// </summary>
    public class AndroidMediaPlayer
    {
        public AndroidJavaObject AndroidJavaObject;
        public int ID;
        public bool PlayInBackground;
        public bool IsAllPaused;
        public bool WasPlaying;

        public AndroidMediaPlayer(AndroidJavaObject androidJavaObject, int id, bool playInBackground)
        {
            AndroidJavaObject = androidJavaObject;
            ID = id;
            PlayInBackground = playInBackground;
            // All flags start false whatever the caller passes; only PlayInBackground comes from a
            // constructor argument.
            IsAllPaused = false;
            WasPlaying = false;
        }
    }
}
