/*
 * The base shape of an activity result, which carries a timestamp.
 */
using System;

namespace Peldevio
{
    public interface IActivityResult
    {
        DateTime Timestamp { get; }
    }
}
