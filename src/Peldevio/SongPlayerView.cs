/*
 * Declares a View subclass whose Start and Update hooks do nothing.
 */
using UnityEngine;

namespace Peldevio
{
    public class SongPlayerView : View
    {
        private void Start()
        {
        }

        private void Update()
        {
        }
    }
}
