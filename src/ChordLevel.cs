public enum ChordLevel
{
	Easy,
	Medium,
	Hard,
	Advanced
}
