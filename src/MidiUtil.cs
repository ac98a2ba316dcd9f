/*
 * Reads MIDI variable-length quantities and skips data bytes up to the next status byte.
 */
using System.IO;

public static class MidiUtil {
    public static void skipMessage(BinaryReader stream) {
        byte tByte;
        do {
            tByte = stream.ReadByte();
        } while (tByte < 0x80);
        stream.BaseStream.Position--;
    }

    public static long readVarLen (BinaryReader stream) {
        long tVar;
        byte tByte;
        tVar = stream.ReadByte();
        if ((tVar & 0x80) > 0) {
            tVar &= 0x7f;
            do {
                tByte = stream.ReadByte();
                // Each byte adds seven bits, and a set high bit means more follow: 0x81 0x00 gives
                // 128.
                tVar = ((tVar << 7) + (tByte & 0x7f));
            } while ((tByte & 0x80) > 0);
        }
        return tVar;
    }
};
