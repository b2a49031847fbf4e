using System.Collections.Generic;
using System.Threading.Tasks;
using evlabex._API.APIServices;
using evlabex._Models;

namespace evlabex._Logic
{
    /// <summary>
    /// The device's push registration and the push message the app was opened from, plus the
    /// user's push preferences.
    /// </summary>
    public class PushNotificationManager : BaseManager
    {
        /// <summary>
        /// DeviceTypeId the gateway stores for Android devices (only an Android head exists).
        /// </summary>
        public const int AndroidDeviceType = 2;

        // Static, so a push taken before App is (re)built is not lost with the old manager.
        private static bool _shouldRespondToPush;
        private static int _routeId;
        private static int _stopNumber;

        #region properties

        /// <summary>
        /// The platform's push token. The platform head sets it when the push service issues one;
        /// it is static so it can be set before App exists.
        /// </summary>
        public static string DeviceToken { get; set; }

        public bool ShouldRespondToPush
        {
            get => _shouldRespondToPush;
        }

        public int RouteId
        {
            get => _routeId;
        }

        public int StopNumber
        {
            get => _stopNumber;
        }

        #endregion

        #region public interface

        /// <summary>
        /// Stores the route and stop to open from a push message. With no arguments it clears
        /// them.
        /// </summary>
        public void SetupPushResponse(bool shouldRespond = false, int routeId = 0, int stopNumber = 0)
        {
            _shouldRespondToPush = shouldRespond;
            _routeId = routeId;
            _stopNumber = stopNumber;
        }

        /// <summary>
        /// Empty until the platform has set a token.
        /// </summary>
        public string GetPushDataDeviceToken()
        {
            return DeviceToken ?? "";
        }

        public int GetPushDataDeviceType()
        {
            return AndroidDeviceType;
        }

        public async Task<LogicResult<List<SDPUserPreference>>> GetUserPreferences(string notificationId)
        {
            using (var service = new PushNotificationService())
            {
                var response = await service.GetUserPreferences(notificationId);
                return ResultForResponse(response, "Unable to Load Notification Settings", "There was a problem loading your notification settings. Please try again.");
            }
        }

        /// <summary>
        /// Saves one push preference.
        /// </summary>
        public async Task<LogicResult> SaveUserPreference(SDPPOSTSavePreferenceModel model)
        {
            using (var service = new PushNotificationService())
            {
                var response = await service.PostUserPreferences(model);
                return ResultForResponse(response, "Unable to Save Notification Setting", "There was a problem saving your notification setting. Please try again.");
            }
        }

        #endregion
    } //PushNotificationManager

} // namespace evlabex._Logic
