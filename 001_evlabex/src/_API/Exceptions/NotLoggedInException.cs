using System;

namespace evlabex._API.Exceptions
{
    /// <summary>
    /// The server no longer accepts the current token and the user has to log in again.
    /// </summary>
    public class NotLoggedInException : AppException
    {
        public NotLoggedInException()
        {
        }
    }

} // namespace evlabex._API.Exceptions
