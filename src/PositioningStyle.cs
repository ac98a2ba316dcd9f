/*
 * How the diagram places its marks along the x axis: by index, relative to the range, or at
 * absolute values.
 */
public enum PositioningStyle
{
    index,
    relative,
    absolute
}
