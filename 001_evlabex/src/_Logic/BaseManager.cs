using System.Net;
using evlabex._API.APIServices;
using evlabex._API.Authentication;
using evlabex._API.Exceptions;

namespace evlabex._Logic
{
    /// <summary>
    /// Shared by the managers that call the gateway: turns a service response into the result
    /// the pages read.
    /// </summary>
    public abstract class BaseManager
    {
        #region Protected Methods
        /// <summary>
        /// Success means no Error (and, for bool models, a true Model); it always reports
        /// StatusCode OK, because the services leave StatusCode unset on success. A failure keeps
        /// the service's status code and shows the given title and text, never the raw Error.
        /// Exception is added for the cases ErrorHandler knows: offline and 401. The title and
        /// text stay set with it, since several pages show both alerts.
        /// </summary>
        protected LogicResult<T> ResultForResponse<T>(ServiceResponse<T> response, string errorTitle, string errorText)
        {
            var result = new LogicResult<T>
            {
                Model = response.Model,
                Successful = response.Error == null && (!(response.Model is bool) || (bool)(object)response.Model)
            };

            if (result.Successful)
            {
                result.StatusCode = HttpStatusCode.OK;
                return result;
            }

            result.StatusCode = response.StatusCode;
            result.ErrorTitle = errorTitle;
            result.ErrorText = errorText;

            // The services report being offline as a 500, so connectivity is checked here.
            using (var connectivity = new CrossConnectivityWrapper())
            {
                if (!connectivity.Current.IsConnected)
                {
                    result.Exception = new NoNetworkConnectionException();
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    result.Exception = new NotLoggedInException();
                }
            }

            return result;
        }
        #endregion
    } //BaseManager

} // namespace evlabex._Logic
