using System;

namespace Peldevio.Remoting.Authentication
{
    public interface IFirebaseAuthTokenSource
    {
        void GenerateAuthToken(string uid, Action<string> onComplete, ErrorCallback onError);
    }
}
