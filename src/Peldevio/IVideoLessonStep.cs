namespace Peldevio
{
    public interface IVideoLessonStep : IProgressSchemeStep
    {
        string VideoId { get; }
    }
}
