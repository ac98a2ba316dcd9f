using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

[Collection("Engine")]
public class AudioTests
{
    const int Rate = 44100;

    static float[] Sine(float frequency, float amplitude, int frames, int channels = 1, int rate = Rate)
    {
        var data = new float[frames * channels];
        for (int i = 0; i < frames; i++)
            for (int c = 0; c < channels; c++)
                data[i * channels + c] = amplitude * (float)Math.Sin(2 * Math.PI * frequency * i / rate);
        return data;
    }

    static float Rms(float[] data, int from, int to)
    {
        double sum = 0;
        for (int i = from; i < to; i++) sum += data[i] * data[i];
        return (float)Math.Sqrt(sum / (to - from));
    }

    static float Filtered(Filter filter, float frequency)
    {
        filter.SampleRate = Rate;
        var input = Sine(frequency, 1f, Rate / 2);
        var output = new float[input.Length];
        filter.Process(input, output);
        return Rms(output, input.Length / 2, input.Length) / Rms(input, input.Length / 2, input.Length);
    }

    [Fact]
    public void BiquadLowPassAttenuatesHighSineAndPassesLowOne()
    {
        var lpf = new BiquadFilter { Type = BiquadFilter.BiquadType.LPF, Cutoff = 1000f };
        Assert.InRange(Filtered(lpf, 100f), 0.95f, 1.05f);
        lpf.Reset();
        Assert.True(Filtered(lpf, 8000f) < 0.05f);
    }

    [Fact]
    public void BiquadPeakBoostsAtItsCentreByItsGain()
    {
        var peak = new BiquadFilter { Type = BiquadFilter.BiquadType.Peak, Cutoff = 1000f, Gain = 6f };
        Assert.InRange(Filtered(peak, 1000f), 1.9f, 2.1f);
    }

    [Fact]
    public void ButterworthLowAndHighPassSplitAtTheCutoff()
    {
        Assert.True(Filtered(new ButterworthLowPassFilter { Cutoff = 500f }, 5000f) < 0.02f);
        Assert.InRange(Filtered(new ButterworthLowPassFilter { Cutoff = 500f }, 50f), 0.98f, 1.02f);
        Assert.True(Filtered(new ButterworthHighPassFilter { Cutoff = 500f }, 50f) < 0.02f);
        Assert.InRange(Filtered(new ButterworthHighPassFilter { Cutoff = 500f }, 5000f), 0.98f, 1.02f);
        // At the cutoff a Butterworth section is 3 dB down.
        Assert.InRange(Filtered(new ButterworthLowPassFilter { Cutoff = 500f }, 500f), 0.68f, 0.73f);
    }

    [Fact]
    public void ButterworthCutoffIsClampedBelowNyquist()
    {
        var lpf = new ButterworthLowPassFilter { Cutoff = 30000f };
        Assert.Equal(0.4f * 44100f, lpf.Cutoff);
        Assert.True(float.IsFinite(Filtered(lpf, 1000f)));
    }

    static float Compressed(float amplitude)
    {
        var compressor = new Compressor { ThresholdLevel = -20f, CompressorSlope = 0.5f, AttackTime = 5f, ReleaseTime = 50f };
        float[] chunk = null;
        for (int n = 0; n < 40; n++)
        {
            chunk = Sine(441f, amplitude, 1000, 2);
            compressor.Process(chunk);
        }
        return Rms(chunk, 0, chunk.Length) / (amplitude / (float)Math.Sqrt(2));
    }

    [Fact]
    public void CompressorReducesLoudSignalAndLeavesQuietOne()
    {
        // 0.9 is about -1 dB: half the 19 dB above the -20 dB threshold comes off, about 0.33.
        Assert.InRange(Compressed(0.9f), 0.28f, 0.38f);
        Assert.InRange(Compressed(0.01f), 0.97f, 1.03f);
    }

    static string WriteMidi(params byte[] track)
    {
        var path = Path.GetTempFileName();
        var bytes = new List<byte> { (byte)'M', (byte)'T', (byte)'h', (byte)'d', 0, 0, 0, 6, 0, 0, 0, 1, 0, 96 };
        bytes.AddRange(new byte[] { (byte)'M', (byte)'T', (byte)'r', (byte)'k', 0, 0, 0, (byte)track.Length });
        bytes.AddRange(track);
        File.WriteAllBytes(path, bytes.ToArray());
        return path;
    }

    [Fact]
    public void MidiFileDecodesToTimedNotesAndTempo()
    {
        var path = WriteMidi(
            0, 0xFF, 0x51, 3, 0x07, 0xA1, 0x20,     // 500000 us a beat: 120 bpm
            0, 0x90, 60, 100,                        // C4 on
            96, 0x80, 60, 0,                         // off a beat later
            0, 0x90, 64, 127,                        // E4 on
            48, 64, 0,                               // running status, velocity 0: off
            0, 0xFF, 0x2F, 0);
        MidiFormat midi;
        using (var stream = File.OpenRead(path)) midi = MidiFormat.decode(stream);
        File.Delete(path);
        var container = midi.toTimeEventContainer();

        Assert.Equal(120f, midi.bpm, 3);
        Assert.Equal(2, container.Count);
        var c4 = (TimeEventNote)container[0];
        var e4 = (TimeEventNote)container[1];
        Assert.Equal((60, 0f, 0.25f, 100 / 127f), (c4.note, c4.barPosition, c4.barDuration, c4.velocity));
        Assert.Equal((64, 0.25f, 0.125f, 1f), (e4.note, e4.barPosition, e4.barDuration, e4.velocity));
    }

    [Fact]
    public void MidiRetriggeredNoteEndsTheSoundingOneAndUnendedNotesAreDropped()
    {
        var path = WriteMidi(
            0, 0x91, 60, 64,                         // C4 on, channel 2
            48, 0x91, 60, 64,                        // C4 again: the first ends here
            48, 0x81, 60, 0,
            0, 0x91, 62, 64,                         // D4 never ends
            0, 0xFF, 0x2F, 0);
        MidiFormat midi;
        using (var stream = File.OpenRead(path)) midi = MidiFormat.decode(stream);
        File.Delete(path);
        var container = midi.toTimeEventContainer();

        Assert.Equal(2, container.Count);
        Assert.All(new[] { 0, 1 }, i => Assert.Equal(60, ((TimeEventNote)container[i]).note));
        Assert.Equal((0f, 0.125f), (container[0].barPosition, ((TimeEventNote)container[0]).barDuration));
        Assert.Equal((0.125f, 0.125f), (container[1].barPosition, ((TimeEventNote)container[1]).barDuration));
    }

    [Fact]
    public void MidiDecodeRejectsDataThatIsNoMidiFile()
    {
        var path = Path.GetTempFileName();
        File.WriteAllBytes(path, new byte[] { (byte)'R', (byte)'I', (byte)'F', (byte)'F', 0, 0, 0, 6 });
        using (var stream = File.OpenRead(path))
            Assert.Same(FormatError.HEADER_CORRUPT, Assert.Throws<FormatError>(() => MidiFormat.decode(stream)));
        File.Delete(path);
    }

    [Fact]
    public void EngineRendersASequencedNoteFromItsBarPosition()
    {
        var engine = ResetEngine();

        var song = new TimeEventContainer();
        song.Push(new TimeEventNote { note = 69, velocity = 1f, barPosition = 0.5f, barDuration = 0.25f });
        var sequencer = new TimeEventContainerSequencer(song);
        var synth = new PolySynth(SimplePolySynthVoiceFactory.INSTANCE);
        sequencer.timeEventTarget = synth;
        engine.processors.Add(sequencer);
        engine.processors.Add(synth);
        engine.input = synth.signalOutput;

        // A bar lasts 2 s; the note starts at 1 s and sounds for half a second.
        var output = new float[2 * Constants.blockSize * 100];
        engine.render(output, 2);

        int first = Array.FindIndex(output, s => s != 0) / 2;
        Assert.InRange(first, Rate, Rate + 2);
        int crossings = 0;
        for (int i = Rate + 2000; i < Rate + 2000 + Rate / 10; i++)
            if (output[2 * i] <= 0 && output[2 * i + 2] > 0) crossings++;
        Assert.InRange(crossings, 43, 45);
        Assert.Equal(0f, Rms(output, 2 * (Rate * 3 / 2 + 10), output.Length));
        Assert.Equal(100 * Constants.blockSize * 120f / (60f * 4 * Rate), engine.barPosition, 4);
        engine.running = false;
    }

    static Engine ResetEngine()
    {
        var engine = Engine.Instance;
        engine.processors.Clear();
        engine.bpm = 120f;
        engine.beatsPerBar = 4f;
        engine.barPosition = 0f;
        engine.running = true;
        return engine;
    }

    [Fact]
    public void SoundSheetVoicePlaysTheNearestKeyAtTheWantedPitchThenReleases()
    {
        // A bass sheet of seven recorded keys, one second each; every key is a sine at its own note.
        int keyFrames = Rate;
        var samples = new float[BackingSoundSheet.Notes.Length * keyFrames * 2];
        for (int k = 0; k < BackingSoundSheet.Notes.Length; k++)
            Array.Copy(Sine(BackingSoundSheet.IndexToFrequency[k], 0.5f, keyFrames, 2), 0, samples, k * keyFrames * 2, keyFrames * 2);
        var sheet = new BackingSoundSheet { decoder = new AudioDecoder(samples) };

        var engine = ResetEngine();
        var synth = new PolySynth(new SoundSheetVoiceFactory(sheet));
        var song = new TimeEventContainer();
        // B flat 4 has no key of its own: the A4 key is played faster. A bar lasts 2 s, so the note
        // is held 0.25 s and then fades over 0.2 s.
        song.Push(new TimeEventNote { note = 70, velocity = 1f, barPosition = 0f, barDuration = 0.125f });
        var sequencer = new TimeEventContainerSequencer(song) { timeEventTarget = synth };
        engine.processors.Add(sequencer);
        engine.processors.Add(synth);
        engine.input = synth.signalOutput;

        var output = new float[2 * Constants.blockSize * 30];
        engine.render(output, 2);
        engine.running = false;

        int crossings = 0;
        for (int i = 0; i < Rate / 4 - 1; i++)
            if (output[2 * i] <= 0 && output[2 * i + 2] > 0) crossings++;
        Assert.InRange(crossings, 115, 117); // 466 Hz for a quarter second
        int last = Array.FindLastIndex(output, s => s != 0) / 2;
        Assert.InRange(last, Rate / 4 + 8800, Rate / 4 + 8830);
    }

    class Constant : SignalProcessor
    {
        public readonly SignalBuffer output = new SignalBuffer(0);

        protected override void processSignals(int numSignals)
        {
            var s = output.current;
            for (int i = 0; i < numSignals; i++, s = s.next) s.l = s.r = 1f;
            output.advancePointer(numSignals);
        }
    }

    [Fact]
    public void MixingUnitFadeOutAndADisconnectedInputEndInSilence()
    {
        var engine = ResetEngine();
        var source = new Constant();
        var mixer = new MixingUnit(1);
        mixer.connectAt(source.output, 0);
        engine.processors.Add(source);
        engine.processors.Add(mixer);
        engine.input = mixer.signalOutput;

        mixer.setGain(0f, 0.5f);
        Assert.True(mixer.isChangingGain());
        var output = new float[2 * Constants.blockSize * 43];
        engine.render(output, 2);
        engine.running = false;

        Assert.False(mixer.isChangingGain());
        // Centre pan splits the default gain equally: 0.7 * cos(pi / 4) at the start.
        Assert.Equal(0.495f, output[0], 3);
        Assert.InRange(output[2 * (Rate / 4)], 0.24f, 0.26f);
        Assert.True(Rms(output, Rate + 2, output.Length) < 1e-5f); // below -100 dB

        // Back at full gain the input is heard; once it is disconnected the mixer falls silent.
        mixer.setGain(1f);
        engine.running = true;
        engine.render(output, 2);
        Assert.Equal(0.495f, output[output.Length - 2], 3);
        mixer.disconnectAt(0);
        output = new float[output.Length];
        engine.render(output, 2);
        engine.running = false;
        Assert.Equal(0f, Rms(output, 0, output.Length));
    }

    static List<int> Onsets(float[] output)
    {
        var onsets = new List<int>();
        for (int i = 0; i < output.Length / 2; i++)
            if (output[2 * i] != 0 && (i == 0 || (output[2 * i - 2] == 0 && (i < 2 || output[2 * i - 4] == 0))))
                onsets.Add(i);
        return onsets;
    }

    [Fact]
    public void SequencerPlaysEventsInBarOrderFromWhereverThePositionIsSet()
    {
        var engine = ResetEngine();
        var song = new TimeEventContainer();
        // Pushed out of order, as humanised strums are; each note lasts an eighth of a second.
        song.Push(new TimeEventNote { note = 69, velocity = 1f, barPosition = 0.25f, barDuration = 0.0625f });
        song.Push(new TimeEventNote { note = 57, velocity = 1f, barPosition = 0.125f, barDuration = 0.0625f });
        var synth = new PolySynth(SimplePolySynthVoiceFactory.INSTANCE);
        engine.processors.Add(new TimeEventContainerSequencer(song) { timeEventTarget = synth });
        engine.processors.Add(synth);
        engine.input = synth.signalOutput;

        var output = new float[2 * Constants.blockSize * 30];
        engine.render(output, 2);
        Assert.Collection(Onsets(output),
            first => Assert.InRange(first, Rate / 4, Rate / 4 + 2),
            second => Assert.InRange(second, Rate / 2, Rate / 2 + 2));

        engine.barPosition = 0.2f;
        output = new float[output.Length];
        engine.render(output, 2);
        engine.running = false;
        Assert.Collection(Onsets(output), only => Assert.InRange(only, Rate / 10, Rate / 10 + 2));
    }

    [Fact]
    public void TunerEngineFindsThePitchOfASine()
    {
        Host.Reset();
        var engine = new TunerEngine();
        bool begun = false;
        float updated = 0;
        engine.onBeginDetection += (sender, pitch) => begun = true;
        engine.onUpdateDetection += (sender, pitch) => updated = pitch;

        // Audio arrives in callbacks of 1024 frames; the frame loop analyses what has come in.
        var a2 = Sine(110f, 0.5f, Rate * 2);
        for (int i = 0; i + 1024 <= a2.Length; i += 1024)
        {
            engine.Process(a2[i..(i + 1024)], 1, 1024);
            if (i % 8192 == 0)
            {
                Host.Frame();
                engine.Update();
            }
        }

        Assert.True(begun);
        Assert.InRange(updated, 44.9f, 45.1f); // A2
    }

    [Fact]
    public void ChromaticTunerSettlesOnTheNearestNoteAndReportsInTune()
    {
        Host.Reset();
        var tuner = new GameObject("Tuner").AddComponent<ChromaticTuner>();
        var targets = new List<int>();
        var states = new List<bool>();
        float offset = float.NaN;
        tuner.onTargetPitchChanged = new UnityEngine.Events.UnityEventWithInt();
        tuner.onTuneOffsetChanged = new UnityEngine.Events.UnityEventWithFloat();
        tuner.onTuningStateChanged = new UnityEngine.Events.UnityEventWithBool();
        tuner.onTuningBegan = new UnityEvent();
        tuner.onTuningEnded = new UnityEvent();
        tuner.onTargetPitchChanged.AddListener(targets.Add);
        tuner.onTuneOffsetChanged.AddListener(value => offset = value);
        tuner.onTuningStateChanged.AddListener(states.Add);

        // Three seconds of a slightly sharp D3 at the output rate, one frame's worth at a time.
        int rate = AudioSettings.outputSampleRate, perFrame = rate / 60;
        var d3 = Sine(Analysis.PitchToFrequency(50.02f), 0.5f, rate * 3, 1, rate);
        for (int i = 0; i + perFrame <= d3.Length; i += perFrame)
        {
            tuner.Process(d3[i..(i + perFrame)], 1, perFrame);
            Host.Frame();
        }

        Assert.Equal(new List<int> { 50 }, targets);
        Assert.Equal(new List<bool> { true }, states);
        Assert.InRange(offset, 0f, 0.05f);
    }

    static readonly System.Reflection.MethodInfo FilterRead = typeof(FCAudioSession).GetMethod("OnAudioFilterRead", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

    // A session on the main camera, as the scene has it; a FourChordsAudioSession loads the shipped sample bundles on waking.
    // The diary it reads the chord level from is kept in a folder of its own, with no backend.
    static T NewSession<T>() where T : FCAudioSession
    {
        Host.Reset();
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "audio-" + Guid.NewGuid().ToString("N")));
        var flags = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic;
        typeof(AppSettings).GetField("_instance", flags).SetValue(null, null);
        typeof(GuitarDiaryManager).GetField("_manager", flags).SetValue(null, null);
        var settings = new GameObject("AppSettings");
        settings.AddComponent<AppSettings>().useGuitarDataBackend = false;
        settings.transform.SetParent(new GameObject("Managers").transform);
        new GameObject("AudioRouting").AddComponent<AudioRouting>().OnRoutingChanged = new AudioRouting.UnityEventWithRouting();
        return new GameObject("Main Camera").AddComponent<T>();
    }

    // The device asks for stereo at its own rate, a callback of 1024 frames at a time.
    static float[] Play(FCAudioSession session, float seconds)
    {
        var output = new float[2 * (int)(seconds * AudioSettings.outputSampleRate)];
        for (int i = 0; i < output.Length; i += 2048)
        {
            var data = new float[2048];
            FilterRead.Invoke(session, new object[] { data, 2 });
            Array.Copy(data, 0, output, i, Math.Min(2048, output.Length - i));
        }
        return output;
    }

    static int Crossings(float[] output, float from, float to)
    {
        int crossings = 0, rate = AudioSettings.outputSampleRate;
        for (int i = (int)(from * rate); i < (int)(to * rate); i++)
            if (output[2 * i] <= 0 && output[2 * i + 2] > 0) crossings++;
        return crossings;
    }

    [Fact]
    public void AudioSessionResamplesTheEngineToTheOutputRate()
    {
        var session = NewSession<FCAudioSession>();
        var engine = session.Engine;
        engine.processors.Clear();
        engine.bpm = 120f;
        engine.beatsPerBar = 4f;
        var song = new TimeEventContainer();
        song.Push(new TimeEventNote { note = 69, velocity = 1f, barPosition = 0f, barDuration = 0.5f });
        var synth = new PolySynth(SimplePolySynthVoiceFactory.INSTANCE);
        engine.processors.Add(new TimeEventContainerSequencer(song) { timeEventTarget = synth });
        engine.processors.Add(synth);
        engine.input = synth.signalOutput;
        bool started = false;
        session.OnSongStart.AddListener(() => started = true);

        session.StartSong(true);
        var output = Play(session, 1f);
        session.StopSong();

        Assert.True(started);
        Assert.True(session.IsPaused());
        Assert.InRange(Crossings(output, 0.1f, 0.2f), 43, 45); // 440 Hz over a tenth of a second
        Assert.InRange(engine.barPosition, 0.5f, 0.52f); // a second is half a bar at 120 bpm, rendered a block ahead
    }

    [Fact]
    public void SmartGuitarControllerMessagesDecodeToStringsButtonsAndBattery()
    {
        var device = new GalmeraDevice(7);
        var strings = new List<(int, int, bool)>();
        var buttons = new List<(DPAD.BUTTON, bool)>();
        int battery = -1;
        device.onStringMessage += (d, time, str, fret, on) => strings.Add((str, fret, on));
        device.onButtonMessage += (d, time, button, on) => buttons.Add((button, on));
        device.onBatteryMessage += (d, time, level) => battery = level;

        // Channel in the high byte (string 4 is channel 3), controller number, then its value.
        device.OnMIDIMessage(0, 0xB3 << 16 | 0x70 << 8 | 5);
        device.OnMIDIMessage(0, 0xB3 << 16 | 0x71 << 8 | 5);
        device.OnMIDIMessage(0, 0xB0 << 16 | 82 << 8 | 127);
        device.OnMIDIMessage(0, 0xB0 << 16 | 17 << 8 | 64);
        device.OnMIDIMessage(0, 0x93 << 16 | 0x70 << 8 | 5);   // a note, not a controller

        Assert.Equal(new List<(int, int, bool)> { (3, 5, true), (3, 5, false) }, strings);
        Assert.Equal(new List<(DPAD.BUTTON, bool)> { (DPAD.BUTTON.LEFT, true) }, buttons);
        Assert.Equal(64, battery);
    }

    [Fact]
    public void ChordRecognizerRanksThePlayedChordFirst()
    {
        Host.Reset();
        var recognizer = new GameObject("Recognizer").AddComponent<AudioChordRecognizer>();
        recognizer.onChordScores = new AudioChordRecognizer.UnityEventWithChordsAndScores();
        var best = new List<string>();
        recognizer.onChordScores.AddListener((chords, scores) => best.Add(chords[0]));
        Host.Frame();
        recognizer.BeginInput();

        // An open G chord strummed: each string's note with five weakening harmonics.
        var pitches = new List<float>();
        for (int i = 0; i < ChordService.StringCount; i++)
        {
            int fret = ChordService.FretIndex("G", i, ChordLevel.Advanced);
            if (fret != -1) pitches.Add(ChordService.PitchForFretOnString(i, fret));
        }
        var strum = new float[Rate];
        foreach (var pitch in pitches)
            for (int h = 1; h <= 5; h++)
            {
                var partial = Sine(Analysis.PitchToFrequency(pitch) * h, 0.1f / h, Rate);
                for (int i = 0; i < strum.Length; i++) strum[i] += partial[i];
            }
        int perFrame = Rate / 60;
        for (int i = 0; i + perFrame <= strum.Length; i += perFrame)
        {
            recognizer.Process(strum[i..(i + perFrame)], 1, perFrame);
            Host.Frame();
        }
        recognizer.EndInput();

        // Ten analyses a second, each on the latest audio.
        Assert.InRange(best.Count, 8, 10);
        Assert.All(best, chord => Assert.Equal("G", chord));
    }

    [Fact]
    public void SongSessionPlaysAStrummingLoopWithItsGuitarSamples()
    {
        var session = NewSession<FourChordsAudioSession>();
        int processed = 0;
        session.onProcessOutput = (data, channels, frames) => processed += frames;

        // The A string at its twelfth fret: the shipped A3 sample, 220 Hz.
        var loop = new TimeEventContainer();
        loop.Push(new TimeEventNote { note = ChordService.CodeForFretOnString(4, 12), velocity = 1f, barPosition = 0.25f, barDuration = 0.25f });
        session.createStrummingLoop(loop, 120f, 4f);
        session.StartSong();
        var output = Play(session, 1f);

        Assert.Equal(47 * 1024, processed); // 47 callbacks
        // A quarter bar at 120 bpm is half a second: silence until then, the string after.
        int rate = AudioSettings.outputSampleRate;
        Assert.True(Rms(output, 0, rate - 200) < 1e-6f);
        Assert.InRange(Crossings(output, 0.6f, 0.7f), 21, 23);

        session.FadeOut(0.1f);
        Assert.True(session.IsFading);
    }

    [Fact]
    public void SongStartedWhileAStopFadesOutKeepsPlaying()
    {
        var session = NewSession<FourChordsAudioSession>();
        session.createStrummingLoop(new TimeEventContainer(), 120f, 4f);
        session.StartSong();
        session.StopSong(0.25f);
        Host.Frame();
        session.StartSong();

        // The stop's fade is cancelled: it does not stop the song started meanwhile.
        Host.RunUntil(() => false, 0.5f);
        Assert.False(session.IsPaused());
    }

    static Song StarterSong()
    {
        var song = new Song();
        song.Assign(File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "AssetBundles", "starter", "starter-1.xml")));
        return song;
    }

    // The song from its start; the device pulls audio before the song starts, too.
    static float[] PlaySong(FourChordsAudioSession session, float bpm, float seconds)
    {
        session.ChangeTime(0f);
        session.SetBPM(bpm);
        Play(session, 0.5f);
        session.StartSong();
        return Play(session, seconds);
    }

    [Fact]
    public void SongPlaysItsSamplesLouderWhenFasterAndQuieterWithTheGuitarMutedAndItsBassAlone()
    {
        var session = NewSession<FourChordsAudioSession>();
        session.createSong(StarterSong());
        session.ToggleChords(true);
        session.ToggleBassGuitar(true);
        session.ToggleDrums(true);

        // A bar at 90 bpm lasts 2.7 s: one chord and kick at 90, two at 180.
        var normal = PlaySong(session, 90f, 2.6f);
        var faster = PlaySong(session, 180f, 2.6f);
        session.ToggleChords(false);
        var muted = PlaySong(session, 90f, 2.6f);

        float level = Rms(normal, 0, normal.Length);
        Assert.True(level > 0.01f);
        Assert.InRange(Rms(faster, 0, faster.Length) / level, 1.2f, 2.2f);
        Assert.InRange(Rms(muted, 0, muted.Length) / level, 0.2f, 0.8f);

        // The bass alone is heard, in the beat exercise's song (A D E): its notes are keyed where the bass sheet keys its samples.
        var exercise = new Song();
        exercise.Assign(Resources.Load<TextAsset>("Melnovel/PlayerExerciseSongTemplate").text.Replace("step>X<", "step>A<").Replace("step>Y<", "step>D<").Replace("step>Z<", "step>E<"));
        session.createSong(exercise);
        session.ToggleDrums(false);
        var bass = PlaySong(session, 90f, 2.6f);
        Assert.InRange(Rms(bass, 0, bass.Length) / level, 0.5f, 4f);
    }

    [Fact]
    public void SongWithoutADrumsPartLoadsAndPlaysItsChords()
    {
        var session = NewSession<FourChordsAudioSession>();
        var song = new Song();
        song.Assign(File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "AssetBundles", "starter", "starter-1.xml")).Replace("<part-name>Drums<", "<part-name>Percussion<"));
        Assert.Equal(song.length, song.metronome.Count);
        session.createSong(song);
        session.ToggleChords(true);
        session.ToggleDrums(true);
        var output = PlaySong(session, 90f, 1f);
        Assert.True(Rms(output, 0, output.Length) > 0.01f);
    }

    [Fact]
    public void LoudSongIsLimitedBelowFullScale()
    {
        var session = NewSession<FourChordsAudioSession>();
        session.createSong(StarterSong());
        foreach (var toggle in new Action<bool>[] { session.ToggleChords, session.ToggleBassGuitar, session.ToggleDrums, session.ToggleMetronome })
            toggle(true);

        // Guitar, kick and click start together: summed they would pass full scale.
        var output = PlaySong(session, 90f, 1f);
        Assert.InRange(System.Linq.Enumerable.Max(output, Math.Abs), 0.8f, 1f);
    }

    [Fact]
    public void SmartPianoNotesAreHeardUntilReleased()
    {
        var session = NewSession<FourChordsAudioSession>();
        var piano = new GameObject("Piano").AddComponent<PianokeSmartPiano>();

        // No song runs: the piano lead plays the key, C4 at 262 Hz, from the next callback on.
        piano.TriggerNote(60);
        var output = Play(session, 0.25f);
        Assert.InRange(Crossings(output, 0.1f, 0.2f), 25, 27);
        piano.ReleaseNote(60);
        output = Play(session, 0.5f);
        Assert.True(Rms(output, 2 * (int)(0.3f * AudioSettings.outputSampleRate), output.Length) < 1e-6f);
    }

    [Fact]
    public void DynamicChordDetectorCountsChordsStrummedInTimeAndMissesTheRest()
    {
        var session = NewSession<FourChordsAudioSession>();
        var detector = new GameObject("Detector").AddComponent<AudioChordDynamicDetector>();
        detector.onDetectedChord = new AudioChordDynamicDetector.ChordDetectionEvent();
        detector.onMissedChord = new AudioChordDynamicDetector.ChordDetectionEvent();
        detector.onCorrectChordAt = new UnityEngine.Events.UnityEventWithFloat();
        var detected = new List<(string, float)>();
        var missed = new List<(string, float)>();
        detector.onDetectedChord.AddListener((chord, position, length) => detected.Add((chord, position)));
        detector.onMissedChord.AddListener((chord, position, length) => missed.Add((chord, position)));

        session.createStrummingLoop(new TimeEventContainer(), 120f, 4f);
        detector.ExpectChord("G", 0.5f, 0.5f);
        detector.ExpectChord("C", 1f, 0.5f);
        session.StartSong();

        // The device pulls audio every frame; a G is heard early, then again just after its time.
        int perFrame = AudioSettings.outputSampleRate / 60;
        for (int frame = 0; frame < 240; frame++)
        {
            FilterRead.Invoke(session, new object[] { new float[2 * perFrame], 2 });
            Host.Frame();
            if (frame == 30 || frame == 66)
                detector.UpdateWithChordScores(new List<string> { "G", "C" }, new List<float> { 1f, -2f });
            if (frame == 30)
                Assert.Empty(detected); // half a second early is too early
        }

        Assert.Equal(new List<(string, float)> { ("G", 0.5f) }, detected);
        Assert.Equal(new List<(string, float)> { ("C", 1f) }, missed);
    }
}
