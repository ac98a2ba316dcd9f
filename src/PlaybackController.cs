/*
 * Controls playback of the player's song through the audio session: play (after a count-in when
 * one is due) and pause, tempo steps within the session's range, transposition that keeps the
 * tempo, and rewinding.
 */
using UnityEngine;
using UnityEngine.Events;

public class PlaybackController : PlaybackBehaviour
{
    public const float TempoStep = 5f;

    public CountdownController countdownController;
    public UnityEvent onPlayingResumed;
    public UnityEvent onPlayingPaused;

    public bool ShouldStartWithCountdown { get; set; }

    public Song Song { get; set; }

    public float Tempo
    {
        get { return AudioSession.GetBPM(); }
        set { AudioSession.SetBPM(Mathf.Clamp(value, FCAudioSession.TEMPO_MIN, FCAudioSession.TEMPO_MAX)); }
    }

    public void Play()
    {
        if (ShouldStartWithCountdown && countdownController != null)
        {
            ShouldStartWithCountdown = false;
            countdownController.StartCountdown(Play);
            return;
        }
        AudioSession.StartSong();
        onPlayingResumed.Invoke();
    }

    public void Pause()
    {
        if (countdownController != null)
        {
            countdownController.StopCountdown();
        }
        AudioSession.StopSong();
        onPlayingPaused.Invoke();
    }

    public void TogglePlaying()
    {
        if (AudioSession.IsPaused())
        {
            Play();
        }
        else
        {
            Pause();
        }
    }

    public void TempoUp()
    {
        Tempo += TempoStep;
    }

    public void TempoDown()
    {
        Tempo -= TempoStep;
    }

    public void ResetPlaybackPosition()
    {
        AudioSession.ResetSong();
    }

    public void TransposeUp()
    {
        Transpose(TransposeType.TransposedUp);
    }

    public void TransposeNormal()
    {
        Transpose(TransposeType.Normal);
    }

    public void TransposeDown()
    {
        Transpose(TransposeType.TransposedDown);
    }

    private void Transpose(TransposeType type)
    {
        if (Song == null || type == Song.selectedTranspose)
        {
            return;
        }
        float tempo = Tempo;
        Song.UseTransposeType(type);
        AudioSession.createSong(Song, true);
        Tempo = tempo;
        AudioSession.SetTranspose(type);
    }
}
