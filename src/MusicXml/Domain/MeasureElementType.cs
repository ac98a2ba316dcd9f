namespace MusicXml.Domain
{
    public enum MeasureElementType
    {
        Note,
        Backup,
        Forward,
        Harmony
    }
}
