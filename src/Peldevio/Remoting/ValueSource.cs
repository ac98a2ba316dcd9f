namespace Peldevio.Remoting
{
	public enum ValueSource
	{
		Default,
		Remote,
		None,
	}
}
