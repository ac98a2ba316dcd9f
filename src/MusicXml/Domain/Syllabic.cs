/*
 * Where a lyric syllable sits in its word; None when the lyric does not say.
 */
namespace MusicXml.Domain
{
    public enum Syllabic
    {
        None,
        Single,
        Begin,
        Middle,
        End
    }
}
