using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

[Collection("Engine")]
public class TunerTests
{
    [Fact]
    public void TunerLogicInAutomaticModePicksTheNearestStringAndHoldsInTune()
    {
        Host.Reset();
        var logic = new GameObject("Tuner").AddComponent<TunerLogic>();
        var strings = new List<int>();
        var states = new List<bool>();
        logic.onTargetStringChanged = new UnityEventWithInt();
        logic.onTargetStringChangedManual = new UnityEventWithInt();
        logic.onTargetStringSelected = new UnityEventWithInt();
        logic.onTuneOffsetChanged = new UnityEventWithFloat();
        logic.onTuningStateChanged = new UnityEventWithBool();
        logic.onTuningBegan = new UnityEvent();
        logic.onTuningEnded = new UnityEvent();
        logic.onTargetStringChanged.AddListener(strings.Add);
        logic.onTuningStateChanged.AddListener(states.Add);
        logic.StringSelectionMode = TunerLogic.StringSelection.Automatic;
        Host.Frame();

        // The open string index 2 counts from the highest string down, as the tuner's string order does.
        int target = 2, pitch = ChordService.PitchForFretOnString(ChordService.StringCount - target - 1, 0);
        int rate = AudioSettings.outputSampleRate, perFrame = rate / 60;
        double f = 440.0 * Math.Pow(2, (pitch + 0.02 - 69) / 12.0);
        var data = new float[perFrame];
        for (int n = 0; n < rate * 2; n += perFrame)
        {
            for (int i = 0; i < perFrame; i++) data[i] = 0.5f * (float)Math.Sin(2 * Math.PI * f * (n + i) / rate);
            logic.Process(data, 1, perFrame);
            Host.Frame();
        }

        Assert.Equal(new List<int> { target }, strings);
        Assert.Equal(new List<bool> { true }, states);
    }

    [Fact]
    public void PlayLogicCountsChordsStrummedInTimeAndMissesTheRest()
    {
        Host.Reset();
        var logic = new GameObject("Play").AddComponent<PlayLogic>();
        var detected = new List<string>();
        var missed = new List<string>();
        logic.onChordPlayed = new UnityEventWithString();
        logic.onCorrectChordCountChanged = new UnityEventWithInt();
        logic.onTotalChordCountChanged = new UnityEventWithInt();
        logic.onCorrectChordAt = new UnityEventWithFloat();
        logic.onDetectedChord = new SymbolicChordDynamicDetector.ChordDetectionEvent();
        logic.onMissedChord = new SymbolicChordDynamicDetector.ChordDetectionEvent();
        logic.onDetectedChord.AddListener((chord, position, length) => detected.Add(chord));
        logic.onMissedChord.AddListener((chord, position, length) => missed.Add(chord));

        logic.SetChordWithPosition("G", 4f);
        logic.UpdateWithSongPosition(4.1f);
        logic.UpdateWithChordStrum("G");
        logic.UpdateWithChordStrum("G");
        logic.SetChordWithPosition("C", 8f);
        logic.UpdateWithSongPosition(9f);
        logic.UpdateWithChordStrum("C");
        logic.SetChordWithPosition("D", 12f);

        Assert.Equal(new List<string> { "G" }, detected);
        Assert.Equal(new List<string> { "C" }, missed);
        Assert.Equal(1, logic.correctChordCount);
        Assert.Equal(2, logic.totalChordCount);
    }

    [Fact]
    public void FretboardChoiceSavedEarlierSurvivesTheNextStart()
    {
        Host.Reset();
        PlayerPrefs.SetInt("selected_fretboard_number", 2);
        var manager = new GameObject("Fretboards").AddComponent<FretboardCustomizationManager>();
        manager.fretBoards = new CustomFretboard[0];
        Host.Frame();

        Assert.Equal(2, manager.currentlySelectedFretboardTier);
        Assert.Equal(2, PlayerPrefs.GetInt("selected_fretboard_number"));
    }

    [Fact]
    public void StaticChordDetectorTakesTheExpectedChordOrItsOpenStringVariantWhenScoredNearTheBest()
    {
        Host.Reset();
        var detector = new GameObject("Detector").AddComponent<AudioChordStaticDetector>();
        var detected = new List<string>();
        detector.onExpectedChordDetected = new UnityEventWithString();
        detector.onExpectedChordDetected.AddListener(detected.Add);

        detector.ExpectedChord = "D";
        detector.UpdateWithChordScores(new List<string> { "G", "D_AE" }, new List<float> { 4f, 3f });
        detector.ExpectedChord = "Am";
        detector.UpdateWithChordScores(new List<string> { "Am_E", "C" }, new List<float> { 4f, 3f });
        detector.ExpectedChord = "E";
        detector.UpdateWithChordScores(new List<string> { "G", "E" }, new List<float> { 10f, 1f });

        Assert.Equal(new List<string> { "D", "Am" }, detected);
    }

    [Fact]
    public void ChordDetectionStateKeepsTheTrajectoryAndCountsUntilReset()
    {
        Host.Reset();
        var state = new GameObject("State").AddComponent<ChordDynamicDetectionState>();
        var incorrect = new List<int>();
        state.onCorrectChordCountChanged = new UnityEventWithInt();
        state.onIncorrectChordCountChanged = new UnityEventWithInt();
        state.onTotalChordCountChanged = new UnityEventWithInt();
        state.onIncorrectChordCountChanged.AddListener(incorrect.Add);

        state.AddChord("G", 0f, 1f, true);
        state.AddChord("C", 1f, 1f, false);
        state.AddChord("D", 2f, 1f, false);
        Assert.Equal(new[] { "G", "C", "D" }, System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(state.Trajectory, c => c.name)));
        Assert.Equal((1, 2, 3), (state.CorrectChordCount, state.IncorrectChordCount, state.TotalChordCount));

        state.Reset();
        Assert.Empty(state.Trajectory);
        Assert.Equal(new List<int> { 1, 2, 0 }, incorrect);
    }

    [Fact]
    public void CapoOnceUnlockedTogglesAndMovesBetweenTheFirstAndSeventhFret()
    {
        Host.Reset();
        PlayerPrefs.SetInt("MELNOVEL_PATH_CAPO_ENABLED", 1);
        var go = new GameObject("Capo");
        go.SetActive(false);
        new GameObject("Button").transform.SetParent(go.transform);
        var capo = go.AddComponent<CapoTool>();
        capo.m_capoButtonEnabled = new GameObject("On").AddComponent<UnityEngine.UI.Image>();
        capo.m_capoButtonDisabled = new GameObject("Off").AddComponent<UnityEngine.UI.Image>();
        capo.m_capoBar = new GameObject("Bar").AddComponent<UnityEngine.UI.Image>();
        capo.m_capoBarFretNumber = new GameObject("Fret").AddComponent<UnityEngine.UI.Text>();
        capo.m_fretChanger = new GameObject("Changer");
        capo.m_acceptChangeButton = new GameObject("Accept");
        capo.m_onCapoValueChange = new UnityEventWithInt();
        capo.m_onCapoToggled = new UnityEvent();
        var frets = new List<int>();
        capo.m_onCapoValueChange.AddListener(frets.Add);
        go.SetActive(true);
        frets.Clear();

        capo.ToggleCapo();
        Assert.True(CapoTool.IsEnabledAndActive());
        capo.CapoFretChanged(10);
        capo.CapoFretChanged(-2);
        Assert.Equal("5", capo.m_capoBarFretNumber.text);
        capo.ToggleCapo();

        Assert.False(CapoTool.IsEnabledAndActive());
        Assert.Equal(new List<int> { 1, 7, 5, 0 }, frets);
    }

    [Fact]
    public void SmartGuitarStrumInLearnModePlaysItsChord()
    {
        Host.Reset();
        new GameObject("AudioRouting").AddComponent<AudioRouting>().OnRoutingChanged = new AudioRouting.UnityEventWithRouting();
        new GameObject("Main Camera").AddComponent<FourChordsAudioSession>();
        var solnetor = new GameObject("Solnetor").AddComponent<SolnetorController>();
        solnetor.strumDetector = solnetor.gameObject.AddComponent<StrumDetector>();
        solnetor.strumDetector.onStrumBegan = new UnityEventWithString();
        solnetor.strumDetector.onStrumCompleted = new UnityEventWithString();
        solnetor.playLogic = solnetor.gameObject.AddComponent<PlayLogic>();
        solnetor.scoreDisplay = new GameObject("Score");
        ChordService.chordLevel = ChordLevel.Hard;
        var queues = (Queue<int>[])typeof(FourChordsAudioSession).GetField("realtimeNoteOnQueue", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
        foreach (var queue in queues) queue.Clear();

        solnetor.mode = SolnetorController.Mode.Learn;
        solnetor.strumDetector.onStrumCompleted.Invoke("C");

        // The open C shape strummed down, from the A string (3rd fret) to the high E, as the notes the real-time synth plays.
        Assert.Equal(new[] { 48, 52, 55, 60, 64 }, System.Linq.Enumerable.SelectMany(queues, q => q));
    }

    [Fact]
    public void GuitarThatGoesAwayLeavesTheBluetoothList()
    {
        Host.Reset();
        new GameObject("Devices").AddComponent<DeviceManager>();
        var go = new GameObject("Guitars");
        go.SetActive(false);
        var list = go.AddComponent<BLEDevicesListHandler>();
        list.noDevicesWarning = new GameObject("None");
        list.scrollList = new GameObject("List").AddComponent<DynamicScrollList>();
        go.SetActive(true);
        // Plays the native library, which raises these events.
        Action<string, string[]> raise = (name, args) =>
            ((Delegate)typeof(SolnetorBinding).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null))?.DynamicInvoke(args);

        raise("deviceBLEFound", new[] { "Guitar A", "00:0a" });
        raise("deviceBLEFound", new[] { "Guitar B", "00:0b" });
        raise("deviceBLERemoved", new[] { "Guitar A", "00:0a" });
        Assert.Equal(1, list.GetNumberOfAllItems());
        Assert.StartsWith("Entries: Guitar B ", list.ToString());
        raise("deviceBLERemoved", new[] { "Guitar B", "00:0b" });
        Assert.Equal(0, list.GetNumberOfAllItems());
        Assert.True(list.noDevicesWarning.activeSelf);
    }

    [Fact]
    public void SwitchingStraightFromAudioToSymbolicDetectionTurnsTheMicrophoneOff()
    {
        Host.Reset();
        new GameObject("AppSettings").AddComponent<AppSettings>().transform.SetParent(new GameObject("Managers").transform);
        new GameObject("AudioRouting").AddComponent<AudioRouting>().OnRoutingChanged = new AudioRouting.UnityEventWithRouting();
        PlayerProfile.SetProperty(ChordDetectionMethodController.ChordDetectionPreferenceKey, (int)ChordDetectionMethodController.Method.Audio);
        new GameObject("Detection").AddComponent<ChordDetectionMethodController>();
        // The scene switches the microphone with the detection method, through an observer.
        var microphone = new GameObject("Microphone");
        var go = new GameObject("Observer");
        go.SetActive(false);
        var observer = go.AddComponent<ChordDetectionMethodObserver>();
        observer.onChordDetectionMethodChanged = new ChordDetectionMethodObserver.ChordDetectionMethodEvent();
        observer.onAudioChordDetectionEnabled = new UnityEvent();
        observer.onAudioChordDetectionDisabled = new UnityEvent();
        observer.onSymbolicChordDetectionEnabled = new UnityEvent();
        observer.onSymbolicChordDetectionDisabled = new UnityEvent();
        observer.onAudioChordDetectionEnabled.AddListener(() => microphone.SetActive(true));
        observer.onAudioChordDetectionDisabled.AddListener(() => microphone.SetActive(false));
        go.SetActive(true);
        Assert.True(microphone.activeSelf);

        ChordDetectionMethodController.SetPreferredMethod(ChordDetectionMethodController.Method.Symbolic);

        Assert.False(microphone.activeSelf);
        Assert.Equal(ChordDetectionMethodController.Method.Symbolic, ChordDetectionMethodController.CurrentMethod);
    }

    [Fact]
    public void ChromaticTunerDisplayWithoutAnOctaveTextTurnsTheNeedleForAFlatOffset()
    {
        Host.Reset();
        var go = new GameObject("Display");
        go.SetActive(false);
        var display = go.AddComponent<ChromaticTunerDisplay>();
        foreach (var (name, type) in new[] { ("needle", typeof(UnityEngine.UI.Image)), ("note", typeof(UnityEngine.UI.Text)), ("sharp", typeof(UnityEngine.UI.Text)) })
            typeof(ChromaticTunerDisplay).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(display, new GameObject(name).AddComponent(type));
        go.SetActive(true);
        display.OnTargetPitchChanged(61);
        // Four cents flat rounds to the 3-cent step below pitch: the needle turns 4.5 degrees.
        display.OnTuneOffsetChanged(-0.04f);
        var needle = (UnityEngine.UI.Image)typeof(ChromaticTunerDisplay).GetField("needle", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(display);
        Assert.Equal(4.5f, needle.transform.eulerAngles.z, 3);
    }

    [Fact]
    public void TunerLabelsFollowTheInstrumentsTuningAndALeftTunerIgnoresTheNextChange()
    {
        Host.Reset();
        var go = new GameObject("Tuner");
        go.SetActive(false);
        var tuner = go.AddComponent<TunerController>();
        tuner.logic = go.AddComponent<TunerLogic>();
        tuner.player = new GameObject("Player").AddComponent<TunerPlayer>();
        tuner.modeButtons = new NaviButton[0];
        tuner.onTunerModeChanged = new UnityEventWithInt();
        tuner.handles = new UnityEngine.UI.Toggle[6];
        for (int i = 0; i < 6; i++)
        {
            tuner.handles[i] = new GameObject("String " + i).AddComponent<UnityEngine.UI.Toggle>();
            tuner.handles[i].transform.SetParent(go.transform, false);
            var label = new GameObject("Label").AddComponent<UnityEngine.UI.Text>();
            label.transform.SetParent(tuner.handles[i].transform, false);
        }
        go.SetActive(true);
        Host.Frame();
        string Labels() => string.Concat(Array.ConvertAll(tuner.handles, h => h.transform.Find("Label").GetComponent<UnityEngine.UI.Text>().text));
        try
        {
            // A ukulele: G4 C4 E4 A4, the highest string last.
            ChordService.ChordDefinition = "tuning 67 60 64 69\n";
            Assert.StartsWith("GCEA", Labels());

            // The tuner is left (its scene unloads), then the guitar is chosen again.
            UnityEngine.Object.Destroy(go);
            Host.Frame();
            ChordService.ChordDefinition = null;
            Assert.Equal(6, ChordService.StringCount);
        }
        finally
        {
            ChordService.onChordDefinitionChanged -= tuner.UpdateTuning;
            ChordService.ChordDefinition = null;
        }
    }

    [Fact]
    public void ChordDetectionEnteredTwiceDuringTheTransitionResetsItsCountsOncePerSongChange()
    {
        Host.Reset();
        new GameObject("AppSettings").AddComponent<AppSettings>().transform.SetParent(new GameObject("Managers").transform);
        new GameObject("AudioRouting").AddComponent<AudioRouting>().OnRoutingChanged = new AudioRouting.UnityEventWithRouting();
        new GameObject("Main Camera").AddComponent<FourChordsAudioSession>();
        var state = new GameObject("State").AddComponent<ChordDynamicDetectionState>();
        state.onCorrectChordCountChanged = new UnityEventWithInt();
        state.onIncorrectChordCountChanged = new UnityEventWithInt();
        state.onTotalChordCountChanged = new UnityEventWithInt();
        var totals = new List<int>();
        state.onTotalChordCountChanged.AddListener(totals.Add);
        var go = new GameObject("Detection");
        go.SetActive(false);
        var controller = go.AddComponent<ChordDynamicDetectionController>();
        var started = new GameObject("Strummer");
        started.SetActive(false);
        controller.startAfterTransition = new[] { started };
        controller.feedbackAvailable = new GameObject("Feedback");
        controller.feedbackUnavailable = new GameObject("Help");
        controller.state = state;
        go.SetActive(true);
        try
        {
            // The screen enters, and enters again while its transition is still running.
            Host.Frame();
            controller.Enter();
            Assert.True(Host.RunUntil(() => started.activeSelf, 2f));

            CurrentSong.song = new Song();
            Assert.Equal(new List<int> { 0 }, totals);
        }
        finally
        {
            UnityEngine.Object.DestroyImmediate(go);
            CurrentSong.song = null;
        }
    }
}
