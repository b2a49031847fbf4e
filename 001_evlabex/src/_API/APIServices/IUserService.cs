/*
 * Declares a disposable async service that lists a user's route subscriptions, adds one from a
 * model and deletes one by integer id, with both writes returning a wrapped bool.
 */
using evlabex._Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace evlabex._API.APIServices
{
    public interface IUserService : IDisposable
    {
        Task<ServiceResponse<List<SDPUserRouteSubscription>>> GetUserRouteSubscriptions(string userId);

        Task<ServiceResponse<bool>> PostUserRouteSubscription(SDPPOSTUserRouteSubscriptionModel model);

        Task<ServiceResponse<bool>> DeleteUserRouteSubscription(int id);
    }
}
