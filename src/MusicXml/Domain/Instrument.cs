/*
 * One instrument of a part with its playback settings, all set only within this assembly. Defaults
 * are channel, program and key 0, volume 0.8 and pan 0.
 */
namespace MusicXml.Domain
{
    public class Instrument
    {
        internal Instrument()
        {
            Id = string.Empty;
            Name = string.Empty;
            Channel = 0;
            Program = 0;
            Key = 0;
            Volume = 0.8f;
            Pan = 0f;
        }

        public string Id { get; internal set; }

        public string Name { get; internal set; }

        public int Channel { get; internal set; }

        public int Program { get; internal set; }

        public int Key { get; internal set; }

        public float Volume { get; internal set; }

        public float Pan { get; internal set; }

        public override string ToString()
        {
            // Lists every field, for logging.
            return string.Format("[Instrument: Id={0}, Name={1}, Channel={2}, Program={3}, Key={4}, Volume={5}, Pan={6}]", Id, Name, Channel, Program, Key, Volume, Pan);
        }
    }
}
