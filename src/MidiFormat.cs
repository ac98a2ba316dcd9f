using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// SMF (Standard MIDI file format)
/// </summary>
public class MidiFormat {

    //
    // MIDI events
    //
    
    public const int NOTE_ON = 0x90;
    public const int NOTE_OFF = 0x80;
    public const int AFTERTOUCH = 0xa0;
    public const int CONTROLLER = 0xb0;
    public const int PROGRAM_CHANGE = 0xc0;
    public const int CHANNEL_AFTERTOUCH = 0xd0;
    public const int PITCH_BEND = 0xe0;

    //
    // Variables
    //

    private static readonly System.Random random = new System.Random();

    public readonly List<String> TYPE_DESCRIPTION = new List<string>{
        "single multi-channel track",
        "one or more simultaneous tracks (or MIDIoutputPorts) of a sequence",
        "one or more sequentially independent single-track patterns",
    };
    private ushort _formatType;
    private uint _timeDivision;
    private List<MidiTrack> _tracks;
    private float _bpm;

    /// <param name="formatType">format type</param>
    /// <param name="timeDivision">time division</param>
    /// <param name="tracks">sequence of a track chunks</param>
    public MidiFormat(ushort formatType, uint timeDivision, List<MidiTrack> tracks) {
        _formatType = formatType;
        _timeDivision = timeDivision;
        _tracks = tracks;
    }

    public float bpm {
        get {
            return _bpm;
        }
    }

    /// <exception cref="FormatError">If it looks like a not MIDI file data.</exception>
    /// <param name="stream">MIDI format byte data</param>
    public static MidiFormat decode(FileStream stream) {
        BinaryReader reader = new BinaryReader(stream);
        // access the stream as big endian.
        uint tag = BitConverter.ToUInt32(reader.ReadBytes(4).Reverse().ToArray(), 0);
        UInt32 dataSize = 0;
        // check the tag
        if (tag != 0x4D546864) { // 0x4D546864 is "MThd".
            throw FormatError.HEADER_CORRUPT;
        }
        // read a header chunk size
        dataSize = BitConverter.ToUInt32(reader.ReadBytes(4).Reverse().ToArray(), 0);
        if (dataSize != 6) { // The value 6 is a fixed length for a MIDI header chunk.
            throw FormatError.HEADER_CORRUPT;
        }
        byte[] header = reader.ReadBytes((int)dataSize);
        // access the header as bit endian.
        UInt16 format = BitConverter.ToUInt16(header.Take(2).Reverse().ToArray(), 0);
        UInt16 numTracks = BitConverter.ToUInt16(header.Skip(2).Take(2).Reverse().ToArray(), 0);
        UInt16 timeDivision = BitConverter.ToUInt16(header.Skip(4).Take(2).Reverse().ToArray(), 0);

        // NOTE: Timeing System 
        // bit15 =1 , bit14-bit0 = ticks per beat
        // bit15 =0 , bit14-bit8 = negative SMPTE format (-24,-25,-29,-30)
        // bit7-bit0 = ticks per frame
        timeDivision *= 4;

        // イベント列
        List<MidiTrack> tracks = new List<MidiTrack>(numTracks);
        MidiTrack track = null;

        MemoryStream trackStream = null;
        UInt32 trackDataSize = 0;
        Debug.Log("MIDI format: " + format);
        Debug.Log("numTracks: " + numTracks);
        Debug.Log("timeDivision: " + timeDivision);

        // read all track chunks.
        for (int i = 0; i < numTracks; i ++) {
            tag = BitConverter.ToUInt32(reader.ReadBytes(4).Reverse().ToArray(), 0);
            // 0x4d54726b is "MTrk".
            if (tag == 0x4D54726B) {
                trackDataSize = BitConverter.ToUInt32(reader.ReadBytes(4).Reverse().ToArray(), 0);
                trackStream = new MemoryStream(reader.ReadBytes((int)trackDataSize));

                track = new MidiTrack(i);
                track.decode(trackStream, timeDivision);

                tracks.Insert(i, track);
            } 
            else {
                throw FormatError.TAG_UNKNOWN;
            }
        }
        if (stream.Position != stream.Length) {
            throw FormatError.SIZE_MISMATCH;
        }
        // success
        return new MidiFormat(format, timeDivision, tracks);
    }

    public ushort formatType {
        get {
            return _formatType;
        }
    }

    public uint timeDivision {
        get {
            return _timeDivision;
        }
    }

    public List<MidiTrack> tracks {
        get {
            return _tracks;
        }
    }

    /// <summary>
    /// Convert MIDI data to TimeEventContainer as a song.
    /// </summary>
    /// <param name="humanize">the maximum range of random value to be added to the note start time.</param>
    /// <returns>a song object instance</returns>
    public TimeEventContainer toTimeEventContainer(float humanize = 0f) {
        TimeEventContainer container = new TimeEventContainer();

        foreach (MidiTrack miditrack in tracks) {
            //convert microseconds per quater note (tempo) info to BPM
            if (miditrack.tempo > 0) {
                //tempo (microseconds per quarter note)  60,000,000/tempo┰BPM(beats per minute)
                _bpm = 60000000f / miditrack.tempo;
            }

            foreach (List<MidiChannelEvent> channel in miditrack.channels) {
                Dictionary<int, MidiChannelEvent> lastNoteOn = new Dictionary<int, MidiChannelEvent>();
                for (int j = 0; j < channel.Count; j++) {
                    MidiChannelEvent noteOn = null;
                    bool isNoteOn = (channel[j].type == NOTE_ON);
                    bool isNoteOff = (channel[j].type == NOTE_OFF);
                    // convert note-off message (NoteOn with velocity 0) to ordinary note off
                    if (isNoteOn && channel[j].param1 == 0) {
                        isNoteOn = false;
                        isNoteOff = true;
                    }
                    if (isNoteOn) {
                        // handle previous NoteOn message didn't get a corresponding NoteOff message
                        if (lastNoteOn.TryGetValue(channel[j].param0, out noteOn)) {
                            Debug.Log("Warning: NoteOn while note is playing. (stopping last note...) " + channel[j]);
                            container.Push(createNote(noteOn.param0, noteOn.param1 / 127f, noteOn.position, channel[j].position, humanize));
                        }
                        lastNoteOn[channel[j].param0] = channel[j];
                    } else if (isNoteOff) {
                        if (lastNoteOn.TryGetValue(channel[j].param0, out noteOn)) {
                            container.Push(createNote(noteOn.param0, noteOn.param1 / 127f, noteOn.position, channel[j].position, humanize));
                            lastNoteOn.Remove(channel[j].param0);
                        } else {
                            Debug.Log("Warning: NoteOff without NoteOn " + channel[j]);
                        }
                    }
                }
                // trash stucked note-on events
                foreach (int key in lastNoteOn.Keys.ToArray()) {
                    Debug.Log("Warning: NoteOn with NoteOff " + lastNoteOn[key]);
                    lastNoteOn.Remove(key);
                }
            }
        }

        return container;
    }

    public override String ToString () {
        return  "[MidiFormat type: " + TYPE_DESCRIPTION[_formatType] +
                ", timeDivision: " + _timeDivision +
                ", numTracks: " + tracks.Count +
                "]";
    }
    
    public void dispose () {
        _tracks = null;
    }




    private TimeEventNote createNote (int note, float velocity, float startPosition, float endPosition, float humanize) {
        if (startPosition > endPosition) {
            throw new IndexOutOfRangeException();
        }
        TimeEventNote noteEvent = new TimeEventNote();
        noteEvent.barPosition = startPosition + (float)random.NextDouble() * humanize;
        noteEvent.barDuration = endPosition - startPosition;
        noteEvent.note = note;
        noteEvent.velocity = velocity;
        return noteEvent;
    }
}
