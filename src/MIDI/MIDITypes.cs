/*
 * Collects MIDI protocol constants and small helpers that split and join 7-bit MIDI data values.
 * The constants cover Standard MIDI File chunk IDs, timing formats, controller numbers, status
 * bytes, and system and meta event codes. Data bytes carry 7 bits, so larger values are stacked in
 * 7-bit groups. MIDI_LSB, MIDI_MSB, MIDI_2LSB and MIDI_2MSB read bits 0–6, 7–13, 14–20 and 21–27,
 * and the MAKEMIDIint overloads build 14- and 28-bit values in the same layout. The pitch bend
 * helpers shift by 8192 so signed bends map onto the unsigned 14-bit range.
 */
using UnityEngine;



namespace MIDI {
	public class MIDITypes {
		
		/// <summary>
		/// IDs of the Standard MIDI File header chunk and track chunk, built from their four ASCII
		/// characters by FOURCC.
		/// </summary>
		public static uint HEADER_CHUNK = FOURCC.MAKEFOURCC('M', 'T', 'h', 'd');
		public static uint TRACK_CHUNK = FOURCC.MAKEFOURCC('M', 'T', 'r', 'k');
		
		public const int NOTUSED = 255;
		/// <summary>
		/// Keeps the low 7 bits, the range of a MIDI data byte (0–127).
		/// </summary>
		public const int DATAMASK = 127;
		
		/// <summary>
		/// Equals int.MaxValue, 2^31 − 1.
		/// </summary>
		public const int MAX_DELTA = 2147483647;
		
		// Format switch - sequence recognized is Mseconds, delta,SMPTE 25fps, 24fps, 29.97/30 non-drop and drop
		public const int FORMAT_MSECONDS = 0;
		public const int FORMAT_DELTA = 1;
		public const int FORMAT_SMPTE24 = 24;
		public const int FORMAT_SMPTE25 = 25;
		/// <summary>
		/// Each value is the frame rate, with 29.97 drop-frame coded as 29.
		/// </summary>
		public const int FORMAT_SMPTE30DROP = 29;
		public const int FORMAT_SMPTE30 = 30;
		
		// MIDI sync modes internal/external
		public const int NOSYNC = 0;
		public const int INTERNALSYNC = 1;
		public const int EXTERNALSYNC = 2;
		
		// MIDI Controllers
		
		public const int BANK_SELECT = 0; 
		public const int MODULATION_WHEEL = 1; 
		public const int BREATH_CTRL = 2; 
		public const int FOOT_CTRL = 4; 
		public const int PORTAMENTO_TIME = 5; 
		public const int DATA_ENTRY = 6; 
		public const int VOLUME_CTRL = 7; 
		public const int BALANCE = 8; 
		public const int PAN = 10; 
		public const int EXPRESSION_CTRL = 11; 
		public const int EFFECT_CTRL_1 = 12; 
		public const int EFFECT_CTRL_2 = 13; 
		public const int EFFECT_CTRL_3 = 14; 
		public const int EFFECT_CTRL_4 = 15; 
		public const int GENERAL_PURPOSE_1 = 16;
		public const int GENERAL_PURPOSE_2 = 17; 
		public const int GENERAL_PURPOSE_3 = 18;
		public const int GENERAL_PURPOSE_4 = 19; 
		
		/// <summary>
		/// Controllers 0–31 carry coarse values, and the fine part uses the controller number plus
		/// 32, so VOLUME_LSB is 7 + 32 = 39.
		/// </summary>
		public const int BANK_SELECT_LSB = 32; 
		public const int MODULATION_WHEEL_LSB = MODULATION_WHEEL+32; 
		public const int BREATH_CTRL_LSB = BREATH_CTRL+32; 
		public const int FOOT_CTRL_LSB = FOOT_CTRL+32; 
		public const int PORTAMENTO_TIME_LSB = PORTAMENTO_TIME+32; 
		public const int DATA_ENTRY_LSB = DATA_ENTRY+32; 
		public const int VOLUME_LSB = VOLUME_CTRL+32; 
		public const int BALANCE_LSB = BALANCE+32; 
		public const int PAN_LSB = PAN+32; 
		public const int EXPRESSION_CTRL_LSB = EXPRESSION_CTRL+32; 
		public const int EFFECT_CTRL_1_LSB = EFFECT_CTRL_1+32; 
		public const int EFFECT_CTRL_2_LSB = EFFECT_CTRL_2+32; 
		public const int EFFECT_CTRL_3_LSB = EFFECT_CTRL_3+32; 
		public const int EFFECT_CTRL_4_LSB = EFFECT_CTRL_4+32; 
		public const int GENERAL_PURPOSE_1_LSB = GENERAL_PURPOSE_1+32; 
		public const int GENERAL_PURPOSE_2_LSB = GENERAL_PURPOSE_2+32; 
		public const int GENERAL_PURPOSE_3_LSB = GENERAL_PURPOSE_3+32; 
		public const int GENERAL_PURPOSE_4_LSB = GENERAL_PURPOSE_4+32; 
		
		public const int SUSTAIN = 64; 
		public const int PORTAMENTO = 65; 
		public const int SOSTENUTO = 66; 
		public const int SOFT = 67; 
		public const int LEGATO = 68; 
		public const int HOLD_2 = 69; 
		public const int SOUND_CTRL_1 = 70; 
		public const int FILTER_RESONANCE = 71; 
		public const int RELEASE_TIME = 72; 
		public const int ATTACK_TIME = 73; 
		public const int BRIGHTNESS = 74; 
		public const int DECAY_TIME = 75; 
		public const int VIBRATO_RATE = 76; 
		public const int VIBRATO_DEPTH = 77; 
		public const int VIBRATO_DELAY = 78; 
		public const int SOUND_CTRL_10 = 79; 
		public const int GENERAL_PURPOSE_5 = 80;
		public const int GENERAL_PURPOSE_6 = 81; 
		public const int GENERAL_PURPOSE_7 = 82;
		public const int GENERAL_PURPOSE_8 = 83; 
		public const int PORTAMENTO_CTRL = 84; 
		public const int REVERB_SEND_LEVEL = 91; 
		public const int EFFECTS_DEPTH_2 = 92; 
		public const int CHORUS_SEND_LEVEL = 93; 
		public const int EFFECTS_DEPTH_4 = 94; 
		public const int EFFECTS_DEPTH_5 = 95; 
		public const int DATA_INCREMENT = 96; 
		public const int DATA_DECREMENT = 97; 
		/// <summary>
		/// 98/99 select a non-registered parameter and 100/101 a registered one. Its value is then
		/// sent with DATA_ENTRY or stepped with DATA_INCREMENT and DATA_DECREMENT.
		/// </summary>
		public const int NONREG_PARAM_LSB = 98; 
		public const int NONREG_PARAM_MSB = 99; 
		public const int REG_PARAM_LSB = 100; 
		public const int REG_PARAM_MSB = 101; 
		
		/// <summary>
		/// Registered parameter numbers sent through REG_PARAM_LSB; they share values with
		/// controller numbers and are told apart by context.
		/// </summary>
		public const int PITCHBEND_SENSITIVITY = 0;
		public const int FINE_TUNING = 1; 
		public const int COARSE_TUNING = 2; 
		
		// MIDI Message Status Codes
		
		public const int STATUS_MASK = 0xF0;
		public const int CHANNEL_MASK = 0x0F;
		/// <summary>
		/// Bit 6 (64): for switch controllers such as SUSTAIN, a value of 64–127 has it set and
		/// counts as on, and 0–63 counts as off.
		/// </summary>
		public const int ONOFF_MASK = 0x40;
		public const int CONTROLLER_ON = 127;
		public const int CONTROLLER_OFF = 0;
		/// <summary>
		/// Zero-based channel 9 is the General MIDI drum channel, which is channel 10 when counted
		/// from one.
		/// </summary>
		public const int PERCUSSION_CHANNEL = 9;
		
		//Controll message types
		
		public const int NOTE_OFF = 0x80; 
		public const int NOTE_ON = 0x90; 
		public const int KEY_PRESSURE = 0xA0; 
		public const int CONTROL_CHANGE = 0xB0; 
		public const int PROGRAM_CHANGE = 0xC0; 
		public const int CHANNEL_PRESSURE = 0xD0; 
		public const int PITCH_BEND = 0xE0; 
		
		/// <summary>
		/// Several codes share a value, such as SYSTEM_MESSAGE and SYSTEM_EXCLUSIVE at 0xF0, and
		/// REAL_TIME and TIMING_CLOCK at 0xF8. Context decides which name applies; status bytes
		/// from 0xF8 up are real-time messages.
		/// </summary>
		public const int SYSTEM_MESSAGE = 0xF0; 
		public const int REAL_TIME = 0xF8; 
		
		
		//SYSTEM Messages
		
		public const int SYSTEM_EXCLUSIVE = 0xF0; 
		public const int END_OF_EXCLUSIVE = 0xF7;
		public const int MTC_QUARTER_FRAME = 0xF1; 
		public const int SONG_POSITION_PTR = 0xF2; 
		public const int SONG_SELECT = 0xF3;
		public const int TUNE_REQUEST = 0xF6; 
		
		//RealTime Messages
		
		public const int TIMING_CLOCK = 0xF8; 
		public const int START = 0xFA;
		public const int CONTINUE = 0xFB;
		public const int STOP = 0xFC; 
		public const int ACTIVE_SENSING = 0xFE; 
		public const int SYSTEM_RESET = 0xFF;
		
		//Predefined Controller Message bytes data1
		
		public const int RESET_ALL_CONTROLLERS = 121; 
		public const int LOCAL_CONTROL = 122;
		public const int ALL_NOTES_OFF = 123; 
		public const int OMNI_MODE_OFF = 124; 
		public const int OMNI_MODE_ON = 125; 
		public const int MONO_MODE_ON = 126; 
		public const int POLY_MODE_ON = 127;
		
		//Song Data
		public const int DATA_EVENT = 0xF7;
		public const int META_EVENT = 0xFF;
		public const int META_SEQ_NUM = 0x00;
		public const int META_TEXT = 0x01;
		public const int META_COPYRIGHT = 0x02;
		public const int META_TRACK_NAME = 0x03;
		public const int META_INSTR_NAME = 0x04;
		public const int META_LYRIC = 0x05;
		public const int META_MARKER = 0x06;
		public const int META_CUE_PNT = 0x07;
		public const int META_PROGRAM_NAME = 0x08;
		public const int META_DEVICE_NAME = 0x09;
		public const int META_CHANNEL_PREFIX = 0x20;
		public const int META_END_OF_TRACK = 0x2F;
		public const int META_TEMPO = 0x51;
		public const int META_SMPTE_OFFSET = 0x54;
		public const int META_TIME_SIG = 0x58;
		public const int META_KEY_SIG = 0x59;
		public const int META_SEQ_SPECIFIC = 0x7F;
		
		//Common Macro functions
		public static int MIDI_LSB(int x) { return ((x)& DATAMASK); }
		
		/// <summary>
		/// Bits 7–13: 300 gives 2.
		/// </summary>
		public static int MIDI_MSB(int x) {  return   (((x) & (DATAMASK<<7))>>7); }
		
		public static int MIDI_2LSB(int x) { return ((x) & (DATAMASK<<14) ) >>14; }
		
		public static int MIDI_2MSB(int x) {  return   (((x) & (DATAMASK<<21))>>21); }
		
		/// <summary>
		/// Joins two 7-bit bytes, masking each first: hi 2 and lo 44 give 2·128 + 44 = 300.
		/// </summary>
		public static int MAKEMIDIint(int hi,int lo) {  return   ( ( MIDI_LSB(hi)<<7)|(MIDI_LSB(lo)) ); }
		
		/// <summary>
		/// b1 lands in bits 21–27 and b4 in bits 0–6, so MIDI_2MSB, MIDI_2LSB, MIDI_MSB and
		/// MIDI_LSB return b1, b2, b3 and b4.
		/// </summary>
		public static int MAKEMIDIint(int b1, int b2, int b3, int b4) {  return   ( (MAKEMIDIint(b1,b2)<<14) | (MAKEMIDIint(b3,b4)) ); }
		
		/// <summary>
		/// A signed bend from −8192 to 8191 is shifted by 8192 into 0..16383 before splitting, so
		/// bend 0 gives LSB 0 and MSB 64.
		/// </summary>
		public static int PBend_LSB(int x) {  return   ( ((x)+8192)& DATAMASK ); }
		
		public static int PBend_MSB(int x) {  return   ( (((x)+8192) & (DATAMASK<<7))>>7);}
		
		/// <summary>
		/// Inverse of the two helpers above: MSB 64 and LSB 0 give 64·128 − 8192 = 0.
		/// </summary>
		public static int MAKEMIDIPBend(int hi, int lo) {  return   ( (((MIDI_LSB(hi)<<7)|MIDI_LSB(lo))-8192) ); }
		
		/// <summary>
		/// Only the low nibble is compared, so a full status byte such as 0x99 also counts.
		/// </summary>
		public static bool IS_PERCUSSION_CHANNEL( int chan) {  return   ( ((chan) & CHANNEL_MASK)==PERCUSSION_CHANNEL); }
	}
}
