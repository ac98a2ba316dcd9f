/*
 * Base activity result holding when it happened and a float duration; the configuration results
 * derive from it.
 */
using System;
using Peldevio;

namespace Melnovel {
    public class DurationActivityResult : IActivityResult {
        public DateTime Timestamp { get; set; }
        public float Duration { get; set; }

        public override string ToString() {
            return string.Format("[DurationActivityResult: Timestamp={0}, Duration={1}]", Timestamp, Duration);
        }
    }
}
