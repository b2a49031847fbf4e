using System.Collections.Generic;
using evlabex._Models;

namespace evlabex._Scenes.Settings
{
    /// <summary>
    /// Binding context of the subscriptions popup: the subscriptions grouped by center.
    /// </summary>
    public class GroupedSubscriptionsViewModel
    {
        public List<SDPSubscriptionGroup> SubscriptionGroups { get; private set; }

        public GroupedSubscriptionsViewModel(List<SDPSubscriptionGroup> subscriptionGroups)
        {
            SubscriptionGroups = subscriptionGroups;
        }
    }
}
