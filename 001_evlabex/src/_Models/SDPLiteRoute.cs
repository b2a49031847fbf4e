/*
 * Pairs a route ID with its route plan ID. SDPRoute matches subscriptions on RouteId alone.
 */
namespace evlabex._Models
{
    public class SDPLiteRoute
    {
        public SDPLiteRoute()
        {
        }

        public int RouteId { get; set; }
        public int RoutePlanId { get; set; }
    }
}
