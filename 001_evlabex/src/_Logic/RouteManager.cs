/*
 * Route loading and client-side filtering. The Get methods each open a RouteService, await one
 * call and wrap the response with ResultForResponse and user-facing error text. FilterRoutes makes
 * no request: it takes an SDPRoute list and an SDPLiteRoute list, the types those Get methods
 * return, reads the ShowCompletedRoutes preference, and returns a filtered, sorted new list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using evlabex._API.APIServices;
using evlabex._Helpers;
using evlabex._Models;

namespace evlabex._Logic
{
    public class RouteManager : BaseManager
    {
        /// <summary>
        /// RouteStage of a completed route (SDPRoute.GetNameForRouteStage).
        /// </summary>
        const int CompletedRouteStage = 6;

        #region public interface

        public async Task<LogicResult<List<SDPRoute>>> GetRoutesByUserId(string userId, string centerNumber, string startDate, string endDate)
        {
            using (var service = new RouteService())
            {
                var response = await service.GetRoutesByUserId(userId, centerNumber, startDate, endDate);
                return ResultForResponse(response, "Unable to Load Routes", "There was a problem loading your routes. Please try again.");
            }
        }

        /// <summary>
        /// Dates are passed as strings unchanged, so their format is whatever the service expects;
        /// nameNumber defaults to an empty string rather than null.
        /// </summary>
        public async Task<LogicResult<List<SDPRoute>>> GetRoutesBySearch(string centerNumber, string startDate, string endDate, string billTo, string shipTo, string nameNumber = "")
        {
            using (var service = new RouteService())
            {
                var response = await service.GetRoutesBySearch(centerNumber, startDate, endDate, billTo, shipTo, nameNumber);
                return ResultForResponse(response, "Unable to Search Routes", "There was a problem searching for routes. Please try again.");
            }
        }

        public async Task<LogicResult<SDPRoute>> GetRouteByRouteId(int routeId, int centerNumber)
        {
            using (var service = new RouteService())
            {
                var response = await service.GetRouteByRouteId(routeId, centerNumber);
                return ResultForResponse(response, "Unable to Load Route", "There was a problem loading this route. Please try again.");
            }
        }

        public async Task<LogicResult<List<SDPStop>>> GetStopsByRoutePlanId(int routePlanId, int centerNumber)
        {
            using (var service = new RouteService())
            {
                var response = await service.GetStopsByRoutePlanId(routePlanId, centerNumber);
                return ResultForResponse(response, "Unable to Load Stops", "There was a problem loading the stops for this route. Please try again.");
            }
        }

        /// <summary>
        /// The routes the current user gets alerts for. Alerts are keyed by the user's
        /// NotificationID; the ID goes along as the driver id.
        /// </summary>
        public async Task<LogicResult<List<SDPLiteRoute>>> GetRoutesSubscriberByUserId()
        {
            // A signed-in user is required: CurrentUser is read before the service is created, and
            // a null user would throw here rather than produce a failed LogicResult.
            var user = App.CredentialManager.CurrentUser;
            using (var service = new RouteService())
            {
                var response = await service.GetRoutesSubscriberByUserId(user.NotificationID, user.ID);
                return ResultForResponse(response, "Unable to Load Route Alerts", "There was a problem loading your route alerts, so they cannot be changed right now.");
            }
        }

        /// <summary>
        /// Flags the routes the user gets alerts for, then keeps only subscribed routes (when
        /// asked), drops routes without stops (when asked) and completed routes (unless Settings
        /// shows them), and sorts by route number for "ROUTENUMBER", else by dispatch time.
        /// </summary>
        public async Task<LogicResult<List<SDPRoute>>> FilterRoutes(List<SDPRoute> routes, bool onlySubscribed, bool hideEmptyRoutes, string sortBy, List<SDPLiteRoute> subscribedRoutes)
        {
            var result = new LogicResult<List<SDPRoute>>();

            try
            {
                foreach (var route in routes)
                {
                    // Flagging runs over every input route before any filter, so routes removed
                    // later are flagged too, and a null routes list throws here and is caught
                    // below.
                    route.FlagSubscribedAccordingToSubscribedList(subscribedRoutes);
                }

                // The Where and OrderBy calls below only build a deferred query, and nothing is
                // evaluated until ToList. ToList stays inside the try so that errors from the
                // predicates are caught too.
                IEnumerable<SDPRoute> filteredRoutes = routes;

                if (onlySubscribed)
                {
                    filteredRoutes = filteredRoutes.Where(r => r.IsSubscribed);
                }

                // Search results are summaries without RouteStops, so the count is used.
                if (hideEmptyRoutes)
                {
                    filteredRoutes = filteredRoutes.Where(r => r.NumberOfStops != 0);
                }

                // The preference defaults to false when never set, so completed routes are hidden
                // by default; for example, stages 2, 6 and 6 leave only the stage 2 route.
                if (!PreferencesHelper.Get(PreferenceKeys.ShowCompletedRoutes.ToString(), false))
                {
                    filteredRoutes = filteredRoutes.Where(r => r.RouteStage != CompletedRouteStage);
                }

                // The comparison is exact and case-sensitive, so any other value, including null
                // or "RouteNumber", falls back to dispatch-time order. OrderBy is stable, so
                // routes with equal keys keep their input order.
                if (sortBy == "ROUTENUMBER")
                {
                    filteredRoutes = filteredRoutes.OrderBy(r => r.RouteNumber);
                }
                else
                {
                    filteredRoutes = filteredRoutes.OrderBy(r => r.AdjustedDispatchTime);
                }

                result.Model = filteredRoutes.ToList();
                result.Successful = true;
                result.StatusCode = HttpStatusCode.OK;
            }
            catch (Exception)
            {
                // On failure Model stays null and StatusCode keeps its default value of 0, not OK.
                result.Successful = false;
                result.ErrorTitle = "Unable to Filter Routes";
                result.ErrorText = "There was a problem applying your filters. Please try again.";
            }

            return result;
        }

        #endregion
    } //RouteManager

} // namespace evlabex._Logic
