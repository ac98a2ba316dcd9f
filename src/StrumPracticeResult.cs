// The outcome of a strumming exercise.
public class StrumPracticeResult
{
	public interface IResult
	{
	}
}
