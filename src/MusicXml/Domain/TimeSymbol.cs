namespace MusicXml.Domain
{
    public enum TimeSymbol
    {
        Normal,
        Common,
        Cut,
        SingleNumber,
        Note,
        DottedNote
    }
}
