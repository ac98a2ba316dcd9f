/*
 * The side a screen slides in from, or a cross-fade in or out, for AnimateScreenTransition.
 */
public enum TransitionDirection
{
    FROM_LEFT,
    FROM_RIGHT,
    FROM_UP,
    FROM_DOWN,
    CROSSFADE_ON,
    CROSSFADE_OFF
}
