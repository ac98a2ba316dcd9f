/*
 * Feeds Unity's audio callback from an Engine. OnAudioFilterRead hands each buffer to Process,
 * which renders fixed-size blocks through Render, runs them through the dynamics processor, and
 * resamples them from the engine rate to the output rate. If a recording buffer has been set,
 * Process also copies the output into it. The Engine is created lazily through Initialize on first
 * access. Update runs on the main thread: it flags sample-rate changes, which the audio thread
 * applies, and it advances a smoothed playback position that is steered toward Engine.barPosition.
 * Transport, tempo and position calls write to the Engine and raise the UnityEvents. Subclasses
 * fill in the empty virtual hooks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using NAudio.Dsp;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;

public class FCAudioSession : MonoBehaviour, IParameterObserver
{
	/// <summary>
	/// TEMPO_MIN and TEMPO_MAX bound the normalised tempo mappings: GetTempoAmount turns 130 bpm
	/// into (130-10)/240 = 0.5.
	/// </summary>
	public static float TEMPO_MIN = 10f;

    public static float TEMPO_MAX = 250f;

    public AudioMixer mixer;

    [SerializeField]
    protected bool shouldFilterOutput;

    [SerializeField]
    private float gain;

    private Engine engine;

    protected bool isRunning;

    public Song currentSong;

    private Parameter parameterTempo;

    [HideInInspector]
    public UnityEvent OnSongStart = new UnityEvent(); [HideInInspector]

    public UnityEvent OnSongStop = new UnityEvent(); [HideInInspector]

    public UnityEvent OnSongReset = new UnityEvent(); [HideInInspector]

    public UnityEventWithFloat OnSongPosition = new UnityEventWithFloat(); [HideInInspector]

    public UnityEventWithFloat OnSongTempo = new UnityEventWithFloat(); [HideInInspector]

    public UnityEventWithTranspose OnSongTranspose = new UnityEventWithTranspose();

    /// <summary>
    /// A saved song, bar position and tempo, pushed by PushContext and restored by PopContext.
    /// </summary>
    private struct Context
    {
        public Song song;
        public float position;
        public float tempo;
    }

    [Serializable]
    public class UnityEventWithTranspose : UnityEvent<TransposeType> { }

    private float systemSamplingRate = 44100;

    private float sourceSamplingRate = 44100;

	private DynamicsProcessor dynamics = new DynamicsProcessor();

	/// <summary>
	/// Last in, first out, so nested PushContext/PopContext pairs restore states in reverse order.
	/// </summary>
	private Stack<Context> contextStack = new Stack<Context>();

	/// <summary>
	/// Multiplier applied to elapsed wall time when advancing playbackPosition; 1 means real time.
	/// </summary>
	private float playbackPositionSpeed = 1;

	public enum AudioPerformance
	{
		Low,
		Medium,
		High
	}

    public bool ShouldFilterOutput
	{
		get { return shouldFilterOutput; }
		set
		{
			if (shouldFilterOutput != value)
			{
				Debug.Log(value ? "Enabled output filter.\n" : "Disabled output filter.\n");
				shouldFilterOutput = value;
				OnShouldFilterOutputChanged(value);
			}
		}
	}

	private AudioPerformance performance;

	public AudioPerformance Performance
	{
		get { return performance; }
		set
		{
			if (value != performance)
			{
				performance = value;
				OnAudioPerformanceChanged(performance);
			}
		}
	}

	public bool UseExternalMixer { get { return false; } }

	public bool IsInitialized { get; private set; }

	private bool needsAudioConfigurationUpdate;

	private Action chordDefinitionChanged;

	/// <summary>
	/// On first read the getter runs Initialize, which assigns Engine.Instance. After
	/// OnApplicationQuit sets the engine to null, Initialize returns early because IsInitialized
	/// stays true, so the getter then returns null.
	/// </summary>
	public Engine Engine
	{
		get
		{
			if (engine == null)
			{
				Initialize();
			}
			return engine;
		}
		set
		{
			engine = value;
		}
	}

	public bool IsRunning
	{
		get
		{
			return isRunning;
		}
		set
		{
			// Acts only on a real change, so repeated StartSong calls do not re-reset the
			// prediction or re-fire OnSongStart.
			if (isRunning != value)
			{
				isRunning = value;
				Engine.running = isRunning;
                // The frame counter is zeroed on both start and stop.
                Engine.currentFrame= 0;
                if (isRunning)
                {
                    // The prediction is snapped to the engine before listeners hear OnSongStart,
                    // so they read a matching PlaybackPosition.
                    ResetPlaybackPosition();
                    OnSongStart.Invoke();
                }
                else OnSongStop.Invoke();
            }
		}
	}

	private NAudio.Dsp.WdlResampler resampler;
	private int head;

	/// <summary>
	/// Drops any accumulated drift: the prediction restarts exactly at the engine position at
	/// real-time speed.
	/// </summary>
	private void ResetPlaybackPosition()
	{
		playbackPosition = Engine.barPosition;
		previousEnginePosition = Engine.barPosition;
		playbackPositionSpeed = 1;
	}

	/// <summary>
	/// Steers the prediction toward the engine. If the engine is 0.1 bar ahead, speed becomes 1.09;
	/// if it is 0.1 bar behind, speed becomes 0.91.
	/// </summary>
	private void UpdatePlaybackPositionPrediction()
	{
		var drift = Engine.barPosition - playbackPosition;
		playbackPositionSpeed = 1f + 0.9f * drift;
	}

	private float[] chunk;
	private static float[] recBuffer;
	private static int recHead;

	float playbackPosition;
	float previousEnginePosition;

	public float PlaybackPosition
	{
		get
		{
            // A zero engine position is reported as 0, which also hides the negative value the 150
            // ms shift would give at the start.
            if (Engine.barPosition == 0) return 0;
			// While running, returns the smoothed prediction moved back by 150 ms expressed in
			// bars at the current tempo; the same 0.15 s offset appears in GetSongPosInSecs.
			if (IsRunning) return playbackPosition-TimeConversion.millisToBars(150,Engine.bpm,Engine.beatsPerBar);
			else return Engine.barPosition;
		}
	}

	public float SideChain { get; set; }

	protected virtual void Update()
	{
		// The rate change is only flagged here; Process applies it on the audio thread before the
		// next resample.
		if (AudioSettings.outputSampleRate != systemSamplingRate)
		{
			systemSamplingRate = AudioSettings.outputSampleRate;
			needsAudioConfigurationUpdate = true;
		}

		if (IsRunning)
		{
			// Advances by frame time converted to bars, scaled by the correction speed, so the
			// position moves smoothly between the engine's block-sized jumps.
			playbackPosition += playbackPositionSpeed * TimeConversion.millisToBars(Time.deltaTime*1000,Engine.bpm,Engine.beatsPerBar);
			// A backward engine jump, such as a seek or reset, snaps the prediction. A forward
			// move re-measures drift. An unchanged position keeps extrapolating.
			if (previousEnginePosition > Engine.barPosition)
			{
				ResetPlaybackPosition();
			}
			else if (previousEnginePosition < Engine.barPosition)
			{
				previousEnginePosition = Engine.barPosition;
				UpdatePlaybackPositionPrediction();
			}
		}

    }

	void OnAudioFilterRead(float[] data, int channels)
	{
		// Unity calls this on the audio thread. Until Initialize has finished, chunk and resampler
		// do not exist, and the buffer is left as Unity supplied it.
		if (IsInitialized)
		{
			Process(data, channels);
		}
	}

	private void OnDestroy()
	{
		// Removes the exact delegate stored in Initialize; this is why the lambda is kept in a
		// field rather than subscribed inline.
		ChordService.onChordDefinitionChanged -= chordDefinitionChanged;
	}

	private void OnApplicationQuit()
	{
		if (Engine!=null)
		{
            IsRunning = false;
            Engine = null;
			
		}
	}

	protected void Initialize()
	{
		// Repeated calls, including those from the Engine getter, are no-ops after the first
		// success.
		if (IsInitialized) return;

		Debug.Log("Audio engine starting...");

		performance = DevicePolicy.Performance;

        // blockSize must be set before chunk is sized from it. chunk holds blockSize interleaved
        // frames of numChannels samples.
        Constants.blockSize =1024;
        chunk = new float[Constants.numChannels * Constants.blockSize];
		// head counts frames already consumed from chunk. Starting at the block size marks the
		// chunk as used up, so the first Process call renders before copying.
		head = Constants.blockSize;
		resampler = new NAudio.Dsp.WdlResampler();
		resampler.SetMode (interp:true, filtercnt: 0, sinc: false, sinc_size: 64, sinc_interpsize: 32);
		resampler.SetFilterParms (filterpos:0.693f, filterq:0.707f);
		// Output-driven feed: in Process, ResamplePrepare is given the output frame count and
		// reports how many input frames to supply.
		resampler.SetFeedMode (wantInputDriven: false);
        systemSamplingRate = AudioSettings.outputSampleRate;

		// Must follow the resampler's creation, because UpdateAudioConfiguration resets it and
		// sets its rates.
		UpdateAudioConfiguration();

		if (engine == null)
		{
            Engine = Engine.Instance;
        }

		AudioRouting.Instance.OnRoutingChanged.AddListener(OnRoutingChanged);

		// Rebuilds the current song after a chord definition change. The bar position is saved and
		// written back, because createSong may move it. If playback was running, it restarts.
		chordDefinitionChanged = () =>
		{
			if (currentSong != null)
			{
				var p = Engine.barPosition;
				var wasRunning = Engine.running;
				createSong(currentSong, true);
				Engine.barPosition = p;
				OnSongPosition.Invoke(Engine.barPosition);
				if (wasRunning)
				{
					StartSong();
				}
			}
		};
		ChordService.onChordDefinitionChanged += chordDefinitionChanged;

		// Set before the dynamics settings below, so OnAudioFilterRead may start processing while
		// sample rate and gain are still being applied.
		IsInitialized = true;
        dynamics.SampleRate = systemSamplingRate;
        dynamics.Gain = iOSAudio.GetProperty("gain");
		Debug.Log("...started audio engine.");
	}

	private void UpdateAudioConfiguration()
	{
		Debug.Log("Updating audio configuration...\n");

		sourceSamplingRate = Constants.samplingRate;
        int bufferLength;
        int numBuffers;
        AudioSettings.GetDSPBufferSize(out bufferLength, out numBuffers);
		// Latency estimate from Unity's DSP buffers: 1024 frames × 4 buffers at 48000 Hz gives
		// about 85 ms.
		float latencyInSeconds = ((float)bufferLength * numBuffers) / systemSamplingRate;
		Debug.Log($"Engine audio settings: samplerate={Constants.samplingRate}\nUnity audio settings: samplerate={Constants.samplingRate}, bufferLength={bufferLength}, numBuffers={numBuffers} blockSize={Constants.blockSize} latency={latencyInSeconds*1000}ms\n");

		// Clears resampler history before switching ratios. The conversion runs from the engine's
		// Constants.samplingRate to Unity's output rate.
		resampler.Reset(0);
		resampler.SetRates(sourceSamplingRate, systemSamplingRate);

		needsAudioConfigurationUpdate = false;

		OnOutputSamplingRateChanged(systemSamplingRate);
	}

	protected virtual void Process(float[] data, int channels)
	{
		if (!UseExternalMixer)
		{
			if (needsAudioConfigurationUpdate)
			{
				UpdateAudioConfiguration();
			}

			// Frame counts are per channel, since data is interleaved. A stereo buffer of 2048
			// floats is 1024 frames.
			int framesInRequested = data.Length / channels;
			int chunkSize = chunk.Length / channels;

			// 1. Render new data (need to render more frames than we have to produce a variable length buffer)

			float[] inBuffer;
			int offset;
			// framesUsed is the number of engine-rate frames needed for the requested output. For
			// example, 44100 to 48000 for 1024 output frames needs about 941.
			int framesUsed = resampler.ResamplePrepare(framesInRequested, channels, out inBuffer, out offset);

			int i = 0;
			while (i < framesUsed)
			{
                // Renders a new block only when the current one is used up, so one callback may
                // render zero, one or several blocks, and leftovers carry into the next call.
                if (head == chunkSize)
                {
                    for (var j = 0; j < chunk.Length; j++)
                    {
                        // Zeroed before Render, so a stopped engine, which Render leaves
                        // untouched, produces silence that still passes through dynamics.
                        chunk[j] = 0;
                    }
                    Render(chunk, channels);
                    // 2. Apply dynamics to the rendered chunk
                    dynamics.Process(chunk);
                    head = 0;
                }
                for (int ch = 0; ch < channels; ++ch)
                {
                    // Copies one interleaved frame from chunk position head into the resampler's
                    // input area, starting at the offset it supplied.
                    inBuffer[offset + channels * i + ch] = chunk[(channels) * head + ch];
                }
				i++;
			    head++;
            }

			/*
            * 3. Resample to system rate
			*/
			int producedFrames = resampler.ResampleOut(data, 0, framesUsed, framesInRequested, channels);


            // Only logged; the output buffer is still handed back to Unity as produced.
            if (producedFrames != framesInRequested)
			{
				Debug.LogError("The number of produced output frames " + producedFrames + " doesn't match consumed " + framesInRequested + "\n");
			}

			// 4. Store into recording buffer
			var buffer = recBuffer;
			// Copies only when the whole callback buffer fits after recHead; otherwise that buffer
			// is dropped and recHead stays put. With a 10000-float buffer, a 2048-float callback
			// and recHead 3000 in stereo, 6000 < 7952, so it is copied.
			if (buffer != null && (recHead * channels < (buffer.Length - data.Length)))
			{
				Array.Copy(data, 0, buffer, recHead * channels, data.Length);
				// recHead advances in frames, not floats.
				recHead += data.Length / channels;
			}
		}
	}

	protected virtual void Render(float[] data, int channels)
	{
		// Reads the running flag and engine field directly; the Engine getter is not used on this
		// path.
		if (isRunning)
		{
            engine.render (data, channels);
		}
	}

	protected virtual void OnRoutingChanged(AudioRouting.Routing routing)
	{
		if (mixer != null)
		{
			// Speaker output gets fixed bass, mid and treble gains; any other routing resets all
			// three to 1.
			if (routing == AudioRouting.Routing.Speakers)
			{
				mixer.SetFloat("EqBass", 1.7f);
				mixer.SetFloat("EqMid", 0.75f);
				mixer.SetFloat("EqTreble", 0.66f);
			}
			else
			{
				mixer.SetFloat("EqBass", 1f);
				mixer.SetFloat("EqMid", 1f);
				mixer.SetFloat("EqTreble", 1f);
			}
		}
	}

	protected virtual void OnOutputSamplingRateChanged(float outputSamplingRate) { }

	protected virtual void OnAudioPerformanceChanged(AudioPerformance performance) { }

	protected virtual void OnShouldFilterOutputChanged(bool enabled) { }

	public virtual void createSong(Song song, bool refresh = false) { }

	public virtual void createStrummingLoop(TimeEventContainer strumContainer, float bpm, float beatsPerBar) { }

	public virtual void ToggleWoodenBox(bool isOn) { }

	public virtual void ToggleTambourine(bool isOn) { }

	public virtual void ToggleMetronome(bool isOn) { }

	public virtual void ToggleChords(bool isOn) { }

	public virtual void ToggleDrums(bool isOn) { }

    public virtual void ToggleMelody(bool isOn) { }

    public virtual void SetMelodyVolume(float volume) { }

    public virtual void ToggleStrums(bool isOn) { }

	public virtual void ToggleBassGuitar(bool isOn) { }

	public virtual void SwitchMelodyInstrument(int type) { }

	public virtual void ToggleClaps(bool isOn) { }

	public float GetSongPosInSecs()
	{
		if (currentSong == null)
		{
			return 0f;
		}
		else
		{
			// Uses the song's own tempo and meter, not Engine.bpm. The 0.15 s is subtracted and
			// the result clamped at 0, so early positions read 0.
			return Mathf.Max(0f, (TimeConversion.barsToMillis(Engine.barPosition, currentSong.tempo.bpm, currentSong.timeSignature.BeatsPerMeasure) / 1000) - 0.15f);
		}
	}

	public float GetSongPosInBeats()
	{
		if (currentSong == null)
		{
			return 0f;
		}
		else
		{
			// Divides seconds by 60 × BeatsPerMeasure / bpm. At 120 bpm and 4 per measure that
			// divisor is 2, so 6 s yields 3.
			var secondsPerBeat = 60f * currentSong.timeSignature.BeatsPerMeasure / currentSong.tempo.bpm;
			var pos = GetSongPosInSecs() / secondsPerBeat;
			return pos;
		}
	}

	public float GetSongPosInBeatsBasedOnSeconds(float seconds)
	{
		if (currentSong == null)
		{
			return 0f;
		}
		else
		{
			var secondsPerBeat = 60f * currentSong.timeSignature.BeatsPerMeasure / currentSong.tempo.bpm;
			var pos = seconds / secondsPerBeat;
			return pos;
		}
	}

#region Tempo handling
	public void onParameterChanged(Parameter parameter)
	{
		// Reference comparison through object, so only the exact tempo Parameter instance matches,
		// whatever == overload Parameter has.
		if ((object)parameter == (object)parameterTempo)
		{
			// Copies the new tempo into the current song as well. Unlike ChangeTempo and SetBPM,
			// it raises no OnSongTempo event.
			Engine.bpm = Mapping.mapLinear(parameter.value, TEMPO_MIN, TEMPO_MAX);

			if (currentSong != null)
			{
				currentSong.tempo.bpm = Engine.bpm;
			}
		}
	}

	public float GetBPM()
	{
		return Engine.bpm;
	}

	//This is a method for setting the tempo of the current song.
	public void SetBPM(float bpm)
	{
		// Listeners hear OnSongTempo only when the tempo actually changes.
		if(bpm != Engine.bpm)
		{
			Engine.bpm = bpm;
			OnSongTempo.Invoke(bpm);
		}
	}

	public float GetTempoAmount()
	{
		return (Engine.bpm - TEMPO_MIN) / (TEMPO_MAX - TEMPO_MIN);
	}

	public void ChangeTempo(float value)
	{
		Engine.bpm = Mapping.mapLinear(value, TEMPO_MIN, TEMPO_MAX);
		OnSongTempo.Invoke(Engine.bpm);
	}
#endregion

	public virtual void ChangeTime(float value)
	{
		if (currentSong != null)
		{
			IsRunning = false;
            // Playback stops first. The 0 to 1 value is mapped onto bars between 0 and the song
            // length (seconds converted at the song's tempo and meter).
            Engine.barPosition = Mapping.mapLinear(value, 0, TimeConversion.millisToBars(currentSong.songLength * 1000f, currentSong.tempo.bpm, currentSong.timeSignature.BeatsPerMeasure));
			OnSongPosition.Invoke(Engine.barPosition);
		}
	}

	public virtual void StartSong(bool reset = false)
	{
		if (reset)
		{
			// With reset, the position is zeroed and OnSongReset fires before playback starts from
			// bar 0.
			ResetSong();
		}

		IsRunning = true;
	}

	public virtual void ResetSong()
	{
		IsRunning = false;

		Engine.barPosition = 0;

		OnSongReset.Invoke();
        OnSongPosition.Invoke(Engine.barPosition);
	}

	public void PushContext()
	{
		var context = new Context
		{
			song = currentSong,
			position = Engine.barPosition,
			tempo = Engine.bpm
		};

		contextStack.Push(context);
	}

	public void PopContext()
	{
		// Stack.Pop throws InvalidOperationException if no context was pushed. The song is stopped
		// and reset before restoring.
		var context = contextStack.Pop();
		ResetSong();
		// With no saved song, the session stays reset at bar 0 and the saved tempo is not applied.
		if (context.song != null)
		{
			createSong(context.song, true);
			Engine.bpm = context.tempo;

			//Forcing the callback instead of the property setter so
			//that the non-monitored parameter doesn't swallow the tempo
			OnSongTempo.Invoke(Engine.bpm);
			Engine.barPosition = context.position;
			OnSongPosition.Invoke(Engine.barPosition);
		}
	}

	public bool IsPaused()
	{
		return !isRunning;
	}

	public virtual void StopSong()
	{
		IsRunning = false;
	}

	protected void InitTempoObserver()
	{
		// The tempo parameter starts at the mapped midpoint of the range, (10+250)/2 = 130 bpm.
		parameterTempo = new Parameter("Tempo", Mapping.mapLinearInv((TEMPO_MIN + TEMPO_MAX) * 0.5f, TEMPO_MIN, TEMPO_MAX));
		parameterTempo.addObserver(this);
	}

	protected float[] GetSamplesForClip(AudioClip clip, int maxFrames = int.MaxValue)
	{
		float[] data;
		// clip.samples counts frames per channel, so the array holds the first min(samples,
		// maxFrames) frames, interleaved.
		int frames = Math.Min(clip.samples, maxFrames);
		data = new float[(frames) * clip.channels];
		// Audio data is loaded only for the copy and unloaded right after.
		clip.LoadAudioData();
		clip.GetData(data, 0);
		clip.UnloadAudioData();
		return data;
	}

	protected float[] GetSamplesForClip(string clipName, int maxFrames = int.MaxValue)
	{
		AudioClip clip = Resources.Load<AudioClip>(clipName);
		float [] data = GetSamplesForClip(clip, maxFrames);
		Resources.UnloadAsset(clip);
		return data;
	}

	protected float[] GetSamplesForClip(string clipName, AssetBundle bundle, int maxFrames = int.MaxValue)
	{
		// Only the file name part is looked up in the bundle. A null bundle or a missing asset
		// logs an error and returns null.
		string filename = Path.GetFileName(clipName);
		if (bundle!=null && bundle.Contains(filename))
		{
			AudioClip clip = bundle.LoadAsset<AudioClip>(filename);
			float[] data = GetSamplesForClip(clip, maxFrames);
			return data;
		}
		else
		{
			Debug.LogError("Coudn't load " + filename + "\n");
			return null;
		}
	}

	public void clearSession()
	{
		// While running, playback is stopped and the calling thread is blocked for one second
		// before Engine.processors is cleared.
		if (IsPaused() == false)
		{
			Debug.LogWarning("Attempt to alter the audio engine's processing hierarchy while running.");
			StopSong();
			Thread.Sleep(1000);
		}
		Engine.processors.Clear();
	}

	public void SetTranspose(TransposeType transpose)
	{
		OnSongTranspose.Invoke(transpose);
	}

	/// <summary>
	/// Static state shared by all sessions. Output is appended interleaved until StopRecording,
	/// which returns the number of frames written.
	/// </summary>
	public static void StartRecording(float[] buffer)
	{
		recHead = 0;
		recBuffer = buffer;
	}

	public static int StopRecording()
	{
		recBuffer = null;
		return recHead;
	}
}
