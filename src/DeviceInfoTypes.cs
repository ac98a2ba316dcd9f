/*
 * Holds a plain MIDI info record and DPAD button bit flags, where ONPRESSANDRELEASE is ONPRESS
 * plus ONRELEASE (128 + 64).
 */
using UnityEngine;


using MIDI;

public class MIDIInfo
{
	public string Name;
	public int Id,Group,GridMask,FingerMask;
}

public class DPAD
{
	public enum BUTTON {NONE=0, SELECT=1, UP=2, DOWN=4, LEFT=8, RIGHT=16, MUTE=32, ONRELEASE=64, ONPRESS=128, ONPRESSANDRELEASE=192};
}
