/*
 * A user identity with a uid, an email and a registered flag, comparable with other identities.
 */
using System;

namespace Peldevio.Remoting.Authentication
{
    public interface IUserIdentity : IEquatable<IUserIdentity>
    {
        string Uid { get; }
        string Email { get; }
        bool IsRegistered { get; }
    }
}
