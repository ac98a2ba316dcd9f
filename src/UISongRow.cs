/*
 * Draws one row of the song lane: lyric labels, chord symbols placed by beat, and a swiper that
 * marks playback. SetRow fills the row from a SongRow, or blanks it and sets rowId to -1. It
 * converts beats to pixels across the panel width scaled by relativeRowLength and reuses a pooled
 * UIChord list. SetProgress is then called each frame with the current beat. It moves the swiper,
 * lights chords inside their beat span, animates their size and ripple, and stores the progress
 * that SetTransparency reads to fade the swiper.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UISongRow : MonoBehaviour
{

    /// <summary>
    /// Visual state of one pooled chord: its sprite, ripple child and optional hit particles, its
    /// beat span for highlighting, and the sizes SetProgress animates each frame.
    /// </summary>
    public class UIChord
    {
        public bool isLit;
        public Image sprite;
        public GameObject ripple;
        public Image rippleImage;
        public float startBeat;
        public float endBeat;
        public string letter;
        public ParticleSystem chordHitParticles;

        /// <summary>
        /// Current chord side length in pixels, eased toward 100 while lit and toward 70 otherwise.
        /// </summary>
        public float currentSize = 70f;
        public float rippleSize = 140f;
        /// <summary>
        /// Set to 0.1 during onboarding for chords the chord policy disables. It multiplies the
        /// alpha SetTransparency gives the sprite.
        /// </summary>
        public float alphaFactor = 1f;

        /// <summary>
        /// Resets the ripple to 140 pixels; SetProgress then grows it to 280 while fading it out.
        /// </summary>
        public void SpawnRipple()
        {
            ripple.SetActive(true);
            rippleSize = 140f;
            ripple.GetComponent<RectTransform>().sizeDelta = new Vector2(140f, 140f);
        }
    }
    
    public Font font;
    public RectTransform swiper;
    public bool autoRipple = true;
    public RectTransform lyricPanel;
    public Sprite rippleSprite;
    public string rippleSpriteName;

    public RectTransform gamePanel;
    public GameObject chordsContainer;
    public GameObject swipersContainer;
    public GameObject topLyricsContainer;
    public GameObject lowLyricsContainer;
    
    public int rowId;
    public SongRowManager songRowManager;
    
    public List<UIChord> chords = new List<UIChord>();
    private List<float> chordTimes = new List<float>();

    public TextMeshProUGUI lyricLabel;
    public TextMeshProUGUI lyricTopLabel;

    Text lyricLabelAlt;
    Text lyricTopLabelAlt;

    bool hideLyrics = false;
    /// <summary>
    /// True when the row's lyrics contain characters that IsExotic flags. Legacy Text labels built
    /// by CreateLyricObject then replace the TextMeshPro pair.
    /// </summary>
    bool useAlternateLabels = false;
    /// <summary>
    /// Beats spanned by the row; BeatToPixel divides rowLength by it.
    /// </summary>
    float beatsInRow = 1f;
    float rowLength;
    /// <summary>
    /// Swiper x and real time captured on the first visible frame; SetProgress extrapolates the
    /// swiper from them.
    /// </summary>
    float prevProgressX = -1f;
    public float rowStart;
    /// <summary>
    /// Playhead x in pixels from the last SetProgress call, read by SetTransparency.
    /// </summary>
    float lastKnownProgress;

    float prevProgressAtTime;

    Transform swiperTransform;
    bool rowIsVisible = false;

    Color lyricCacheColor;
    /// <summary>
    /// Reused for ripple, chord and swiper colors; each use overwrites its alpha.
    /// </summary>
    Color whiteCacheColor = new Color(1f, 1f, 1f, 0f);


    /// <summary>
    /// The swiper is reparented under swipersContainer, so it is not a child of this row and must
    /// be hidden explicitly.
    /// </summary>
    void OnDisable() {
        if (swiper != null && swiper.gameObject != null) {
            swiper.gameObject.SetActive(false);
        }
    }

    void OnEnable() {
        if (SkinManager.Instance.currentSkin.lyricsFillColor.a > 0) {
            lyricTopLabel.color = SkinManager.Instance.currentSkin.lyricsFillColor;
        }
        
        // A skin with its own lyric font swaps in its TextMeshPro asset. Labels get italic style
        // unless that asset is already italic.
        if (SkinManager.Instance.currentSkin.lyricFont != null) {
            font = SkinManager.Instance.currentSkin.lyricFont;
            lyricLabel.font = SkinManager.Instance.currentSkin.lyricTMPAsset;
            lyricTopLabel.font = SkinManager.Instance.currentSkin.lyricTMPAsset;

            //need this in case toggle got turned off
            lyricLabel.fontStyle = (SkinManager.Instance.currentSkin.tmpAssetIsInItalics ? FontStyles.Normal : FontStyles.Italic) ;
            lyricTopLabel.fontStyle = (SkinManager.Instance.currentSkin.tmpAssetIsInItalics ? FontStyles.Normal : FontStyles.Italic);
        }
    }

    /// <summary>
    /// Shows only the label pair that matches useAlternateLabels, or neither pair when lyrics are
    /// disabled.
    /// </summary>
    public void ToggleLyrics(bool enabled) {
        hideLyrics = !enabled;
        if (lyricLabel != null) {
            lyricLabel.gameObject.SetActive(enabled && !useAlternateLabels);
        }
        if (lyricTopLabel != null) {
            lyricTopLabel.gameObject.SetActive(enabled && !useAlternateLabels);
        }
        if (lyricLabelAlt != null) {
            lyricLabelAlt.gameObject.SetActive(enabled && useAlternateLabels);
        }
        if (lyricTopLabelAlt != null) {
            lyricTopLabelAlt.gameObject.SetActive(enabled && useAlternateLabels);
        }
    }

    Text CreateLyricObject() {
        GameObject newLyric = new GameObject("lyric label");
        newLyric.transform.parent = transform;
        newLyric.layer = LayerMask.NameToLayer("UI");
        newLyric.transform.localScale = Vector3.one;
        
        Text retLyric = newLyric.AddComponent<Text>();
        retLyric.font = font;
        int fontSize = 70;
        retLyric.fontSize = fontSize;
        // Text shrinks to fit the 80-pixel-high rect, from 70 down to 14 points.
        retLyric.resizeTextForBestFit = true;
        retLyric.resizeTextMinSize = 14;
        retLyric.resizeTextMaxSize = fontSize;
        retLyric.lineSpacing = 10;
        // Left-middle pivot and anchors make the label extend rightward from its container's left
        // edge.
        retLyric.rectTransform.pivot = new Vector2(0f, 0.5f);
        retLyric.rectTransform.anchorMin = new Vector2(0f, 0.5f);
        retLyric.rectTransform.anchorMax = new Vector2(0f, 0.5f);
        retLyric.transform.localPosition = Vector3.zero;
        // Keeps the label out of UI raycasts so it does not capture input.
        retLyric.raycastTarget = false;
        return retLyric;
    }

    /// <summary>
    /// Sizes the label to the row's pixel width, which is the same width SetRow stores in
    /// rowLength, at 80 pixels high.
    /// </summary>
    void UpdateLyricObject(Text lyricLabel, string words, int width) {
        lyricLabel.text = words;
        float lyricWidth = gamePanel.rect.width * songRowManager.relativeRowLength;
        lyricLabel.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(lyricWidth, 80f);
    }

    void UpdateLyricObject(TextMeshProUGUI lyricLabel, string words, int width)
    {
        lyricLabel.text = words;
        float lyricWidth = gamePanel.rect.width * songRowManager.relativeRowLength;
        lyricLabel.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(lyricWidth, 80f);
    }

    /// <summary>
    /// Returns true on the first character whose code lies from 11904 to 64217 inclusive; an empty
    /// string returns false.
    /// </summary>
    static bool IsExotic(string str) {
        for (int i = 0; i < str.Length; ++i) {
            char c = str[i];
            if (c > 11903 && c < 64218) return true;
        }
        return false;
    }

    public void SetRow(SongRow row, bool useLimitedLyrics) {

        if (row != null) {
            // Limited lyrics count only when they will be shown; a null row keeps the previous
            // choice.
            useAlternateLabels = (row.lyricsString != null && IsExotic(row.lyricsString)) ||
                (useLimitedLyrics == true && row.lyricsStringLimited != null && IsExotic(row.lyricsStringLimited));
        }

        // Any stored value other than 1 hides lyrics; with no stored value, the default of 1 shows
        // them.
        hideLyrics = PlayerProfile.GetProperty("lyrics_enabled", 1) != 1;

        swiperTransform = swiper.transform;
        swiperTransform.SetParent(swipersContainer.transform, false);

        // Hidden until the next SetProgress on a filled row turns it back on.
        swiper.gameObject.SetActive(false);

        chordTimes.Clear();

        if (hideLyrics || useAlternateLabels || lyricLabelAlt != null || lyricTopLabelAlt != null) {   //turn off either way as we'll re-enable below if we want to use alternate
            if (lyricLabel != null) {
                lyricLabel.gameObject.SetActive(false);
            }
            if (lyricTopLabel != null) {
                lyricTopLabel.gameObject.SetActive(false);
            }
            if (lyricLabelAlt != null) {
                lyricLabelAlt.gameObject.SetActive(false);
            }
            if (lyricTopLabelAlt != null) {
                lyricTopLabelAlt.gameObject.SetActive(false);
            }
        }

        // A null row blanks the labels, hides every pooled chord and sets rowId to -1, which makes
        // SetProgress return at once.
        if (row == null) {
            if (!hideLyrics) {
                if (!useAlternateLabels) {
                    if (lyricLabel != null) {
                        lyricLabel.text = string.Empty;
                        lyricLabel.gameObject.SetActive(false);
                    }
                    if (lyricTopLabel != null) {
                        lyricTopLabel.text = string.Empty;
                        lyricTopLabel.gameObject.SetActive(false);
                    }
                } else {
                    if (lyricLabelAlt != null) {
                        lyricLabelAlt.text = string.Empty;
                        lyricLabelAlt.gameObject.SetActive(false);
                    }
                    if (lyricTopLabelAlt != null) {
                        lyricTopLabelAlt.text = string.Empty;
                        lyricTopLabelAlt.gameObject.SetActive(false);
                    }
                }
            }
            for (int j = 0; j < chords.Count; j++) {
                chords[j].sprite.gameObject.SetActive(false);
            }

            rowId = -1;
            return;
        }

        if (!hideLyrics) {
            if (!useAlternateLabels) {
                if (lyricLabel != null) {
                    lyricLabel.gameObject.SetActive(true);
                }
                if (lyricTopLabel != null) {
                    lyricTopLabel.gameObject.SetActive(true);
                }
            } else {
                if (lyricLabelAlt != null) {
                    lyricLabelAlt.gameObject.SetActive(true);
                }
                if (lyricTopLabelAlt != null) {
                    lyricTopLabelAlt.gameObject.SetActive(true);
                }
            }
        }
        
        beatsInRow = row.lengthInBeats;
        rowStart = row.startBeat;
        
        float lyricWidth = gamePanel.rect.width * songRowManager.relativeRowLength;
        rowLength = lyricWidth;

        // Alternate labels are built once and kept. The one in topLyricsContainer, whose width
        // SetProgress ties to the playhead, takes the skin fill color or else the sung color. The
        // one in lowLyricsContainer takes the base color.
        if (useAlternateLabels && lyricLabelAlt == null) {
            lyricLabelAlt = CreateLyricObject();
            if (SkinManager.Instance.currentSkin.lyricsFillColor.a > 0) {
                lyricLabelAlt.color = SkinManager.Instance.currentSkin.lyricsFillColor;
            } else {
                lyricLabelAlt.color = AppSettings.colorLyricSung;
            }
            lyricLabelAlt.transform.SetParent(topLyricsContainer.transform, false);
        }

        if (useAlternateLabels && lyricTopLabelAlt == null) {
            lyricTopLabelAlt = CreateLyricObject();
            lyricTopLabelAlt.transform.SetParent(lowLyricsContainer.transform, false);
            lyricTopLabelAlt.color = AppSettings.colorLyricBase;
        }

        // The same string goes to both labels of the chosen pair.
        string lyric = useLimitedLyrics ? row.lyricsStringLimited : row.lyricsString;
        if (!useAlternateLabels) {
            UpdateLyricObject(lyricLabel, lyric, (int)lyricWidth);
            UpdateLyricObject(lyricTopLabel, lyric, (int)lyricWidth);
        } else {
            UpdateLyricObject(lyricLabelAlt, lyric, (int)lyricWidth);
            UpdateLyricObject(lyricTopLabelAlt, lyric, (int)lyricWidth);
        }
        
        UIChord chord;
        int i = 0;
        for (; i < row.chords.Count; i++) {
            // The pool grows only when this row has more chords than earlier rows. Each new entry
            // gets an Image under chordsContainer, optional skin particles and a hidden ripple
            // child.
            if (chords.Count <= i) {
                GameObject copyChord = new GameObject("new chord");
                Image newImg = copyChord.AddComponent<Image>();
                copyChord.transform.SetParent(chordsContainer.transform, false);
                chord = new UIChord();
                chord.sprite = newImg;
                chord.sprite.sprite = ChordMediaManager.ChordSymbolForChord(ChordService.ChordForCurrentChordLevel(row.chords[i].id));
                chord.sprite.raycastTarget = false;

                if (SkinManager.Instance.currentSkin.rippleParticles != null) {
                    ParticleSystem particleSys = GameObject.Instantiate<ParticleSystem>(SkinManager.Instance.currentSkin.rippleParticles);
                    particleSys.gameObject.transform.SetParent(copyChord.transform, false);

                    chord.chordHitParticles = particleSys;
                }
                
                chords.Add(chord);
                GameObject copyRipple = new GameObject("ripple");
                Image newRipple = copyRipple.AddComponent<Image>();
                chord.rippleImage = newRipple;
                // A non-empty ripple sprite name takes the sprite from the current skin; otherwise
                // the assigned rippleSprite is used.
                if (rippleSpriteName.Length > 0) {
                    newRipple.sprite = SkinManager.Instance.GetSpriteForElement(rippleSpriteName);
                } else {
                    newRipple.sprite = rippleSprite;
                }
                newRipple.raycastTarget = false;
                copyRipple.transform.SetParent(copyChord.transform, false);
                copyRipple.SetActive(false);
                chord.ripple = copyRipple;
            }

            chord = chords[i];

            if(Onboard.isBoardingSong) {
                if(songRowManager.chordPolicy != null && !((IChordPolicy)songRowManager.chordPolicy).IsEnabledChord(row.chords[i].id)) {
                    chord.alphaFactor = 0.1f;
                } else {
                    chord.alphaFactor = 1f;
                }
            } else {
                chord.alphaFactor = 1f;
            }
            // SetTransparency does nothing in this mode, so the chord alpha is applied here
            // instead.
            if(DevicePolicy.ShouldLimitProcessing) {
                chord.sprite.color = new Color(1f, 1f, 1f, chord.alphaFactor);
            }
            

            if (chord.chordHitParticles != null) {
                chord.chordHitParticles.gameObject.SetActive(false);
            }

            chord.sprite.gameObject.name = "Chord " + i;
            Chord currentChord = row.chords[i];

            chord.currentSize = 80;
            chord.sprite.rectTransform.pivot = new Vector2(0.5f, 0.5f);
            chord.sprite.transform.localScale = Vector3.one;
            chord.sprite.gameObject.SetActive(true);
            // Places the chord by its beat offset from row start, 80 pixels up. For example, an
            // 8-beat row 800 pixels wide gives 100 pixels per beat, so a chord 2 beats in sits at
            // x 200.
            chord.sprite.transform.localPosition = (Vector3.right * (BeatToPixel(currentChord.start - row.startBeat))) + (Vector3.up * 80);
            chord.startBeat = currentChord.start;
            chord.endBeat = currentChord.start + currentChord.length;
            chord.isLit = false;
            chord.letter = currentChord.id;
            chord.sprite.sprite = ChordMediaManager.ChordSymbolForChord(ChordService.ChordForCurrentChordLevel(chord.letter));
        }
        // Pooled chords beyond this row's count are hidden, not destroyed, so later rows can reuse
        // them.
        for (; i < chords.Count; i++) {
            chords[i].sprite.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Converts a beat offset to pixels using the row's pixels per beat; with beatsInRow 4 and
    /// rowLength 600, beat 1.5 gives 225.
    /// </summary>
    float BeatToPixel(float beat) {
        return beat * (rowLength / beatsInRow);
    }

    public void SetProgress(float currentBeat, float delta, float bpm, float barPos, float beatsPerBar, bool paused) {

        if (rowId == -1) {
            return;
        }

        if (!swiper.gameObject.activeInHierarchy) {
            swiper.gameObject.SetActive(true);
        }

        // The fine tuner shifts only the swiper by a beat offset. progressX, which leaves it out,
        // drives the lyric container width and lastKnownProgress.
        float sFT = songRowManager.swiperFineTuner;
        float progressX = BeatToPixel(currentBeat - rowStart);
        float swiperX = BeatToPixel(currentBeat - rowStart + sFT);

        // If paused, or if the playhead is more than a panel width before row start, the row is
        // marked not visible and the beat-based swiperX is used as is.
        if (progressX < -gamePanel.rect.width || paused) {
            rowIsVisible = false;
        } else {
            // Entering visibility anchors the swiper x and the real time.
            if (!rowIsVisible) {
                prevProgressAtTime = Time.realtimeSinceStartup;
                prevProgressX = swiperX;
            }
            // While visible, the swiper moves from that anchor by elapsed real time. That time is
            // converted with TimeConversion.millisToBars at the given bpm and scaled by rowLength,
            // so the swiper stops following currentBeat until visibility resets.
            swiperX = prevProgressX + TimeConversion.millisToBars((Time.realtimeSinceStartup - prevProgressAtTime) * 1000, bpm, beatsPerBar) * rowLength;
            rowIsVisible = true;
        }

        swiperTransform.SetParent(swipersContainer.transform, false);
        swiperTransform.localPosition = new Vector3(swiperX, 0f, 0f);
        // Keeps only the x component, zeroing y and z.
        swiperTransform.localPosition = Vector3.right * swiperTransform.localPosition.x;
        lastKnownProgress = progressX;

        // Holds the lyric container 1% of the panel width behind the playhead; a 1000-pixel panel
        // gives a 10-pixel gap.
        float buffer = (gamePanel.rect.width * 0.010f);
       
        topLyricsContainer.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(progressX - buffer, 80f);

        UIChord chord;

        for (int i = 0; i < chords.Count; i++) {

            chord = chords[i];
            RectTransform rt = chord.sprite.gameObject.GetComponent<RectTransform>();

            // Both bounds are exclusive, so a chord is unlit on its exact start and end beats.
            bool isChordHighlighted = ((currentBeat > chords[i].startBeat) && (currentBeat < chords[i].endBeat));
            if (isChordHighlighted) {
                // Lighting happens once per entry: the rect jumps to 100 pixels. The ripple and
                // particles fire only when autoRipple is on, playback is not paused, and the chord
                // is allowed by the policy or no policy is set.
                if (!chord.isLit) {
                    chord.isLit = true;
                    chord.currentSize = 77;
                    rt.sizeDelta = new Vector2(100f, 100f);
                    if (autoRipple && !paused) {
                        if(songRowManager.chordPolicy == null || 
                            ((IChordPolicy)songRowManager.chordPolicy).IsEnabledChord(chord.letter)) {
                            chord.SpawnRipple();

                            if (chord.chordHitParticles != null) {
                                chord.chordHitParticles.gameObject.SetActive(true);
                                chord.chordHitParticles.Play();
                            }
                        }
                    }
                }
            } else {
                // On leaving its span, the chord starts shrinking from 90 pixels.
                if (chord.isLit) {
                    chord.isLit = false;
                    chord.currentSize = 90;
                }
            }
            if (chord.isLit) {
                if (Mathf.Abs(rt.sizeDelta.x - 100f) > 0.1f) {
                    chord.currentSize = Mathf.MoveTowards(chord.currentSize, 100f, delta * 200f);
                    rt.sizeDelta = new Vector2(chord.currentSize, chord.currentSize);
                }
                    
            } else {
                // Size moves toward 70 at 200 pixels per unit of delta. At delta 0.016 that is 3.2
                // pixels a frame, about seven frames from 90, and the ripple is kept hidden
                // meanwhile.
                if (rt.sizeDelta.x != 70f) {
                    chord.currentSize = Mathf.MoveTowards(chord.currentSize, 70f, delta * 200f);
                    rt.sizeDelta = new Vector2(chord.currentSize, chord.currentSize);
                    chord.ripple.SetActive(false);
                }
            }

            float targetRippleSize = 280f;

            RectTransform rippleRt = chord.ripple.GetComponent<RectTransform>();
            if (chord.isLit) {

                if (rippleRt.sizeDelta.x < targetRippleSize) {
                    chord.rippleSize = Mathf.MoveTowards(chord.rippleSize, targetRippleSize, delta * 200f);
                    chord.ripple.GetComponent<RectTransform>().sizeDelta = new Vector2(chord.rippleSize, chord.rippleSize);
                    // Ripple alpha falls as it grows: 1 at 140 pixels, 0.5 at 210 and 0 at 280.
                    float alpha = Mathf.Abs(rippleRt.sizeDelta.x - targetRippleSize) / (targetRippleSize - 140f);
                    whiteCacheColor.a = alpha;
                    chord.rippleImage.color = whiteCacheColor;
                }
            }
        }
    }


    /// <summary>
    /// Applies one alpha to the visible lyric pair, keeping their RGB, and to each chord scaled by
    /// its alphaFactor; for example, value 0.8 with factor 0.1 gives 0.08. It then sets the swiper
    /// alpha from progress.
    /// </summary>
    public void SetTransparency(float value) {
        if (!DevicePolicy.ShouldLimitProcessing) {

            if (!hideLyrics) {
                if (!useAlternateLabels) {
                    if (lyricLabel != null && lyricTopLabel != null) {
                        lyricCacheColor.r = lyricLabel.color.r;
                        lyricCacheColor.g = lyricLabel.color.g;
                        lyricCacheColor.b = lyricLabel.color.b;
                        lyricCacheColor.a = value;
                        lyricLabel.color = lyricCacheColor;

                        lyricCacheColor.r = lyricTopLabel.color.r;
                        lyricCacheColor.g = lyricTopLabel.color.g;
                        lyricCacheColor.b = lyricTopLabel.color.b;
                        lyricCacheColor.a = value;
                        lyricTopLabel.color = lyricCacheColor;
                    }
                } else {
                    if (lyricLabelAlt != null && lyricTopLabelAlt != null) {
                        lyricCacheColor.r = lyricLabelAlt.color.r;
                        lyricCacheColor.g = lyricLabelAlt.color.g;
                        lyricCacheColor.b = lyricLabelAlt.color.b;
                        lyricCacheColor.a = value;
                        lyricLabelAlt.color = lyricCacheColor;

                        lyricCacheColor.r = lyricTopLabelAlt.color.r;
                        lyricCacheColor.g = lyricTopLabelAlt.color.g;
                        lyricCacheColor.b = lyricTopLabelAlt.color.b;
                        lyricCacheColor.a = value;
                        lyricTopLabelAlt.color = lyricCacheColor;
                    }
                }
            }

            for (int i = 0; i < chords.Count; i++) {
                whiteCacheColor.a = value * chords[i].alphaFactor;
                chords[i].sprite.color = whiteCacheColor;
            }

            // Swiper alpha is 1 - 4p, clamped to 0..1. With a 1000-pixel panel it is 1 at or
            // before row start, 0.5 at 31.25 pixels, and 0 from 62.5 pixels, which is one
            // sixteenth of the width.
            float p = lastKnownProgress / (gamePanel.rect.width * 0.25f);
            float val = (1 - p - 0.75f) * 4;
            if (val > 1) val = 1;
            if (val < 0) val = 0;
            whiteCacheColor.a = val;
            swiper.gameObject.GetComponent<Image>().color = whiteCacheColor;
        }
    }
}
