/*
 * An overlay that ends itself when OverlayController dismisses it.
 */
public interface IOverlay
{
    void Dismiss();
}
