/*
 * Runs the song player during the onboarding tutorial in one of two modes, picked by
 * Onboard.skippedChordByChord: a full song, or a chord-by-chord preview that unlocks one more
 * chord per pass. Begin and End attach and detach the practice overlay's open and close handlers,
 * and Enter and Exit switch the visible layers. Execute compares the song position with a time
 * limit on each call, then either advances Onboard.chordsToPlayPhase or finishes onboarding.
 * IsEnabledChord answers from the chordsToPractice set, which is rebuilt from the song's used
 * chords, so the set must be refreshed whenever the phase changes.
 */
#define ENABLE_MIXPANEL

using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;


public class OnboardingSongPlayerPolicy : SongPlayerPolicy
{
    /// <summary>
    /// Chord images in the practice overlay. In chord-by-chord mode, entries from index
    /// chordsToPlayPhase onward are dimmed and their Buttons disabled.
    /// </summary>
    public Image[] onboardChords;

    public GameObject previewLayer;
    public GameObject fullSongLayer;


    public Text previewTimeLabel;
    public Text fullTimeLabel;

    public PracticeController practiceController;
    public GameObject onboardingOverlay;
    public GameObject onboardCompletedOverlay;
    public GameObject mainMenuButton;
    /// <summary>
    /// Enter sets these to follow the mode, and End unlocks them all.
    /// </summary>
    public NaviButton[] disableDuringChordByChord;

    /// <summary>
    /// Chords the player may use right now. The set is created in Begin, so IsEnabledChord must not
    /// be called before Begin.
    /// </summary>
    private HashSet<string> chordsToPractice;

    private bool IsFullSong
    {
        get { return Onboard.skippedChordByChord; }
    }



    public override void Begin(SongPlayerController controller)
    {
        base.Begin(controller);

        // Must exist before UpdateChordsToPractice, which clears the set and refills it.
        chordsToPractice = new HashSet<string>();

        UpdateChordsToPractice();

        // If the practice controller is already updating, the overlay is customised here instead
        // of waiting for the listeners added below.
        if (practiceController.IsUpdating)
        {
            OnPracticeOverlayOpened();
        }

        practiceController.OnPracticeOverlayOpened.AddListener(OnPracticeOverlayOpened);
        practiceController.OnPracticeOverlayClosed.AddListener(OnPracticeOverlayClosed);
    }

    public override void End(SongPlayerController controller)
    {
        base.End(controller);

        previewLayer.SetActive(false);
        fullSongLayer.SetActive(false);
        onboardingOverlay.SetActive(false);
        onboardCompletedOverlay.SetActive(false);

        foreach(NaviButton btn in disableDuringChordByChord)
        {
            btn.naviInteractable = true;
        }

        practiceController.OnPracticeOverlayOpened.RemoveListener(OnPracticeOverlayOpened);
        practiceController.OnPracticeOverlayClosed.RemoveListener(OnPracticeOverlayClosed);
        // Undoes the hidden controls and dimmed chords so the overlay works normally outside
        // onboarding.
        RestorePracticeOverlay();
    }

    public override void Enter(SongPlayerController controller)
    {
        base.Enter(controller);

        previewLayer.SetActive(!IsFullSong);
        fullSongLayer.SetActive(IsFullSong);

        foreach(NaviButton btn in disableDuringChordByChord)
        {
            // Locked (false) in chord-by-chord mode, unlocked in full-song mode.
            btn.naviInteractable = IsFullSong;
        }
    }

    public override void Exit(SongPlayerController controller)
    {
        base.Exit(controller);

        onboardCompletedOverlay.SetActive(false);
    }

    public override void Execute(SongPlayerController controller)
    {
        base.Execute(controller);


        float currentSongPos = AudioSession.GetSongPosInSecs();
        // Time limit in seconds: the whole song length in full-song mode, otherwise 30 for phases
        // below 3 and 45 from phase 3 on.
        float maxSongPos = IsFullSong ? CurrentSong.song.songLength : Onboard.chordsToPlayPhase < 3 ? 30 : 45;

        // Passing the limit only counts while audio is not paused.
        if (currentSongPos > maxSongPos && !AudioSession.IsPaused())
        {
            onStopSong.Invoke();

            // Example: at phase 1, once the position passes 30 s the song stops and the phase
            // becomes 2. The practice overlay is shown with chord index 1 selected, the allowed
            // set grows to the song's first two chords, and AudioSession.ResetSong is called.
            if (!IsFullSong && Onboard.chordsToPlayPhase < 3)
            {
                Onboard.chordsToPlayPhase++;
                controller.practiceController.gameObject.SetActive(true);
                practiceController.PopulateChords();
                practiceController.SetCurrentChordIndex(Onboard.chordsToPlayPhase - 1);
                UpdateChordsToPractice();
                AudioSession.ResetSong();
            }
            else
            {

                // Reached at the 45 s limit of phase 3 or at the end of a full song. The
                // completion report is sent only when Onboard.HasAlreadyOnboarded is false at this
                // point.
                onboardCompletedOverlay.SetActive(true);

                if (!Onboard.HasAlreadyOnboarded)
                {
                    SongPlayerAnalytics.ReportOnboardCompletedToAnalytics(IsFullSong ? "fullSong" : "chordByChord");
                }

                Onboard.MarkBoardingComplete();
                // Completing a full song turns on the skip sound on the overlay; completing
                // chord-by-chord also marks the onboarding song as complete.
                if (IsFullSong)
                {
                    onboardCompletedOverlay.GetComponent<OnboardCompletedOverlay>().playSkipSound = true;
                }
                else
                {
                    Onboard.MarkBoardingSongComplete();
                }
            }
        }

        if (IsFullSong)
        {
            fullTimeLabel.text = SecondsToString(currentSongPos);
        }
        else
        {
            // Produces "TUTORIAL " plus elapsed time followed by "/0:30" or "/0:45", since
            // maxSongPos is appended after a fixed "0:".
            previewTimeLabel.text = "TUTORIAL " + SecondsToString(currentSongPos) + "/0:" + maxSongPos;
        }
    }

    /// <summary>
    /// In full-song mode, going back counts as finishing onboarding: it reports once if the user
    /// has not onboarded yet, shows the completion overlay with the skip sound and marks onboarding
    /// complete. In chord-by-chord mode only the base behaviour runs.
    /// </summary>
    public override void GoBack(SongPlayerController controller)
    {
        base.GoBack(controller);

        if (IsFullSong)
        {
            if (!Onboard.HasAlreadyOnboarded)
            {
                SongPlayerAnalytics.ReportOnboardCompletedToAnalytics("fullSong");
            }

            onboardCompletedOverlay.GetComponent<OnboardCompletedOverlay>().playSkipSound = true;
            onboardCompletedOverlay.SetActive(true);

            Onboard.MarkBoardingComplete();
        }
    }

    /// <summary>
    /// Marks the tutorial as skipped and complete, then logs the skip to Flurry and Mixpanel along
    /// with the chord phase it was skipped from.
    /// </summary>
    public void SkipTutorial()
    {
        Onboard.skippedTutorial = true;
        Onboard.MarkBoardingComplete();

        string[] paramArray = new string[]{"from:ChordPreview"};
        MellevelAnalytics.Instance().FlurryLogEvent("OnBoarding - Skipped", paramArray);
        MellevelAnalytics.Instance().MixpanelLogEvent("OnBoarding - Skipped",
                                                      new Dictionary<string, object> {
            {"From", ("Chord phase " + Onboard.chordsToPlayPhase)}
        });
    }

    public override bool IsEnabledChord(string chord)
    {
        return chordsToPractice.Contains(chord);
    }

    /// <summary>
    /// Adds the song's used chords in order: all of them in full-song mode or from phase 3 on,
    /// otherwise only the first chordsToPlayPhase, stopping at the first chord left out. For
    /// example, with phase 2 and used chords G, C, D the set becomes {G, C}.
    /// </summary>
    private void UpdateChordsToPractice()
    {
        chordsToPractice.Clear();

        var i = 0;

        foreach (var phaseChord in CurrentSong.song.usedChords())
        {
            if (IsFullSong || i < Onboard.chordsToPlayPhase || Onboard.chordsToPlayPhase >= 3)
            {
                chordsToPractice.Add(phaseChord);
            }
            else
            {
                break;
            }

            i++;
        }
    }

    private void OnPracticeOverlayOpened()
    {
        Debug.Log("OnPracticeOverlayOpened\n");
        CustomizePracticeOverlay();
        // The onboarding overlay is shown only in chord-by-chord mode.
        onboardingOverlay.SetActive(!IsFullSong);
    }

    private void OnPracticeOverlayClosed()
    {
        Debug.Log("OnPracticeOverlayClosed\n");

        RestorePracticeOverlay();
        onboardingOverlay.SetActive(false);
    }

    /// <summary>
    /// In chord-by-chord mode, hides the learn and transpose controls and dims and disables the
    /// onboardChords not yet unlocked (only below phase 3). It then selects the newest unlocked
    /// chord, at index chordsToPlayPhase - 1.
    /// </summary>
    private void CustomizePracticeOverlay()
    {
        if (!IsFullSong)
        {
            practiceController.learnThisChordButton.SetActive(false);
            practiceController.transposeContainer.gameObject.SetActive(false);

            if (Onboard.chordsToPlayPhase < 3)
            {
                for (int i = Onboard.chordsToPlayPhase; i < onboardChords.Length; i++)
                {
                    onboardChords[i].color = new Color(1f, 1f, 1f, 0.25f);
                    onboardChords[i].gameObject.GetComponent<Button>().interactable = false;
                }
            }

            practiceController.SetCurrentChordIndex(Onboard.chordsToPlayPhase - 1);
        }
    }

    /// <summary>
    /// Reverses CustomizePracticeOverlay whatever the mode, making every chord image opaque white
    /// and interactable again.
    /// </summary>
    private void RestorePracticeOverlay()
    {
        practiceController.learnThisChordButton.SetActive(true);
        practiceController.transposeContainer.gameObject.SetActive(true);

        for (int i = 0; i < onboardChords.Length; i++)
        {
            onboardChords[i].color = Color.white;
            onboardChords[i].gameObject.GetComponent<Button>().interactable = true;
        }
    }
}
