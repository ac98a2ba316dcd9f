/// <summary>
/// Frets held on each string packed four bits a string into one int; 15 means the string is off.
/// </summary>
public static class MIDIUtils
{
    public static void SetFretOnString(ref int frets, int str, int fret)
    {
        frets = (frets & ~(0xF << (4 * str))) | ((fret & 0xF) << (4 * str));
    }

    public static int GetFretOnString(int frets, int str)
    {
        return (frets >> (4 * str)) & 0xF;
    }
}
