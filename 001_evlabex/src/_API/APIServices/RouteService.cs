using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using evlabex._API.Authentication;
using evlabex._Models;

namespace evlabex._API.APIServices
{
    /// <summary>
    /// Centers, routes, stops and the push route alerts. Query values are appended to the URL
    /// templates as the gateway expects them.
    /// </summary>
    public class RouteService : BaseService, IRouteService
    {
        #region constructor

        public RouteService(HttpClient httpClient, HttpClient tokenClient, HttpClient retryClient, ICrossConnectivityWrapper connectivity)
            : base(httpClient, tokenClient, retryClient, connectivity)
        {
        }

        public RouteService(HttpClient httpClient, ICrossConnectivityWrapper connectivity)
            : base(httpClient, connectivity)
        {
        }

        public RouteService()
            : base()
        {
        }

        #endregion

        public async Task<ServiceResponse<List<SDPCenter>>> GetAllCenters()
        {
            var url = UrlStringForCall("GetCenters");
            var result = await GetRequest<List<SDPCenter>>(url);

            return result;
        }

        public async Task<ServiceResponse<List<SDPRoute>>> GetRoutesByUserId(string userId, string centerNumber, string startDate, string endDate)
        {
            var url = UrlStringForCall("MyRoutes", userId);
            url = url + "?" + QueryStringBuilder.Join(
                ("centerNumber", centerNumber),
                ("startDate", startDate),
                ("endDate", endDate));
            var result = await GetRequest<List<SDPRoute>>(url);

            return result;
        }

        /// <summary>
        /// Null or empty values are left out of the query, so they do not narrow the search.
        /// </summary>
        public async Task<ServiceResponse<List<SDPRoute>>> GetRoutesBySearch(string centerNumber, string startDate, string endDate, string billTo, string shipTo, string nameNumber = "")
        {
            var url = UrlStringForCall("RouteSearch");
            url = url + QueryStringBuilder.Join(
                ("centerNumber", centerNumber),
                ("startDate", startDate),
                ("endDate", endDate),
                ("billTo", billTo),
                ("shipTo", shipTo),
                ("nameNumber", nameNumber));
            var result = await GetRequest<List<SDPRoute>>(url);

            return result;
        }

        /// <summary>
        /// A center number of 0 finds the route at any center.
        /// </summary>
        public async Task<ServiceResponse<SDPRoute>> GetRouteByRouteId(int routeId, int centerNumber)
        {
            var url = UrlStringForCall("GetRouteDetails", routeId.ToString()) + "?centerNumber=" + centerNumber;
            var result = await GetRequest<SDPRoute>(url);

            return result;
        }

        /// <summary>
        /// The template already holds "?userId=", so the driver id is appended with '&'.
        /// </summary>
        public async Task<ServiceResponse<List<SDPLiteRoute>>> GetRoutesSubscriberByUserId(string userId, string driverId)
        {
            var url = UrlStringForCall("GetSubscribedRoutes", userId) + "&driverId=" + driverId;
            var result = await GetRequest<List<SDPLiteRoute>>(url);

            return result;
        }

        public async Task<ServiceResponse<List<SDPStop>>> GetStopsByRoutePlanId(int routePlanId, int centerNumber)
        {
            var url = UrlStringForCall("GetStopDetails") + routePlanId + "?centerNumber=" + centerNumber;
            var result = await GetRequest<List<SDPStop>>(url);

            return result;
        }
    } //RouteService

} // namespace evlabex._API.APIServices
