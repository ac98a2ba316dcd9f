/*
 * Maps a chord name to the chord names paired with it in a fixed table. It returns a fresh list
 * with the name itself removed, or null when no row is keyed by that name.
 */
using System.Collections.Generic;

public class ChordProgressionFilter
{
	/// <summary>
	/// Each inner list is keyed by its first entry, and every key appears once. Names that occur
	/// only later in a row, such as E5 or B5, have no row of their own and return null.
	/// </summary>
	private static readonly List<List<string>> allChordVariations = new List<List<string>> () {
		new List<string> { "A", "D", "E", "Em", "Dm", "G" , "C", "B7", "D7", "E7", "F", "Asus2", "Asus4" },
		new List<string> { "D", "A", "E", "Am", "Em", "G", "C", "G7", "C7", "E7", "Asus4", "Dsus2" ,"Dsus4" },
		new List<string> { "E", "A", "D", "Am", "G", "B7", "Fmaj7", "A7", "Asus2", "Dsus2" ,"Esus4" },
		new List<string> { "Am", "E", "D", "Dm", "Em", "G", "C", "Fmaj7", "B7", "G7", "C7", "D7", "E7", "F", "Asus2", "Asus4", "Esus4"  },
		new List<string> { "Dm", "A", "E", "Am", "Em", "G", "C", "Fmaj7", "G7", "A7", "E7", "F", "Dsus2" ,"Dsus4" },
		new List<string> { "Em", "A", "D", "Am", "Dm", "G", "C", "Fmaj7", "B7", "A7", "F", "Asus2", "Dsus2", "Esus4"  },
		new List<string> { "G", "A", "D", "C", "Fmaj7", "B7", "G7", "C7", "A7", "D7", "F", "Dsus4" },
		new List<string> { "C", "D", "Am", "Dm", "Em", "G", "Fmaj7", "B7", "G7", "C7", "D7", "E7", "F", "Dsus2", "Esus4" },
		new List<string> { "Fmaj7", "Am", "Dm", "Em", "G", "C", "E", "E7", "Esus4" },
		new List<string> { "B7", "E", "Em", "A7", "E7" },
		new List<string> { "G7", "C", "G", "F", "Dm", "C7", "D7" },
		new List<string> { "C7", "C", "F", "G7" },
		new List<string> { "A7", "A", "D", "Em", "D7", "E7" },
		new List<string> { "D7", "D", "Am", "G", "G7" },
		new List<string> { "E7", "A", "D", "E", "Am", "B7", "A7", "D7" },
		new List<string> { "F", "Am", "Dm", "G", "C", "Fmaj7", "G7", "C7", "E7", "Esus4" },
		new List<string> { "Asus2", "A", "Am", "Dsus2"},
        new List<string> { "Asus4", "A", "Am"},
        new List<string> { "Dsus2", "D", "Dm", "Asus2"},
        new List<string> { "Dsus4", "D", "Dm"},
        new List<string> { "Esus4", "E", "Em"},
 		new List<string> { "D5", "E5", "F5", "G5", "A5", "B5", "C5" },
    };

	public static List<string> GetFilteredChords (string from)
	{
		for (int i = 0; i < allChordVariations.Count; i++) {

			List <string> temp = new List<string> ();
			// Copying the row means the Remove below changes only the returned list, so callers
			// may edit it without altering the table for later calls.
			temp.AddRange(allChordVariations [i].ToArray ());

			if (temp.Count > 0 && temp [0] == from) 
			{
				List <string> final = temp;
				if(final.Contains(from))
				{
					// Because the key sits at index 0, Remove drops exactly that first entry, so
					// "C7" returns C, F, G7. Matching is exact and case-sensitive, so "c7" returns
					// null.
					final.Remove(from);
				}

				return final;
			}
		}
		return null;
	}
}
