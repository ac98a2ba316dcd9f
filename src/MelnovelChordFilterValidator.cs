/*
 * Maps a chord name to one the player may see, based on the chords unlocked in
 * MelnovelLessonManager and a stage read from the category. The stage is the second
 * space-separated word parsed as a number, with 8 as the default. Validate moves the chord by the
 * transpose amount before checking it and moves the result back afterwards. ValidateTransposed
 * checks the chord as it is. Both methods first accept an unlocked chord within the stage.
 * Otherwise they fall back to the first stage chord found inside the name whose minor marking
 * matches.
 */
using System.Collections.Generic;
using UnityEngine;

public static class MelnovelChordFilterValidator
{
    /// <summary>
    /// Shared by both methods and reloaded at the start of each call. Validate reloads it only when
    /// a manager instance exists, otherwise the previous list is kept.
    /// </summary>
    private static List<string> _unlockedChords = null;

    /// <summary>
    /// Validates that the transposed chord has been transposed to correct chord. For example if you transpose B on lesson 8 you will get A#, which is not correct.
    /// This will transpose it to Bb, which is correct for lesson 8.
    /// </summary>
    /// <param name="chord"></param>
    /// <param name="category"></param>
    /// <returns></returns>
    public static string ValidateTransposed(string chord, string category)
    {
        _unlockedChords = MelnovelLessonManager.Instance().AvailableChords;

        if (chord == null)
            return chord;

        // Raid exercises get transposed to hard keys so we wont handle them.
        if (!MelnovelLessonManager.GetAllMelnovelChords().Contains(chord) && !chord.Contains("m5")) // Skip the minor 5th chord
        {
            // Chords missing from the full chord list and not containing "m5" are simplified
            // before any check.
            chord = ChordService.SimplifiedChord(chord);
        }


        if (_unlockedChords == null)
            return chord;

        // "Playground" has no space, so the stage stays 8.
        if (category == null)
            category = "Playground";

        // Stages
        int stage = 8;
        // "Stage 3" gives stage 3, while "Stage x" keeps 8.
        if (category != null && category.Contains(" "))
        {
            string[] categorySplitted = category.Split(new char[] { ' ' });
            if (categorySplitted.Length > 1)
            {
                int parsedStage;
                if (int.TryParse(category.Split(' ')[1], out parsedStage))
                    stage = parsedStage;
            }
        }
        
        List<string> chordsUpToStage = MelnovelLessonManager.GetAllChordsUpToStage(stage);

        if (_unlockedChords.Contains(chord) && chordsUpToStage.Contains(chord))
            return chord;



        // The first chord in list order that occurs in the name and has the same minor marking
        // wins. For "Am7", "A" is skipped because it has no "m", and "Am" matches.
        for (int i = 0; i < chordsUpToStage.Count; i++)
        {
            if (chord.IndexOf(chordsUpToStage[i]) >= 0)
            {
                if (chord.Contains("m") && chordsUpToStage[i].Contains("m"))
                {
                    return chordsUpToStage[i];
                }
                else if (!chord.Contains("m") && !chordsUpToStage[i].Contains("m"))
                {
                    return chordsUpToStage[i];
                }
            }
        }

        // If nothing matches, the chord is returned as simplified above.
        return chord;
    }

    public static string Validate(string chord, string category, int transpose)
    {
        if (MelnovelLessonManager.Instance() != null)
        {
           _unlockedChords = MelnovelLessonManager.Instance().AvailableChords;
        }
        
        if (chord == null)
            return chord;           

        // Raid exercises get transposed to hard keys so we wont handle them.
        if(!MelnovelLessonManager.GetAllMelnovelChords().Contains(chord) && !chord.Contains("m5")) // Skip the minor 5th chord
        {
            chord = ChordService.SimplifiedChord(chord);
        }


        if (_unlockedChords == null)
            return chord;
        
        if(category == null)
            category = "Playground";

        // Stages
        int stage = 8;
        if(category != null && category.Contains(" "))
        {
            string[] categorySplitted = category.Split(new char[] { ' ' });
            if(categorySplitted.Length > 1)
            {
                int parsedStage;
                if (int.TryParse(category.Split(' ')[1], out parsedStage))
                    stage = parsedStage;
            }
        }

        // "_" is returned unchanged before any transposing.
        if (chord == "_")
        {
            return "_";
        }


        // The check is done in the shifted key, and any accepted chord is shifted back by
        // TransposeToOriginalKey.
        string copyChord = TransposeToKeyToBeChecked(chord, transpose);

        // If the shift gives a blank name, the unshifted chord is returned.
        if(copyChord.Trim() == string.Empty)
        {
            return chord;
        }


        // Removes every "m", so "Am5" becomes "A5". The shorter form is used only if it is an
        // accepted non-path chord or already unlocked.
        string copyChordWithoutMinor = copyChord.Replace("m", string.Empty);
        if (copyChord.Contains("m5"))
        {
            if (IsNonPathChord(copyChordWithoutMinor, category) || _unlockedChords.Contains(copyChordWithoutMinor))
            {
                copyChord = copyChordWithoutMinor;
            }
            
        }

        // Outside stage categories, any chord in the full list is accepted as it is.
        if (IsNonPathChord(copyChord, category))
        {
            return TransposeToOriginalKey(copyChord, transpose);
        }


        List<string> chordsUpToStage =MelnovelLessonManager.GetAllChordsUpToStage(stage);

        if (_unlockedChords.Contains(copyChord) && chordsUpToStage.Contains(copyChord))
            return TransposeToOriginalKey(copyChord, transpose);

        

        for(int i = 0; i < chordsUpToStage.Count; i++)
        {
            if(copyChord.IndexOf(chordsUpToStage[i]) >= 0)
            {
                if (copyChord.Contains("m") && chordsUpToStage[i].Contains("m"))
                {
                    return TransposeToOriginalKey(chordsUpToStage[i], transpose);
                }
                else if(!copyChord.Contains("m") && !chordsUpToStage[i].Contains("m"))
                {
                    return TransposeToOriginalKey(chordsUpToStage[i], transpose);
                }
            }
        }

        // Falls back to the chord before shifting, not to the shifted form.
        return chord;
    }

    static bool IsNonPathChord(string chord, string category)
    {        
        // True only when the category does not contain "Stage" and the chord is in the full chord
        // list.
        return (!category.Contains("Stage") && MelnovelLessonManager.GetAllMelnovelChords().Contains(chord));
    }

    static string TransposeToKeyToBeChecked(string chord, int transpose)
    {
        // For transpose 1 to 5, steps up that many times; for 6 to 11, steps down 12 - transpose
        // times (7 gives 5 steps down). Zero, negative values and 12 or more leave the chord
        // unchanged.
        if (transpose > 0)
        {            
            if (transpose < 6)
            {
                for (int j = 0; j < transpose; j++)
                {
                    chord = ChordService.TransposeUp(chord);
                }
            }
            else
            {
                int down = 12 - transpose;
                for (int j = 0; j < down; j++)
                {
                    chord = ChordService.TransposeDown(chord);
                }
            }
        }

        return chord;
    }

    /// <summary>
    /// Transposes chords back to original key
    /// </summary>
    /// <param name="chord"></param>
    /// <param name="transpose"></param>
    /// <returns></returns>
    static string TransposeToOriginalKey(string chord, int transpose)
    {
        // Mirrors TransposeToKeyToBeChecked step for step, so a round trip lands on the starting
        // key. For example, transpose 3 means 3 steps up there and 3 steps down here.
        if (transpose > 0)
        {
            if (transpose < 6)
            {
                for (int j = 0; j < transpose; j++)
                {
                    chord = ChordService.TransposeDown(chord);
                }
            }
            else
            {
                int up = 12 - transpose;
                for (int j = 0; j < up; j++)
                {
                    chord = ChordService.TransposeUp(chord);
                }
            }
        }

        return chord;
    }
}
