/*
 * Carries one push notification preference change and builds the body for posting it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace evlabex._Models
{
    public class SDPPOSTSavePreferenceModel
    {
        public SDPPOSTSavePreferenceModel()
        {
        }

        public int PushNotificationUserPreferenceId { get; set; }
        public int PushNotificationUserPreferenceTypeId { get; set; }
        public bool PushNotificationUserPreferenceFlag { get; set; }

        /// <summary>
        /// Both IDs stay integers, but the flag is sent as text through bool.ToString, so its value
        /// is "True" or "False" with a capital letter.
        /// </summary>
        public Dictionary<string, object> JSONForModel() {
         
            return new Dictionary<string, object>() {
                { "PushNotificationUserPreferenceId", PushNotificationUserPreferenceId },
                { "PushNotificationUserPreferenceTypeId", PushNotificationUserPreferenceTypeId },
                { "PushNotificationUserPreferenceFlag", PushNotificationUserPreferenceFlag.ToString() },
            };
        }

    }
}
