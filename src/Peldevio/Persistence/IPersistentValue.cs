namespace Peldevio.Persistence
{
	public interface IPersistentValue<T>
	{
		string Key { get; }

		T Value { get; set; }

		bool Exists { get; }
	}
}
