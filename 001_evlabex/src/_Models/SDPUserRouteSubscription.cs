namespace evlabex._Models
{
    /// <summary>
    /// A user's subscription to a route code at a center, as listed by GetUserRouteSubscriptions.
    /// </summary>
    public class SDPUserRouteSubscription
    {
        public SDPUserRouteSubscription()
        {
        }

        public int UserRouteSubscriptionId { get; set; }
        public string UserId { get; set; }
        public int TalmemexCenterNo { get; set; }
        public string Route { get; set; }
        public int ApplicationTypeId { get; set; }
    }
}
