using Peldevio.Remoting.Persistence;

namespace Peldevio.Remoting
{
	public interface IProfileStorageConnector : IConnector
	{
		IProfileStorageService ProfileStorage { get; }
	}
}
