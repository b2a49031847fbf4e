/*
 * Reads and saves a user's notification preferences on the gateway. The read hands the
 * notification id to UrlStringForCall and returns the list from GetRequest. The save posts the
 * whole preference model and returns the bool from PostRequest.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using evlabex._API.Authentication;
using evlabex._Models;

namespace evlabex._API.APIServices
{
    public class PushNotificationService : BaseService, IPushNotificationService
    {
        #region constructor

        public PushNotificationService(HttpClient httpClient, HttpClient tokenClient, HttpClient retryClient, ICrossConnectivityWrapper connectivity)
            : base(httpClient, tokenClient, retryClient, connectivity)
        {
        }

        public PushNotificationService(HttpClient httpClient, ICrossConnectivityWrapper connectivity)
            : base(httpClient, connectivity)
        {
        }

        public PushNotificationService()
            : base()
        {
        }

        #endregion

        public async Task<ServiceResponse<List<SDPUserPreference>>> GetUserPreferences(string notificationId)
        {
            // CredentialManager sets the notification id to the login ID for drivers and to the
            // gateway's NotificationID for staff, so the caller must pass that value, not the user
            // ID.
            var url = UrlStringForCall("GetSettingsForUser", notificationId);
            var result = await GetRequest<List<SDPUserPreference>>(url);

            return result;
        }

        /// <summary>
        /// The model is serialised as it is, so the flag travels as a JSON bool.
        /// </summary>
        public async Task<ServiceResponse<bool>> PostUserPreferences(SDPPOSTSavePreferenceModel model)
        {
            var url = UrlStringForCall("UpdateSettingsForUser");
            // A false Model is treated as a failure by BaseManager.ResultForResponse, even with no
            // Error.
            var result = await PostRequest<SDPPOSTSavePreferenceModel, bool>(url, model);

            return result;
        }
    } //PushNotificationService

} // namespace evlabex._API.APIServices
