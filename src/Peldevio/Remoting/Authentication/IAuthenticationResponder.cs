using System;

namespace Peldevio.Remoting.Authentication
{
    public interface IAuthenticationResponder
    {
        void RegisterWithEmailAndPassword(string email, string password, Action onComplete, ErrorCallback onError);

        void SignInWithEmailAndPassword(string email, string password, Action onComplete, ErrorCallback onError);

        void SignOut(Action onComplete, ErrorCallback onError);
    }
}
