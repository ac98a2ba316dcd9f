/*
 * Result of a configured activity that adds whether it was completed; ToString lists the inherited
 * fields too.
 */
namespace Melnovel {
    public class BooleanActivityResult : ConfigurationActivityResult {
        public bool Completed { get; set; }

        public override string ToString() {
            return string.Format("[BooleanActivityResult: Completed={0}, Configuration={1}, Timestamp={2}, Duration={3}]", Completed, Configuration, Timestamp, Duration);
        }
    }
}
