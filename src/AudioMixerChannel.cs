using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// A channel of the external mixer: the engine's signal buffer it carries into the mixer.
/// </summary>
public class AudioMixerChannel : MonoBehaviour
{
	public AudioMixer mixer;
	public SignalBuffer input;
	public Engine engine;
}
