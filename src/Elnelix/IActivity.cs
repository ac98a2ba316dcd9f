namespace Elnelix
{
    public interface IActivity
    {
        string Title { get; }
        string Description { get; }

        void Perform();
    }
}
