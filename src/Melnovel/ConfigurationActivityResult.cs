/*
 * Adds an integer configuration to a timed result; the boolean, chord-change and song-play results
 * build on it.
 */
namespace Melnovel {
    public class ConfigurationActivityResult : DurationActivityResult {
        public int Configuration { get; set; }

        public override string ToString() {
            return string.Format("[ConfigurationActivityResult: Configuration={0}, Timestamp={1}, Duration={2}]", Configuration, Timestamp, Duration);
        }
    }
}
