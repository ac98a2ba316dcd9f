/// <summary>
/// One recorded sound for each note, played as it is.
/// </summary>
public interface ISingleShotSoundSheet {

	void addSound (int note, float[] samples);

	void clearSounds ();

	float[] getSamples (int note);

}
