/*
 * What opened a purchase window: the user's own tap on a call to action, or the app.
 */
public enum TriggerType
{
    CallToAction,
    Impostor
}
