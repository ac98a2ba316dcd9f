/*
 * Declares a BasicObject subclass with no members, which FirebaseConnector instantiates during
 * initialization.
 */
using UnityEngine;

namespace Peldevio.Remoting.Core
{
    public class FirebaseRemoteConfig : BasicObject
    {
    }
}
