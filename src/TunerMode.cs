/// <summary>
/// The tuner's string selection modes, by the index the tuner screen uses.
/// </summary>
public enum TunerMode {
	Manual = 0,
	Automatic = 1,
	Reference = 2
}
