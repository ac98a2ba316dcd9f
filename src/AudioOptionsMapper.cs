/*
 * Holds an inspector-editable table of audio options, each with an identifier, a display name and
 * a list of choices. Callers look options up by identifier through a static Instance that Awake
 * sets.
 */
using UnityEngine;

public class AudioOptionsMapper : MonoBehaviour
{
    [System.Serializable]
    public struct AudioOption
    {
        public string optionIdentifier;
        public string optionUIName;
        public string[] choices;

        public AudioOption(string opId, string opName, string[] cs)
        {
            this.optionIdentifier = opId;
            this.optionUIName = opName;
            this.choices = cs;
        }
    }

    /// <summary>
    /// Default table of three identifiers with empty display names and no choices; whatever the
    /// inspector serializes replaces it.
    /// </summary>
    public AudioOptionsMapper.AudioOption[] audioOptions = new AudioOptionsMapper.AudioOption[] {
        new AudioOptionsMapper.AudioOption("percussion_option", string.Empty, new string[]{}),
        new AudioOptionsMapper.AudioOption("guitar_option", string.Empty, new string [] {}),
        new AudioOptionsMapper.AudioOption("vocal_option", string.Empty, new string [] {})
    };

    private static AudioOptionsMapper _instance;
    public static AudioOptionsMapper Instance
    {
        get
        {
            return AudioOptionsMapper._instance;
        }
    }

    private void Awake()
    {
        // Instance stays null until a mapper wakes, and the last one to wake replaces any earlier
        // one.
        AudioOptionsMapper._instance = this.GetComponent<AudioOptionsMapper>();
    }

    public AudioOptionsMapper.AudioOption GetAudioOptionFor(string optionIdentifier)
    {
        AudioOptionsMapper.AudioOption option;

        // With no match the caller gets this default struct, whose identifier, display name and
        // choices are all null.
        option = new AudioOption();

        foreach (AudioOptionsMapper.AudioOption op in this.audioOptions)
        {
            if (op.optionIdentifier == optionIdentifier)
            {
                option = op;
                break;
            }
        }

        return option;
    }
}
