public class FingerPickingNote
{
	public int stringIndex;
	public int fretIndex;
	public float duration; // in measures
	public string fingering;
}
