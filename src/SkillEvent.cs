// None is the event of a played song; the others are reported by their own screens.
public enum SkillEvent
{
	None,
	WatchedMelnovelIntro,
	WatchedMelnovelChordVideo
}
