/*
 * Flashes a CanvasGroup in time with the song. FlashAtPosition picks a rise rate from the time
 * left before a target song position, and Update then runs a Rise, Fall, Idle state machine. That
 * machine moves alpha from its current value up to inValue, then down to outValue over
 * fadeOutBeats. Beat and bar lengths come from the BPM of the audio session found on the Main
 * Camera.
 */
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public class FlashBeatAnimator : MonoBehaviour
{
	private CanvasGroup cGroup;

	private FourChordsAudioSession audioSession;

	public float fadeInBeats = 1f;

	public float fadeOutBeats = 1f;

	public float outValue;

	public float inValue = 1f;

	public float positionOffset;

	private float valueDeltaPerSecond;

	private FlashBeatAnimator.State state;

	private void Awake()
	{
		this.cGroup = base.GetComponent<CanvasGroup>();
	}

	private float Value
	{
		get
		{
			return this.cGroup.alpha;
		}
		set
		{
			this.cGroup.alpha = value;
		}
	}

	public void FlashAtPosition(float position)
	{
		// Seconds until the offset target position. t adds the fade-in length to that, floored at
		// zero, and the rise rate is set so inValue is reached after t seconds.
		float secondsToTarget = this.BarsToSeconds(position + this.positionOffset - AudioSession.GetSongPosInBeats());
		float t = Mathf.Max(0f, secondsToTarget + this.BeatsToSeconds(this.fadeInBeats));
		float fallEnd = Mathf.Max(0f, secondsToTarget + this.BeatsToSeconds(this.fadeInBeats) + this.BeatsToSeconds(this.fadeOutBeats));
		if (t > 0f)
		{
			this.state = FlashBeatAnimator.State.Rise;
			this.valueDeltaPerSecond = (this.inValue - this.Value) / t;
		}
		else if (fallEnd > 0f)
		{
			this.state = FlashBeatAnimator.State.Rise;
			// No rise time remains but the fall window has not passed, so the rise is compressed
			// into a fixed 0.1 seconds.
			this.valueDeltaPerSecond = (this.inValue - this.Value) / 0.1f;
		}
		else
		{
			this.state = FlashBeatAnimator.State.Idle;
			this.valueDeltaPerSecond = 0f;
			this.Value = this.outValue;
		}
	}

	private void Update()
	{
		if (this.state == FlashBeatAnimator.State.Rise)
		{
			float nextValue = this.Value + this.valueDeltaPerSecond * Time.deltaTime;
			if (nextValue < this.inValue)
			{
				this.Value = nextValue;
			}
			else
			{
				this.Value = this.inValue;
				float t = this.BeatsToSeconds(this.fadeOutBeats);
				this.valueDeltaPerSecond = (this.outValue - this.inValue) / t;
				this.state = FlashBeatAnimator.State.Fall;
			}
		}
		else if (this.state == FlashBeatAnimator.State.Fall)
		{
			float nextValue = this.Value + this.valueDeltaPerSecond * Time.deltaTime;
			if (nextValue > this.outValue)
			{
				this.Value = nextValue;
			}
			else
			{
				this.Value = this.outValue;
				this.valueDeltaPerSecond = 0f;
				this.state = FlashBeatAnimator.State.Idle;
			}
		}
		else if (this.Value != this.outValue)
		{
			this.Value = this.outValue;
		}
	}

	private FourChordsAudioSession AudioSession
	{
		get
		{
			// Looked up once from the Main Camera object and cached; it stays null if that object
			// is absent.
			if (this.audioSession == null)
			{
				GameObject mainCamera = GameObject.Find("Main Camera");
				if (mainCamera != null)
				{
					this.audioSession = mainCamera.GetComponent<FourChordsAudioSession>();
				}
			}
			return this.audioSession;
		}
	}

	private float BeatsToSeconds(float beats)
	{
		// Beats are divided by the song's beats per measure to give bars before BarsToSeconds.
		float bars = beats / CurrentSong.song.timeSignature.BeatsPerMeasure;
		return this.BarsToSeconds(bars);
	}

	private float BarsToSeconds(float bars)
	{
		return 0.001f * (float)TimeConversion.barsToMillis((double)bars, (double)this.AudioSession.GetBPM(), CurrentSong.song.timeSignature.BeatsPerMeasure);
	}

	private enum State
	{
		Idle,
		Rise,
		Fall
	}
}
