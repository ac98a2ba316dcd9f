/*
 * Parses the body of one meta event after its status byte: a type byte, a variable-length size,
 * then the data. Text types 0x01 to 0x07 are decoded as UTF-8 but not kept, tempo is stored, and
 * the other listed types are skipped by moving the stream position. This leaves the reader just
 * past the event for MidiTrack.decode.
 */
using System.IO;
using UnityEngine;

public class MidiMetaEvent : MidiEvent {

	//
	// MIDI meta-events
	//
	
	public const int END_OF_TRACK = 0x2f;
	public const int SET_TEMPO = 0x51;

	//
	// variables
	//
	
	static readonly System.Text.UTF8Encoding stringEncoder = new System.Text.UTF8Encoding();
	private int _type;
	private int _tempo;

	public MidiMetaEvent (float pos) : base (pos) {}

	public int type {
		get {
			return _type;
		}
	}

	public int tempo {
		get {
			return _tempo;
		}
	}

	internal void decode (BinaryReader stream) {
		_type = stream.ReadByte();
		int dataLength = (int)MidiUtil.readVarLen(stream);
		string stringValue = null;

		switch (_type) {
			case 0x00:
				stream.BaseStream.Position += dataLength;
				break;
			case 0x01:
				stringValue = stringEncoder.GetString(stream.ReadBytes(dataLength));
				break;
			case 0x02:
				stringValue = stringEncoder.GetString(stream.ReadBytes(dataLength));
				break;
			case 0x03:
				stringValue = stringEncoder.GetString(stream.ReadBytes(dataLength));
				break;
			case 0x04:
				stringValue = stringEncoder.GetString(stream.ReadBytes(dataLength));
				break;
			case 0x05:
				stringValue = stringEncoder.GetString(stream.ReadBytes(dataLength));
				break;
			case 0x06:
				stringValue = stringEncoder.GetString(stream.ReadBytes(dataLength));
				break;
			case 0x07:
				stringValue = stringEncoder.GetString(stream.ReadBytes(dataLength));
				break;
			case 0x20:
				stream.BaseStream.Position += dataLength;
				break;
			case SET_TEMPO: //set tempo
				byte[] data = stream.ReadBytes(dataLength);
				// Tempo is a 24-bit big-endian count of microseconds per quarter note: bytes 0x07
				// 0xA1 0x20 give 500000, which MidiFormat turns into 120 BPM.
				_tempo = (data[0] << 16) | (data[1] << 8) | (data[2]);
				Debug.Log("Set Tempo: " + tempo);
				break;
			case 0x54:
				stream.BaseStream.Position += dataLength;
				break;
			case 0x58: //time sig
				stream.BaseStream.Position += dataLength;
				break;
			case 0x59:
				stream.BaseStream.Position += dataLength;
				break;
			case 0x7f:
				stream.BaseStream.Position += dataLength;
				break;
			case 0x21: // FL Studio
				stream.BaseStream.Position += dataLength;
				break;
			// Nothing is consumed here; the track decoder stops reading as soon as it sees this
			// type.
			case END_OF_TRACK:
				break;
			default:
				stream.BaseStream.Position += dataLength;
				break;
		}
	}
	
};
