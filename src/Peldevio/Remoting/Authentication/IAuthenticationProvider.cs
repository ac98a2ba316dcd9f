using System;

namespace Peldevio.Remoting.Authentication
{
    public interface IAuthenticationProvider : IAuthenticationResponder
    {
        Action OnAuthStateChanged { get; set; }

        void SignInWithToken(string token, Action onComplete, ErrorCallback onError);
    }
}
