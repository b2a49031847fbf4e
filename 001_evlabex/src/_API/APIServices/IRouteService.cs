/*
 * Declares disposable async route queries: list all centers, fetch routes by user or by search
 * filters between start and end dates given as strings, fetch one route or its stops by integer id
 * and center, and list lite routes for a user and driver.
 */
using evlabex._Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace evlabex._API.APIServices
{
    public interface IRouteService : IDisposable
    {
        Task<ServiceResponse<List<SDPCenter>>> GetAllCenters();

        Task<ServiceResponse<List<SDPRoute>>> GetRoutesByUserId(string userId, string centerNumber, string startDate, string endDate);

        /// <summary>
        /// nameNumber is optional, so callers that omit it pass an empty string.
        /// </summary>
        Task<ServiceResponse<List<SDPRoute>>> GetRoutesBySearch(string centerNumber, string startDate, string endDate, string billTo, string shipTo, string nameNumber = "");

        /// <summary>
        /// Route and center are integers here, unlike the string center numbers the list queries
        /// take.
        /// </summary>
        Task<ServiceResponse<SDPRoute>> GetRouteByRouteId(int routeId, int centerNumber);

        Task<ServiceResponse<List<SDPLiteRoute>>> GetRoutesSubscriberByUserId(string userId, string driverId);

        Task<ServiceResponse<List<SDPStop>>> GetStopsByRoutePlanId(int routePlanId, int centerNumber);
    }
}
