/*
 * Why and from where a purchase window was opened, for the purchase analytics.
 */
using System;

[Serializable]
public class PurchaseWindowContext
{
    public TriggerType triggerType;
    public string triggerSource;
}
