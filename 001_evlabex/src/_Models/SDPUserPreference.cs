namespace evlabex._Models
{
    /// <summary>
    /// One push notification preference of a user, as listed by GetSettingsForUser.
    /// </summary>
    public class SDPUserPreference
    {
        public SDPUserPreference()
        {
        }

        public int PushNotificationUserPreferenceId { get; set; }
        public PushNotificationUserPreferenceTypes PushNotificationUserPreferenceTypeId { get; set; }
        public bool PushNotificationUserPreferenceFlag { get; set; }

        /// <summary>
        /// The label shown next to the preference's switch in Settings.
        /// </summary>
        public string GetNameForPreference()
        {
            switch (PushNotificationUserPreferenceTypeId)
            {
                case PushNotificationUserPreferenceTypes.AutomaticSubscriptionToRoutesAssignedToDriver:
                    return "Automatically get alerts for routes assigned to me";
                case PushNotificationUserPreferenceTypes.SendUserUdatesWhenStopsAreAddedRemovedAdjusted:
                    return "Alert me when stops are added, removed or adjusted";
                case PushNotificationUserPreferenceTypes.SendUserUpdatesWhenThereIsAPersonnelChange:
                    return "Alert me when there is a personnel change";
                default:
                    return "";
            }
        }
    }
}
