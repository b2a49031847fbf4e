using System.Net;

namespace evlabex._API.APIServices
{
    /// <summary>
    /// What a service call hands back: the model on success, or the error text and status code
    /// on failure.
    /// </summary>
    public class ServiceResponse<T>
    {
        public T Model { get; set; }

        public string Error { get; set; }

        public HttpStatusCode StatusCode { get; set; }
    }
}
