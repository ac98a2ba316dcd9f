public enum SongSkillParameter
{
	None,
	Chord,
	Genre,
	Time
}
