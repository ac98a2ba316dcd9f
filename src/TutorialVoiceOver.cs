/*
 * Plays a tutorial voice-over through an AudioSource added in Awake. It can start automatically
 * waitSeconds after each enable. While the source is playing, Update flickers one icon's alpha and
 * cycles another icon through the animation sprites every 0.15 s of real time. When playback
 * stops, it hides the first icon and shows the off sprite on the second. PlayVoiceOverClip and
 * PlayOtherVoiceOver restart the source with the main clip or a listed clip and restart the sprite
 * cycle at the first sprite.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class TutorialVoiceOver : MonoBehaviour
{
    public bool autoplay = true;
    public float waitSeconds = 1;
    public AudioClip voiceOverClip;
    public Image iconToAnimateWhileVoiceOverSpeaks;
    public Image iconToChange;
    public List<AudioClip> otherVoiceOverClips;
    public Sprite[] voiceOverAnimationSprites;
    public Sprite offSprite;
    AudioSource source;
    bool firstTimePlayed;
    float elapsed;
    bool talkedInLastFrame;
    float nextSpriteChangeTime;
    int curSprite;
    void Awake()
    {
        if (source == null)
        {
            // The same source is reused for every clip by swapping its clip before playing.
            source = gameObject.AddComponent<AudioSource>();
            source.clip = voiceOverClip;
            source.playOnAwake = false;
            source.volume = 1.0f;
        }
    }
    void OnEnable()
    {
        // Reset on every enable, so the delay and the automatic first play happen again each time
        // the object is re-enabled.
        firstTimePlayed = false;
        elapsed = 0;
    }
    void Update()
    {
        if (autoplay && !firstTimePlayed)
        {
            // elapsed adds scaled time, so a timeScale of 0 holds the automatic play back.
            elapsed += Time.deltaTime;
            if (elapsed >= waitSeconds)
            {
                firstTimePlayed = true;
                PlayVoiceOverClip();
            }
        }
        if (iconToAnimateWhileVoiceOverSpeaks != null && source != null)
        {
            if (source.isPlaying)
            {
                // The icon is activated only on the first playing frame after silence.
                if (!talkedInLastFrame) iconToAnimateWhileVoiceOverSpeaks.gameObject.SetActive(true);
                talkedInLastFrame = true;
                float now = Time.realtimeSinceStartup;

                // Each sine lies in -1..1, so their product does too. Its absolute value gives an
                // alpha from 0 to 1 that changes irregularly because the three rates differ.
                float alpha = Mathf.Sin(now * 8) * Mathf.Sin(now * 5.7f) * Mathf.Sin(now * 15.3f);
                iconToAnimateWhileVoiceOverSpeaks.color = new Color(1,1,1,Mathf.Abs(alpha));

                // Uses real time, so the sprite cycle keeps its 0.15 s pace whatever the
                // timeScale.
                if (Time.realtimeSinceStartup > nextSpriteChangeTime)
                {
                    if (iconToChange != null && voiceOverAnimationSprites.Length > 0)
                    {
                        curSprite++;
                        // With 3 sprites, curSprite goes 1, 2, 0, 1 and so on, wrapping at the
                        // array length.
                        if (curSprite >= voiceOverAnimationSprites.Length) curSprite = 0;
                        iconToChange.sprite = voiceOverAnimationSprites[curSprite];
                        nextSpriteChangeTime = Time.realtimeSinceStartup + 0.15f;

                    }

                }
            }
            else
            {
                // Runs once, on the first silent frame after playback, to restore the idle look.
                if (talkedInLastFrame)
                {
                    iconToAnimateWhileVoiceOverSpeaks.color = new Color(1, 1, 1, 0);
                    
                    talkedInLastFrame = false;
                    iconToAnimateWhileVoiceOverSpeaks.gameObject.SetActive(false);
                    if (iconToChange != null) iconToChange.sprite = offSprite;
                }
            }
        }
    }

    public void PlayOtherVoiceOver(int listIndex)
    {
        // An index that is negative or past the end of the list is ignored, and the current clip
        // keeps playing.
        if (otherVoiceOverClips != null && otherVoiceOverClips.Count > listIndex&& listIndex >= 0)
        {
            source.Stop();
            source.clip = otherVoiceOverClips[listIndex];
            source.Play();

            if (iconToChange != null)
            {
                // Starting at sprite 0 and pushing the next change 0.15 s ahead shows the first
                // sprite for a full interval.
                nextSpriteChangeTime = Time.realtimeSinceStartup + 0.15f;
                curSprite = 0;
                iconToChange.sprite = voiceOverAnimationSprites[curSprite];
            }
        }
    }

    public void PlayVoiceOverClip()
    {
        source.Stop();
        source.clip = voiceOverClip;
        source.Play();
        if (iconToChange != null)
        {
            nextSpriteChangeTime = Time.realtimeSinceStartup + 0.15f;
            curSprite = 0;
            iconToChange.sprite = voiceOverAnimationSprites[curSprite];
        }
    }
}
