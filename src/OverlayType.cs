/*
 * The kinds of overlay OverlayController shows; the first three index its prefab list.
 */
public enum OverlayType
{
    Standard,
    Input,
    Progress,
    Loading
}
