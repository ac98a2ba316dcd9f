/*
 * Component that chooses a per-song Translator for melody pitches and chord names; the parsers
 * treat a null translator as no translation.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class SongTranslation : MonoBehaviour
{
    public abstract class Translator
    {
        public abstract int TranslatePitch(int pitch);
        public abstract string TranslateChord(string chord);
    }

    public abstract Translator TranslatorForSong(Song song);
}
