/*
 * Carries a user's subscription to a route by center number and route text, with the application
 * type as a plain integer.
 */
using Newtonsoft.Json;

namespace evlabex._Models
{
    public class SDPPOSTUserRouteSubscriptionModel
    {
        public SDPPOSTUserRouteSubscriptionModel()
        {
        }

        public string UserId { get; set; }
        public int TalmemexCenterNo { get; set; }
        public string Route { get; set; }
        public int ApplicationTypeId { get; set; }
    }
}
