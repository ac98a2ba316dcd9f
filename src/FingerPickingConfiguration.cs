using System.Collections.Generic;

public class FingerPickingConfiguration
{
	public List<FingerPickingNote> notes;
	public TimeSignature timeSignature;
	public string chord;
}
