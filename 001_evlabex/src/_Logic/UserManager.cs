/*
 * Subscription calls: each method opens a UserService, awaits one request and wraps the response
 * with ResultForResponse and a fixed error title and text. No state is kept between calls.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using evlabex._API.APIServices;
using evlabex._Models;

namespace evlabex._Logic
{
    /// <summary>
    /// The user's route subscriptions (route codes per center), keyed by the user's ID.
    /// </summary>
    public class UserManager : BaseManager
    {
        #region public interface

        public async Task<LogicResult<List<SDPUserRouteSubscription>>> GetUserRouteSubscriptions(string userId)
        {
            using (var service = new UserService())
            {
                var response = await service.GetUserRouteSubscriptions(userId);
                return ResultForResponse(response, "Unable to Load Subscriptions", "There was a problem loading your subscriptions. Please try again.");
            }
        }

        public async Task<LogicResult> UpdateUserRouteSubscription(SDPPOSTUserRouteSubscriptionModel model)
        {
            using (var service = new UserService())
            {
                var response = await service.PostUserRouteSubscription(model);
                // The error text is built after the request returns and reads model.Route, so it
                // names the route the user tried to subscribe to.
                return ResultForResponse(response, "Unable to Subscribe", $"There was a problem subscribing to route {model.Route}. Please try again.");
            }
        }

        /// <summary>
        /// Removal is by the numeric id of the subscription record, not by route code or center.
        /// </summary>
        public async Task<LogicResult> RemoveUserRouteSubscription(int userRouteSubscriptionId)
        {
            using (var service = new UserService())
            {
                var response = await service.DeleteUserRouteSubscription(userRouteSubscriptionId);
                return ResultForResponse(response, "Unable to Unsubscribe", "There was a problem removing this subscription. Please try again.");
            }
        }

        #endregion
    } //UserManager

} // namespace evlabex._Logic
