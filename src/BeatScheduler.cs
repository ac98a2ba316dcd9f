/*
 * Fires onClap once for each percussion hit while a song plays. It reads the hit pattern for the
 * current bar from the loaded song's claps, snares or metronome lists, chosen by the session's
 * percussion setting. Each frame, Update takes the integer part of the playback position as the
 * bar index and the rest as the position within that bar. It then fires at most one event for the
 * first pattern slot that has been reached and not yet fired. lastBeat, lastBar and firstBeat
 * carry this progress between frames, and OnSongStop clears them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class BeatScheduler : MonoBehaviour
{
    /// <summary>
    /// Raised for each clap, snare or metronome tick that is reached, at most once per Update.
    /// </summary>
    public UnityEvent onClap;

    /// <summary>
    /// Index into the per-bar pattern lists, taken as the integer part of the playback position.
    /// </summary>
    private int currentBar;

    /// <summary>
    /// Bar seen on an earlier frame; when currentBar moves past it, lastBeat and firstBeat are
    /// reset for the new bar.
    /// </summary>
    private int lastBar;

    /// <summary>
    /// Position of the last hit fired. For claps and metronome it is a fraction of the bar, from 0
    /// up to but not including 1. For drums it includes the bar number, so slot 2 of 4 in bar 3
    /// gives 3.5.
    /// </summary>
    private float lastBeat;

    /// <summary>
    /// False until the current bar's first hit has fired; this lets a hit at position 0 fire even
    /// though it is not greater than the reset lastBeat of 0.
    /// </summary>
    private bool firstBeat;

    /// <summary>
    /// Set through ToggleEnabled; while it is false, Update returns at once.
    /// </summary>
    private bool isEnabled = true;

    /// <summary>
    /// Read from the shared singleton on every access; OnEnable and OnDisable skip subscribing when
    /// it is null.
    /// </summary>
    private FourChordsAudioSession AudioSession
    {
        get
        {
            return FourChordsAudioSession.Instance;
        }
    }

    /// <summary>
    /// Pairs with the removal in OnDisable, so the start and stop handlers are attached only while
    /// the component is enabled.
    /// </summary>
    private void OnEnable()
    {
        if (AudioSession != null)
        {
            AudioSession.OnSongStart.AddListener(OnSongStart);
            AudioSession.OnSongStop.AddListener(OnSongStop);
        }
    }

    private void OnDisable()
    {
        if (AudioSession != null)
        {
            AudioSession.OnSongStart.RemoveListener(OnSongStart);
            AudioSession.OnSongStop.RemoveListener(OnSongStop);
        }
    }

    public void ToggleEnabled(bool visualsEnabled)
    {
        this.isEnabled = visualsEnabled;
    }

    /// <summary>
    /// Seeds currentBar from the song position; Update overwrites it from PlaybackPosition on its
    /// next run.
    /// </summary>
    private void OnSongStart()
    {
        float songPosInBeats = AudioSession.GetSongPosInBeats();
        this.currentBar = (int)songPosInBeats;
    }

    /// <summary>
    /// Clears all progress, so a restarted song begins firing again from bar 0.
    /// </summary>
    private void OnSongStop()
    {
        this.currentBar = 0;
        this.lastBar = 0;
        this.lastBeat = 0f;
        this.firstBeat = false;
    }

    private void Update()
    {
        // Nothing fires while the component is disabled, while playback is paused, or while
        // StrummingTab.StrummingPlaying is set.
        if (!isEnabled || AudioSession.IsPaused() || StrummingTab.StrummingPlaying)
            return;

        float playbackPosition = AudioSession.PlaybackPosition;
        this.currentBar = (int)playbackPosition;

        // Moving into a later bar resets the per-bar progress. Moving backwards does not, because
        // lastBar only grows until OnSongStop.
        if (this.lastBar < this.currentBar)
        {
            this.lastBeat = 0f;
            this.lastBar = this.currentBar;
            this.firstBeat = false;
        }

        switch (AudioSession.PercussionConfiguration)
        {
            case PercussionConfiguration.Claps:
                // Bars beyond the end of the pattern list fire nothing.
                if (this.currentBar < CurrentSong.song.claps.Count)
                {
                    List<string> barClaps = CurrentSong.song.claps[this.currentBar];
                    float posInBar = playbackPosition - this.currentBar;
                    for (int i = 0; i < barClaps.Count; i++)
                    {
                        // Each bar is split evenly into barClaps.Count slots, and "1" marks a
                        // clap; with 4 slots, slot 2 sits at 0.5 of the bar.
                        if (barClaps[i] == "1")
                        {
                            float clapPos = (float)i / barClaps.Count;
                            if (posInBar >= clapPos)
                            {
                                // Fires only the first reached slot that lies beyond lastBeat,
                                // then breaks. If a frame skips past several slots, one fires now
                                // and each later one fires on a following frame.
                                if (clapPos > this.lastBeat || !this.firstBeat)
                                {
                                    this.lastBeat = clapPos;
                                    this.onClap.Invoke();
                                    this.firstBeat = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                break;
            case PercussionConfiguration.Drums:
                if (this.currentBar < CurrentSong.song.snares.Count)
                {
                    List<string> barSnares = CurrentSong.song.snares[this.currentBar];
                    for (int j = 0; j < barSnares.Count; j++)
                    {
                        if (barSnares[j] == "1")
                        {
                            // Snare positions are absolute (bar plus fraction), so they are
                            // compared with the whole playback position and lastBeat stays
                            // comparable across bars.
                            float snarePos = (float)j / barSnares.Count + this.currentBar;
                            if (playbackPosition >= snarePos)
                            {
                                if (snarePos > this.lastBeat)
                                {
                                    this.lastBeat = snarePos;
                                    this.onClap.Invoke();
                                    this.firstBeat = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                break;
            case PercussionConfiguration.Metronome:
                if (this.currentBar < CurrentSong.song.metronome.Count)
                {
                    List<string> barTicks = CurrentSong.song.metronome[this.currentBar];
                    float posInBar = playbackPosition - this.currentBar;
                    for (int k = 0; k < barTicks.Count; k++)
                    {
                        float tickPos = (float)k / barTicks.Count;
                        // Every slot is a tick, with no "1" check. Until firstBeat is set, slot 0
                        // fires unconditionally, which starts each bar's ticks.
                        if ((posInBar >= tickPos && tickPos > this.lastBeat) || !this.firstBeat)
                        {
                            this.lastBeat = tickPos;
                            this.onClap.Invoke();
                            this.firstBeat = true;
                            break;
                        }
                    }
                }
                break;
        }
    }
}
