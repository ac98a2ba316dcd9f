public enum PercussionConfiguration {
	Drums,
	Claps,
	Metronome
}
