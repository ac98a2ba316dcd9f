using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Peldevio;
using KiiCorp.Cloud.Storage;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using Peldevio.UI;
using Peldevio.Usage;
#if ENABLE_MIXPANEL
using Mixpanel;
#endif

public class PianokeOnboardingManager : MonoBehaviour
{
    [SerializeField] private TooltipViewer tooltip;
    [SerializeField] private GameObject profileTabButton;
    [SerializeField] private GameObject exerciseTabButton;
    [SerializeField] private GameObject chordPracticeButton;
    [SerializeField] private GameObject playerOptionsButton;
    [SerializeField] private SongListController songListController;
    [SerializeField] private PianokeSongListPolicy songListPolicy;
    [SerializeField] private ChordDynamicDetectionState chordDetectionState;
    [SerializeField] private Peldevio.TabNavigationController mainTabSwitcher;
    [SerializeField] private GameObject profileTab;
    [SerializeField] private Toggle[] profileTabLevelToggles;
    [SerializeField] private Peldevio.TabNavigationController profileTabSwitcher;
    [SerializeField] private GameObject profileTabProgressTab;
    [SerializeField] private GameObject profileTabLevelTab;
    [SerializeField] private GameObject playButton;
    [SerializeField] private AlphaOscillator playButtonGlow;
    [SerializeField] private GameObject keyboard;
    [SerializeField] private GameObject microphoneButton;
    [SerializeField] private GameObject playerLevelButton;
    [SerializeField] private PlaybackController playbackController;
    [SerializeField] private PianokeLevelController pianokeLevelController;
    [SerializeField] private HideableUIController hideableTabBarController;
    [SerializeField] private FadeableUIWidget backgroundVeil;
    [SerializeField] private AnimateScreenTransition animateScreenTransition;

    [SerializeField] private FadeableUIWidget questionBackground;
    [SerializeField] private FadeableUIWidget instrumentQuestion;
    [SerializeField] private FadeableUIWidget skillQuestion;

    [SerializeField] private string onboardingSongId = "539";

    [SerializeField] private int onboardingVersion = 3;
    private const string SongListCountKey = "PianokeOnboardingManagerSongListCount";
    private const string SongPlayerCountKey = "PianokeOnboardingManagerSongPlayerCount";
    private const string SongPlayResultsCountKey = "PianokeOnboardingManagerSongPlayResultsCount";
    private const string HasSeenPlayKey = "PianokeOnboardingManagerHasSeenPlay";
    private const string HasSeenExerciseKey = "PianokeOnboardingManagerHasSeenExercise";
    private const string HasSeenProgressKey = "PianokeOnboardingManagerHasSeenProgress";
    private const string HasSeenSettingsKey = "PianokeOnboardingManagerHasSeenSettings";
    private const string HasSeenLevelKey = "PianokeOnboardingManagerHasSeenLevel";
    private const string HasSeenChordsTipKey = "PianokeOnboardingManagerHasSeenChordsTip";
    private const string HasSeenLevelTipKey = "PianokeOnboardingManagerHasSeenLevelTip";
    private const string HasSeenIntermediateSongsKey = "PianokeOnboardingManagerHasSeenIntermediateSongs";
    private const string HasSeenCheckProgressTipKey = "PianokeOnboardingManagerHasSeenCheckProgressTip";
    private const string HasSeenLevelProgressTipKey = "PianokeOnboardingManagerHasSeenLevelProgressTip";
    private const string HasAnsweredQuestionsKey = "PianokeOnboardingHasAnsweredQuestions";

    public string CurrentLevel
    {
        get
        {
            return GuitarDiaryManager.Instance().UserLevel;
        }
    }

    private int SongListCount 
    {
        get
        {
            return PlayerProfile.GetProperty(SongListCountKey, 0);
        }
        set
        {
            PlayerProfile.SetProperty(SongListCountKey, value);
        }
    }

    private int SongPlayerCount 
    {
        get 
        { 
            return PlayerProfile.GetProperty(SongPlayerCountKey, 0); 
        } 
        set 
        { 
            PlayerProfile.SetProperty(SongPlayerCountKey, value); 
        } 
    }

    private int SongPlayResultsCount
    {
        get 
        { 
            return PlayerProfile.GetProperty(SongPlayResultsCountKey, 0); 
        } 
        set 
        { 
            PlayerProfile.SetProperty(SongPlayResultsCountKey, value); 
        } 
    }
    private bool HasSeenPlay
    {
        get
        {
            return PlayerProfile.GetBool(HasSeenPlayKey, false);
        }
        set
        {
            PlayerProfile.SetBool(HasSeenPlayKey, value);
        }
    }
    private bool HasSeenExercise
    {
        get
        { 
            return PlayerProfile.GetBool(HasSeenExerciseKey, false);
        }
        set
        {
            PlayerProfile.SetBool(HasSeenExerciseKey, value);
        }
    }
    private bool HasSeenProgress
    {
        get
        {
            return PlayerProfile.GetBool(HasSeenProgressKey, false);
        }
        set
        {
            PlayerProfile.SetBool(HasSeenProgressKey, value);
        }
    }

    private bool HasSeenLevel
    {
        get
        {
            return PlayerProfile.GetBool(HasSeenLevelKey, false);
        }
        set
        {
            PlayerProfile.SetBool(HasSeenLevelKey, value);
        }
    }

    private bool HasSeenSettingsTip
    {
        get
        {
            return PlayerProfile.GetBool(HasSeenSettingsKey, false);
        }
        set
        {
            PlayerProfile.SetBool(HasSeenSettingsKey, value);
        }
    }

    private bool HasSeenChordsTip
    {
        get
        {
            return PlayerProfile.GetBool(HasSeenChordsTipKey, false);
        }
        set
        {
            PlayerProfile.SetBool(HasSeenChordsTipKey, value);
        }
    }

    private bool HasSeenLevelTip
    {
        get
        {
            return PlayerProfile.GetBool(HasSeenLevelTipKey, false);
        }
        set
        {
            PlayerProfile.SetBool(HasSeenLevelTipKey, value);
        }
    }

    private bool HasSeenIntermediateSongs
    {
        get
        {
            return PlayerProfile.GetBool(HasSeenIntermediateSongsKey, false);
        }
        set
        {
            PlayerProfile.SetBool(HasSeenIntermediateSongsKey, value); 
        }
    }

    private bool HasSeenCheckProgressTip
    {
        get
        {
            return PlayerProfile.GetBool(HasSeenCheckProgressTipKey, false);
        }
        set
        {
            PlayerProfile.SetBool(HasSeenCheckProgressTipKey, value);
        }
    }

    private bool HasSeenLevelProgressTip
    {
        get
        {
            return PlayerProfile.GetBool(HasSeenLevelProgressTipKey, false);
        }
        set
        {
            PlayerProfile.SetBool(HasSeenLevelProgressTipKey, value);
        }
    }

    private bool HasAnsweredQuestions
    {
        get
        {
            return PlayerProfile.GetBool(HasAnsweredQuestionsKey, false);
        }
        set
        {
            PlayerProfile.SetBool(HasAnsweredQuestionsKey, value);
        }
    }

    static readonly Highlighter.HighlighterOptions HighlighterOptions = new Highlighter.HighlighterOptions
    {
        stayOnTopOfAll = true,
        timeToShow = 3f,
        offsetForSize = new Vector2(4, -4),
        onComplete = null
    };

    public void OnInstrumentQuestionAnswer(bool useRealPiano)
    {
        instrumentQuestion.Hide();
        skillQuestion.Show();
        ChordDetectionMethodController.SetPreferredMethod(useRealPiano ? ChordDetectionMethodController.Method.Audio : ChordDetectionMethodController.Method.Symbolic);
    }

    public void OnSkillLevelQuestionAnswer(string skillLevel)
    {
        pianokeLevelController.SetSkillLevel(skillLevel);
        HasAnsweredQuestions = true;
        skillQuestion.Hide();
        questionBackground.Hide();
        var text = "<size=32>WELCOME TO PIANOKE!</size>\n\n";
        switch (CurrentLevel)
        {
            case GuitarDiaryManager.PianokeLevelBeginner:
                text += "This is the beginner level: Play only the white keys with a single finger.";
                break;
            case GuitarDiaryManager.PianokeLevelIntermediate:
                text += "This is the intermediate level: Play only the white keys with right hand.";
                break;
            case GuitarDiaryManager.PianokeLevelAdvanced:
                text += "This is the experienced level: Play all keys with " + (DevicePolicy.IsIpad ? "both hands." : "right hand.");
                break;
            default:
                break;
        }
        OverlayController.Instance.ShowOverlay(OverlayType.Standard, string.Empty, string.Empty, text, string.Empty, "OK", string.Empty,
             false, null, null, null, () =>
             {
                 if (!HasSeenPlay && playButton.gameObject.activeSelf)
                 {
                     HasSeenPlay = true;
                     playButtonGlow.Show();
                 }
                 OverlayController.Instance.Dismiss();
             });
        MellevelAnalytics.Instance().MixpanelLogEvent("Finished Onboarding", new Dictionary<string, object>
        {
            { "level", skillLevel},
            { "method", ChordDetectionMethodController.IsAudioChordDetectionEnabled ? "Real piano" : "On screen keyboard" }
        });
    }

    private void OnTransitionToPlayerFinished()
    {
        backgroundVeil.Hide();
        animateScreenTransition.onAnimationFinished.RemoveListener(OnTransitionToPlayerFinished);
    }

    private void OnSongChanged(Song song)
    {
        perfectPlayingStart = Time.realtimeSinceStartup;
    }

    private void OnDestroy()
    {
        CurrentSong.OnSongChanged -= OnSongChanged;
    }

    private void OnFirstSongListEnter()
    {
        songListController.SetSelectedCategoryIndex(BeginnerSongListCategoryIndex);
        var song = songListPolicy.SongForId(onboardingSongId);
        songListController.ForceSongLoad(song);
    }
    
    private const int BeginnerSongListCategoryIndex = 2;
    private const int IntermediateSongListCategoryIndex = 3;
    private const int AdvancedSongListCategoryIndex = 3;
    private const int PerfectPlayingChordsToSuggestLevelUp = 10;
    private const float PerfectPlayingTimeToSuggestLevelUp = 20;
    private const int MinimumTotalChordsToSuggestLevelDown = 10;
    private float perfectPlayingStart;

    void Start()
    {        
        if (onboardingVersion == 3 && !HasAnsweredQuestions)
        {
            skillQuestion.gameObject.SetActive(false);
            questionBackground.gameObject.SetActive(true);
            instrumentQuestion.Show();
        }

        if (onboardingVersion == 3 && SongPlayerCount == 0)
        {
            backgroundVeil.gameObject.SetActive(true);
            animateScreenTransition.onAnimationFinished.AddListener(OnTransitionToPlayerFinished);
        }

        playbackController.onPlayingResumed.AddListener(() =>
        {
            perfectPlayingStart = Time.realtimeSinceStartup;
            playButtonGlow.HideFast();
        });
        playbackController.onPlayingPaused.AddListener(() =>
        {
            if (!HasSeenLevelTip && CurrentLevel != GuitarDiaryManager.PianokeLevelBeginner && chordDetectionState.TotalChordCount > MinimumTotalChordsToSuggestLevelDown && (float)chordDetectionState.CorrectChordCount / chordDetectionState.TotalChordCount < 0.2f)
            {
                profileTabSwitcher.SwitchToTab(profileTabLevelTab);
                tooltip.SetTutorialID(string.Empty);
                tooltip.ShowTooltipFor(profileTabButton, "You can also change to an easier level in your Profile", 0);
                Highlighter.ShowHighlight(profileTabButton.transform.GetComponent<RectTransform>(), HighlighterOptions);
                HasSeenLevelTip = true;
            }
        });
        CurrentSong.OnSongChanged += OnSongChanged;
        chordDetectionState.onIncorrectChordCountChanged.AddListener((count) =>
        {
            perfectPlayingStart = Time.realtimeSinceStartup;
        });
        chordDetectionState.onTotalChordCountChanged.AddListener((count) =>
        {
            if (!HasSeenLevelProgressTip && Time.realtimeSinceStartup - perfectPlayingStart > PerfectPlayingTimeToSuggestLevelUp && chordDetectionState.TotalChordCount > PerfectPlayingChordsToSuggestLevelUp)
            {
                switch (CurrentLevel)
                {
                    case GuitarDiaryManager.PianokeLevelBeginner:
                        {
                            playbackController.Pause();
                            OverlayController.Instance.ShowOverlay(OverlayType.Standard, "play_chords_with_two_fingers_popup", string.Empty, "YOU'RE DOING GREAT!\n\nWould you like to take it to the next level and play chords with two fingers?", string.Empty, "YES", "NO",
                                false, null, null, null, () =>
                                {
                                    MellevelAnalytics.Instance().MixpanelLogEvent("Suggested level up", new Dictionary<string, object>
                                        {
                                            { "From level", GuitarDiaryManager.PianokeLevelBeginner.ToString() },
                                            { "To level", PianokeLevelController.PianokeLevelBeginnerPlus.ToString() },
                                            { "Response", "true" },
                                        });
                                    pianokeLevelController.SetSkillLevel(PianokeLevelController.PianokeLevelBeginnerPlus);
                                    playButtonGlow.Show();
                                    OverlayController.Instance.Dismiss();
                                },
                                () =>
                                {
                                    MellevelAnalytics.Instance().MixpanelLogEvent("Suggested level up", new Dictionary<string, object>
                                        {
                                            { "From level", GuitarDiaryManager.PianokeLevelBeginner.ToString() },
                                            { "To level", PianokeLevelController.PianokeLevelBeginnerPlus.ToString() },
                                            { "Response", "false" },
                                        });
                                    HasSeenLevelProgressTip = true;
                                    Highlighter.ShowHighlight(profileTabButton.transform.GetComponent<RectTransform>(), HighlighterOptions);
                                    OverlayController.Instance.ShowOverlay(OverlayType.Standard, "change_level_tip_popup", string.Empty, "You can always change the level from your profile", string.Empty, "OK", string.Empty,
                                            false, null, null, null, () =>
                                            {
                                                profileTabSwitcher.SwitchToTab(profileTabLevelTab);
                                                playButtonGlow.Show();
                                                OverlayController.Instance.Dismiss();
                                            });
                                    OverlayController.Instance.Dismiss();
                                });
                            break;
                        }
                    case GuitarDiaryManager.PianokeLevelBeginnerPlus:
                        {
                            playbackController.Pause();
                            OverlayController.Instance.ShowOverlay(OverlayType.Standard, "play_chords_with_two_fingers_popup", string.Empty, "YOU'RE DOING GREAT!\n\nWould you like to take it to the next level and play chords with two fingers?", string.Empty, "YES", "NO",
                                false, null, null, null, () =>
                                {
                                    MellevelAnalytics.Instance().MixpanelLogEvent("Suggested level up", new Dictionary<string, object>
                                        {
                                            { "From level", GuitarDiaryManager.PianokeLevelBeginnerPlus.ToString() },
                                            { "To level", GuitarDiaryManager.PianokeLevelIntermediate.ToString() },
                                            { "Response", "true" },
                                        });
                                    pianokeLevelController.SetSkillLevel(GuitarDiaryManager.PianokeLevelIntermediate);
                                    playButtonGlow.Show();
                                    HasSeenLevelProgressTip = true;
                                    OverlayController.Instance.Dismiss();
                                },
                                () =>
                                {
                                    MellevelAnalytics.Instance().MixpanelLogEvent("Suggested level up", new Dictionary<string, object>
                                        {
                                            { "From level", GuitarDiaryManager.PianokeLevelBeginner.ToString() },
                                            { "To level", PianokeLevelController.PianokeLevelBeginnerPlus.ToString() },
                                            { "Response", "false" },
                                        });
                                    OverlayController.Instance.ShowOverlay(OverlayType.Standard, "change_level_tip_popup", string.Empty, "You can always change the level from your profile", string.Empty, "OK", string.Empty,
                                            false, null, null, null, () =>
                                            {
                                                Highlighter.ShowHighlight(profileTabButton.transform.GetComponent<RectTransform>(), HighlighterOptions);
                                                profileTabSwitcher.SwitchToTab(profileTabLevelTab);
                                                playButtonGlow.Show();
                                                OverlayController.Instance.Dismiss();
                                            });
                                    HasSeenLevelProgressTip = true;
                                    OverlayController.Instance.Dismiss();
                                });
                            break;
                        }
                }
            }
        });

        UsageEventDispatcher.AddObserver("EnterSongList", (name) =>
        {
            Debug.Log("Enter song list on level " + CurrentLevel + "\n");
            if (onboardingVersion == 1)
            {
                if (SongListCount == 0)
                {
                    switch (CurrentLevel)
                    {
                        case GuitarDiaryManager.PianokeLevelBeginner:
                            {
                                songListController.SetSelectedCategoryIndex(BeginnerSongListCategoryIndex);
                                var text = "<size=32>WELCOME TO PIANOKE!</size>\n\nSelect your first song.";
                                OverlayController.Instance.ShowOverlay(OverlayType.Standard, string.Empty, string.Empty, text, string.Empty, "OK", string.Empty,
                                    false, null, null, null, () =>
                                    {
                                        OverlayController.Instance.Dismiss();
                                    });
                                break;
                            }
                        case GuitarDiaryManager.PianokeLevelIntermediate:
                            {
                                songListController.SetSelectedCategoryIndex(IntermediateSongListCategoryIndex);
                                HasSeenIntermediateSongs = true;
                                var text = "<size=32>WELCOME TO PIANOKE!</size>\n\nSelect your first song.\n\nThese songs are selected for you to get started playing chords with three fingers.";
                                OverlayController.Instance.ShowOverlay(OverlayType.Standard, string.Empty, string.Empty, text, string.Empty, "OK", string.Empty,
                                    false, null, null, null, () =>
                                    {
                                        OverlayController.Instance.Dismiss();
                                    });
                                break;
                            }
                        case GuitarDiaryManager.PianokeLevelAdvanced:
                            {
                                songListController.SetSelectedCategoryIndex(AdvancedSongListCategoryIndex);
                                var text = "<size=32>WELCOME TO PIANOKE!</size>\n\nSelect your first song.";
                                OverlayController.Instance.ShowOverlay(OverlayType.Standard, string.Empty, string.Empty, text, string.Empty, "OK", string.Empty,
                                    false, null, null, null, () =>
                                    {
                                        OverlayController.Instance.Dismiss();
                                    });
                                break;
                            }
                    }
                }
                else if (!HasSeenIntermediateSongs && CurrentLevel == GuitarDiaryManager.PianokeLevelIntermediate)
                {
                    songListController.SetSelectedCategoryIndex(IntermediateSongListCategoryIndex);
                    HasSeenIntermediateSongs = true;
                    OverlayController.Instance.ShowOverlay(OverlayType.Standard, string.Empty, string.Empty, "These songs are selected for you to get started playing chords with three fingers.", string.Empty, "OK", string.Empty,
                        false, null, null, null, () =>
                        {
                            OverlayController.Instance.Dismiss();
                        });
                }
                else if (!HasSeenCheckProgressTip && GuitarDiaryManager.Instance().GetSongPlays().Count > 3)
                {
                    profileTabSwitcher.SwitchToTab(profileTabProgressTab);
                    tooltip.SetTutorialID(string.Empty);
                    tooltip.ShowTooltipFor(profileTabButton, "See the progress you've made with your playing.", 0);
                    Highlighter.ShowHighlight(profileTabButton.transform.GetComponent<RectTransform>(), HighlighterOptions);
                    HasSeenCheckProgressTip = true;
                }
                else if (SongListCount == 4)
                {
                    OverlayController.Instance.ShowOverlay(OverlayType.Standard, string.Empty, string.Empty, "To make your own playlist, slide a song to the right and tap the “+” button.", string.Empty, "OK", string.Empty,
                        false, null, null, null, () =>
                        {
                            OverlayController.Instance.Dismiss();
                        });
                }
                else if (!HasSeenExercise && CurrentLevel != GuitarDiaryManager.PianokeLevelBeginner)
                {
                    tooltip.SetTutorialID(string.Empty);
                    tooltip.ShowTooltipFor(exerciseTabButton, "Have you checked out chord exercises yet?", 0);
                    Highlighter.ShowHighlight(exerciseTabButton.transform.GetComponent<RectTransform>(), HighlighterOptions);
                    HasSeenExercise = true;
                }
                else if (!HasSeenProgress && GuitarDiaryManager.Instance().GetSongPlays().Count > 1)
                {
                    profileTabSwitcher.SwitchToTab(profileTabProgressTab);
                    tooltip.SetTutorialID(string.Empty);
                    tooltip.ShowTooltipFor(profileTabButton, "Have you checked out your playing progress yet?", 0);
                    Highlighter.ShowHighlight(profileTabButton.transform.GetComponent<RectTransform>(), HighlighterOptions);
                    HasSeenProgress = true;
                }
            }
            else if (onboardingVersion == 2 || onboardingVersion == 3)
            {
                if (SongListCount == 0)
                {
                    Invoke("OnFirstSongListEnter", 0.5f);
                }
            }
            SongListCount++;
        });
        UsageEventDispatcher.AddObserver("EnterSongPlayer", (name) =>
        {
            if (onboardingVersion == 1)
            {
                if (SongPlayerCount == 0)
                {
                    switch (CurrentLevel)
                    {
                        case GuitarDiaryManager.PianokeLevelBeginner:
                            OnboardPlayer();
                            break;
                        case GuitarDiaryManager.PianokeLevelIntermediate:
                            {
                                var text = "This is the intermediate level:\n\n" + (DevicePolicy.IsIpad ? "Right hand playing with white keys only" : "Play with white keys only");
                                OverlayController.Instance.ShowOverlay(OverlayType.Standard, string.Empty, string.Empty, text, string.Empty, "OK", string.Empty,
                                    false, null, null, null, () =>
                                    {
                                        OnboardPlayer();
                                        OverlayController.Instance.Dismiss();
                                    });
                                break;
                            }
                        case GuitarDiaryManager.PianokeLevelAdvanced:
                            {
                                var text = "This is the experienced level:\n\n" + (DevicePolicy.IsIpad ? "Both hands playing with all keys" : "Play with all keys");
                                OverlayController.Instance.ShowOverlay(OverlayType.Standard, string.Empty, string.Empty, text, string.Empty, "OK", string.Empty,
                                    false, null, null, null, () =>
                                    {
                                        OnboardPlayer();
                                        OverlayController.Instance.Dismiss();
                                    });
                                break;
                            }
                    }
                }
                else if (SongPlayerCount == 1)
                {
                    // do nothing
                }
                else if (!HasSeenLevelTip && (CurrentLevel != GuitarDiaryManager.PianokeLevelBeginner || (CurrentLevel == GuitarDiaryManager.PianokeLevelBeginner && SongPlayResultsCount > 5)))
                {
                    profileTabSwitcher.SwitchToTab(profileTabLevelTab);
                    tooltip.SetTutorialID(string.Empty);
                    tooltip.ShowTooltipFor(profileTabButton, "You can always choose the level from your Profile", 0);
                    Highlighter.ShowHighlight(profileTabButton.transform.GetComponent<RectTransform>(), HighlighterOptions);
                    HasSeenLevelTip = true;
                }
                else if (!HasSeenChordsTip && SongPlayResultsCount > 2 && CurrentLevel != GuitarDiaryManager.PianokeLevelBeginner)
                {
                    tooltip.SetTutorialID(string.Empty);
                    tooltip.ShowTooltipFor(chordPracticeButton, "See which chords are used in the song and practice them!", 0);
                    Highlighter.ShowHighlight(chordPracticeButton.transform.GetComponent<RectTransform>(), HighlighterOptions);
                    HasSeenChordsTip = true;
                }
                else if (!HasSeenSettingsTip && SongPlayResultsCount > 2)
                {
                    if (CurrentLevel != GuitarDiaryManager.PianokeLevelBeginner || SongPlayResultsCount > 5)
                    {
                        tooltip.SetTutorialID(string.Empty);
                        tooltip.ShowTooltipFor(playerOptionsButton, "Change the sounds from the options!", 0);
                        Highlighter.ShowHighlight(playerOptionsButton.transform.GetComponent<RectTransform>(), HighlighterOptions);
                        HasSeenSettingsTip = true;
                    }
                }
            }
            else if (onboardingVersion == 2 && SongPlayerCount == 0)
            {
                var text = "<size=32>WELCOME TO PIANOKE!</size>\n\nThis is the beginner level: Play only the white keys with a single finger.";
                OverlayController.Instance.ShowOverlay(OverlayType.Standard, string.Empty, string.Empty, text, string.Empty, "OK", string.Empty,
                    false, null, null, null, () =>
                    {
                        profileTabSwitcher.SwitchToTab(profileTabLevelTab);
                        playButtonGlow.Show();
                        OnboardPlayer();
                        OverlayController.Instance.Dismiss();
                    });
            }
            SongPlayerCount++;
        });
        UsageEventDispatcher.AddObserver("ExitSongPlayResults", (name) =>
        {
            SongPlayResultsCount++;
        });
        UsageEventDispatcher.AddObserver("EnterExercise", (name) =>
        {
            HasSeenExercise = true;
        });
        UsageEventDispatcher.AddObserver("EnterProfileProgress", (name) =>
        {
            HasSeenProgress = true;
        });
        UsageEventDispatcher.AddObserver("EnterProfileLevel", (name) =>
        {
            if (!HasSeenLevel)
            {
                HasSeenLevel = true;
                MellevelAnalytics.Instance().MixpanelLogEvent("Opened level chooser", new Dictionary<string, object>
                    {
                        { "Level", CurrentLevel.ToString() }
                    });
            }
        });
    }

    void OnboardPlayer()
    {
        hideableTabBarController.OnBeginActivity();
        tooltip.SetTutorialID(string.Empty);
        tooltip.ShowTooltipFor(keyboard, "Play the Pianoke keyboard!", 0, () =>
        {
            Highlighter.ShowHighlight(microphoneButton.transform.GetComponent<RectTransform>(), HighlighterOptions);
            tooltip.ShowTooltipFor(microphoneButton, "Or turn on the microphone and play a real piano!", 0, () =>
                {
                    hideableTabBarController.OnEndActivityDelayed();
                    if (!HasSeenPlay && playButton.gameObject.activeSelf)
                    {
                        HasSeenPlay = true;
                        tooltip.ShowTooltipFor(playButton, "Now just hit play and start playing!", 0);
                    }
                });
        });
    }
}
