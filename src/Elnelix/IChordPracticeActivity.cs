namespace Elnelix
{
    public interface IChordPracticeActivity : IActivity
    {
        string Chord { get; }
    }
}
