// A strumming pattern for one measure: a stroke per slot ('d' down, 'u' up, '.' none) and a
// volume digit '0'-'9' per slot.
public class Strum
{
	public string ID;
	public string name;
	public string strokes;
	public string strokeVolumes;

	public Strum(string id, string name, string strokes, string strokeVolumes)
	{
		ID = id;
		this.name = name;
		this.strokes = strokes;
		this.strokeVolumes = strokeVolumes;
	}

	public override string ToString()
	{
		return ID;
	}
}
