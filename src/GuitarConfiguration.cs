public enum GuitarConfiguration {
	None,
	Strum,
	Backing6String,
	Backing12String
}
