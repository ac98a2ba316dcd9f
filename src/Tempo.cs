public class Tempo
{
	public float bpm;
	public uint beats; // the song's length in measures

	public Tempo(float bpm, uint beats)
	{
		this.bpm = bpm;
		this.beats = beats;
	}
}
