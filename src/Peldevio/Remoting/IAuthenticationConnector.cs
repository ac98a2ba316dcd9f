using Peldevio.Remoting.Authentication;

namespace Peldevio.Remoting
{
	public interface IAuthenticationConnector : IConnector
	{
		IAuthenticationService Authentication { get; }
	}
}
