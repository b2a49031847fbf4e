/*
 * Builds the body for subscribing a user to a route.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using evlabex._Logic;

namespace evlabex._Models
{
    public class SDPPOSTSubscribeToRouteModel
    {
        public SDPPOSTSubscribeToRouteModel()
        {
        }

        public string UserId { get; set; }
        public int RouteId { get; set; }
        public string Route { get; set; }

        public Dictionary<string, object> JSONForModel() {
            
            // Stop is always sent as 0, and ApplicationTypeId is always the integer value of
            // ApplicationTypes.EvlaBex. Only the user and route come from the properties.
            return new Dictionary<string, object>() {
                { "UserId", UserId },
                { "RouteId", RouteId },
                { "Route", Route },
                { "Stop", 0 },
                { "ApplicationTypeId", (int)ApplicationTypes.EvlaBex },
            };
        }
    }
}
