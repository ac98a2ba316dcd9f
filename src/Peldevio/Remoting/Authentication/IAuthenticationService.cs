using System;

namespace Peldevio.Remoting.Authentication
{
    public interface IAuthenticationService : IAuthenticationResponder
    {
        IUserIdentityConnector UserIdentity { get; set; }

        void Authenticate(string uid, Action onComplete, ErrorCallback onError);
    }
}
