/*
 * Decodes one track chunk into per-channel lists of channel events. Each event's position is the
 * accumulated delta ticks divided by the given time division. Running status is handled by
 * remembering the last channel status byte. Meta events update the tempo and end the loop at
 * end-of-track, and system exclusive status bytes throw. The constructor creates the sixteen
 * channel lists that decode indexes by channel number.
 */
using System;
using System.Collections.Generic;
using System.IO;

public class MidiTrack {

    /// <summary>
    /// The capacity of 16 is what init loops over to create one list per MIDI channel.
    /// </summary>
    public List<List<MidiChannelEvent>> channels = new List<List<MidiChannelEvent>>(16);
    private int _tempo;
    private int _index;

    public MidiTrack (int index) {
        _index = index;
        init();
    }

    public int tempo {
        get {
            return _tempo;
        }
    }
	
	public void decode (MemoryStream stream, float timeDivision) {
		BinaryReader reader = new BinaryReader(stream);
		
		float time = 0f;
		MidiEvent entry = null;

        float tVar;
        byte tByte, tPrevByte = 0;

        // read and then insert the list.
        for (;;) {
            // 1. delta_time
            tVar = MidiUtil.readVarLen(reader);
            // Deltas accumulate, so positions are absolute from the track start: with a time
            // division of 1920 (480 ticks times 4 from MidiFormat), 960 ticks give position 0.5.
            time += tVar;

            // 2.
            tByte = reader.ReadByte();
            if (tByte < 0xf0) {
                if (tByte < 0x80) {
                    // A data byte here means running status: step back so the byte is read again
                    // as data, and decode with the previous status byte.
                    reader.BaseStream.Position--; // undo
                    entry = new MidiChannelEvent(time / timeDivision);
                    (entry as MidiChannelEvent).decode(reader, tPrevByte);
                } else {
                    entry = new MidiChannelEvent(time / timeDivision);
                    (entry as MidiChannelEvent).decode(reader, tByte);
                    tPrevByte = tByte;
                }
                if (tByte > 0) {
                    int chNum = (entry as MidiChannelEvent).channelNum;
                    channels [chNum].Add(entry as MidiChannelEvent);
                }
            } else if (tByte < 0xf8) {
                // System Exclusive events
                throw new System.Exception("SysEx is not supported yet.");
            } else { // meta events
                entry = new MidiMetaEvent(time / timeDivision);
                (entry as MidiMetaEvent).decode(reader);
                if ((entry as MidiMetaEvent).type == MidiMetaEvent.SET_TEMPO) {
                    _tempo = (entry as MidiMetaEvent).tempo;
                }
                // The loop ends only here or when a read or decode throws.
                if ((entry as MidiMetaEvent).type == MidiMetaEvent.END_OF_TRACK) break;
            }
        }
    }

    public override String ToString () {
        return "[MidiTrack index: " + _index + "]";
    }

    private void init () {
        for (int i = 0; i < channels.Capacity; i ++) {
            channels.Add(new List<MidiChannelEvent>());
        }
    }
	
};
