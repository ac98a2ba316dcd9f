/// <summary>
/// Recorded keys of an instrument laid one after another in one decoded sample.
/// </summary>
public interface ISoundSheet {

	IAudioDecoder decoder { get; set; }

	bool useKeyIndex { get; set; }

	int getNearestKeyIndexByNote (int note);

	float getFrequencyByKeyIndex (int keyIndex);

	float getStartPositionFromKeyIndex (int keyIndex);

	float getEndPositionFromKeyIndex (int keyIndex);

}
