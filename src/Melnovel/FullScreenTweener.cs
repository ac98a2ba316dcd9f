/*
 * Hides a configured set of widgets to enter full screen and shows them again to exit it.
 */
using Peldevio;
using UnityEngine;

namespace Melnovel
{
    public class FullScreenTweener : BasicBehaviour
    {
        [SerializeField] HideableUIWidget[] hiddenComponents;

        public void EnterFullScreen()
        {
            foreach(var widget in hiddenComponents)
            {
                widget.Hide();
            }
        }

        public void ExitFullScreen()
        {
            foreach(var widget in hiddenComponents)
            {
                widget.Show();
            }
        }
    }
}
