using System.IO;

/// <summary>
/// A channel voice message: its type (high nibble of the status), channel and data bytes.
/// </summary>
public class MidiChannelEvent : MidiEvent {

    public int type;
    public int channelNum;
    public int param0;
    public int param1;

    public MidiChannelEvent (float pos) : base (pos) {}

    /// <summary>
    /// Reads the data bytes that follow the status byte; program change and channel aftertouch
    /// have one, the others two.
    /// </summary>
    internal void decode (BinaryReader stream, byte status) {
        type = status & 0xf0;
        channelNum = status & 0x0f;
        param0 = stream.ReadByte();
        if (type != MidiFormat.PROGRAM_CHANGE && type != MidiFormat.CHANNEL_AFTERTOUCH) {
            param1 = stream.ReadByte();
        }
    }

    public override string ToString () {
        return "[MidiChannelEvent position: " + position + ", type: " + type + ", channel: " + channelNum + ", param0: " + param0 + ", param1: " + param1 + "]";
    }

};
