namespace Peldevio
{
    public interface IStageStep : IProgressSchemeStep
    {
    }
}
