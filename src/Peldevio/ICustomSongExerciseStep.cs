namespace Peldevio
{
    public interface ICustomSongExerciseStep : IProgressSchemeStep
    {
        string Id { get; }
    }
}
