using System;
using System.Net;

namespace evlabex._Logic
{
    /// <summary>
    /// What a manager hands back to a page. ErrorTitle and ErrorText are shown to the user, and
    /// Exception, when set, goes to ErrorHandler.ErrorAlert.
    /// </summary>
    public class LogicResult
    {
        public bool Successful { get; set; }

        public Exception Exception { get; set; }

        public string ErrorTitle { get; set; }

        public string ErrorText { get; set; }

        public HttpStatusCode StatusCode { get; set; }
    }

    public class LogicResult<T> : LogicResult
    {
        public T Model { get; set; }
    }
}
