using System;

/// <summary>
/// Thrown when data read as a standard MIDI file isn't one.
/// </summary>
public class FormatError : Exception {

    public static readonly FormatError HEADER_CORRUPT = new FormatError("The MIDI header chunk is corrupt.");
    public static readonly FormatError TAG_UNKNOWN = new FormatError("Unknown chunk tag in MIDI data.");
    public static readonly FormatError SIZE_MISMATCH = new FormatError("The MIDI data size doesn't match its chunks.");

    public FormatError (string message) : base (message) {}

};
