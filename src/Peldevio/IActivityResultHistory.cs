/*
 * A read-only sequence of activity results with a callback that receives the changed history.
 */
using System;
using System.Collections.Generic;

namespace Peldevio
{
    public interface IActivityResultHistory :IEnumerable<IActivityResult>, System.Collections.IEnumerable
    {
        Action<IActivityResultHistory> OnChanged { get; set; }
    }
}
