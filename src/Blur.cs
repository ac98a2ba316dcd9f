/*
 * A screen blur behind popups that can be switched on and off.
 */
public class Blur : ScreenBlur
{
    public void Toggle(bool show)
    {
        if (show)
        {
            Show();
        }
        else
        {
            Hide();
        }
    }
}
