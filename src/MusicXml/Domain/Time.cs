/*
 * Time signature as Beats over Type, defaulting to 4/4, plus a symbol.
 */
namespace MusicXml.Domain
{
    public class Time
    {
        internal Time()
        {
            Beats = 4;
            Type = 4;
        }

        public int Beats { get; internal set; }

        public int Type { get; internal set; }

        public TimeSymbol Symbol { get; internal set; }
    }
}
