/*
 * Declares a disposable async service that reads user preferences for a notification id and posts
 * a preference model, reporting the result as a wrapped bool.
 */
using evlabex._Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace evlabex._API.APIServices
{
    public interface IPushNotificationService : IDisposable
    {
        Task<ServiceResponse<List<SDPUserPreference>>> GetUserPreferences(string notificationId);

        Task<ServiceResponse<bool>> PostUserPreferences(SDPPOSTSavePreferenceModel model);
    }
}
