/*
 * Provides the shared HTTP plumbing that the API service classes inherit: three HttpClient
 * instances, a credential manager for the bearer token, and a connectivity check. Each GET, POST,
 * PUT or DELETE helper returns a ServiceResponse instead of letting exceptions escape. Every
 * request first makes sure a token is present and unexpired, refreshing it through a
 * client-credentials POST when it is not, then sends the call on the main client. A 401 answer, or
 * a failed pre-emptive refresh followed by a non-success answer, leads to one more refresh and a
 * single retry on the retry client with the new token. URLs come from a fixed table of call names
 * appended to the gateway base address in App.APIGatewayAuthentication, which the constructors
 * load if it is still null.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using evlabex._API.Authentication;
using evlabex._API.Exceptions;
using evlabex._Logic;
using evlabex._Models;

namespace evlabex._API.APIServices
{
    /// <summary>
    /// Base Functionality for all API Service Classes
    /// </summary>
    public abstract class BaseService : IDisposable
    {
        #region Instance Variables
        /// <summary>
        /// The client that drives all HTTP traffic
        /// </summary>
        private HttpClient _client;
        /// <summary>
        /// Used only to post the token request form; it is given no default headers.
        /// </summary>
        private HttpClient _tokenClient;
        /// <summary>
        /// Sends the single retry after a successful refresh; its Authorization header is replaced
        /// just before each retry.
        /// </summary>
        private HttpClient _retryClient;
        /// <summary>
        /// Source of the current bearer token and its expiry; may be the instance shared through
        /// App.CredentialManager.
        /// </summary>
        private CredentialManager _credentialManager;
        /// <summary>
        /// Consulted before every outbound request and before every token refresh.
        /// </summary>
        private ICrossConnectivityWrapper _connectivity;
#endregion

        #region Constructor
        /// <summary>
        /// Consructor
        /// </summary>
        protected BaseService()
        {
            // The gateway dictionary is static app state shared by all services; loading it here
            // lets RefreshToken and BaseURLForAPI index it by "token_url", "client_id" and
            // "gateway_url".
            if (App.APIGatewayAuthentication == null)
            {
                App.PopulateAPIGateWayData();
            }

            // Reusing App.CredentialManager when it exists means every service built by this
            // constructor reads and updates the same token object, so one successful refresh is
            // seen by all of them; otherwise this instance keeps a manager of its own.
            if(App.CredentialManager != null)
            {
                _credentialManager = App.CredentialManager;
            }
            else
            {
                _credentialManager = new CredentialManager();
            }

            _client = new HttpClient();
            if (_client.DefaultRequestHeaders.Authorization == null)
            {
                // The header is fixed here from whatever CurrentToken holds, which may be null or
                // expired; RefreshToken overwrites it whenever a refresh succeeds.
                _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _credentialManager.CurrentToken);
            }
           
            // Every API answer is read as JSON, so the main client asks for application/json on
            // all calls.
            _client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            _tokenClient = new HttpClient();
            // The retry client also asks for JSON, but gets no Authorization header until a
            // request method sets one after a refresh.
            _retryClient = new HttpClient();
            _retryClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            _connectivity = new CrossConnectivityWrapper();
        }

        /// <summary>
        /// Consructor
        /// </summary>
        protected BaseService(HttpClient client, ICrossConnectivityWrapper connectivity)
        {
            // This constructor takes the main client and the connectivity check from the caller,
            // so both can be substituted; it adds the Accept header to the given client but sets
            // no Authorization header itself, so the first request relies on the pre-emptive
            // refresh to attach a token.
            _client = client;
            _client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            // Unlike the parameterless constructor, this one never looks at App.CredentialManager
            // and always creates its own manager.
            _credentialManager = new CredentialManager();
            _tokenClient = new HttpClient();
            _retryClient = new HttpClient();
            _retryClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            _connectivity = connectivity;

            // The gateway data is only read when a request or URL is built, so loading it after
            // the clients are set up is enough.
            if (App.APIGatewayAuthentication == null)
            {
                App.PopulateAPIGateWayData();
            }
        }

        /// <summary>
        /// Consructor
        /// </summary>
        protected BaseService(HttpClient client, HttpClient tokenClient, HttpClient retryClient, ICrossConnectivityWrapper connectivity)
        {
            // All three clients come from the caller and only Accept headers are added; Dispose
            // later disposes these injected clients too, so they cannot be used again once the
            // service is disposed.
            _client = client;
            _client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            _tokenClient = tokenClient;
            _retryClient = retryClient;
            _retryClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            // As in the two-argument constructor, the credential manager is always a fresh one.
            _credentialManager = new CredentialManager();
            _connectivity = connectivity;

            if (App.APIGatewayAuthentication == null)
            {
                App.PopulateAPIGateWayData();
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Dispose implementation
        /// </summary>
        public virtual void Dispose()
        {
            // Disposes the main, token and retry clients, including any passed to a constructor;
            // the connectivity wrapper and credential manager are left alone.
            if (_client != null)
            {
                _client.Dispose();
            }
            _tokenClient?.Dispose();
            _retryClient?.Dispose();
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Used to issue a new token
        /// </summary>
        protected async Task<bool> RefreshToken()
        {
            // The connectivity check sits outside the try block, so being offline surfaces as
            // NoNetworkConnectionException rather than a false return; the request methods catch
            // it and report InternalServerError.
            if (!_connectivity.Current.IsConnected) { throw new NoNetworkConnectionException(); }

            try
            {
                // Reading token_url and the client fields from the gateway dictionary can fail if
                // a key is absent; the empty catch below turns that, a network failure or
                // unreadable JSON into a false return.
                var uri = new Uri(App.APIGatewayAuthentication["token_url"]);

                // The form follows the OAuth 2.0 client-credentials grant, with the client id and
                // secret sent as form fields rather than in an Authorization header.
                var formContent = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                     { "client_id", App.APIGatewayAuthentication["client_id"] },
                     { "client_secret", App.APIGatewayAuthentication["client_secret"] },
                     { "grant_type", "client_credentials" }
                 });


                // A non-success status skips the block below and falls through to the false
                // return, keeping no error detail.
                var response = await _tokenClient.PostAsync(uri, formContent);


                if (response.IsSuccessStatusCode)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    // Unknown JSON members are ignored, so extra fields in the token response do
                    // not stop deserialization.
                    SDPToken model = JsonConvert.DeserializeObject<SDPToken>(result,
                                             new JsonSerializerSettings()
                                             {
                                                 NullValueHandling = NullValueHandling.Include,
                                                 MissingMemberHandling = MissingMemberHandling.Ignore,
                                             });
                    // Storing the token first and then reading CurrentToken back keeps the main
                    // client's header in step with the manager; the retry client is not touched
                    // here, which is why each request method sets its header after a successful
                    // refresh.
                    _credentialManager.SetToken(model);
                    _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _credentialManager.CurrentToken);
                    

                    return true;
                }
            }
            catch {  }

            // Reached on any non-success status from the token endpoint or any exception swallowed
            // above.
            return false;
        }

        /// <summary>
        /// Used to execute GET requests on the API.
        /// </summary>
        protected async Task<ServiceResponse<T>> GetRequest<T>(string url)
        {
            // One ServiceResponse is filled by the first attempt and, when needed, by the retry;
            // success sets Model, failure sets Error and StatusCode, and StatusCode is not written
            // on success.
            ServiceResponse<T> result = new ServiceResponse<T>();

            try
            {
                // A false here means the pre-emptive refresh failed. The request below is still
                // sent with whatever header _client already has, and unless it succeeds the flag
                // then forces a second refresh attempt and a retry afterwards.
                bool needRefreshToken = !(await CheckTokenNotExpiredAndIsNotNull());

                // Each send has its own connectivity check; an offline device throws here, and the
                // catch below reports it as InternalServerError with the exception text.
                if (!_connectivity.Current.IsConnected) { throw new NoNetworkConnectionException(); }
                // The using block disposes the response, so its body has to be read inside it.
                using (var response = await _client.GetAsync(url))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        // A success clears the flag even when the pre-emptive refresh failed, so a
                        // good answer is never followed by a retry.
                        needRefreshToken = false;
                        var resultOut = await response.Content.ReadAsStringAsync();
                        // JSON nulls are assigned as null and unknown members ignored; a body that
                        // cannot be read as T throws and ends up in the catch below.
                        result.Model = JsonConvert.DeserializeObject<T>(resultOut,
                                                  new JsonSerializerSettings()
                                                  {
                                                      NullValueHandling = NullValueHandling.Include,
                                                      MissingMemberHandling = MissingMemberHandling.Ignore,
                                                  });
                    }
                    else if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        // A 401 leaves Error and StatusCode unset for now; the refresh-and-retry
                        // block below decides what the caller sees.
                        needRefreshToken = true;
                    }
                    else
                    {
                        string error = await response.Content.ReadAsStringAsync();
                        // Regex.Unescape turns escape sequences in the server body into literal
                        // characters, for example a backslash-n pair becomes a line break. A 404
                        // whose body is Not found yields "Get: " followed by the url and ". Not
                        // found", with StatusCode 404.
                        result.Error = "Get: " + url + ". " + Regex.Unescape(error);
                        result.StatusCode = response.StatusCode;
                    }
                }

                // Exactly one more refresh is tried here and at most one retry is sent; there is
                // no loop, so a second 401 is reported as is.
                if (needRefreshToken)
                {
                    if (await RefreshToken())
                    {
                        // The header must be set here because RefreshToken only updates the main
                        // client.
                        _retryClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _credentialManager.CurrentToken);
                        if (!_connectivity.Current.IsConnected) { throw new NoNetworkConnectionException(); }
                        // If this retry also fails, its Error and StatusCode replace anything the
                        // first attempt wrote.
                        using (var response = await _retryClient.GetAsync(url))
                        {
                            if (response.IsSuccessStatusCode)
                            {
                                var resultOut = await response.Content.ReadAsStringAsync();
                                result.Model = JsonConvert.DeserializeObject<T>(resultOut,
                                                          new JsonSerializerSettings()
                                                          {
                                                              NullValueHandling = NullValueHandling.Include,
                                                              MissingMemberHandling = MissingMemberHandling.Ignore,
                                                          });
                            }
                            else
                            {
                                string error = await response.Content.ReadAsStringAsync();
                                result.Error = "Get: " + url + ". " + Regex.Unescape(error);
                                result.StatusCode = response.StatusCode;
                            }
                        }
                    }
                    else
                    {
                        // When the second refresh fails, the caller gets 401 with a fixed relogin
                        // message, whatever the first attempt returned; Unescape leaves this text
                        // unchanged because it holds no escapes.
                        string error = $"Unauthorized. Need to relogin.";
                        result.Error = "Get: " + url + ". " + Regex.Unescape(error);
                        result.StatusCode = HttpStatusCode.Unauthorized;
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception raised inside the try, including NoNetworkConnectionException
                // from a connectivity check or from RefreshToken, is flattened into status 500
                // with the full exception text, so callers only need to inspect the returned
                // object.
                result.StatusCode = HttpStatusCode.InternalServerError;
                result.Error = "Get: " + url + ". " + ex.ToString();
            }

            return result;
        }

        /// <summary>
        /// Used to execute POST requests on the API.
        /// </summary>
        protected async Task<ServiceResponse<TOut>> PostRequest<TIn, TOut>(string url, TIn model)
        {
            ServiceResponse<TOut> result = new ServiceResponse<TOut>();

            try
            {
                // Same token flow as GetRequest: a false here keeps the retry armed unless the
                // first POST succeeds.
                bool needRefreshToken = !(await CheckTokenNotExpiredAndIsNotNull());

                if (!_connectivity.Current.IsConnected) { throw new NoNetworkConnectionException(); }
                // The model is serialized with default Json.NET settings into a UTF-8
                // application/json body; the retry serializes it again into a new content object
                // rather than reusing this one.
                using (var response = await _client.PostAsync(url, new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json")))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        needRefreshToken = false;
                        var resultOut = await response.Content.ReadAsStringAsync();
                        // For a bool result the body is read but not parsed, so any success status
                        // yields true; an endpoint answering 204 with no body still gives Model =
                        // true.
                        if(typeof(TOut) == typeof(bool))
                        {
                            // Boxing through object is what lets the generic TOut receive the bool
                            // literal.
                            result.Model = (TOut)(object)true;
                        }
                        else
                        {
                            result.Model = JsonConvert.DeserializeObject<TOut>(resultOut,
                                                           new JsonSerializerSettings()
                                                           {
                                                               NullValueHandling = NullValueHandling.Include,
                                                               MissingMemberHandling = MissingMemberHandling.Ignore,
                                                           });
                        }
                        
                    }
                    else if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        // As in GetRequest, a 401 defers the outcome to the refresh-and-retry
                        // block.
                        needRefreshToken = true;
                    }
                    else
                    {
                        string error = await response.Content.ReadAsStringAsync();
                        // Error text starts with the verb and url, so a failed POST to Users/Login
                        // reads "Post: " plus the full url, a dot, then the unescaped server body.
                        result.Error = "Post: " + url + ". " + Regex.Unescape(error);
                        result.StatusCode = response.StatusCode;
                    }
                }

                if (needRefreshToken)
                {
                    if (await RefreshToken())
                    {
                        // The retry client's header is refreshed from the manager because
                        // RefreshToken only rewrote the main client's header.
                        _retryClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _credentialManager.CurrentToken);
                        if (!_connectivity.Current.IsConnected) { throw new NoNetworkConnectionException(); }
                        // The same model is sent again unchanged; the endpoint sees the POST twice
                        // only when the first attempt got 401 or failed after a failed pre-emptive
                        // refresh.
                        using (var response = await _retryClient.PostAsync(url, new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json")))
                        {
                            if (response.IsSuccessStatusCode)
                            {
                                var resultOut = await response.Content.ReadAsStringAsync();
                                if (typeof(TOut) == typeof(bool))
                                {
                                    result.Model = (TOut)(object)true;
                                }
                                else
                                {
                                    result.Model = JsonConvert.DeserializeObject<TOut>(resultOut,
                                                               new JsonSerializerSettings()
                                                               {
                                                                   NullValueHandling = NullValueHandling.Include,
                                                                   MissingMemberHandling = MissingMemberHandling.Ignore,
                                                               });
                                }
                            }
                            else
                            {
                                string error = await response.Content.ReadAsStringAsync();
                                result.Error = "Post: " + url + ". " + Regex.Unescape(error);
                                result.StatusCode = response.StatusCode;
                            }
                        }
                    }
                    else
                    {
                        // A failed second refresh reports 401 with the relogin message,
                        // overwriting any error from the first attempt.
                        string error = $"Unauthorized. Need to relogin.";
                        result.Error = "Post: " + url + ". " + Regex.Unescape(error);
                        result.StatusCode = HttpStatusCode.Unauthorized;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including an offline check or a body that cannot be read as TOut,
                // becomes status 500 with the exception text.
                result.StatusCode = HttpStatusCode.InternalServerError;
                result.Error = "Post: " + url + ". " + ex.ToString();
            }
            return result;
        }

        /// <summary>
        /// Used to execute PUT requests on the API.
        /// </summary>
        protected async Task<ServiceResponse<TOut>> PutRequest<TIn, TOut>(string url, TIn model)
        {
            ServiceResponse<TOut> result = new ServiceResponse<TOut>();

            try
            {
                // Same pre-emptive refresh as the other helpers; a false keeps the retry armed
                // unless the first PUT succeeds.
                bool needRefreshToken = !(await CheckTokenNotExpiredAndIsNotNull());

                if (!_connectivity.Current.IsConnected) { throw new NoNetworkConnectionException(); }
                // The body is built the same way as in PostRequest, with the model serialized as
                // UTF-8 JSON.
                using (var response = await _client.PutAsync(url, new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json")))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        needRefreshToken = false;
                        var resultOut = await response.Content.ReadAsStringAsync();
                        // A bool TOut again means any success status counts as true without
                        // parsing the body.
                        if (typeof(TOut) == typeof(bool))
                        {
                            result.Model = (TOut)(object)true;
                        }
                        else
                        {
                            result.Model = JsonConvert.DeserializeObject<TOut>(resultOut,
                                                           new JsonSerializerSettings()
                                                           {
                                                               NullValueHandling = NullValueHandling.Include,
                                                               MissingMemberHandling = MissingMemberHandling.Ignore,
                                                           });
                        }
                    }
                    else if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        needRefreshToken = true;
                    }
                    else
                    {
                        string error = await response.Content.ReadAsStringAsync();
                        result.Error = "Put: " + url + ". " + Regex.Unescape(error);
                        result.StatusCode = response.StatusCode;
                    }
                }

                // At most one refresh and one retry, exactly as in GetRequest and PostRequest.
                if (needRefreshToken)
                {
                    if (await RefreshToken())
                    {
                        // Set here because RefreshToken leaves the retry client's header alone.
                        _retryClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _credentialManager.CurrentToken);
                        if (!_connectivity.Current.IsConnected) { throw new NoNetworkConnectionException(); }
                        // The model is serialized again for the retry rather than reusing the
                        // first content object.
                        using (var response = await _retryClient.PutAsync(url, new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json")))
                        {
                            if (response.IsSuccessStatusCode)
                            {
                                var resultOut = await response.Content.ReadAsStringAsync();
                                if (typeof(TOut) == typeof(bool))
                                {
                                    result.Model = (TOut)(object)true;
                                }
                                else
                                {
                                    result.Model = JsonConvert.DeserializeObject<TOut>(resultOut,
                                                               new JsonSerializerSettings()
                                                               {
                                                                   NullValueHandling = NullValueHandling.Include,
                                                                   MissingMemberHandling = MissingMemberHandling.Ignore,
                                                               });
                                }
                            }
                            else
                            {
                                string error = await response.Content.ReadAsStringAsync();
                                result.Error = "Put: " + url + ". " + Regex.Unescape(error);
                                result.StatusCode = response.StatusCode;
                            }
                        }
                    }
                    else
                    {
                        // The relogin message and 401 replace whatever the first PUT produced.
                        string error = $"Unauthorized. Need to relogin.";
                        result.Error = "Put: " + url + ". " + Regex.Unescape(error);
                        result.StatusCode = HttpStatusCode.Unauthorized;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions never leave the method; the result carries 500 and the exception
                // text.
                result.StatusCode = HttpStatusCode.InternalServerError;
                result.Error = "Put: " + url + ". " + ex.ToString();
            }

            return result;
        }

        /// <summary>
        /// Used to execute Delete requests on the API.
        /// </summary>
        protected async Task<ServiceResponse<TOut>> DeleteRequest<TIn, TOut>(string url, TIn model)
        {
            ServiceResponse<TOut> result = new ServiceResponse<TOut>();

            try
            {
                bool needRefreshToken = !(await CheckTokenNotExpiredAndIsNotNull());

                if (!_connectivity.Current.IsConnected) { throw new NoNetworkConnectionException(); }
                // DeleteAsync sends the URL only, with no request body.
                using (var response = await _client.DeleteAsync(url))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        needRefreshToken = false;
                        var resultOut = await response.Content.ReadAsStringAsync();
                        // A bool TOut reports true for any success status, which suits delete
                        // endpoints that answer with an empty body.
                        if (typeof(TOut) == typeof(bool))
                        {
                            result.Model = (TOut)(object)true;
                        }
                        else
                        {
                            result.Model = JsonConvert.DeserializeObject<TOut>(resultOut,
                                                           new JsonSerializerSettings()
                                                           {
                                                               NullValueHandling = NullValueHandling.Include,
                                                               MissingMemberHandling = MissingMemberHandling.Ignore,
                                                           });
                        }
                    }
                    else if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        needRefreshToken = true;
                    }
                    else
                    {
                        string error = await response.Content.ReadAsStringAsync();
                        result.Error = "Delete: " + url + ". " + Regex.Unescape(error);
                        result.StatusCode = response.StatusCode;
                    }
                }

                // Reached after a 401, or after a failed pre-emptive refresh combined with any
                // non-success answer.
                if (needRefreshToken)
                {
                    if (await RefreshToken())
                    {
                        // The retry client needs the new token explicitly because RefreshToken
                        // only updates the main client.
                        _retryClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _credentialManager.CurrentToken);
                        if (!_connectivity.Current.IsConnected) { throw new NoNetworkConnectionException(); }
                        using (var response = await _retryClient.DeleteAsync(url))
                        {
                            if (response.IsSuccessStatusCode)
                            {
                                var resultOut = await response.Content.ReadAsStringAsync();
                                if (typeof(TOut) == typeof(bool))
                                {
                                    result.Model = (TOut)(object)true;
                                }
                                else
                                {
                                    result.Model = JsonConvert.DeserializeObject<TOut>(resultOut,
                                                               new JsonSerializerSettings()
                                                               {
                                                                   NullValueHandling = NullValueHandling.Include,
                                                                   MissingMemberHandling = MissingMemberHandling.Ignore,
                                                               });
                                }
                            }
                            else
                            {
                                string error = await response.Content.ReadAsStringAsync();
                                result.Error = "Delete: " + url + ". " + Regex.Unescape(error);
                                result.StatusCode = response.StatusCode;
                            }
                        }
                    }
                    else
                    {
                        // A failed second refresh gives the caller 401 and the relogin message.
                        string error = $"Unauthorized. Need to relogin.";
                        result.Error = "Delete: " + url + ". " + Regex.Unescape(error);
                        result.StatusCode = HttpStatusCode.Unauthorized;
                    }
                }
            }
            catch (Exception ex)
            {
                // As in the other helpers, any exception becomes status 500 with its text.
                result.StatusCode = HttpStatusCode.InternalServerError;
                result.Error = "Delete: " + url + ". " + ex.ToString();
            }

            return result;
        }

        /// <summary>
        /// Same refresh-and-retry flow as the other DELETE overload, for callers that only have a
        /// URL; a bool TOut again yields true for any success status.
        /// </summary>
        protected async Task<ServiceResponse<TOut>> DeleteRequest<TOut>(string url)
        {
            ServiceResponse<TOut> result = new ServiceResponse<TOut>();

            try
            {
                bool needRefreshToken = !(await CheckTokenNotExpiredAndIsNotNull());

                if (!_connectivity.Current.IsConnected) { throw new NoNetworkConnectionException(); }
                using (var response = await _client.DeleteAsync(url))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        // Clearing the flag on success stops a failed pre-emptive refresh from
                        // triggering a second delete.
                        needRefreshToken = false;
                        var resultOut = await response.Content.ReadAsStringAsync();
                        if (typeof(TOut) == typeof(bool))
                        {
                            result.Model = (TOut)(object)true;
                        }
                        else
                        {
                            result.Model = JsonConvert.DeserializeObject<TOut>(resultOut,
                                                           new JsonSerializerSettings()
                                                           {
                                                               NullValueHandling = NullValueHandling.Include,
                                                               MissingMemberHandling = MissingMemberHandling.Ignore,
                                                           });
                        }
                    }
                    else if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        needRefreshToken = true;
                    }
                    else
                    {
                        string error = await response.Content.ReadAsStringAsync();
                        result.Error = "Delete: " + url + ". " + Regex.Unescape(error);
                        result.StatusCode = response.StatusCode;
                    }
                }

                if (needRefreshToken)
                {
                    // One refresh attempt; on success the delete is repeated once on the retry
                    // client.
                    if (await RefreshToken())
                    {
                        _retryClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _credentialManager.CurrentToken);
                        if (!_connectivity.Current.IsConnected) { throw new NoNetworkConnectionException(); }
                        using (var response = await _retryClient.DeleteAsync(url))
                        {
                            if (response.IsSuccessStatusCode)
                            {
                                var resultOut = await response.Content.ReadAsStringAsync();
                                if (typeof(TOut) == typeof(bool))
                                {
                                    result.Model = (TOut)(object)true;
                                }
                                else
                                {
                                    result.Model = JsonConvert.DeserializeObject<TOut>(resultOut,
                                                               new JsonSerializerSettings()
                                                               {
                                                                   NullValueHandling = NullValueHandling.Include,
                                                                   MissingMemberHandling = MissingMemberHandling.Ignore,
                                                               });
                                }
                            }
                            else
                            {
                                string error = await response.Content.ReadAsStringAsync();
                                result.Error = "Delete: " + url + ". " + Regex.Unescape(error);
                                result.StatusCode = response.StatusCode;
                            }
                        }
                    }
                    else
                    {
                        // The caller sees 401 with the relogin message when no new token could be
                        // obtained.
                        string error = $"Unauthorized. Need to relogin.";
                        result.Error = "Delete: " + url + ". " + Regex.Unescape(error);
                        result.StatusCode = HttpStatusCode.Unauthorized;
                    }
                }
            }
            catch (Exception ex)
            {
                result.StatusCode = HttpStatusCode.InternalServerError;
                result.Error = "Delete: " + url + ". " + ex.ToString();
            }

            return result;
        }

        /// <summary>
        /// Creates a string for making the next API call.
        /// </summary>
        /// <param name="callName">The string to map to an appropriate method</param>
        /// <param name="id">Any additional ID data for the URL</param>
        /// <returns></returns>
        protected string UrlStringForCall(string callName, string id = "")
        {
            // The table is rebuilt on every call, and id is concatenated when it is built, so only
            // entries ending in + id use it; the others ignore id and callers append their own
            // path or query text. Example: "MyRoutes" with id "42" gives gateway_url followed by
            // Routes/Employee/Routes/42, while "GetStopDetails" with any id gives gateway_url
            // followed by Routes/Stop/.
            var appendData = new Dictionary<string, string>
            {
                { "GetCenters", "Centers" },
                { "GetCenterPhoneTypes", "CenterPhoneTypes/CenterNumber/" },
                { "GetAllConceptsForCenter", "Concepts/Concept/" },
                { "LocationDetails", "Customers/BillToShipTo/" },
                { "LocationSearch", "Customers/SearchExtended?" },
                { "UpdateCustomerAddress", "Customers/CustomerUpdateAddressNotification" },
                { "GetRouteStopDriverComments", "DriverCustomerComments" },
                { "DriverArtifacts", "DriverArtifacts/DriverArtifacts?centerNumber=" },
                { "UpdateDriverArtifacts", "DriverArtifacts/SaveDriverArtifact/" + id },
                { "AcknowledgeInboxItem", "PushNotifications/AcknowledgeNotification?id=" + id },
                { "GetInboxItemsForUser", "PushNotifications/PushNotificationMessagesApplicationUser?applicationTypeId=101&userId=" + id },
                { "GetSettingsForUser", "PushNotifications/PushNotificationPreferencesApplicationUser?applicationTypeId=101&userId=" + id },
                { "UpdateSettingsForUser", "PushNotifications/SavePreference" },
                { "GetSubscribedRoutes", "PushNotifications/SubcribedRoutes?userId=" + id },
                { "SubscribeToRoute", "PushNotifications/SubscribeToRoute" },
                { "GetRouteDetails", "Routes/" + id },
                { "MyRoutes", "Routes/Employee/Routes/" + id },
                { "RouteSearch", "Routes/Search?" },
                { "GetStopDetails", "Routes/Stop/" },
                { "DownloadFile", "Files/DownloadDriverPortalFile" },
                { "GetFileStructure", "Files/DriverFolderFiles" },
                { "GetDriverImageArtifact", "Files/ECMImage?artifactImageGUID=" },
                { "DeleteDriverImageArtifact", "Files/ECMImageDelete?" },
                { "GetDriverImageThumbArtifacts", "Files/ECMThumbnails?" },
                { "PutDriverImageArtifact", "Files/UploadECMImage" },
                { "RecoverPin", "Users/ForgotPin" },
                { "AzurePushRegister", "Users/LoginAzure" },
                { "Login", "Users/Login" },
                { "Register", "Users/Register" },
                { "GetUserRouteSubscriptions", "Users/RouteSubscriptions?userId=" + id },
                { "AddUserRouteSubscription", "Users/SubscribeToRoute" },
                { "RemoveUserRouteSubscription", "Users/UnSubscribeToRoute?id=" + id }
            };

            // The dictionary uses the default case-sensitive comparer, so "login" does not match
            // "Login".
            if (appendData.TryGetValue(callName, out string additionalUrl))
            {
                return BaseURLForAPI(additionalUrl);
            }

            // An unknown name returns this message in place of a URL instead of throwing, so
            // callers cannot assume the result is a usable address.
            return "Failed to lookup the correct URL, request key:" + callName;
        }

        /// <summary>
        /// Returns the base gateway address to append additional data to the un string.
        /// </summary>
        protected string BaseURLForAPI(string additionalUrl)
        {
            // Plain concatenation with no separator: table entries start without a slash, so
            // gateway_url needs its trailing slash to form a path, e.g. a base ending in /api/
            // plus Users/Login gives /api/Users/Login.
            return App.APIGatewayAuthentication["gateway_url"] + additionalUrl;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Used to determine if the stored token is null or expired
        /// </summary>
        /// <returns></returns>
        private async Task<bool> CheckTokenNotExpiredAndIsNotNull()
        {
            // Stays true, with no network call, when the token is non-null and its expiry is still
            // ahead; otherwise the result of a refresh is returned.
            bool result = true;
            // DateTime comparison ignores Kind and compares against local time, so
            // CurrentTokenExpiration must hold a local time for this check to match the real
            // expiry.
            if (DateTime.Now > _credentialManager.CurrentTokenExpiration || _credentialManager.CurrentToken == null)
            {
                // A false result arms the callers' retry path; an offline device makes
                // RefreshToken throw, which the callers' catch reports as InternalServerError.
                result = await RefreshToken();
            }

            return result;
        }
        #endregion
    }
}
