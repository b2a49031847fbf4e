using System;
using Newtonsoft.Json;
using evlabex._Helpers;
using evlabex._Logic;

namespace evlabex._Models
{
    /// <summary>
    /// One stop of a route (SDPRoute.RouteStops, SDPLocation.Stop). Stop 0 is the dispatch row and
    /// 999 the return to center. Pages also build stops locally, so the text fields keep what is
    /// assigned to them and read as "" when null.
    /// </summary>
    public class SDPStop
    {
        public SDPStop()
        {

        }

        public int RouteId { get; set; }
        public int RoutePlanId { get; set; }
        public int StopNumber { get; set; }
        public string TalmemexCenterNumber { get; set; }
        public int BillTo { get; set; }
        public int ShipTo { get; set; }
        public string StopStatus { get; set; }

        /// <summary>
        /// See SDPRouteModificationTypes; 0 means the stop was not modified.
        /// </summary>
        public int RoutePlanModificationTypeId { get; set; }

        [JsonProperty("CustomerName")]
        string _customerName { get; set; }
        [JsonIgnore]
        public string CustomerName
        {
            get => _customerName.ReturnEmptyStringIfNull().CombineExcessiveSpaces();
            set => _customerName = value;
        }

        [JsonProperty("Address")]
        string _address { get; set; }
        [JsonIgnore]
        public string Address
        {
            get => _address.ReturnEmptyStringIfNull().CombineExcessiveSpaces();
            set => _address = value;
        }

        [JsonProperty("City")]
        string _city { get; set; }
        [JsonIgnore]
        public string City
        {
            get => _city.ReturnEmptyStringIfNull().CombineExcessiveSpaces();
            set => _city = value;
        }

        [JsonProperty("State")]
        string _state { get; set; }
        [JsonIgnore]
        public string State
        {
            get => _state.ReturnEmptyStringIfNull().CombineExcessiveSpaces();
            set => _state = value;
        }

        [JsonProperty("Zip")]
        string _zip { get; set; }
        [JsonIgnore]
        public string Zip
        {
            get => _zip.ReturnEmptyStringIfNull().CombineExcessiveSpaces();
            set => _zip = value;
        }

        public string Phone { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        public DateTime PlannedDeliveryDateTime { get; set; }
        public DateTime AdjustedDeliveryDateTime { get; set; }
        public DateTime TelogisArrivalDeliveryDateTime { get; set; }
        public DateTime TelogisDepartureDeliveryDateTime { get; set; }

        public int NoOrder { get; set; }
        public int OrderNumber { get; set; }

        public double Weight { get; set; }
        public double WeightCooler { get; set; }
        public double WeightFreezer { get; set; }
        public double WeightDry { get; set; }
        public double Cubes { get; set; }
        public double CubesCooler { get; set; }
        public double CubesFreezer { get; set; }
        public double CubesDry { get; set; }
        public double Cases { get; set; }
        public double CasesCooler { get; set; }
        public double CasesFreezer { get; set; }
        public double CasesDry { get; set; }

        /// <summary>
        /// Departed, then arrived, then whether the route has left the center. A time that
        /// formats as "01/01 00:00" counts as not recorded, as on the stop pages. StopStatus, when
        /// given, follows after " - ", like the sub status of a route stage.
        /// </summary>
        public string GetOverallStatus(bool routeHasDispatched)
        {
            string SubStatus = "";
            if (!StopStatus.IsStringWhitespaceOrEmpty())
                SubStatus = " - " + StopStatus;

            if (TelogisDepartureDeliveryDateTime.ToString("MM/dd HH:mm") != "01/01 00:00")
                return "Delivered" + SubStatus;
            if (TelogisArrivalDeliveryDateTime.ToString("MM/dd HH:mm") != "01/01 00:00")
                return "Arrived" + SubStatus;
            if (routeHasDispatched)
                return "In Transit" + SubStatus;
            return "Not Dispatched" + SubStatus;
        }

        /// <summary>
        /// Same test as SDPRoute.FirstModifiedStop: any nonzero modification type.
        /// </summary>
        public bool IsModified()
        {
            return RoutePlanModificationTypeId != (int)SDPRouteModificationTypes.None;
        }

        /// <summary>
        /// Tag text for the modification type; an unknown type shows no text.
        /// </summary>
        public string ModifiedTypeString()
        {
            switch ((SDPRouteModificationTypes)RoutePlanModificationTypeId)
            {
            case SDPRouteModificationTypes.Removed: return "Removed";
            case SDPRouteModificationTypes.Added: return "Added";
            case SDPRouteModificationTypes.Modified: return "Modified";
            case SDPRouteModificationTypes.MovedOut: return "Moved Out";
            case SDPRouteModificationTypes.MovedIn: return "Moved In";
            default: return "";
            }
        }

        /// <summary>
        /// Tag text for a stop flagged NoOrder that has no order number.
        /// </summary>
        public string NoOrderString()
        {
            return "No Order";
        }
    }
}
