/*
 * Lists, adds and removes a user's route subscriptions on the gateway. Ids go into the URL through
 * UrlStringForCall, while the add posts a model. Both write calls return a bool, and
 * BaseManager.ResultForResponse counts a false value as a failure.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using evlabex._API.Authentication;
using evlabex._Models;

namespace evlabex._API.APIServices
{
    public class UserService : BaseService, IUserService
    {
        #region constructor

        public UserService(HttpClient httpClient, HttpClient tokenClient, HttpClient retryClient, ICrossConnectivityWrapper connectivity)
            : base(httpClient, tokenClient, retryClient, connectivity)
        {
        }

        public UserService(HttpClient httpClient, ICrossConnectivityWrapper connectivity)
            : base(httpClient, connectivity)
        {
        }

        public UserService()
            : base()
        {
        }

        #endregion

        public async Task<ServiceResponse<List<SDPUserRouteSubscription>>> GetUserRouteSubscriptions(string userId)
        {
            // An empty list in Model is still a success for ResultForResponse, since only bool
            // models are checked for their value.
            var url = UrlStringForCall("GetUserRouteSubscriptions", userId);
            var result = await GetRequest<List<SDPUserRouteSubscription>>(url);

            return result;
        }

        public async Task<ServiceResponse<bool>> PostUserRouteSubscription(SDPPOSTUserRouteSubscriptionModel model)
        {
            var url = UrlStringForCall("AddUserRouteSubscription");
            var result = await PostRequest<SDPPOSTUserRouteSubscriptionModel, bool>(url, model);

            return result;
        }

        public async Task<ServiceResponse<bool>> DeleteUserRouteSubscription(int id)
        {
            // DeleteRequest takes only the URL, so the id placed in it here is all that picks the
            // record to remove.
            var url = UrlStringForCall("RemoveUserRouteSubscription", id.ToString());
            var result = await DeleteRequest<bool>(url);

            return result;
        }
    } //UserService

} // namespace evlabex._API.APIServices
