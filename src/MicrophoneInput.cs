/*
 * Records the microphone into a looping one-second clip and hands each newly recorded stretch to
 * listeners through onMicrophoneProcessInput. Update moves through the steps one per frame: it
 * sets up the first device and its sample rate, starts recording in a retrying coroutine, starts
 * playback once the write position passes zero, and from then on reads the samples between tail
 * and head each frame. Enter restarts capture and Exit stops it. Start adds a muted AudioSource if
 * none exists, because setup later fetches it with GetComponent.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class MicrophoneInput : StateBehaviour
{
    public const string MicrophoneUnavailablePermissionDenied = "MicrophoneUnavailablePermissionDenied";

    public const string MicrophonePermissionPreferenceKey = "MicrophonePermissionPreference";

    private const string MicrophonePermissionRequestAppString = "Microphone Permission";

    public static UnityEvent onMicrophonePermissionDenied = new UnityEvent();

    [System.Serializable]
    public class ProcessEvent : UnityEvent<float[], int, int> { };

    /// <summary>
    /// Receives interleaved samples, the channel count and the number of frames (samples per
    /// channel) in each chunk.
    /// </summary>
    public ProcessEvent onMicrophoneProcessInput;

    public UnityEventWithInt onSampleRateChanged;

    public UnityEvent onMicrophoneInputBegan;

    public UnityEvent onMicrophoneInputEnded;

    public UnityEvent onMicrophoneAvailable;

    public UnityEvent onMicrophoneUnavailable;

    [Header("Options")]
    public bool measurementMode = false;

    /// <summary>
    /// These virtual hooks log and then forward to the matching UnityEvent, so subclasses can
    /// change what each step reports.
    /// </summary>
    public virtual void OnMicrophoneProcessInput(float[] data, int channels, int frames)
    {
        onMicrophoneProcessInput.Invoke(data, channels, frames);
    }

    public virtual void OnSampleRateChanged(int sampleRate)
    {
        print("Microphone: Sample rate changed: " + sampleRate + "\n");
        onSampleRateChanged.Invoke(sampleRate);
    }

    public virtual void OnMicrophoneEnabled()
    {
        print("Microphone: Enabled\n");
    }

    public virtual void OnMicrophoneDisabled()
    {
        print("Microphone: Disabled\n");
    }

    public virtual void OnMicrophoneInputBegan()
    {
        print("Microphone: Input began\n");
        onMicrophoneInputBegan.Invoke();
    }

    public virtual void OnMicrophoneInputEnded()
    {
        print("Microphone: Input ended\n");
        onMicrophoneInputEnded.Invoke();
    }

    //=================================================================================
    // PRIVATE
    //=================================================================================

    private IEnumerator RequestMicrophoneAccess()
    {
        // Asks again every second until access is granted, then runs setup.
        while (Application.HasUserAuthorization(UserAuthorization.Microphone) == false)
        {
            print("Requesting microphone access...\n");
            yield return Application.RequestUserAuthorization(UserAuthorization.Microphone);
            yield return new WaitForSeconds(1.0f);
        }

        print("Microphone access granted.\n");
        SetupMicrophone();
    }

    private void SetupMicrophone()
    {
        // Always the first listed device; with none, inputAudioSource stays unset and Update calls
        // setup again on the next frame.
        device = Microphone.devices.Length > 0 ? Microphone.devices[0] : null;

        if (device != null)
        {
            int low, high;
            Microphone.GetDeviceCaps(device, out low, out high);
            // An out-of-range rate is replaced by the device maximum, e.g. caps 8000–16000 turn
            // 44100 into 16000; caps of 0 and 0 make 44100 > 0 true and the rate is reset to
            // 44100.
            if (sampleRate < low || sampleRate > high)
            {
                if (low == 0 && high == 0)
                {
                    sampleRate = 44100; // default in Mac OS X
                }
                else
                {
                    sampleRate = high;  // max sample rate achievable on the device
                }
            }

            print("Microphone: Samplerate " + sampleRate + "Hz\n");
            OnSampleRateChanged(sampleRate);

            // Assigning inputAudioSource makes IsMicrophoneEnabled true, which moves Update on to
            // starting the recording.
            inputAudioSource = GetComponent<AudioSource>();

            OnMicrophoneEnabled();
        }
    }

    void Start()
    {
        //If there is no AudioSource component
        if (gameObject.GetComponent<AudioSource>() == null)
        {
            //Add one
            AudioSource audio = gameObject.AddComponent<AudioSource>();
            // Muted so that playing the microphone clip through this source makes no sound.
            audio.playOnAwake = false;
            audio.loop = false;
            audio.mute = true;
        }
    }

    public override void Enter()
    {
        // Resets the flag so an earlier unfinished start cannot block a new attempt.
        IsMicrophoneStarting = false;

        if (IsMicrophoneEnabled)
        {
            StartMicrophone();
        }
        else
        {
            SetupMicrophone();
        }
    }

    public override void Exit()
    {
        if (IsMicrophonePlaying || IsMicrophoneStarted)
        {
            StopMicrophone();
        }
    }

    protected override void Update()
    {
        base.Update();

        // Order matters: read while playing, else begin playback once recording has written
        // samples, else set up, else start recording.
        if (IsMicrophonePlaying)
        {
            ProcessMicrophone();
        }
        else if (IsMicrophoneReady)
        {
            PlayMicrophone();
        }
        else if (IsMicrophoneEnabled == false)
        {
            SetupMicrophone();
        }
        else if (IsMicrophoneStarted == false)
        {
            StartMicrophone();
        }
    }

    private void StartMicrophone()
    {
        if (IsMicrophoneStarting == false)
        {
            // The guard keeps Update from launching another coroutine every frame while one is
            // still retrying.
            StartCoroutine(PerformStartMicrophone());
        }
    }

    private IEnumerator PerformStartMicrophone()
    {
        IsMicrophoneStarting = true;

        while (inputAudioSource.clip == null)
        {
            inputAudioSource.Stop();
            // Loops with a one-second buffer, so clip.samples equals the sample rate and the write
            // position wraps to 0 once a second.
            inputAudioSource.clip = Microphone.Start(device, true, 1, sampleRate);

            if (inputAudioSource.clip == null)
            {
                // Retries every half second until the device yields a clip.
                yield return new WaitForSeconds(0.5f);
            }
        }

        IsMicrophoneStarting = false;
    }

    private void StopMicrophone()
    {
        if (device != null)
        {
            isPlaying = false;
            head = 0;
            tail = 0;
            inputAudioSource.Stop();
            // Clearing the clip makes IsMicrophoneStarted false, so any later Update goes back to
            // StartMicrophone.
            inputAudioSource.clip = null;
            Microphone.End(device);
            OnMicrophoneInputEnded();
        }
    }

    private void PlayMicrophone()
    {
        print("Microphone: Using " + device + " at " + sampleRate + "Hz\n");
        inputAudioSource.Play();
        isPlaying = true;
        OnMicrophoneInputBegan();
    }

    private void ProcessMicrophone()
    {
        head = Microphone.GetPosition(device);

        int totalSamples = inputAudioSource.clip.samples;
        // Frames recorded since the last read; a negative difference means the write position
        // wrapped, e.g. at 44100 Hz tail 44000 and head 200 give 200 - 44000 + 44100 = 300.
        int length = head - tail;
        if (length < 0)
        {
            length += totalSamples;
        }

        if (length > 0)
        {
            int channelCount = inputAudioSource.clip.channels;
            float[] buffer = new float[length * channelCount];
            inputAudioSource.clip.GetData(buffer, tail);
            // Marks these frames as read, so the next call gets only what was recorded after this
            // point.
            tail = head;
            OnMicrophoneProcessInput(buffer, channelCount, length);
        }
    }

    public string device { get; private set; }

    private bool IsMicrophoneEnabled
    {
        get
        {
            return inputAudioSource != null;
        }
    }

    private bool IsMicrophoneStarted
    {
        get
        {
            return IsMicrophoneEnabled && inputAudioSource.clip != null;
        }
    }

    private bool IsMicrophoneStarting { get; set; }

    private bool IsMicrophoneReady
    {
        get
        {
            // Ready once the device has written past the first frame, so playback starts with data
            // in the clip.
            return IsMicrophoneStarted && Microphone.GetPosition(device) > 0;
        }
    }

    private bool IsMicrophonePlaying
    {
        get
        {
            return this.isPlaying;
        }
    }

    /// <summary>
    /// Set by PlayMicrophone and cleared by StopMicrophone; it selects the reading branch in
    /// Update.
    /// </summary>
    private bool isPlaying;

    private int head;

    private int tail;

    private AudioSource inputAudioSource;

    /// <summary>
    /// Requested rate; SetupMicrophone may replace it using the device caps before recording
    /// starts.
    /// </summary>
    private int sampleRate = 44100;
}
