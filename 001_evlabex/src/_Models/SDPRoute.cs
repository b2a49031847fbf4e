/*
 * Models a delivery route read from JSON, with crew names, dispatch and arrival times, load
 * totals, stage and stops, plus search and display helpers. String fields are filled through
 * private properties that carry the JSON names. The public getters return those values passed
 * through ReturnEmptyStringIfNull, and the public setters discard anything assigned. Search, stage
 * label and helper text all read those getters.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using evlabex._Helpers;
using evlabex._Logic;
using System.Linq;

namespace evlabex._Models
{
    public class SDPRoute
    {
        public SDPRoute()
        {

        }

        public int RouteId { get; set; }
        public string TalmemexCenterNo { get; set; }

        [JsonProperty("RouteName")]
        string _routeName { get; set; }
        [JsonIgnore]
        public string RouteName
        {
            // Only RouteName also collapses extra spaces. The other wrapped strings pass through
            // the null helper alone.
            get => _routeName.ReturnEmptyStringIfNull().CombineExcessiveSpaces();
            // The setter is empty, so assigning RouteName has no effect, and only JSON
            // deserialization into _routeName changes the value. The same holds for every wrapped
            // string below.
            set{}
        }

        [JsonProperty("RouteNumber")]
        string _routeNumber { get; set; }
        [JsonIgnore]
        public string RouteNumber
        {
            get => _routeNumber.ReturnEmptyStringIfNull();
            set { }
        }

        public DateTime AdjustedDispatchTime { get; set; }
        public DateTime PlannedDispatchTime { get; set; }
        public DateTime ScheduledDispatchTime { get; set; }

        public DateTime TelogisArrivalDeliveryDateTime { get; set; }
        public DateTime TelogisDepartureDeliveryDateTime { get; set; }

        [JsonProperty("AssignedDriverName")]
        string _assignedDriverName { get; set; }
        [JsonIgnore]
        public string AssignedDriverName
        {
            get => _assignedDriverName.ReturnEmptyStringIfNull();
            set { }
        }

        [JsonProperty("SecondaryDriverName")]
        string _secondaryDriverName { get; set; }
        [JsonIgnore]
        public string SecondaryDriverName
        {
            get => _secondaryDriverName.ReturnEmptyStringIfNull();
            set { }
        }

        [JsonProperty("AssignedDriverEmployeeId")]
        string _assignedDriverEmployeeId { get; set; }
        [JsonIgnore]
        public string AssignedDriverEmployeeId
        {
            get => _assignedDriverEmployeeId.ReturnEmptyStringIfNull();
            set { }
        }

        [JsonProperty("AssignedHelperEmployeeId")]
        string _assignedHelperEmployeeId { get; set; }
        [JsonIgnore]
        public string AssignedHelperEmployeeId
        {
            get => _assignedHelperEmployeeId.ReturnEmptyStringIfNull();
            set { }
        }

        [JsonProperty("AssignedHelperName")]
        string _helperName { get; set; }
        [JsonIgnore]
        public string AssignedHelperName
        {
            get => _helperName.ReturnEmptyStringIfNull();
            set { }
        }

        public int NumberOfStops { get; set; }

        public float TotalWeight { get; set; }
        public float TotalCases { get; set; }
        public float TotalCubes { get; set; }

        public int RouteStage { get; set; }
        public string RouteStageStatus { get; set; }
        public int RouteStageStatusPercent { get; set; }

        public bool HasDispatched { get; set; }
        public bool RouteWasModified { get; set; }

        [JsonProperty("TrailerNumber")]
        string _trailerNumber { get; set; }
        [JsonIgnore]
        public string TrailerNumber
        {
            get => _trailerNumber.ReturnEmptyStringIfNull();
            set { }
        }

        /// <summary>
        /// Keeps every stop as received, including removed or moved-out ones. FirstModifiedStop
        /// reads this full list.
        /// </summary>
        [JsonProperty("RouteStops")]
        public List<SDPStop> RouteStops { get; set; }
        [JsonIgnore]
        public List<SDPStop> NonRemovedRouteStops
        {
            // Builds a fresh list on each access. It leaves out stops whose modification type is
            // Removed or MovedOut and keeps stops with any other type.
            get => RouteStops.Where(s => s.RoutePlanModificationTypeId != (int)SDPRouteModificationTypes.Removed && s.RoutePlanModificationTypeId != (int)SDPRouteModificationTypes.MovedOut).ToList();
        }

        [JsonIgnore]
        public bool IsSubscribed;

        public string GetNameForRouteStage() {
            string SubStatus = "";
            // The status suffix is added for every stage except 4, which formats its status
            // itself. For stage 5 with status "Late", the label is "Delivering - Late".
            if (!RouteStageStatus.IsStringWhitespaceOrEmpty() && RouteStage != 4)
                SubStatus = " - " + RouteStageStatus;

            switch(RouteStage) {
            case 1: return "Accepting Orders" + SubStatus;
            case 2: return "CS Review" + SubStatus;
            case 3: return "Trans Review" + SubStatus;
            case 4: 
                if (!String.IsNullOrEmpty(RouteStageStatus))
                {
                    // Splits the status on '/' and trims each side, so "A / B" becomes "Pick A /
                    // Load B".
                    var LoadParts = RouteStageStatus.Split('/');
                    return "Pick " + LoadParts[0].Trim() + " / Load " + LoadParts[1].Trim();
                }
                return "Pick/Load";
            case 5: return "Delivering" + SubStatus;
            case 6: return "Completed" + SubStatus;
            case 7: return "Invoiced" + SubStatus;
            case 8: return "Dispatched" + SubStatus;
            case 9: return "Returning" + SubStatus;
            default: return "";
            }

        }

        public bool NameNumberSearchDoesApply(string QueryString) {
            // A null query matches every route. An empty one does too, because every string
            // contains the empty string.
            if (QueryString == null)
                return true;
            
            // Both sides are upper-cased with the current culture, which makes the match
            // case-insensitive. For example, "rt 5" matches a route named "RT 5 North".
            QueryString = QueryString.ToUpper();

            bool InNameSearch = RouteName.ToUpper().Contains(QueryString);
            bool InNumberSearch = RouteNumber.ToUpper().Contains(QueryString);

            return InNameSearch || InNumberSearch;
        }

        /// <summary>
        /// Extends the name and number match to the assigned driver, secondary driver and helper
        /// names. The route matches when any one of them contains the query.
        /// </summary>
        public bool SearchDoesApply(string QueryString)
        {

            if (QueryString == null)
                return true;
            
            QueryString = QueryString.ToUpper();

            bool InNameSearch = RouteName.ToUpper().Contains(QueryString);
            bool InNumberSearch = RouteNumber.ToUpper().Contains(QueryString);
            bool InDriverNameSearch = AssignedDriverName.ToUpper().Contains(QueryString);
            bool InSecondaryDriverNameSearch = SecondaryDriverName.ToUpper().Contains(QueryString);
            bool InHelperNameSearch = AssignedHelperName.ToUpper().Contains(QueryString);

            return 
                InNameSearch || 
                InNumberSearch || 
                InDriverNameSearch || 
                InSecondaryDriverNameSearch || 
                InHelperNameSearch;
        }

        public SDPStop FirstModifiedStop() {
            // Returns the first stop, in received order, whose modification type is not None. It
            // returns the default value when every stop is unmodified or the list is empty.
            return RouteStops.FirstOrDefault(s => s.RoutePlanModificationTypeId != (int)SDPRouteModificationTypes.None);
        } 

        public string AssignedHelperOrSecondaryDriver() {
            // A secondary driver wins over a helper, so a route with both shows only the secondary
            // driver. Names that IsStringWhitespaceOrEmpty accepts count as absent.
            if (!SecondaryDriverName.IsStringWhitespaceOrEmpty())
                return "Secondary Driver: " + SecondaryDriverName;
            else if(!AssignedHelperName.IsStringWhitespaceOrEmpty())
                return "Assigned Helper: " + AssignedHelperName;
            else
                return "";
            
        }

        public void FlagSubscribedAccordingToSubscribedList(List<SDPLiteRoute> subscribedRoutes)
        {
            // Stops at the first matching RouteId and never clears the flag, so a route already
            // flagged stays subscribed even if the new list lacks it.
            for (int i = 0; i < subscribedRoutes.Count; i++)
            {
                if (subscribedRoutes[i].RouteId == RouteId)
                {
                    IsSubscribed = true;
                    return;
                }
            }
        }

    }
}
