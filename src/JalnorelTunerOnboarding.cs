/*
 * Drives a five-page tuner tutorial by putting a real tuner display into scripted states and
 * dimming the parts of it each page does not explain. The tutorial calls OnTutorialPageChanged for
 * each page. That call shows or hides the navigation buttons, sets a fixed pitch and offset on the
 * display, and recolors the labels. CurrentPageIndex records how long each page was viewed and
 * sends that time to analytics when the page is left. FinishOnboarding reports the last page the
 * same way.
 */
using System.Collections.Generic;
using Peldevio.Remoting;
using Peldevio.Remoting.Analytics;
using UnityEngine;
using UnityEngine.UI;
using Peldevio;
using Modules.Config;
using Utility.Collections;

public class JalnorelTunerOnboarding : MonoBehaviour
{
    public ChromaticTuner tuner;

    public Text note;
    public Text sharp;
    public Text octave;
    public Image meter;
    public Image needle;

    public FadeableUIWidget tunerFader;
    public FadeableUIWidget songbookButtonFader;
    public FadeableUIWidget prevButton;
    public FadeableUIWidget nextButton;
    public FadeableUIWidget closeButton;

    private ChromaticTunerDisplay display;

    /// <summary>
    /// Marks "no page being viewed": leaving this state sends no analytics, and entering it flushes
    /// the page that was open.
    /// </summary>
    private const int InvalidPageIndex = -1;
    private static readonly Color ActiveColor = Color.white;
    private static readonly Color InactiveColor = new Color(1f, 1f, 1f, 0.25f);
    private int currentPageIndex = InvalidPageIndex;
    private float pageViewBeginTime;

    /// <summary>
    /// Setting a new value first reports the page being left, with its id and seconds viewed, and
    /// then starts timing the new page. Setting the same value is ignored, so the timer keeps
    /// running.
    /// </summary>
    private int CurrentPageIndex
    {
        get
        {
            return currentPageIndex;
        }
        set
        {
            if (value != currentPageIndex)
            {
                if (currentPageIndex != InvalidPageIndex)
                {
                    RemotingManager.Analytics.Track(
                        "jalnorel_tuner_onboarding",
                        new Dictionary<string, object>
                        {
                            {"page_id", currentPageIndex},
                            {"duration", Time.realtimeSinceStartup - pageViewBeginTime}
                        }
                    );
                }

                currentPageIndex = value;
                pageViewBeginTime = Time.realtimeSinceStartup;
            }
        }
    }

    private void Awake()
    {
        // Takes the first display found, including inactive children.
        display = tuner.GetComponentsInChildren<ChromaticTunerDisplay>(true).First();
        // Switches off the microphone object and disables the tuner component, so nothing but this
        // script drives the display during the tutorial.
        tuner.GetComponentsInChildren<MicrophoneInput>(true).First().gameObject.SetActive(false);
        tuner.gameObject.SetActive(true);

        tuner.enabled = false;
    }

    private void Start()
    {
        if (songbookButtonFader != null) {
            songbookButtonFader.HideFast();
        }

        // Page 0 is shown first and has no previous page.
        prevButton.HideFast();

        display.OnTargetPitchChanged(67);
    }

    public void OnTutorialPageChanged(int pageIndex)
    {
        Debug.Log("Tutorial changed to page " + pageIndex + "\n");

        CurrentPageIndex = pageIndex;

        // Page 4 is the last page: Next and Close are hidden there, and Prev is hidden only on
        // page 0.
        prevButton.Toggle(pageIndex != 0);
        nextButton.Toggle(pageIndex != 4);
        closeButton.Toggle(pageIndex != 4);

        switch (pageIndex)
        {
            case 0:
                tunerFader.Show();

                if (songbookButtonFader != null) {
                    songbookButtonFader.Hide();
                }
                display.OnTargetPitchChanged(67);
                display.OnTuneOffsetChanged(0);

                note.color = InactiveColor;
                sharp.color = InactiveColor;
                octave.color = InactiveColor;
                meter.color = ActiveColor;
                needle.color = ActiveColor;

                break;

            case 1:
                if (songbookButtonFader != null) {
                    songbookButtonFader.HideFast();
                }
                tunerFader.Show();

                display.OnTargetPitchChanged(67);
                display.OnTuneOffsetChanged(0);

                // Only the note label is highlighted on this page.
                note.color = ActiveColor;
                sharp.color = InactiveColor;
                octave.color = InactiveColor;
                meter.color = InactiveColor;
                needle.color = InactiveColor;

                break;

            case 2:
                if (songbookButtonFader != null) {
                    songbookButtonFader.HideFast();
                }
                tunerFader.Show();

                // Same target as pages 0 and 1, but with a -0.28 offset applied.
                display.OnTargetPitchChanged(67);
                display.OnTuneOffsetChanged(-0.28f);

                // The note label keeps the color set by the previous page. It is active when
                // arriving from page 1 and inactive when coming back from page 3.
                sharp.color = InactiveColor;
                octave.color = InactiveColor;
                meter.color = InactiveColor;
                needle.color = InactiveColor;

                break;

            case 3:
                if (songbookButtonFader != null) {
                    songbookButtonFader.HideFast();
                }
                tunerFader.Show();

                // Target raised by one step to 68, keeping the same offset; the sharp label is
                // highlighted.
                display.OnTargetPitchChanged(68);
                display.OnTuneOffsetChanged(-0.28f);

                note.color = InactiveColor;
                sharp.color = ActiveColor;
                octave.color = InactiveColor;
                meter.color = InactiveColor;
                needle.color = InactiveColor;

                break;

            case 4:
                if (songbookButtonFader != null) {
                    songbookButtonFader.Show();
                }
                // The final page swaps the tuner out for the songbook button.
                tunerFader.Hide();

                break;

            case 5:
                break;
        }
    }

    public void FinishOnboarding()
    {
        // Sends the duration of the page that was open when the tutorial ended.
        CurrentPageIndex = InvalidPageIndex;

        if (songbookButtonFader != null)
        {
            songbookButtonFader.Show();
        }
    }
}
