namespace Peldevio.Remoting.Analytics
{
	public interface IAnalyticsLoggableView
	{
		string Name { get; }

		string Type { get; }
	}
}
