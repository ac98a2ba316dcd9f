/*
 * A remoting service is started with Begin, which takes a completion callback and an ErrorCallback
 * that receives an AggregateException.
 */
using System;

namespace Peldevio.Remoting.Core
{
    public delegate void ErrorCallback(AggregateException exception);

    public interface IRemotingService
    {
        void Begin(Action onComplete, ErrorCallback onError);
    }
}
