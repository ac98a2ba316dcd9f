/*
 * Key signature as a count of fifths and a mode string, defaulting to 0 and empty.
 */
namespace MusicXml.Domain
{
    public class Key
    {
        internal Key()
        {
            Fifths = 0;
            Mode = string.Empty;
        }

        public int Fifths { get; internal set; }

        public string Mode { get; internal set; }
    }
}
