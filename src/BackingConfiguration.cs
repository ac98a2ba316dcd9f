public enum BackingConfiguration {
	None,
	Full,
	Bass,
	CommandedBackingBass,
	CommandedBackingNone
}
