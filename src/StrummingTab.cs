/*
 * The strumming overlay of the song player: the finger-picking tab for the song's strum pattern.
 */
public class StrummingTab : FingerPickingTab
{
}
