/*
 * Enumerates push-notification preference types, numbered from 1, for route auto-subscription and
 * stop or personnel updates.
 */
namespace evlabex._Models
{
    public enum PushNotificationUserPreferenceTypes
    {
        AutomaticSubscriptionToRoutesAssignedToDriver = 1,
        SendUserUdatesWhenStopsAreAddedRemovedAdjusted = 2,
        SendUserUpdatesWhenThereIsAPersonnelChange = 3
    }
}
