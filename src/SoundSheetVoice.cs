/*
 * Plays one recorded note at any pitch and is reusable through reset and setSheet. start picks the
 * nearest recorded key, sets the step rate from the ratio of wanted to recorded frequency, and
 * sets the sustain length in samples from the note's bar duration. processAdd then walks the
 * linked signal buffer, linearly interpolating between neighbouring stereo frames, scaling by
 * envelope and velocity, and adding into the buffer. It returns true once the voice has finished.
 * stop cuts the sustain short so the fade-out begins.
 */
using UnityEngine;

/**
 * Voice with simple sample stepping and interpolation with a sustain and release envelope.
 */
public class SoundSheetVoice : IPolySynthVoice 
{
    /// <summary>
    /// In processAdd, the release fades linearly over this many samples after the sustain ends.
    /// </summary>
    private const int ReleaseDuration = 8820; // 200 ms envelope at 44100 hz
    private ISoundSheet _sheet;
    private double _rate;
    private double _position;
    private double _end;
    private int _envelopePointer;
    private float _velocity;
	private readonly Engine engine = Engine.Instance;

    /**
     * Constructs a voice with a ISoundSheet.
     * @param sheet The ISoundSheet the Player will play from.
     */
	public SoundSheetVoice(ISoundSheet sheet)
    {
        _sheet = sheet;
    }

    public void start(TimeEvent evt)
    {
        int note;
        note = ((TimeEventNote)evt).note;
        int nearestKeyIndex = _sheet.getNearestKeyIndexByNote(note);
        float sampledFrequency = _sheet.getFrequencyByKeyIndex(nearestKeyIndex);
        float wantedFrequency = ConversionUtils.noteToFrequency(note);
        // For example, a 440 Hz note taken from a key recorded at 220 Hz gives a rate of 2, so
        // playback steps two frames per output sample and sounds an octave higher.
        _rate = wantedFrequency / sampledFrequency;
        _position = _sheet.getStartPositionFromKeyIndex(nearestKeyIndex);
        _end = _sheet.getEndPositionFromKeyIndex(nearestKeyIndex);

        _velocity = ((TimeEventNote)evt).velocity;

        // activate envelope
        _envelopePointer = (int)TimeConversion.barsToNumSamples(
            ((TimeEventNote)evt).barDuration, engine.bpm, engine.beatsPerBar);
    }

    public void stop()
    {
        // Setting the count to 0 makes the next processAdd step drop it to -1, which starts the
        // release. A voice that is already releasing keeps its place in the fade.
        if (_envelopePointer > 0)
        {
            _envelopePointer = 0;
        }
    }

    public bool processAdd(Signal current, int numSignals)
    {
        double startPosition = _position;
        double positionEnd = startPosition + numSignals * _rate;
        if (positionEnd > _end)
        {
            positionEnd = _end;
        }

        // initial position in whole number
        var startPositionInt = (int)startPosition;
        var samples = _sheet.decoder.samples;
        // offset from initial position
        var sampleOffset = startPosition - startPositionInt;
        for (var i = 0; i < numSignals; i++) {
            _position += _rate;
            if (_position >= _end) {
                return true;
            }
            // envelope
            float envelope;
			// sustain
			if ((_envelopePointer -= 1) >= 0) {
                envelope = 1f;
            }
            // stop playing
            else if (_envelopePointer < -ReleaseDuration) {
                return true;
            } else { // release
                // The pointer runs from -1 down to -ReleaseDuration, so the gain falls from nearly
                // 1 to 0. For example, -4410 gives 0.5.
                envelope = 1f + _envelopePointer / (float)ReleaseDuration;
            }
            envelope *= _velocity;
            // integer part of offset
            var offsetInt = (int)sampleOffset;
            // decimal part of offset
            var offset = sampleOffset - offsetInt;
            // new offset for next interpolation
            sampleOffset += _rate;
            // index of the interleaved sample frame in the samples array
            var offsetSize = (startPositionInt + offsetInt) * Constants.numChannels;
            // Ends the voice once the frame index nears the end of the sample array.
            if (offsetSize >= samples.Length - 2) {
                return true;
            }
            var lowerLeftSample = samples[offsetSize];
            var lowerRightSample = samples[offsetSize + 1];
            var upperLeftSample = samples[offsetSize + 2];
            var upperRightSample = samples[offsetSize + 3];
            current.l += (float)((lowerLeftSample + offset * (upperLeftSample - lowerLeftSample)) * envelope);
            current.r += (float)((lowerRightSample + offset * (upperRightSample - lowerRightSample)) * envelope);
            current = current.next; // iterate over buffer size
        }
        // False means the voice has not finished.
        return false;
    }

    public void dispose() {
        _sheet = null;
    }

    /// <summary>
    /// Clears the sheet, so setSheet must be called before the voice is started again.
    /// </summary>
    public void reset() {
        _position = 0;
        _end = 0;
        _envelopePointer = 0;
        _sheet = null;
        _velocity = 0;
        _rate = 0;
    }

    public void setSheet(ISoundSheet sheet) {
        _sheet = sheet;
    }
}
