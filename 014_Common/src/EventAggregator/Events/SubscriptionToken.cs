namespace Common.EventAggregator.Events
{
    /// <summary>
    /// Identifies one subscription, so that it can be removed again.
    /// </summary>
    public class SubscriptionToken
    {
    }
}
