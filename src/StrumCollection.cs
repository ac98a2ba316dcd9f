using System.Collections.Generic;

// The strumming patterns songs and exercises refer to by id ("strum-<slots>-<variant>").
public class StrumCollection
{
	private static StrumCollection instance;

	private readonly Dictionary<string, Strum> idToStrum = new Dictionary<string, Strum>();

	public static StrumCollection Instance
	{
		get { return instance ?? (instance = new StrumCollection()); }
	}

	private StrumCollection()
	{
		Add("strum-none", "No Strumming", "d", "0");
		Add("strum-1-1", "Whole Notes", "d", "9");
		Add("strum-4-1", "Quarter Notes", "dddd", "9595");
		Add("strum-6-0", "Basic 6/8", "d.du.u", "904060");
		Add("strum-8-0", "Eighth Notes", "dudududu", "93739373");
		Add("strum-8-1", "Down Down-Up Up-Down-Up", "d.du.udu", "90740747");
		Add("strum-8-2", "Down Down-Up Down-Up", "d.dud.du", "90749074");
		Add("strum-8-3", "Down Down Down-Up", "d.d.d.du", "90807084");
		Add("strum-8-4", "Down-Up Up-Down-Up", "du.udu.u", "94074704");
		Add("strum-12-0", "Shuffle", "d.ud.ud.ud.u", "904904904904");
		Add("strum-12-1", "Shuffle Down Down-Up", "d..d.ud..d.u", "900804900804");
		Add("strum-16-1", "Sixteenth Notes", "dudududududududu", "9373937393739373");
		Add("strum-16-2", "Sixteenth Down-Up", "d.dud.dud.dud.du", "9074907490749074");
		Add("strum-16-3", "Sixteenth Syncopated", "d.d.du.udud.d.du", "9080740747908074");
	}

	private void Add(string id, string name, string strokes, string strokeVolumes)
	{
		idToStrum[id] = new Strum(id, name, strokes, strokeVolumes);
	}

	public Strum getStrumByID(string id)
	{
		Strum strum;
		return id != null && idToStrum.TryGetValue(id, out strum) ? strum : null;
	}
}
