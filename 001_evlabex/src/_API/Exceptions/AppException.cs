using System;

namespace evlabex._API.Exceptions
{
    /// <summary>
    /// Base of the app's own errors; service callbacks and catch blocks take this type.
    /// </summary>
    public class AppException : Exception
    {
        public AppException()
        {
        }

        public AppException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

} // namespace evlabex._API.Exceptions
