/*
 * Plays a song by loading instrument samples from asset bundles into sound sheets and feeding them
 * through one generator and filter per part. The output goes either into an internal MixingUnit
 * that drives Engine.input or into child AudioMixerChannel objects when UseExternalMixer is set.
 * Awake builds generators, filters, mixer routing and samples; createSong or createStrummingLoop
 * then builds fresh sequencers and registers them with Engine.processors. Toggle calls and the
 * instrument configuration properties store flags, and once a song exists, Apply methods point
 * each sequencer at its generator or at null to mute it. Live notes from TriggerNote and
 * ReleaseNote pass through two alternating static queues that Render drains into a separate
 * SynthProcessor.
 */
#define UTILITY_LOG_MESSAGE

using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Audio;
using DG.Tweening;
using System.IO;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Analytics;

using Utility;

/// <summary>
/// Found through Instance on the Main Camera object; SideChainInput uses the static instance field
/// directly, so it depends on Awake having run first.
/// </summary>
public class FourChordsAudioSession : FCAudioSession, IParameterObserver, IAudioSessionInstrumentConfiguration {
	
	/// <summary>
	/// Two note-on buffers used in turn: TriggerNote appends to the one at
	/// currentRealtimeNoteQueueIndex, and Render flips the index before draining the other, so
	/// notes queued while a drain runs wait for the next Render. The capacity of 100 is only a
	/// starting size, since Queue grows past it. Being static, the buffers are shared by every
	/// instance of the class.
	/// </summary>
	private static Queue<int>[] realtimeNoteOnQueue = new Queue<int>[]{new Queue<int>(100),new Queue<int>(100)}; 
	/// <summary>
	/// Note-off buffers, flipped by the same index, so a note triggered and released within one
	/// period is started and then released in the same Render.
	/// </summary>
	private static Queue<int>[] realtimeNoteOffQueue = new Queue<int>[]{new Queue<int>(100),new Queue<int>(100)}; 
	/// <summary>
	/// Holds only 0 or 1, because Render replaces it with 1 minus its old value.
	/// </summary>
	private static int currentRealtimeNoteQueueIndex = 0;
	// plays the queued notes with the piano lead; a note is held until released, for at most this many seconds
	private const float RealtimeNoteDuration = 10.0f;
	/// <summary>
	/// Separate from the sequenced generators: InitAudioSession gives it the Piano preset sheet
	/// (leadInstruments[3]), and Render mixes it into the output buffer after base.Render.
	/// </summary>
	private readonly SynthProcessor realtimeSynth = new SynthProcessor();

	
	/// <summary>
	/// Input slots of the internal MixingUnit; Channel_count (8) is passed as its size, and each
	/// generator is connected at the slot named for its part.
	/// </summary>
	public enum AudioChannels
	{
		Channel_Melody = 0,
		Channel_Claps,
		Channel_Chords,
		Channel_Cymbal,
		Channel_Snare,
		Channel_Kick,
		Channel_Metronome,
		Channel_BassGuitar,
		Channel_count,
	};

	/// <summary>
	/// Volume is in decibels and is converted with Analysis.DecibelToLinear. When multi is set and
	/// performance is not Low, the sheet gets a multisample built from several pitched clips;
	/// otherwise it gets one clip.
	/// </summary>
	[System.Serializable]
	public struct MelodyInstrument
	{
		public string name;
		/// <summary>
		/// Clip name stem inside the bundle; note suffixes such as _G#4 or _E1 are appended to it.
		/// </summary>
		public string path;
		[Range(-80.0f,20.0f)]
		public float volume;
		public bool multi;
		public ISoundSheet sheet;
	}

	/// <summary>
	/// The path is a stem to which 1, 2 and 3 are appended for the three variations loaded into the
	/// sheet.
	/// </summary>
	[System.Serializable]
	public struct PercussionInstrument
	{
		public string name;
		public string path;
		[Range(-80.0f,20.0f)]
		public float volume;
		public bool multi;
		public ISingleShotSoundSheet sheet;
	}

	[Header("Instruments")]
	public string instrumentAssetBundleName = "audioguitar";
	public string instrumentPrefix = "acgtr_";

	public string synthAssetBundleName;
	public string synthPrefix;

	public string leadAssetBundleName = "audioleads";

	/// <summary>
	/// Only a prefix: the lower-cased combo name is appended, so the combo "Pop" loads
	/// audiocombopop for the bass and drum samples.
	/// </summary>
	public string comboAssetBundleName = "audiocombo";

	/// <summary>
	/// When false, createSong ignores song.combo and keeps whatever combo is current.
	/// </summary>
	public bool allowCombos = true;

	/// <summary>
	/// Decibel level that SetupGeneratorLevels applies to chordGenerator, which plays both chords
	/// and strums.
	/// </summary>
	[Range(-80.0f,20.0f)]
	public float strummingVolume = 0.0f;

	// preset instruments for the melody loops on the song select
	public MelodyInstrument[] leadInstruments = {
		new MelodyInstrument { name = "Organ", path = "Organ", volume = 0.0f, multi = true, sheet = new SoundSheet() },
		new MelodyInstrument { name = "Synth", path = "Synth", volume = 0.0f, multi = true, sheet = new SoundSheet() },
		new MelodyInstrument { name = "Electric Piano", path = "ElPiano", volume = 0.0f, multi = true, sheet = new SoundSheet() },
		new MelodyInstrument { name = "Piano", path = "Piano", volume = 0.0f, multi = false, sheet = new SoundSheet() },
	};

	/// <summary>
	/// Volume 1.0 here is in decibels, not a linear gain; SetupGeneratorLevels converts it.
	/// </summary>
	public MelodyInstrument bassInstrument = new MelodyInstrument { name = "Bass", path = "Bass", volume = 1.0f, multi = true, sheet = new BackingSoundSheet() };

	/// <summary>
	/// These four sheets are cleared and refilled from the combo bundle whenever the combo or the
	/// performance level changes.
	/// </summary>
	public PercussionInstrument kickInstrument = new PercussionInstrument { name = "Kick", path = "Bd", volume = 0.0f, multi = true, sheet = new SingleShotSoundSheet() };
	public PercussionInstrument snareInstrument = new PercussionInstrument { name = "Snare", path = "Sr", volume = 0.0f, multi = true, sheet = new SingleShotSoundSheet() };
	public PercussionInstrument hihatInstrument = new PercussionInstrument { name = "Hihat", path = "Hh", volume = 0.0f, multi = true, sheet = new SingleShotSoundSheet() };
	public PercussionInstrument clapInstrument = new PercussionInstrument { name = "Claps", path = "Cp", volume = 0.0f, multi = true, sheet = new SingleShotSoundSheet() };

	/// <summary>
	/// Keyed by the note codes from ChordService.CodeForPitchOnString and filled once, from the
	/// guitar bundle, at startup.
	/// </summary>
	private readonly ISingleShotSoundSheet guitarSheet = new SingleShotSoundSheet();
	/// <summary>
	/// Holds the two metronome sounds loaded from the audiosamples bundle.
	/// </summary>
	private readonly ISingleShotSoundSheet metroSheet = new SingleShotSoundSheet();

	// sound generators
	private PolySynth melodyGenerator;
	private PolySynth bassGenerator;
	private PolySynth chordGenerator;
	private PolySynth kickGenerator;
	private PolySynth snareGenerator;
	private PolySynth cymbalGenerator;
	private PolySynth clapGenerator;
	private PolySynth metroGenerator;
	
	// filters
	private FilterProcessor<HighpassFilter> melodyFilter;
	private FilterProcessor<BandstopFilter> bassFilter;
	private FilterProcessor<HighpassFilter> chordFilter;
	private FilterProcessor<BiquadFilter> kickFilter;
	private FilterProcessor<BiquadFilter> snareFilter;
	private FilterProcessor<BiquadFilter> cymbalFilter;
	private FilterProcessor<BiquadFilter> clapFilter;
	private FilterProcessor<BiquadFilter> metroFilter;
	
	//sequencers
	private TimeEventContainerSequencer melodySequencer;
	private TimeEventContainerSequencer bassSequencer;
	private TimeEventContainerSequencer chordSequencer;
	/// <summary>
	/// Strum and chord sequencers both target chordGenerator; ApplyChordsAndStrums lets at most one
	/// of them drive it at a time.
	/// </summary>
	private TimeEventContainerSequencer strumSequencer;
	private TimeEventContainerSequencer kickSequencer;
	private TimeEventContainerSequencer snareSequencer;
	private TimeEventContainerSequencer cymbalSequencer;
	private TimeEventContainerSequencer clapSequencer;
	private TimeEventContainerSequencer metroSequencer;

	/// <summary>
	/// Null while UseExternalMixer is on, so StartSong, FadeOut, FaderCoroutine and IsFading check
	/// that flag before touching it.
	/// </summary>
	private MixingUnit mixingUnit;

	/// <summary>
	/// Kept so that a later stop or start can cancel a pending fade and its stop callback.
	/// </summary>
	private Coroutine faderCoroutine;
	private Coroutine resetGeneratorsCoroutine;

	/// <summary>
	/// Called after base.Process with the buffer, the channel count and the frame count; for
	/// example, 2048 stereo samples give 1024 frames.
	/// </summary>
	public Action<float[], int, int> onProcessOutput;

	/// <summary>
	/// Passed to SongFormatter for melody, bass, chords and strums; the drum and metronome
	/// containers are built without it.
	/// </summary>
	public int PitchOffset { get; set; }

	private const string DefaultCombo = "Pop";
	private string currentCombo = DefaultCombo;
	
	/// <summary>
	/// Starts at "Pop Default", so Update only triggers a snapshot transition when the song's
	/// automation selects another name.
	/// </summary>
	private string currentMixerPreset = "Pop Default";
	private float melodyVolume = 1.0f;

	/// <summary>
	/// These flags are stored even when no song is loaded, and createSong reapplies them to the new
	/// sequencers.
	/// </summary>
	private bool isClapsEnabled;
	private bool isDrumsEnabled;
	private bool isMetronomeEnabled;
	private bool isBassEnabled;
	private bool isChordsEnabled;
	private bool isStrumsEnabled;
	/// <summary>
	/// 0 means no lead, and n selects leadInstruments[n - 1].
	/// </summary>
	private int melodyInstrument;
	private bool isMelodyEnabled;

	/// <summary>
	/// Converts each part's decibel setting to a linear gain (0 dB gives 1.0), with the metronome
	/// fixed at 0 dB. It also reapplies the filter bypass and melody level. StartSong calls it
	/// before each start, so inspector changes take effect there.
	/// </summary>
	public void SetupGeneratorLevels()
	{
		UpdateMelodyVolume();

		OnShouldFilterOutputChanged(shouldFilterOutput);
		
		chordGenerator.paramVolume.value = Analysis.DecibelToLinear(strummingVolume);
		bassGenerator.paramVolume.value = Analysis.DecibelToLinear(bassInstrument.volume);
		clapGenerator.paramVolume.value = Analysis.DecibelToLinear(clapInstrument.volume);
		kickGenerator.paramVolume.value = Analysis.DecibelToLinear(kickInstrument.volume);
		snareGenerator.paramVolume.value = Analysis.DecibelToLinear(snareInstrument.volume);
		cymbalGenerator.paramVolume.value = Analysis.DecibelToLinear(hihatInstrument.volume);
		metroGenerator.paramVolume.value = Analysis.DecibelToLinear(0.0f);
	}

	/// <summary>
	/// Index is zero-based into leadInstruments, unlike the one-based instrument type.
	/// </summary>
	public float LeadInstrumentVolume(int index)
	{
		return leadInstruments[index].volume;
	}

	static private FourChordsAudioSession instance = null;

	/// <summary>
	/// At Low performance every instrument uses a single clip; OnAudioPerformanceChanged reloads
	/// the sheets when this changes.
	/// </summary>
	private bool UseMultiSampler
	{
		get { return Performance != FCAudioSession.AudioPerformance.Low; }
	}

	/// <summary>
	/// Resolved lazily from the component on the object named "Main Camera". The result is null if
	/// that object is not found by GameObject.Find (which skips inactive objects) or has no such
	/// component.
	/// </summary>
	public static FourChordsAudioSession Instance
	{
		get
		{
			if ( instance == null )
			{
				GameObject mainCamera = GameObject.Find("Main Camera");

				if ( mainCamera != null )
				{
					instance = mainCamera.GetComponent<FourChordsAudioSession>();
				}
			}

			return instance;
		}
	}

	/// <summary>
	/// The getter runs first, so if it already finds a component on Main Camera, that one stays the
	/// instance; this object still initializes itself either way.
	/// </summary>
	void Awake()
	{
		if ( Instance == null )
		{
			instance = this;
		}
	
		Debug.Log("Setting up audio session...\n");
		ChordService.chordLevelToSuffix[ChordLevel.Easy] = "_easy";
		ChordService.chordLevelToSuffix[ChordLevel.Medium] = "_medium";
		ChordService.chordLevelToSuffix[ChordLevel.Hard] = "_hard";
		ChordService.chordLevelToSuffix[ChordLevel.Advanced] = "_advanced";

		// The base Initialize runs before the generators, filters, mixer and sheets are built by
		// InitAudioSession.
		Initialize();
		InitAudioSession();
		// Tempo events update the mixer's ducking release times through OnTempoChange.
		OnSongTempo.AddListener( OnTempoChange );
		Debug.Log("...audio session up.\n");
	}

	/// <summary>
	/// Maps snapshot names to actions that set the ducking release parameters, given here in
	/// milliseconds and written in seconds. Only the Electronic presets depend on tempo. For a
	/// preset missing from this table, UpdateMixerTempo leaves the parameters as they were.
	/// </summary>
	private Dictionary<string,Action<AudioMixer,float>> mixerPresetToTempoAction = new Dictionary<string, Action<AudioMixer, float>>
	{
		{ "Acoustic Default", CreateConstantMixerTempoAction( 45.0f, 100.0f ) },
		{ "Acoustic Verse", CreateConstantMixerTempoAction( 45.0f, 100.0f ) },
		{ "Acoustic Chorus", CreateConstantMixerTempoAction( 45.0f, 100.0f ) },
		{ "Electronic Default", ElectronicTempoAction },
		{ "Electronic Verse", ElectronicTempoAction },
		{ "Electronic Chorus", ElectronicTempoAction },
		{ "Pop Default", CreateConstantMixerTempoAction( 45.0f, 100.0f ) },
		{ "Pop Verse", CreateConstantMixerTempoAction( 45.0f, 100.0f ) },
		{ "Pop Chorus", CreateConstantMixerTempoAction( 45.0f, 74.0f ) },
		{ "Retro Default", CreateConstantMixerTempoAction( 27.0f, 100.0f ) },
		{ "Retro Verse", CreateConstantMixerTempoAction( 27.0f, 100.0f ) },
		{ "Retro Chorus", CreateConstantMixerTempoAction( 27.0f, 100.0f ) },
		{ "Rock Default", CreateConstantMixerTempoAction( 31.0f, 100.0f ) },
		{ "Rock Verse", CreateConstantMixerTempoAction( 31.0f, 100.0f ) },
		{ "Rock Chorus", CreateConstantMixerTempoAction( 31.0f, 100.0f ) },
		{ "Heavy Default", CreateConstantMixerTempoAction( 31.0f, 100.0f ) },
		{ "Heavy Verse", CreateConstantMixerTempoAction( 31.0f, 100.0f ) },
		{ "Heavy Chorus", CreateConstantMixerTempoAction( 31.0f, 100.0f ) }
	};

	/// <summary>
	/// Only with the external mixer: scans the song's preset automation in list order and keeps the
	/// last entry whose bar is at most the beat position plus 0.48, stopping at the first later
	/// one; the first entry is taken even if it lies ahead. With entries at 0, 16 and 32 and a
	/// position of 15.6, 16 is at most 16.08, so the second preset is chosen.
	/// </summary>
	protected override void Update()
	{
		base.Update();

		if ( UseExternalMixer && currentSong != null && currentSong.mixerPresets != null )
		{
			string nextMixerPreset = null;

			for ( int i = 0; i < currentSong.mixerPresets.Count; ++i )
			{
				var automation = currentSong.mixerPresets[i];

				if ( nextMixerPreset == null || automation.bar <= GetSongPosInBeats() + 0.48f )
				{
					nextMixerPreset = automation.value;
				}
				else
				{
					break;
				}
			}

			if ( nextMixerPreset != currentMixerPreset )
			{
				currentMixerPreset = nextMixerPreset;
				AudioMixerSnapshot nextSnapshot = mixer.FindSnapshot(nextMixerPreset);
				// Transitions over 102 / BPM seconds, so 1.02 s at 100 BPM, or instantly while
				// paused.
				nextSnapshot.TransitionTo( IsPaused() ? 0.0f : 102.0f / GetBPM() );

				// Reapplies LeadVolume and the new preset's ducking times right after the switch.
				UpdateMelodyVolume();
				UpdateMixerTempo(GetBPM());
			}
		}
	}

	/// <summary>
	/// The generators must exist before SetupMixer, which connects their outputs, so they are built
	/// first. The melody generator starts on the first lead sheet, and ApplyMelodyInstrument swaps
	/// the sheet later.
	/// </summary>
	private void InitAudioSession()
	{
		Engine.barPosition = 0.0f;

		melodyGenerator = new PolySynth(new SoundSheetVoiceFactory(leadInstruments[0].sheet));
		bassGenerator = new PolySynth(new SoundSheetVoiceFactory(bassInstrument.sheet));
		chordGenerator = new PolySynth(new SingleShotSoundSheetVoiceFactory(guitarSheet));
		kickGenerator = new PolySynth(new SingleShotSoundSheetVoiceFactory(kickInstrument.sheet));
		snareGenerator = new PolySynth(new SingleShotSoundSheetVoiceFactory(snareInstrument.sheet));
		cymbalGenerator = new PolySynth(new SingleShotSoundSheetVoiceFactory(hihatInstrument.sheet));
		clapGenerator = new PolySynth(new SingleShotSoundSheetVoiceFactory(clapInstrument.sheet));
		metroGenerator = new PolySynth(new SingleShotSoundSheetVoiceFactory(metroSheet));
		realtimeSynth.Sheet = leadInstruments[3].sheet;
		
		melodyFilter = new FilterProcessor<HighpassFilter>();
		bassFilter = new FilterProcessor<BandstopFilter>();
		chordFilter = new FilterProcessor<HighpassFilter>();
		kickFilter = new FilterProcessor<BiquadFilter>();
		snareFilter = new FilterProcessor<BiquadFilter>();
		cymbalFilter = new FilterProcessor<BiquadFilter>();
		clapFilter = new FilterProcessor<BiquadFilter>();
		metroFilter = new FilterProcessor<BiquadFilter>();

		// Each filter reads from its generator's signal output.
		melodyFilter.input = melodyGenerator.signalOutput;
		bassFilter.input = bassGenerator.signalOutput;
		chordFilter.input = chordGenerator.signalOutput;
		kickFilter.input = kickGenerator.signalOutput;
		snareFilter.input = snareGenerator.signalOutput;
		cymbalFilter.input = cymbalGenerator.signalOutput;
		clapFilter.input = clapGenerator.signalOutput;
		metroFilter.input = metroGenerator.signalOutput;

		melodyFilter.SampleRate = Constants.samplingRate;
		bassFilter.SampleRate = Constants.samplingRate;
		chordFilter.SampleRate = Constants.samplingRate;
		kickFilter.SampleRate = Constants.samplingRate;
		snareFilter.SampleRate = Constants.samplingRate;
		cymbalFilter.SampleRate = Constants.samplingRate;
		clapFilter.SampleRate = Constants.samplingRate;
		metroFilter.SampleRate = Constants.samplingRate;


		// Kick gets a peak filter with Q 0.27, snare and cymbal a low shelf, and claps and
		// metronome a highpass. The cutoff and gain values below come from iOSAudio properties,
		// and the clap and metronome filters get neither here.
		kickFilter.FilterL.Type = BiquadFilter.BiquadType.Peak;
		kickFilter.FilterR.Type = BiquadFilter.BiquadType.Peak;
		kickFilter.FilterL.Q = 0.27f;
		kickFilter.FilterR.Q = 0.27f;
		snareFilter.FilterL.Type = BiquadFilter.BiquadType.LSH;
		snareFilter.FilterR.Type = BiquadFilter.BiquadType.LSH;
		cymbalFilter.FilterL.Type = BiquadFilter.BiquadType.LSH;
		cymbalFilter.FilterR.Type = BiquadFilter.BiquadType.LSH;
		clapFilter.FilterL.Type = BiquadFilter.BiquadType.HPF;
		clapFilter.FilterR.Type = BiquadFilter.BiquadType.HPF;
		metroFilter.FilterL.Type = BiquadFilter.BiquadType.HPF;
		metroFilter.FilterR.Type = BiquadFilter.BiquadType.HPF;

		melodyFilter.FilterL.Cutoff = iOSAudio.GetProperty("melodyCutoff");
		melodyFilter.FilterR.Cutoff = iOSAudio.GetProperty("melodyCutoff");
		bassFilter.FilterL.LowCutoff = iOSAudio.GetProperty("bassLowCutoff");
		bassFilter.FilterR.LowCutoff = iOSAudio.GetProperty("bassLowCutoff");
		bassFilter.FilterL.HighCutoff = iOSAudio.GetProperty("bassHighCutoff");
		bassFilter.FilterR.HighCutoff = iOSAudio.GetProperty("bassHighCutoff");
		chordFilter.FilterL.Cutoff = iOSAudio.GetProperty("chordCutoff");
		chordFilter.FilterR.Cutoff = iOSAudio.GetProperty("chordCutoff");
		kickFilter.FilterL.Cutoff = iOSAudio.GetProperty("kickCutoff");
		kickFilter.FilterR.Cutoff = iOSAudio.GetProperty("kickCutoff");
		snareFilter.FilterL.Cutoff = iOSAudio.GetProperty("snareCutoff");
		snareFilter.FilterR.Cutoff = iOSAudio.GetProperty("snareCutoff");
		cymbalFilter.FilterL.Cutoff = iOSAudio.GetProperty("cymbalCutoff");
		cymbalFilter.FilterR.Cutoff = iOSAudio.GetProperty("cymbalCutoff");

		// The damping properties are used as the biquad gain.
		kickFilter.FilterL.Gain = iOSAudio.GetProperty("kickDamping");
		kickFilter.FilterR.Gain = iOSAudio.GetProperty("kickDamping");
		snareFilter.FilterL.Gain = iOSAudio.GetProperty("snareDamping");
		snareFilter.FilterR.Gain = iOSAudio.GetProperty("snareDamping");
		cymbalFilter.FilterL.Gain = iOSAudio.GetProperty("cymbalDamping");
		cymbalFilter.FilterR.Gain = iOSAudio.GetProperty("cymbalDamping");

		// SetupMixer also calls UpdateMelodyVolume, which needs melodyGenerator, so it comes after
		// the construction above.
		InitTempoObserver();
		SetupMixer();
		SetupSoundSheets();
	}

	/// <summary>
	/// Bypasses all eight filters when disabled. With the internal mixer it also switches the
	/// channel gains between the iOSAudio level properties and fixed values (chords and cymbal 0.5,
	/// kick 1.4, snare 1.2). Claps and metronome gains are not set here. SetupMixer uses the same
	/// table, so the two should be kept in step.
	/// </summary>
	protected override void OnShouldFilterOutputChanged(bool enabled)
	{
		melodyFilter.Bypass = !enabled;
		bassFilter.Bypass = !enabled;
		chordFilter.Bypass = !enabled;
		kickFilter.Bypass = !enabled;
		snareFilter.Bypass = !enabled;
		cymbalFilter.Bypass = !enabled;
		clapFilter.Bypass = !enabled;
		metroFilter.Bypass = !enabled;

		// With the external mixer there is no unit, so only the bypass flags change.
		if ( mixingUnit == null )
		{
			return;
		}

		if ( enabled )
		{
			mixingUnit.setGainAt(iOSAudio.GetProperty ( "melodyLevel" ), (int)AudioChannels.Channel_Melody);
			mixingUnit.setGainAt(iOSAudio.GetProperty ( "bassLevel" ), (int)AudioChannels.Channel_BassGuitar);
			mixingUnit.setGainAt(iOSAudio.GetProperty ( "chordLevel" ), (int)AudioChannels.Channel_Chords);
			mixingUnit.setGainAt(iOSAudio.GetProperty ( "kickLevel" ), (int)AudioChannels.Channel_Kick);
			mixingUnit.setGainAt(iOSAudio.GetProperty ( "snareLevel" ), (int)AudioChannels.Channel_Snare);
			mixingUnit.setGainAt(iOSAudio.GetProperty ( "cymbalLevel" ), (int)AudioChannels.Channel_Cymbal);
		}
		else
		{
			mixingUnit.setGainAt(1.0f, (int)AudioChannels.Channel_Melody);
			mixingUnit.setGainAt(1.0f, (int)AudioChannels.Channel_BassGuitar);
			mixingUnit.setGainAt(0.5f, (int)AudioChannels.Channel_Chords);
			mixingUnit.setGainAt(1.4f, (int)AudioChannels.Channel_Kick);
			mixingUnit.setGainAt(1.2f, (int)AudioChannels.Channel_Snare);
			mixingUnit.setGainAt(0.5f, (int)AudioChannels.Channel_Cymbal);
		}
	}

	/// <summary>
	/// Only enqueues; the next Render starts the note with a maximum length of
	/// RealtimeNoteDuration.
	/// </summary>
	public void TriggerNote(int note)
	{
		realtimeNoteOnQueue[currentRealtimeNoteQueueIndex].Enqueue(note);
	}

	/// <summary>
	/// Only enqueues; the next Render releases the note after any queued triggers.
	/// </summary>
	public void ReleaseNote(int note)
	{
		realtimeNoteOffQueue[currentRealtimeNoteQueueIndex].Enqueue(note);
	}

	/// <summary>
	/// Observers run after base.Process, so they see the buffer that base.Process produced.
	/// </summary>
	protected override void Process(float[] data, int channels)
	{
		base.Process(data, channels);

		if ( onProcessOutput != null )
		{
			onProcessOutput(data, channels, data.Length / channels);
		}
	}

	protected override void Render(float[] data, int channels)
	{
		base.Render(data,channels);

		// The index is flipped before the queues are drained, so TriggerNote and ReleaseNote write
		// to the other buffer during the drain.
		int queueIndex = currentRealtimeNoteQueueIndex;
		currentRealtimeNoteQueueIndex = 1 - queueIndex;

		while ( realtimeNoteOnQueue[queueIndex].Count > 0 )
		{
			realtimeSynth.Trigger(realtimeNoteOnQueue[queueIndex].Dequeue(), RealtimeNoteDuration, 1.0f);
		}

		// Releases run after triggers, so a note pressed and let go within one period still sounds
		// briefly.
		while ( realtimeNoteOffQueue[queueIndex].Count > 0 )
		{
			realtimeSynth.Release(realtimeNoteOffQueue[queueIndex].Dequeue());
		}

		// Mixed in after base.Render has filled the buffer.
		realtimeSynth.Process(data, channels);
	}

	/// <summary>
	/// A song that is playing is stopped first, because the mixer routing and the sheets are
	/// rebuilt. The guitar sheet is left alone, since its loading does not depend on the
	/// performance level.
	/// </summary>
	protected override void OnAudioPerformanceChanged(AudioPerformance performance)
	{
		if (!IsPaused())
		{
			StopSong();
		}

		if (IsInitialized)
		{
			SetupMixer();

			SetupMelodySheets();
			SetupBassSheet();
			SetupDrumSheets();
		}
	}

	/// <summary>
	/// Resolves the path under the AssetBundles folder. Unity's Unload(true) also destroys assets
	/// loaded from the bundle, so callers take the sample data out through GetSamplesForClip before
	/// they unload it.
	/// </summary>
	private AssetBundle LoadAssetBundle(string name)
	{		
		return AssetBundle.LoadFromFile(FileUtils.GetBundlePathForLoadFromFile(Path.Combine("AssetBundles", name)));
	}

	/// <summary>
	/// Rebuilds the routing from scratch: removes existing channel objects, disconnects and drops
	/// any old MixingUnit, then creates either external mixer channels or a new unit. Unity's
	/// Destroy takes effect at the end of the frame.
	/// </summary>
	private void SetupMixer()
	{
		var channelObjects = gameObject.GetComponentsInChildren<AudioMixerChannel>();
		
		foreach (var c in channelObjects)
		{
			c.mixer = null;
			Destroy(c.gameObject);
		}

		if (mixingUnit != null)
		{
			mixingUnit.disconnectAt((int)AudioChannels.Channel_Melody);
			mixingUnit.disconnectAt((int)AudioChannels.Channel_BassGuitar);
			mixingUnit.disconnectAt((int)AudioChannels.Channel_Claps);
			mixingUnit.disconnectAt((int)AudioChannels.Channel_Chords);
			mixingUnit.disconnectAt((int)AudioChannels.Channel_Kick);
			mixingUnit.disconnectAt((int)AudioChannels.Channel_Snare);
			mixingUnit.disconnectAt((int)AudioChannels.Channel_Cymbal);
			mixingUnit.disconnectAt((int)AudioChannels.Channel_Metronome);
			// Clears the engine input so it no longer reads from the unit being discarded.
			Engine.input = null;
			mixingUnit = null;
		}

		if ( UseExternalMixer )
		{
			CreateChannel("Lead", mixer, melodyGenerator.signalOutput);
			CreateChannel("Bass", mixer, bassGenerator.signalOutput);
			CreateChannel("Claps", mixer, clapGenerator.signalOutput);
			CreateChannel("Guitar", mixer, chordGenerator.signalOutput);
			CreateChannel("Kick", mixer, kickGenerator.signalOutput);
			CreateChannel("Snare", mixer, snareGenerator.signalOutput);
			CreateChannel("Cymbal", mixer, cymbalGenerator.signalOutput);
			CreateChannel("Metro", mixer, metroGenerator.signalOutput);
		}
		else
		{
			// Eight inputs, one per AudioChannels slot before Channel_count.
			mixingUnit = new MixingUnit((int)AudioChannels.Channel_count);
			mixingUnit.connectAt(melodyGenerator.signalOutput, (int)AudioChannels.Channel_Melody);
			mixingUnit.connectAt(bassGenerator.signalOutput, (int)AudioChannels.Channel_BassGuitar);
			mixingUnit.connectAt(clapGenerator.signalOutput, (int)AudioChannels.Channel_Claps);
			mixingUnit.connectAt(chordGenerator.signalOutput, (int)AudioChannels.Channel_Chords);
			mixingUnit.connectAt(kickGenerator.signalOutput, (int)AudioChannels.Channel_Kick);
			mixingUnit.connectAt(snareGenerator.signalOutput, (int)AudioChannels.Channel_Snare);
			mixingUnit.connectAt(cymbalGenerator.signalOutput, (int)AudioChannels.Channel_Cymbal);
			mixingUnit.connectAt(metroGenerator.signalOutput, (int)AudioChannels.Channel_Metronome);

			if ( shouldFilterOutput )
			{
				mixingUnit.setGainAt(iOSAudio.GetProperty ( "melodyLevel" ), (int)AudioChannels.Channel_Melody);
				mixingUnit.setGainAt(iOSAudio.GetProperty ( "bassLevel" ), (int)AudioChannels.Channel_BassGuitar);
				mixingUnit.setGainAt(iOSAudio.GetProperty ( "chordLevel" ), (int)AudioChannels.Channel_Chords);
				mixingUnit.setGainAt(iOSAudio.GetProperty ( "kickLevel" ), (int)AudioChannels.Channel_Kick);
				mixingUnit.setGainAt(iOSAudio.GetProperty ( "snareLevel" ), (int)AudioChannels.Channel_Snare);
				mixingUnit.setGainAt(iOSAudio.GetProperty ( "cymbalLevel" ), (int)AudioChannels.Channel_Cymbal);
			}
			else
			{
				mixingUnit.setGainAt(1.0f, (int)AudioChannels.Channel_Melody);
				mixingUnit.setGainAt(1.0f, (int)AudioChannels.Channel_BassGuitar);
				mixingUnit.setGainAt(0.5f, (int)AudioChannels.Channel_Chords);
				mixingUnit.setGainAt(1.4f, (int)AudioChannels.Channel_Kick);
				mixingUnit.setGainAt(1.2f, (int)AudioChannels.Channel_Snare);
				mixingUnit.setGainAt(0.5f, (int)AudioChannels.Channel_Cymbal);
			}
			
			Engine.input = mixingUnit.signalOutput;
		}

		// Applies the lead level to whichever path is now active, either the mixer parameter or
		// the generator volume.
		UpdateMelodyVolume();
	}

	/// <summary>
	/// Cancels a pending generator reset and any fade, so a fade-out's stop callback cannot stop
	/// the new song. The internal mixer gain is restored to 1 at once (time 0).
	/// </summary>
	public override void StartSong(bool reset = false)
	{
		if (resetGeneratorsCoroutine != null) StopCoroutine(resetGeneratorsCoroutine);
		if (faderCoroutine != null) StopCoroutine(faderCoroutine);

		if (!UseExternalMixer)
		{
			mixingUnit.setGain(1.0f, 0.0f);
		}

		SetupGeneratorLevels();

		base.StartSong(reset);
	}

	public override void StopSong()
	{
		if (faderCoroutine != null) StopCoroutine(faderCoroutine);
		StopSongInternal();
	}

	/// <summary>
	/// Fades the internal mixer to 0 over fade seconds, then stops. With the external mixer the
	/// coroutine stops immediately.
	/// </summary>
	public void StopSong(float fade)
	{
		if (faderCoroutine != null) StopCoroutine(faderCoroutine);
		faderCoroutine = StartCoroutine(FaderCoroutine(0.0f, fade, () => { StopSongInternal(); } ));
	}

	/// <summary>
	/// The generator reset is deferred by a coroutine that waits until the session reports paused.
	/// </summary>
	private void StopSongInternal()
	{
		base.StopSong();
		resetGeneratorsCoroutine = StartCoroutine(ResetGeneratorsCoroutine());
	}

	private void ResetGenerators()
	{
		melodyGenerator.reset();
		bassGenerator.reset();
		chordGenerator.reset();
		kickGenerator.reset();
		snareGenerator.reset();
		cymbalGenerator.reset();
		clapGenerator.reset();
		metroGenerator.reset();
	}

	/// <summary>
	/// Polls once per frame until IsPaused is true, so voices are cleared only after the base stop
	/// has taken effect.
	/// </summary>
	private IEnumerator ResetGeneratorsCoroutine()
	{
		while (!IsPaused())
		{
			yield return null;
		}

		ResetGenerators();
	}

	/// <summary>
	/// Only lowers the gain; it does not stop the song, and it does nothing with the external
	/// mixer.
	/// </summary>
	public void FadeOut(float time)
	{
		if (!UseExternalMixer)
		{
			mixingUnit.setGain(0.0f, time);
		}
	}

	/// <summary>
	/// Waits on Time.realtimeSinceStartup, so the wait is not affected by Time.timeScale. The
	/// complete callback runs in every case, immediately when the external mixer is used or when
	/// time is 0 or less.
	/// </summary>
	private IEnumerator FaderCoroutine(float targetGain, float time, Action complete = null)
	{
		if (!UseExternalMixer)
		{
			if ( time > 0.0f )
			{
				float targetTime = Time.realtimeSinceStartup + time;

				mixingUnit.setGain(targetGain, time);

				while (Time.realtimeSinceStartup < targetTime)
				{
					yield return null;
				}
			}
			else
			{
				mixingUnit.setGain(targetGain, 0.0f);
			}
		}

		if ( complete != null )
		{
			complete();
		}
	}

	/// <summary>
	/// With the external mixer this is false.
	/// </summary>
	public bool IsFading
	{
		get { return !UseExternalMixer && mixingUnit.isChangingGain(); }
	}

	/// <summary>
	/// Clears all generator voices after the time change, so notes started before the jump do not
	/// carry over.
	/// </summary>
	public override void ChangeTime(float value)
	{
		base.ChangeTime(value);

		ResetGenerators();
	}

	/// <summary>
	/// Reloads the bass and drum sheets only when the name changes. The comparison is
	/// case-sensitive, while the bundle name is lower-cased.
	/// </summary>
	public string CurrentCombo
	{
		get
		{
			return currentCombo;
		}
		
		set
		{
			if (currentCombo != value)
			{
				currentCombo = value;
				SetupBassSheet();
				SetupDrumSheets();
			}
		}
	}

	/// <summary>
	/// Writes straight to the static field, with no Main Camera lookup.
	/// </summary>
	public static void SideChainInput(float level)
	{
		instance.SideChain = level;
	}

	/// <summary>
	/// The channel becomes a child of this object, so the next SetupMixer finds and destroys it.
	/// </summary>
	private void CreateChannel(string name, AudioMixer mixer, SignalBuffer signalOutput)
	{
		GameObject channelObject = new GameObject(name);
		channelObject.transform.SetParent(gameObject.transform);
		AudioMixerChannel channel = channelObject.AddComponent<AudioMixerChannel>();
		channel.mixer = mixer;
		channel.input = signalOutput;
		channel.engine = Engine;
	}

	/// <summary>
	/// Release falls as tempo rises, clamped to 80–5000 ms. At 120 BPM, bass gives 375.333 − 279.96
	/// ≈ 95.4 ms (0.0954 s) and fx ≈ 105.4 ms; at 150 BPM, bass gives 25.4 ms, which is clamped up
	/// to 80 ms.
	/// </summary>
	private static void ElectronicTempoAction(AudioMixer mixer, float tempo)
	{
		mixer.SetFloat("BassDuckingRelease", Mathf.Clamp(375.333f - 2.333f * tempo, 80, 5000) / 1000.0f);
		mixer.SetFloat("FxDuckingRelease", Mathf.Clamp(385.333f - 2.333f * tempo, 80, 5000) / 1000.0f);
	}

	/// <summary>
	/// Ignores tempo and converts milliseconds to seconds, so bass 45 becomes 0.045.
	/// </summary>
	private static Action<AudioMixer,float> CreateConstantMixerTempoAction(float bass, float fx = 100.0f)
	{
		return (mixer, tempo) => 
		{
			mixer.SetFloat("BassDuckingRelease", bass / 1000.0f);
			mixer.SetFloat("FxDuckingRelease", fx / 1000.0f);

			return;
		};
	}

	/// <summary>
	/// Does nothing when the current preset has no entry in the table or when the internal mixer is
	/// used.
	/// </summary>
	private void UpdateMixerTempo(float tempo)
	{
		if (UseExternalMixer && mixerPresetToTempoAction.ContainsKey(currentMixerPreset))
		{
			mixerPresetToTempoAction[currentMixerPreset](mixer, tempo);
		}
	}

	/// <summary>
	/// Ignores its argument and reads GetBPM instead.
	/// </summary>
	private void OnTempoChange(float tempo)
	{
		UpdateMixerTempo(GetBPM());
	}

	// Load sound samples from asset bundles and deserialize them into the generators
	private void SetupSoundSheets()
	{
		// The metronome clips are copied out and the bundle is unloaded before the other setups
		// load their own bundles.
		var audioSampleBundle = LoadAssetBundle("audiosamples");
		
		metroSheet.clearSounds();
		metroSheet.addSound(SongFormatter.Metronome1, GetSamplesForClip("Metronome1", audioSampleBundle));
		metroSheet.addSound(SongFormatter.Metronome2, GetSamplesForClip("Metronome2", audioSampleBundle));

		audioSampleBundle.Unload(true);

		SetupMelodySheets();
		SetupGuitarSheet();
		SetupBassSheet();
		SetupDrumSheets();
	}

	/// <summary>
	/// Fifteen sample pitches a major third apart, from C2 to G#6. Their order is the slot order
	/// inside the multisample buffer.
	/// </summary>
	private const int MelodyNoteSuffixCount = 15;
	private readonly string[] MelodyNoteSuffix = new string[MelodyNoteSuffixCount]{"C2","E2","G#2","C3","E3","G#3","C4","E4","G#4","C5","E5","G#5","C6","E6","G#6"};

	/// <summary>
	/// Rebuilds every lead preset's decoder from the lead bundle, at one point in time, using the
	/// current performance level.
	/// </summary>
	private void SetupMelodySheets()
	{
		var bundle = LoadAssetBundle(leadAssetBundleName);
		
		for (var i = 0; i < leadInstruments.Length; ++i)
		{
			if ( UseMultiSampler && leadInstruments[i].multi )
			{
				leadInstruments[i].sheet.decoder = new AudioDecoder(CreateMultisample ( leadInstruments[i].path, MelodyNoteSuffix, bundle ));
				leadInstruments[i].sheet.useKeyIndex = true;
			}
			else
			{
				// Single-clip fallback that uses only the G#4 sample.
				leadInstruments[i].sheet.decoder = new AudioDecoder(GetSamplesForClip(leadInstruments[i].path + "_G#4", bundle));
				leadInstruments[i].sheet.useKeyIndex = false;
			}
		}

		bundle.Unload(true);
	}

	/// <summary>
	/// Concatenates the clips into one buffer, using the first clip's length as the slot size for
	/// every note. Longer clips are cut to that size, and shorter ones leave the rest of their slot
	/// at zero. For example, 15 clips with a first clip of 44100 samples give 661500 floats, and
	/// clip i starts at i × 44100. An empty suffix array returns null.
	/// </summary>
	private float[] CreateMultisample ( string path, string[] noteSuffix, AssetBundle bundle )
	{
		float[] data = null;
		int sampleCount = 0;
		
		for ( int i = 0; i < noteSuffix.Length; ++i )
		{
			float[] sample = GetSamplesForClip(path + "_" + noteSuffix[i], bundle);

			if (data == null)
			{
				data = new float[sample.Length * noteSuffix.Length];
				sampleCount = sample.Length;
			}

			Array.Copy(sample, 0, data, i * sampleCount, Math.Min(sampleCount, sample.Length) );
		}

		return data;
	}

	private void SetupGuitarSheet()
	{
		var bundle = LoadAssetBundle(instrumentAssetBundleName);
		// Under memory limits each clip is capped at 132300 samples.
		int maxSamples = DevicePolicy.ShouldLimitMemory ? 132300 : int.MaxValue;

		guitarSheet.clearSounds();
		
		var clipPaths = bundle.GetAllAssetNames();
		foreach (var clipPath in clipPaths)
		{
			// Asset names are full paths, so the prefix is searched for anywhere in the name.
			var acousticGuitarPrefixIndex = clipPath.IndexOf(instrumentPrefix);
			if (acousticGuitarPrefixIndex >= 0)
			{
				var clipName = clipPath.Substring(acousticGuitarPrefixIndex);
				// The clip name must contain "str_" followed by a one-digit, one-based string
				// number and "pch_" followed by a two-digit pitch. For example,
				// "acgtr_str_2_pch_05" gives string index 1 and pitch 5.
				var stringIndex = int.Parse(clipName.Substring(clipName.IndexOf("str_") + 4, 1)) - 1;
				var pitchIndex = int.Parse(clipName.Substring(clipName.IndexOf("pch_") + 4, 2));
				var noteValue = ChordService.CodeForPitchOnString(stringIndex, pitchIndex);
				
				var sampleData = GetSamplesForClip(clipPath, bundle, maxSamples);
				
				guitarSheet.addSound(noteValue, sampleData);
			}
		}

		bundle.Unload(true);
	}

	/// <summary>
	/// Uses the current combo's bundle: seven pitches from E1 to D2 as a multisample, or the D2
	/// clip alone.
	/// </summary>
	private void SetupBassSheet()
	{
		var bundle = LoadAssetBundle(comboAssetBundleName + CurrentCombo.ToLower());


		if ( UseMultiSampler && bassInstrument.multi )
		{
			bassInstrument.sheet.decoder = new AudioDecoder(CreateMultisample ( bassInstrument.path, new string[]{"E1","F1","G1","A1","B1","C2","D2"}, bundle ));
			bassInstrument.sheet.useKeyIndex = true;
		}
		else
		{
			bassInstrument.sheet.decoder = new AudioDecoder(GetSamplesForClip(bassInstrument.path + "_D2", bundle));
			bassInstrument.sheet.useKeyIndex = false;
		}

		bundle.Unload(true);
	}

	/// <summary>
	/// Each sheet is cleared before reloading, so switching combos leaves no old samples behind.
	/// </summary>
	private void SetupDrumSheets()
	{
		kickInstrument.sheet.clearSounds();
		snareInstrument.sheet.clearSounds();
		hihatInstrument.sheet.clearSounds();
		clapInstrument.sheet.clearSounds();

		var bundle = LoadAssetBundle(comboAssetBundleName + CurrentCombo.ToLower());

		if ( UseMultiSampler && kickInstrument.multi )
		{
			kickInstrument.sheet.addSound(SongFormatter.Kick1,  GetSamplesForClip(kickInstrument.path + "1", bundle));
			kickInstrument.sheet.addSound(SongFormatter.Kick2,  GetSamplesForClip(kickInstrument.path + "2", bundle));
			kickInstrument.sheet.addSound(SongFormatter.Kick3,  GetSamplesForClip(kickInstrument.path + "3", bundle));
		}
		else
		{
			kickInstrument.sheet.addSound(SongFormatter.Kick1,  GetSamplesForClip(kickInstrument.path + "1", bundle));
			// Without multisampling, variations 2 and 3 reuse variation 1's samples, so patterns
			// that name any variation still sound.
			kickInstrument.sheet.addSound(SongFormatter.Kick2,  kickInstrument.sheet.getSamples(SongFormatter.Kick1));
			kickInstrument.sheet.addSound(SongFormatter.Kick3,  kickInstrument.sheet.getSamples(SongFormatter.Kick1));
		}

		if ( UseMultiSampler && snareInstrument.multi )
		{
			snareInstrument.sheet.addSound(SongFormatter.Snare1, GetSamplesForClip(snareInstrument.path + "1", bundle));
			snareInstrument.sheet.addSound(SongFormatter.Snare2, GetSamplesForClip(snareInstrument.path + "2", bundle));
			snareInstrument.sheet.addSound(SongFormatter.Snare3, GetSamplesForClip(snareInstrument.path + "3", bundle));
		}
		else
		{
			snareInstrument.sheet.addSound(SongFormatter.Snare1, GetSamplesForClip(snareInstrument.path + "1", bundle));
			snareInstrument.sheet.addSound(SongFormatter.Snare2, snareInstrument.sheet.getSamples(SongFormatter.Snare1));
			snareInstrument.sheet.addSound(SongFormatter.Snare3, snareInstrument.sheet.getSamples(SongFormatter.Snare1));
		}

		if ( UseMultiSampler && hihatInstrument.multi )
		{
			hihatInstrument.sheet.addSound(SongFormatter.Cymbal1, GetSamplesForClip(hihatInstrument.path + "1", bundle));
			hihatInstrument.sheet.addSound(SongFormatter.Cymbal2, GetSamplesForClip(hihatInstrument.path + "2", bundle));
			hihatInstrument.sheet.addSound(SongFormatter.Cymbal3, GetSamplesForClip(hihatInstrument.path + "3", bundle));
		}
		else
		{
			hihatInstrument.sheet.addSound(SongFormatter.Cymbal1, GetSamplesForClip(hihatInstrument.path + "1", bundle));
			hihatInstrument.sheet.addSound(SongFormatter.Cymbal2, hihatInstrument.sheet.getSamples(SongFormatter.Cymbal1));
			hihatInstrument.sheet.addSound(SongFormatter.Cymbal3, hihatInstrument.sheet.getSamples(SongFormatter.Cymbal1));
		}

		if ( UseMultiSampler && clapInstrument.multi )
		{
			clapInstrument.sheet.addSound(SongFormatter.Clap1, GetSamplesForClip(clapInstrument.path + "1", bundle));
			clapInstrument.sheet.addSound(SongFormatter.Clap2, GetSamplesForClip(clapInstrument.path + "2", bundle));
			clapInstrument.sheet.addSound(SongFormatter.Clap3, GetSamplesForClip(clapInstrument.path + "3", bundle));
		}
		else
		{
			clapInstrument.sheet.addSound(SongFormatter.Clap1, GetSamplesForClip(clapInstrument.path + "1", bundle));
			clapInstrument.sheet.addSound(SongFormatter.Clap2, clapInstrument.sheet.getSamples(SongFormatter.Clap1));
			clapInstrument.sheet.addSound(SongFormatter.Clap3, clapInstrument.sheet.getSamples(SongFormatter.Clap1));
		}

		bundle.Unload(true);
	}

	/// <summary>
	/// ResetSong and clearSession run before anything else, and the combo may reload bass and drum
	/// sheets before the sequencers are built.
	/// </summary>
	public override void createSong(Song song, bool refresh = false)
	{
		ResetSong();

		clearSession();
		Debug.Log("Compile song...\n");
		currentSong = song;
		Engine.beatsPerBar = currentSong.timeSignature.BeatsPerMeasure;
		Engine.bpm = currentSong.tempo.bpm;

		if ( allowCombos && song.combo != null && song.combo.Length > 0 )
		{
			CurrentCombo = song.combo;
		}

		Debug.Log("...set chord level to " + GuitarDiaryManager.Instance().GetCurrentChordLevel() + "\n");
		// The chord level is set before the chord and strum containers below are built.
		ChordService.chordLevel = GuitarDiaryManager.Instance().GetCurrentChordLevel();

		melodySequencer = new TimeEventContainerSequencer(SongFormatter.melodyToTimeEventContainer(song.melody, PitchOffset));
		bassSequencer = new TimeEventContainerSequencer(SongFormatter.bassMelodyToTimeEventContainer(song.bass, PitchOffset));
		chordSequencer = new TimeEventContainerSequencer(SongFormatter.chordsToTimeEventContainer(song.songRows, PitchOffset));
		strumSequencer = new TimeEventContainerSequencer(SongFormatter.strumsToTimeEventContainer(song, PitchOffset));
		kickSequencer = new TimeEventContainerSequencer(SongFormatter.kicksToTimeEventContainer(song.kicks));
		snareSequencer = new TimeEventContainerSequencer(SongFormatter.snaresToTimeEventContainer(song.snares));
		cymbalSequencer = new TimeEventContainerSequencer(SongFormatter.cymbalsToTimeEventContainer(song.hihats));
		clapSequencer = new TimeEventContainerSequencer(SongFormatter.clapsToTimeEventContainer(song.claps));
		metroSequencer = new TimeEventContainerSequencer(SongFormatter.metronomeToTimeEventContainer(song.metronome));
		
		// Only four targets are set here; the Apply calls at the end then set every target from
		// the stored flags.
		melodySequencer.timeEventTarget = melodyGenerator;
		bassSequencer.timeEventTarget = bassGenerator;
		clapSequencer.timeEventTarget = clapGenerator;
		chordSequencer.timeEventTarget = chordGenerator;
		
		// Added in this order: sequencers, then generators, then filters, then the mixing unit,
		// which is added only when internal mixing is used.
		Engine.processors.Add(melodySequencer);
		Engine.processors.Add(bassSequencer);
		Engine.processors.Add(clapSequencer);
		Engine.processors.Add(chordSequencer);
		Engine.processors.Add(strumSequencer);
		Engine.processors.Add(kickSequencer);
		Engine.processors.Add(snareSequencer);
		Engine.processors.Add(cymbalSequencer);
		Engine.processors.Add(metroSequencer);

		Engine.processors.Add(melodyGenerator);
		Engine.processors.Add(bassGenerator);
		Engine.processors.Add(chordGenerator);
		Engine.processors.Add(kickGenerator);
		Engine.processors.Add(snareGenerator);
		Engine.processors.Add(cymbalGenerator);
		Engine.processors.Add(clapGenerator);
		Engine.processors.Add(metroGenerator);

		Engine.processors.Add(melodyFilter);
		Engine.processors.Add(bassFilter);
		Engine.processors.Add(chordFilter);
		Engine.processors.Add(kickFilter);
		Engine.processors.Add(snareFilter);
		Engine.processors.Add(cymbalFilter);
		Engine.processors.Add(clapFilter);
		Engine.processors.Add(metroFilter);

		if ( !UseExternalMixer )
		{
			Engine.processors.Add(mixingUnit);
		}

		// Reapplies flags set while no song was loaded.
		ApplyChordsAndStrums(isChordsEnabled, isStrumsEnabled);
		ApplyClaps(isClapsEnabled);
		ApplyDrums(isDrumsEnabled);
		ApplyBass(isBassEnabled);
		ApplyMetronome(isMetronomeEnabled);
		ApplyMelodyInstrument(melodyInstrument);

		// Fires the tempo event, which updates the mixer's ducking times for the new BPM.
		OnSongTempo.Invoke(Engine.bpm);
	}

	/// <summary>
	/// Builds a session where only the strum sequencer has events. It adds no filters and forces
	/// chords and strums on and every other part off, without touching the stored flags.
	/// </summary>
	public override void createStrummingLoop(TimeEventContainer strumContainer, float bpm, float beatsPerBar)
	{
		ResetSong();

		clearSession();
		Engine.bpm = bpm;
		Engine.beatsPerBar = beatsPerBar;

		// One empty container is shared by all the silent sequencers.
		TimeEventContainer emptyContainer = new TimeEventContainer();

		melodySequencer = new TimeEventContainerSequencer(emptyContainer);
		bassSequencer = new TimeEventContainerSequencer(emptyContainer);
		clapSequencer = new TimeEventContainerSequencer(emptyContainer);
		chordSequencer = new TimeEventContainerSequencer(emptyContainer);
		strumSequencer = new TimeEventContainerSequencer(strumContainer);
		kickSequencer = new TimeEventContainerSequencer(emptyContainer);
		snareSequencer = new TimeEventContainerSequencer(emptyContainer);
		cymbalSequencer = new TimeEventContainerSequencer(emptyContainer);
		metroSequencer = new TimeEventContainerSequencer(emptyContainer);
		
		melodySequencer.timeEventTarget = melodyGenerator;
		bassSequencer.timeEventTarget = bassGenerator;
		clapSequencer.timeEventTarget = clapGenerator;
		chordSequencer.timeEventTarget = chordGenerator;
		
		Engine.processors.Add(melodySequencer);
		Engine.processors.Add(bassSequencer);
		Engine.processors.Add(clapSequencer);
		Engine.processors.Add(chordSequencer);
		Engine.processors.Add(strumSequencer);
		Engine.processors.Add(kickSequencer);
		Engine.processors.Add(snareSequencer);
		Engine.processors.Add(cymbalSequencer);
		Engine.processors.Add(metroSequencer);

		Engine.processors.Add(melodyGenerator);
		Engine.processors.Add(bassGenerator);
		Engine.processors.Add(clapGenerator);
		Engine.processors.Add(chordGenerator);
		Engine.processors.Add(kickGenerator);
		Engine.processors.Add(snareGenerator);
		Engine.processors.Add(cymbalGenerator);
		Engine.processors.Add(metroGenerator);

		if ( !UseExternalMixer )
		{
			Engine.processors.Add(mixingUnit);
		}

		ApplyChordsAndStrums(true, true);
		ApplyClaps(false);
		ApplyDrums(false);
		ApplyBass(false);
		ApplyMetronome(false);
		ApplyMelodyInstrument(0);
	}

	/// <summary>
	/// The same pattern holds for every toggle: store the flag, and apply it only when a song is
	/// loaded.
	/// </summary>
	public override void ToggleClaps(bool isOn)
	{
		isClapsEnabled = isOn;

		if (currentSong != null)
		{
			ApplyClaps(isClapsEnabled);
		}
	}

	private void ApplyClaps(bool isOn)
	{
		clapSequencer.timeEventTarget = isOn ? clapGenerator : null;
	}

	public override void ToggleDrums(bool isOn)
	{
		isDrumsEnabled = isOn;

		if (currentSong != null)
		{
			ApplyDrums(isDrumsEnabled);
		}
	}

	/// <summary>
	/// Drums cover three sequencers, which are switched together.
	/// </summary>
	private void ApplyDrums(bool isOn)
	{
		if (currentSong != null)
		{
			kickSequencer.timeEventTarget = isOn ? kickGenerator : null;
			snareSequencer.timeEventTarget = isOn ? snareGenerator : null;
			cymbalSequencer.timeEventTarget = isOn ? cymbalGenerator : null;
		}
	}

	public override void ToggleMetronome(bool isOn)
	{
		isMetronomeEnabled = isOn;

		if (currentSong != null)
		{
			ApplyMetronome(isMetronomeEnabled);
		}
	}

	private void ApplyMetronome(bool isOn)
	{
		metroSequencer.timeEventTarget =  isOn ? metroGenerator : null;
	}

	public override void ToggleBassGuitar(bool isOn)
	{
		isBassEnabled = isOn;

		if (currentSong != null)
		{
			ApplyBass(isBassEnabled);
		}
	}

	private void ApplyBass(bool isOn)
	{
		bassSequencer.timeEventTarget = isOn ? bassGenerator : null;
	}

	public override void ToggleChords(bool isOn)
	{
		isChordsEnabled = isOn;

		if (currentSong != null)
		{
			ApplyChordsAndStrums(isChordsEnabled, isStrumsEnabled);
		}
	}

	/// <summary>
	/// Chords off mutes both sequencers. Chords and strums both on use the strum sequencer. Chords
	/// on with strums off use the chord sequencer.
	/// </summary>
	private void ApplyChordsAndStrums(bool isChordsOn, bool isStrumsOn)
	{
		strumSequencer.timeEventTarget = isChordsOn && isStrumsOn ? chordGenerator : null;
		chordSequencer.timeEventTarget = isChordsOn && !isStrumsOn ? chordGenerator : null;
	}

	/// <summary>
	/// Same effect as ToggleStrums, but reachable without the override.
	/// </summary>
	public void SetStrums(bool isOn)
	{
		isStrumsEnabled = isOn;

		if (currentSong != null)
		{
			ApplyChordsAndStrums(isChordsEnabled, isStrumsEnabled);
		}
	}

	public override void ToggleStrums(bool isOn)
	{
		isStrumsEnabled = isOn;

		if (currentSong != null)
		{
			ApplyChordsAndStrums(isChordsEnabled, isStrumsEnabled);
		}
	}

	public override void SwitchMelodyInstrument(int type)
	{
		melodyInstrument = type;

		if (currentSong != null)
		{
			ApplyMelodyInstrument(melodyInstrument);
		}
	}

	/// <summary>
	/// Type 0 mutes the melody without changing isMelodyEnabled. Type n loads leadInstruments[n -
	/// 1], so 4 selects Piano. The cast expects the factory created in InitAudioSession.
	/// </summary>
	private void ApplyMelodyInstrument(int type)
	{
		SoundSheetVoiceFactory voiceFactory = melodyGenerator.voiceFactory as SoundSheetVoiceFactory;

		if (type == 0)
		{
			ApplyMelody(false);
		}
		else
		{
			var index = type - 1;
			voiceFactory.sheet = leadInstruments[index].sheet;
			ApplyMelody(isMelodyEnabled);
		}
	}

	public override void ToggleMelody(bool isOn)
	{
		isMelodyEnabled = isOn;

		if (currentSong != null)
		{
			ApplyMelody(isMelodyEnabled);
		}
	}

	/// <summary>
	/// Also refreshes the melody level, which depends on the selected instrument.
	/// </summary>
	private void ApplyMelody(bool isOn)
	{
		melodySequencer.timeEventTarget = isOn ? melodyGenerator : null;
		UpdateMelodyVolume();
	}

	public override void SetMelodyVolume(float volume)
	{
		melodyVolume = volume;

		if (currentSong != null)
		{
			UpdateMelodyVolume();
		}
	}

	/// <summary>
	/// Level = 0.9 × melodyVolume × linear(instrument dB) + 0.1. The Piano at 0 dB with
	/// melodyVolume 1 gives 1.0 (0 dB on the mixer), and melodyVolume 0 or instrument 0 gives 0.1
	/// (−20 dB). With the external mixer, the generator stays at 1 and LeadVolume carries the level
	/// in decibels.
	/// </summary>
	private void UpdateMelodyVolume()
	{
		float analysisVolume = melodyInstrument > 0 ? Analysis.DecibelToLinear( LeadInstrumentVolume(melodyInstrument - 1) ) : 0.0f;
		float volumePart = 0.9f * melodyVolume * analysisVolume + 0.1f;

		if ( UseExternalMixer )
		{
			melodyGenerator.paramVolume.value = 1.0f;
			float mixerVolume = 20.0f * Mathf.Log10(volumePart);
			mixer.SetFloat("LeadVolume", mixerVolume);
		}
		else
		{
			melodyGenerator.paramVolume.value = volumePart;
		}
	}

	/// <summary>
	/// Maps the four configuration values onto the toggles. The lead enum's integer value is passed
	/// as the instrument type, so value n selects leadInstruments[n - 1]. When the lead is None,
	/// the previous instrument index is kept.
	/// </summary>
	private void ApplyInstrumentConfiguration() 
	{
		Log.Message ( "ApplyInstrumentConfiguration: " + LeadConfiguration + ", " + GuitarConfiguration + ", " + BackingConfiguration + ", " + PercussionConfiguration );

		ToggleMelody ( LeadConfiguration != global::LeadConfiguration.None );
		
		if ( LeadConfiguration != global::LeadConfiguration.None )
		{
			SwitchMelodyInstrument ( (int)LeadConfiguration );
		}
		
		ToggleChords ( GuitarConfiguration != global::GuitarConfiguration.None );
		ToggleStrums ( GuitarConfiguration == global::GuitarConfiguration.Strum );
		
		ToggleBassGuitar ( BackingConfiguration != global::BackingConfiguration.None );
		ToggleDrums ( PercussionConfiguration == global::PercussionConfiguration.Drums );
		ToggleClaps ( PercussionConfiguration == global::PercussionConfiguration.Claps );
		ToggleMetronome ( PercussionConfiguration == global::PercussionConfiguration.Metronome );
	}
	
	#region IAudioSessionInstrumentConfiguration implementation
	/// <summary>
	/// Backing store for the four configuration values.
	/// </summary>
	private AudioSessionInstrumentConfiguration configRep = new AudioSessionInstrumentConfiguration();
	
	/// <summary>
	/// Each setter reapplies the whole configuration, and only when its value actually changes.
	/// </summary>
	public virtual LeadConfiguration LeadConfiguration
	{
		get
		{
			return configRep.LeadConfiguration;
		}
		set
		{
			if ( value != configRep.LeadConfiguration )
			{
				configRep.LeadConfiguration = value;
				ApplyInstrumentConfiguration();
			}
		}
	}
	
	public virtual GuitarConfiguration GuitarConfiguration
	{
		get
		{
			return configRep.GuitarConfiguration;
		}
		set
		{
			if ( value != configRep.GuitarConfiguration )
			{
				configRep.GuitarConfiguration = value;
				ApplyInstrumentConfiguration();
			}
		}
	}
	
	public virtual BackingConfiguration BackingConfiguration
	{
		get
		{
			return configRep.BackingConfiguration;
		}
		set
		{
			if ( value != configRep.BackingConfiguration )
			{
				configRep.BackingConfiguration = value;
				ApplyInstrumentConfiguration();
			}
		}
	}
	
	public virtual PercussionConfiguration PercussionConfiguration
	{
		get
		{
			return configRep.PercussionConfiguration;
		}
		set
		{
			if ( value != configRep.PercussionConfiguration )
			{
				configRep.PercussionConfiguration = value;
				ApplyInstrumentConfiguration();
			}
			
		}
	}
	
	/// <summary>
	/// Copies all four values, then applies once, without the per-property change checks, and
	/// returns this.
	/// </summary>
	public virtual IAudioSessionInstrumentConfiguration Assign(IAudioSessionInstrumentConfiguration rhs)
	{
		configRep.LeadConfiguration = rhs.LeadConfiguration;
		configRep.GuitarConfiguration = rhs.GuitarConfiguration;
		configRep.BackingConfiguration = rhs.BackingConfiguration;
		configRep.PercussionConfiguration = rhs.PercussionConfiguration;
		
		ApplyInstrumentConfiguration();
		
		return this;
	}
	#endregion
}
