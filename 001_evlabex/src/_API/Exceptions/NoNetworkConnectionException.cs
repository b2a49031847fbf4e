using System;

namespace evlabex._API.Exceptions
{
    /// <summary>
    /// Thrown before a call when the device reports no network connection.
    /// </summary>
    public class NoNetworkConnectionException : AppException
    {
        public NoNetworkConnectionException()
        {
        }
    }

} // namespace evlabex._API.Exceptions
