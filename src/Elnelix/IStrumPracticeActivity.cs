namespace Elnelix
{
    public interface IStrumPracticeActivity : IActivity
    {
    }
}
