using System.Collections.Generic;

namespace evlabex._Models
{
    /// <summary>
    /// The route subscriptions of one center, as one group of a grouped CollectionView; the group
    /// header binds to CenterName.
    /// </summary>
    public class SDPSubscriptionGroup : List<SDPUserRouteSubscription>
    {
        public string CenterName { get; private set; }

        public SDPSubscriptionGroup(string centerName, List<SDPUserRouteSubscription> subscriptions) : base(subscriptions)
        {
            CenterName = centerName;
        }
    }
}
