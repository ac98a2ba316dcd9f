/*
 * Scores guitar chords and chord changes from two fixed static tables that every instance shares.
 * ChordCost reads one chord's cost, and ChordChangeCost reads a row for the source chord and then
 * the target's entry in it. Any name missing from a table falls back to that table's largest
 * value. Names must match exactly.
 */
using System.Collections.Generic;
using System.Linq;

public class GuitarMusicalFeatureEvaluator : MusicalFeatureEvaluator
{
    /// <summary>
    /// Keys use the default case-sensitive comparer, so "am" misses and gets the fallback of 160.
    /// </summary>
    private static readonly Dictionary<string, float> chordToCost = new Dictionary<string, float>()
    {
        {"C", 120},
        {"Am", 160},
        {"E", 120},
        {"Bm", 120},
        {"A", 120},
        {"F", 120},
        {"Dm", 140},
        {"G", 120},
        {"D", 120},
        {"Em", 120}
    };

    /// <summary>
    /// Outer key is the source chord and inner key the target. Staying on the same chord costs 0.
    /// The table is not symmetric: C to Bm is 230, but Bm to C is 240.
    /// </summary>
    private static readonly Dictionary<string, Dictionary<string, float>> chordChangeToCost = new Dictionary<string, Dictionary<string, float>>()
    {
        { "C", new Dictionary<string, float>() { { "C", 0 }, { "Am", 140 }, { "E", 130 }, { "Bm", 230 }, { "A", 100 }, { "F", 100 }, { "Dm", 90 }, { "G", 80 }, { "D", 250 }, { "Em", 90 }  } },
        { "Am", new Dictionary<string, float>() { { "C", 140 }, { "Am", 0 }, { "E", 230 }, { "Bm", 150 }, { "A", 90 }, { "F", 150 }, { "Dm", 80 }, { "G", 80 }, { "D", 150 }, { "Em", 150 }  } },
        { "E", new Dictionary<string, float>() { { "C", 130 }, { "Am", 230 }, { "E", 0 }, { "Bm", 80 }, { "A", 90 }, { "F", 280 }, { "Dm", 310 }, { "G", 270 }, { "D", 250 }, { "Em", 40 }  } },
        { "Bm", new Dictionary<string, float>() { { "C", 240 }, { "Am", 160 }, { "E", 90 }, { "Bm", 0 }, { "A", 100 }, { "F", 310 }, { "Dm", 390 }, { "G", 290 }, { "D", 160 }, { "Em", 70 }  } },
        { "A", new Dictionary<string, float>() { { "C", 100 }, { "Am", 80 }, { "E", 90 }, { "Bm", 100 }, { "A", 0 }, { "F", 200 }, { "Dm", 140 }, { "G", 170 }, { "D", 80 }, { "Em", 110 }  } },
        { "F", new Dictionary<string, float>() { { "C", 100 }, { "Am", 140 }, { "E", 290 }, { "Bm", 310 }, { "A", 200 }, { "F", 0 }, { "Dm", 60 }, { "G", 70 }, { "D", 160 }, { "Em", 260 }  } },
        { "Dm", new Dictionary<string, float>() { { "C", 80 }, { "Am", 110 }, { "E", 230 }, { "Bm", 240 }, { "A", 160 }, { "F", 90 }, { "Dm", 0 }, { "G", 80 }, { "D", 30 }, { "Em", 200 }  } },
        { "G", new Dictionary<string, float>() { { "C", 70 }, { "Am", 70 }, { "E", 270 }, { "Bm", 290 }, { "A", 150 }, { "F", 70 }, { "Dm", 90 }, { "G", 0 }, { "D", 90 }, { "Em", 250 }  } },
        { "D", new Dictionary<string, float>() { { "C", 210 }, { "Am", 150 }, { "E", 250 }, { "Bm", 170 }, { "A", 210 }, { "F", 150 }, { "Dm", 60 }, { "G", 80 }, { "D", 0 }, { "Em", 260 }  } },
        { "Em", new Dictionary<string, float>() { { "C", 70 }, { "Am", 210 }, { "E", 70 }, { "Bm", 30 }, { "A", 100 }, { "F", 250 }, { "Dm", 240 }, { "G", 210 }, { "D", 220 }, { "Em", 0 }  } }
    };

    // A chord or change that the tables do not rate costs as much as the costliest one that they rate.
    public override float ChordCost(string chord)
    {
        float cost;
        // Example: "Am" returns 160, and an unlisted "B7" returns the maximum, which here is also
        // 160.
        return chordToCost.TryGetValue(chord, out cost) ? cost : chordToCost.Values.Max();
    }

    public override float ChordChangeCost(string src, string trg)
    {
        Dictionary<string, float> trgToCost;
        float cost;
        // Both lookups must succeed, so a listed source with an unlisted target also gets the
        // fallback.
        if (chordChangeToCost.TryGetValue(src, out trgToCost) && trgToCost.TryGetValue(trg, out cost))
        {
            return cost;
        }
        // This is the maximum over all 100 entries, 390 for Bm to Dm, and it is recomputed on each
        // miss.
        return chordChangeToCost.Values.SelectMany(row => row.Values).Max();
    }
}
