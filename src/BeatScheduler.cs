using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class BeatScheduler : MonoBehaviour
{
    public UnityEvent onClap;

    private int currentBar;

    private int lastBar;

    private float lastBeat;

    private bool firstBeat;

    private bool isEnabled = true;

    private FourChordsAudioSession AudioSession
    {
        get
        {
            return FourChordsAudioSession.Instance;
        }
    }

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

    private void OnSongStart()
    {
        float songPosInBeats = AudioSession.GetSongPosInBeats();
        this.currentBar = (int)songPosInBeats;
    }

    private void OnSongStop()
    {
        this.currentBar = 0;
        this.lastBar = 0;
        this.lastBeat = 0f;
        this.firstBeat = false;
    }

    private void Update()
    {
        if (!isEnabled || AudioSession.IsPaused() || StrummingTab.StrummingPlaying)
            return;

        float playbackPosition = AudioSession.PlaybackPosition;
        this.currentBar = (int)playbackPosition;

        if (this.lastBar < this.currentBar)
        {
            this.lastBeat = 0f;
            this.lastBar = this.currentBar;
            this.firstBeat = false;
        }

        switch (AudioSession.PercussionConfiguration)
        {
            case PercussionConfiguration.Claps:
                if (this.currentBar < CurrentSong.song.claps.Count)
                {
                    List<string> list = CurrentSong.song.claps[this.currentBar];
                    float num = playbackPosition - (float)this.currentBar;
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (list[i] == "1")
                        {
                            float num2 = (float)i / (float)list.Count;
                            if (num >= num2)
                            {
                                if (num2 > this.lastBeat || !this.firstBeat)
                                {
                                    this.lastBeat = num2;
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
                    List<string> list2 = CurrentSong.song.snares[this.currentBar];
                    for (int j = 0; j < list2.Count; j++)
                    {
                        if (list2[j] == "1")
                        {
                            float num3 = (float)j / (float)list2.Count + (float)this.currentBar;
                            if (playbackPosition >= num3)
                            {
                                if (num3 > this.lastBeat)
                                {
                                    this.lastBeat = num3;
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
                    List<string> list3 = CurrentSong.song.metronome[this.currentBar];
                    float num4 = playbackPosition - (float)this.currentBar;
                    for (int k = 0; k < list3.Count; k++)
                    {
                        float num5 = (float)k / (float)list3.Count;
                        if ((num4 >= num5 && num5 > this.lastBeat) || !this.firstBeat)
                        {
                            this.lastBeat = num5;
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
