/*
 * A state whose Enter override does nothing.
 */
using Peldevio.Remoting;
using UnityEngine;

public class DeepLinkBranding : StateBehaviour
{
    public override void Enter()
    {
    }
}
