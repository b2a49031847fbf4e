/*
 * Holds one push notification as shown in an inbox, using public fields. It records the delivery
 * attempt count, result type and acknowledged flag, plus a tag naming the route plan, route and
 * stop it points to.
 */
using System;
namespace evlabex._Models
{
    public class SDPInboxItem
    {
        public string PushNotificationMessageUserEntityId;
        public int PushAttempts;
        public string PushNotificationMessageId;
        public string Title;
        public string Body;
        public SDPInboxItemTag Tag;
        public int DeviceTypeId;
        public int PushNotificationResultTypeId;
        public string ApplicationUserId;
        public bool Acknowledged;
        public DateTime LastUpdatedDate;

        public SDPInboxItem()
        {
        }
    }

    public class SDPInboxItemTag {
        public string RoutePlanId;
        public string RouteId;
        public string Route;
        public string StopNumber;
    }
}
