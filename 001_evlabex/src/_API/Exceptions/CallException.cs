using System;

namespace evlabex._API.Exceptions
{
    /// <summary>
    /// A call to the server failed; the inner exception holds the cause.
    /// </summary>
    public class CallException : AppException
    {
        public CallException()
        {
        }

        public CallException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

} // namespace evlabex._API.Exceptions
