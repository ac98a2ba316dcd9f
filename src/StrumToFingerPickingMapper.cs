/*
 * Translates a strum or pluck pattern id into a two-element array through one static switch. The
 * first element is a finger-picking pattern id and the second is its display name. Ids without a
 * pairing yield an array of two nulls.
 */
using System.Collections.Generic;
using UnityEngine;

public class StrumToFingerPickingMapper : MonoBehaviour {

    private static Dictionary<string, int> fretFingersToStringArrayIndex;

    public static string[] Map(string strum) {
        switch(strum) {
        // These ids have no picking pairing, so the array holds two null entries, the same as an
        // unknown id at the end.
        case "strum-none":
            return new string[2];
        case "strum-1-1":
            return new string[2];
        case "strum-4-1":
            return new string[] { "pluck-4-0", "Basic Fingerstyle Pattern 1 (slow)" };
        case "strum-6-0":
            return new string[] { "pluck-6-0", "Basic 6/8 Fingerstyle Pattern" };
        case "strum-8-0":
            return new string[] { "pluck-8-0", "Basic Fingerstyle Pattern 1" };
        case "strum-8-1":
            return new string[] { "pluck-8-3", "Applied Fingerstyle Pattern 2" };
        // Both ids share the pluck-8-2 pairing.
        case "strum-8-2":
        case "strum-8-3":
            return new string[] { "pluck-8-2", "Applied Fingerstyle Pattern 1" };
        case "strum-12-0":
            return new string[] { "pluck-12-0", "Basic Fingerstyle Pattern 1 (shuffle)" };
        case "strum-12-1":
            return new string[] { "pluck-12-3", "Applied Fingerstyle Pattern 2 (shuffle)" };
        // Sixteen-beat strums fall back to eight-beat picking patterns; for example, strum-16-2
        // gives pluck-8-3.
        case "strum-16-1":
            return new string[] { "pluck-8-0", "Basic Fingerstyle Pattern 1" };
        case "strum-16-2":
            return new string[] { "pluck-8-3", "Applied Fingerstyle Pattern 2" };
        case "strum-16-3":
            return new string[] { "pluck-8-2", "Applied Fingerstyle Pattern 1" };
        // Listed pluck ids map to themselves. pluck-8-0, pluck-12-0 and pluck-12-3 are returned
        // above but have no case here, so mapping them again gives two nulls.
        case "pluck-4-0":
            return new string[] { "pluck-4-0", "Basic Fingerstyle Pattern 1 (slow)" };
        case "pluck-4-1":
            return new string[] { "pluck-4-1", "Basic Fingerstyle Pattern 2 (slow)" };
        case "pluck-6-0":
            return new string[] { "pluck-6-0", "Basic 6/8 Fingerstyle Pattern" };
        case "pluck-8-2":
            return new string[] { "pluck-8-2", "Applied Fingerstyle Pattern 1" };
        case "pluck-8-3":
            return new string[] { "pluck-8-3", "Applied Fingerstyle Pattern 2" };
        }

        return new string[2];
    }

}
