/// <summary>
/// An event of a MIDI track at a position in bars.
/// </summary>
public class MidiEvent {

    public readonly float position;

    public MidiEvent (float pos) {
        position = pos;
    }

};
