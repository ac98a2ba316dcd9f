// Stand-in for AVPro Video: the UI component that shows the player's frames; nothing is drawn here.
using UnityEngine.UI;

namespace RenderHeads.Media.AVProVideo
{
	public class DisplayUGUI : MaskableGraphic
	{
	}
}
