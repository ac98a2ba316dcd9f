/*
 * Records from the first microphone into a looping one-second clip and, once recording runs,
 * passes each frame's new samples to onMicrophoneProcessInput. Update advances one step per frame:
 * set up device and rate, start recording in a retrying coroutine, begin playback when the write
 * position passes zero, then read the span between tail and head. RequireComponent guarantees the
 * AudioSource that SetupMicrophone fetches. onMicrophoneEnabled fires at the end of each
 * successful setup, once device and rate are known.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(AudioSource))]
public class MicrophoneListener : StateBehaviour
{
    [System.Serializable]
    public class ProcessEvent : UnityEvent<float[], int, int> { };

    /// <summary>
    /// Gets interleaved samples, the channel count and the frames per channel of each chunk.
    /// </summary>
    public ProcessEvent onMicrophoneProcessInput;

    [System.Serializable]
    public class SampleRateEvent : UnityEvent<int> { };

    /// <summary>
    /// Fired from setup with the rate recording will use, before the recording starts.
    /// </summary>
    public SampleRateEvent onSampleRateChanged;

    public UnityEvent onMicrophoneEnabled;

    public UnityEvent onMicrophoneDisabled;

    public UnityEvent onMicrophoneInputBegan;

    public UnityEvent onMicrophoneInputEnded;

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
        onMicrophoneEnabled.Invoke();
    }

    public virtual void OnMicrophoneDisabled()
    {
        print("Microphone: Disabled\n");
        onMicrophoneDisabled.Invoke();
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
        // Only the first device is used; if there is none, inputAudioSource stays null and Update
        // retries setup each frame.
        device = Microphone.devices.Length > 0 ? Microphone.devices[0] : null;

        if (device != null)
        {
            int low, high;
            Microphone.GetDeviceCaps(device, out low, out high);
            // Caps of 0 and 0 still enter this branch, since 44100 > 0, and reset the rate to
            // 44100; otherwise the device maximum replaces an out-of-range rate, e.g. 8000–16000
            // gives 16000.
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

            // Setting inputAudioSource is what IsMicrophoneEnabled tests, so Update moves on to
            // starting the recording.
            inputAudioSource = GetComponent<AudioSource>();

            OnMicrophoneEnabled();
        }
    }

    // ========================================================================

    public override void Enter()
    {
        // Cleared so a start attempt left unfinished earlier does not block StartMicrophone.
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

        // Branch order sets the step: read while playing, start playback when samples exist, set
        // up if needed, otherwise begin recording.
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
            // Without this guard Update would start a new coroutine every frame during the
            // retries.
            StartCoroutine(PerformStartMicrophone());
        }
    }

    private IEnumerator PerformStartMicrophone()
    {
        IsMicrophoneStarting = true;

        while (inputAudioSource.clip == null)
        {
            inputAudioSource.Stop();
            // A one-second looping buffer, so clip.samples equals sampleRate and positions wrap to
            // 0 every second.
            inputAudioSource.clip = Microphone.Start(device, true, 1, sampleRate);

            if (inputAudioSource.clip == null)
            {
                // Waits half a second before asking the device again.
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
            // With the clip gone, IsMicrophoneStarted is false and a later Update starts recording
            // again.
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
        // A negative span means the write position wrapped past the end; adding clip.samples fixes
        // it, e.g. tail 43900, head 100 at 44100 Hz gives 300.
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
            // Moving tail to head marks these frames as read.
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
            // Requires a non-zero write position, so playback only begins after the device has
            // recorded something.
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

    private bool isPlaying;

    private int head;

    private int tail;

    private AudioSource inputAudioSource;

    /// <summary>
    /// Starting rate, possibly replaced in SetupMicrophone by the device caps.
    /// </summary>
    private int sampleRate = 44100;
}
