/*
 * A UI widget that shows and hides itself with an animation.
 */
public interface IAnimatedUIComponent
{
    void Show();

    void Hide();
}
