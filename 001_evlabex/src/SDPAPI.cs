/*
 * Wraps the driver portal REST gateway in static, callback-style methods. Each public call builds
 * a URL from a fixed table of relative paths joined to the gateway base, then sends it through one
 * shared HttpClient that carries a bearer header. The HTTP helpers turn each response into either
 * a body or a sentinel string ("unauthorized", "error", "404", "500", "403", or "" for a GET 404),
 * and the caller branches on that string. On success, the JSON is deserialized with Newtonsoft and
 * passed to a success callback, while AppException errors go to handleException together with the
 * failure callback. On "unauthorized", a call hands itself to RefreshToken, which may fetch a
 * client-credentials token, store it in App.CredentialManager, reset the shared header and then
 * re-run the call with the same arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using evlabex._Models;
using evlabex._Models.Login;
using Plugin.Connectivity;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using System.Threading.Tasks;
using evlabex._Helpers;
using evlabex._API.Exceptions;
using System.Threading;

namespace evlabex
{
    /// <summary>
    /// Every member that does work is static; an instance exists only so that its constructor fills
    /// the two static clients.
    /// </summary>
    public sealed class SDPAPI
    {
        /// <summary>
        /// Initializing this field runs the constructor, so Client and TokenClient are set before
        /// any static method reads them.
        /// </summary>
        private static readonly SDPAPI Instance = new SDPAPI();
        /// <summary>
        /// Shared by every API call; its default Authorization header is the one RefreshToken
        /// replaces, so a change made for one call applies to every later request.
        /// </summary>
        private static HttpClient Client;
        /// <summary>
        /// Used only to post to the token endpoint, so the bearer header and JSON Accept header set
        /// on Client never go with token requests.
        /// </summary>
        private static HttpClient TokenClient;

        /// <summary>
        /// The constructor is public, so each further construction replaces both static clients,
        /// and the headers on them, with fresh ones.
        /// </summary>
        public SDPAPI()
		{
            Client = new HttpClient() { Timeout = TimeSpan.FromSeconds(30) };
            // A freshly created client has no Authorization header, so the token stored at this
            // moment is set; RefreshToken later compares this header's parameter with the stored
            // token.
            if(Client.DefaultRequestHeaders.Authorization == null)
            {
                Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.CredentialManager.CurrentToken);
            }
            // The Accept header is added once per client; because it is a default header, every
            // request through Client asks for JSON.
            Client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            //Token
            TokenClient = new HttpClient() { Timeout = TimeSpan.FromSeconds(30) };
		}

        #region HTTP REQUESTS 

        /// <summary>
        /// Exposes a shared instance of the API class
        /// </summary>
        /// <returns></returns>
        public static SDPAPI SharedInstance()
        {
            // Returns the single instance created at type initialization; none of the static calls
            // need it.
            return Instance;
        }

        /// <summary>
        /// Subscribe to pushNotification for a route
        /// </summary>
        /// <param name="subscriptionModel"></param>
        /// <param name="SuccessSubscribed"></param>
        /// <param name="Failure"></param>
        /// <param name="handleException"></param>
        public static async void SubscribeOrUnsubscribeToNotificationsForRoute(SDPPOSTSubscribeToRouteModel subscriptionModel, Action SuccessSubscribed, Action Failure, Action<AppException,Action> handleException)
        {
            var url = UrlStringForCall("SubscribeToRoute");

            string result = String.Empty;
            try{
                // JSONForModel supplies the dictionary that MakeAsyncPost serializes as the JSON
                // body; MakeAsyncPost throws URI, network and timeout errors rather than returning
                // them.
                result = await MakeAsyncPost(url, subscriptionModel.JSONForModel());
            }catch(AppException ae){
                // The failure callback is handed to handleException instead of being called here,
                // so the exception handler decides what follows.
                handleException(ae,Failure);
                return;
            }


            // These are MakeAsyncPost's sentinels; any 2xx answer returns its body instead, so it
            // reaches the success call below even when the body is empty.
            if (result.Equals("error") || result.Equals("404") || result.Equals("500") || result.Equals("403"))
            {
                Failure();
                return;
            }

            if (result.Equals("unauthorized"))
            {
                Action FailureLogin = () =>
                {
                    handleException(new NotLoggedInException(), Failure);
                };
                // After a successful refresh, the method runs again from the top with the same
                // arguments and passes the same checks; a failed refresh runs FailureLogin, which
                // reports NotLoggedInException.
                RefreshToken(() =>
                {
                    SubscribeOrUnsubscribeToNotificationsForRoute(subscriptionModel, SuccessSubscribed, Failure, handleException);
                }, FailureLogin);
                return;
            }

            // The response body of a successful POST is not read.
            SuccessSubscribed();
        }

        /// <summary>
        /// Sends a call to the API to get the file structure, returns all the top level files
        /// </summary>
        /// <param name="path"></param>
        /// <param name="success"></param>
        /// <param name="failure"></param>
        /// <param name="handleException"></param>
        public static async Task GetFileStructure(string path, Action<List<SDPFile>> success, Action failure,
Action<AppException, Action> handleException)
        {
            var url = UrlStringForCall("GetFileStructure");
            // An empty path asks for the top level; a non-empty path is appended as a raw query
            // value without escaping.
            if (path != "")
            {
                url = url + "?path=" + path;
            }
            // Every backslash in the whole URL becomes "%2F%2F"; for example, path "A\B" yields
            // "...DriverFolderFiles?path=A%2F%2FB".
            url = url.Replace("\\", "%2F%2F");

            string result = String.Empty;
            try
            {
                result = await MakeAsyncGet(url);

            }
            catch (AppException ae)
            {
                handleException(ae, failure);
                return;
            }

            // A 404 arrives as "" and fails like any other error status.
            if (result.Equals("error") || result.Equals(""))
            {
                failure();
            }
            else if (result.Equals("unauthorized"))
            {
                Action FailureLogin = () =>
                {
                    handleException(new NotLoggedInException(), failure);
                };
                // The async lambda becomes an async void Action, so RefreshToken starts the retry
                // but does not wait for it to finish.
                RefreshToken(async () =>
                {
                    await GetFileStructure(path, success, failure, handleException);
                }, FailureLogin);
                return;
            }
            else
            {
                // Ignoring nulls and unknown members lets fields the server adds or omits pass
                // without failing deserialization.
                var settings = new Newtonsoft.Json.JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    MissingMemberHandling = MissingMemberHandling.Ignore
                };
                List<SDPFile> fileArray =
                JsonConvert.DeserializeObject<List<SDPFile>>(result, settings);
                // Sorted by FileName with the default string comparer, so callers get name order
                // whatever order the server used.
                fileArray = fileArray.OrderBy(o => o.FileName).ToList();
                success(fileArray);
            }
        }

        /// <summary>
        /// Sends a call via API to get all items in Inbox
        /// </summary>
        /// <param name="user"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="success"></param>
        /// <param name="failure"></param>
        /// <param name="handleException"></param>
        public static async Task GetInboxItemsForUser(SDPUserProfile user, DateTime startDate, DateTime endDate, Action<List<SDPInboxItem>> success, Action failure, Action<AppException,Action> handleException)
        {
            // The NotificationID is placed after "userId=" in the table entry, so the date filters
            // below continue the query with "&".
            var url = UrlStringForCall("GetInboxItemsForUser", user.NotificationID);
            // Each date becomes a two-digit month, a two-digit day and a four-digit year joined by
            // encoded slashes; the time of day is dropped.
            string datePiece1 = "&filterStartDate=" + startDate.ToString("MM") + "%2F" + startDate.ToString("dd") + "%2F" + startDate.ToString("yyyy");
            string datePiece2 = "&filterEndDate=" + endDate.ToString("MM") + "%2F" + endDate.ToString("dd") + "%2F" + endDate.ToString("yyyy");
            url = url + datePiece1;
            url = url + datePiece2;
            string result = String.Empty;
            try
            {
                result = await MakeAsyncGet(url);
            }
            catch (AppException ae)
            {
                handleException(ae, failure);
                return;
            }

            

            if (result.Equals("error"))
            {
                failure();
            } else if (result.Equals(""))
            {
                // The empty string is MakeAsyncGet's 404 sentinel, so a missing resource fails the
                // same way as "error".
                failure();
            }
            else if (result.Equals("unauthorized"))
            {
                Action FailureLogin = () =>
                {
                    handleException(new NotLoggedInException(), failure);
                };
                RefreshToken(() =>
                {
                    // The retry reuses the same user and date range; its Task is started inside
                    // the refresh callback and is not awaited there.
                    GetInboxItemsForUser(user, startDate, endDate, success, failure, handleException).ConfigureAwait(false);
                }, FailureLogin);
                return;
            }
            else
            {
                var settings = new Newtonsoft.Json.JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    MissingMemberHandling = MissingMemberHandling.Ignore
                };
                List<SDPInboxItem> inboxItems =
                JsonConvert.DeserializeObject<List<SDPInboxItem>>(result, settings);
                // OrderBy followed by Reverse puts the newest LastUpdatedDate first; because
                // OrderBy is stable, items with equal dates come out in the reverse of their
                // server order.
                inboxItems = inboxItems.OrderBy(o => o.LastUpdatedDate).Reverse().ToList();
                success(inboxItems);
            }

        }



        /// <summary>
        /// Acknowledges that a user has read an inbox item, and saves it as read
        /// </summary>
        /// <param name="InboxItemEntityId"></param>
        /// <param name="success"></param>
        /// <param name="failure"></param>
        /// <param name="handleException"></param>
        public static async void AcknowledgeInboxItem(string InboxItemEntityId, Action success, Action failure, Action<AppException,Action> handleException)
        {
            // The id is placed after "?id=" in the table entry.
            var url = UrlStringForCall("AcknowledgeInboxItem", InboxItemEntityId);
            string result = String.Empty;
            try{
                // With a null body, MakeAsyncPut sends an empty string as the JSON content.
                result = await MakeAsyncPut(url, null);
            }catch(AppException ae){
                handleException(ae,failure);
                return;
            }
            
            // These statuses are reported through handleException as a CallException, whereas a
            // 404 below calls failure directly with no exception.
            if (result.Equals("500") || result.Equals("403") || result.Equals("error"))
            {
                handleException(new CallException(), failure);
                return;
            }
            if (result.Equals("404")) { 
                failure(); 
                return;
            }

            if (result.Equals("unauthorized"))
            {
                Action FailureLogin = () =>
                {
                    handleException(new NotLoggedInException(), failure);
                };
                RefreshToken(() =>
                {
                    AcknowledgeInboxItem(InboxItemEntityId,success, failure ,handleException);
                }, FailureLogin);
                return;
            }

            var settings = new Newtonsoft.Json.JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore
            };
            
            // The body is parsed and the result discarded, so only getting past the parse decides
            // success.
            _ = JsonConvert.DeserializeObject<SDPAzurePushRegistrationModel>(result, settings);

            success();
        }

        
        /// <summary>
        /// Get the driver image for that image guid
        /// </summary>
        /// <param name="success"></param>
        /// <param name="failure"></param>
        /// <param name="handleException"></param>
        /// <param name="ImageGuid"></param>
        /// <returns></returns>
        public static async void GetDriverImage(Action<ECMImageModel> success,Action failure,Action<AppException,Action> handleException, string ImageGuid)
        {
            var url = UrlStringForCall("GetDriverImageArtifact");
            // The GUID is appended straight after "artifactImageGUID=" in the table entry, without
            // escaping.
            url += ImageGuid;

            string result = String.Empty;
            try{
                result = await MakeAsyncGet(url);
            }catch(AppException ae){
                handleException(ae,failure);
                return;
            }

            // Here "unauthorized" is tested before the error sentinels; the order does not matter,
            // because the sentinels are distinct strings.
            if (result.Equals("unauthorized"))
            {
                Action FailureLogin = () =>
                {
                    handleException(new NotLoggedInException(), failure);
                };
                RefreshToken(() =>
                {
                    GetDriverImage(success,failure,handleException,ImageGuid);
                }, FailureLogin);
                return;
            }

            // Empty means the image was not found (404); "error" is any other failure status.
            if(result.Equals("") || result.Equals("error"))
            {
                failure();
                return;
            }

            var settings = new Newtonsoft.Json.JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore
            };
            // A successful body is deserialized as a single image model rather than a list.
            ECMImageModel image = JsonConvert.DeserializeObject<ECMImageModel>(result, settings);

            success(image);
        }

        /// <summary>
        /// Save Driver Image artifact
        /// </summary>
        /// <param name="saveDriverImageModel"></param>
        /// <param name="success"></param>
        /// <param name="failure"></param>
        /// <param name="handleException"></param>
        public static async Task AddDriverImage(ECMImageCreateModel saveDriverImageModel, Action success, Action failure, Action<AppException,Action> handleException)
        {
            var url = UrlStringForCall("PutDriverImageArtifact");
            string result = String.Empty;
            try{
                result = await MakeAsyncPost(url, saveDriverImageModel.JSONForModel());
            }catch(AppException ae){
                handleException(ae,failure);
                return;
            }


            // MakeAsyncPost returns "error" for any status it does not name, so every non-2xx
            // answer other than 401 fails here.
            if (result.Equals("error") || result.Equals("404") || result.Equals("500") || result.Equals("403"))
            {
                failure();
                return;
            }

            if (result.Equals("unauthorized"))
            {
                Action FailureLogin = () =>
                {
                    handleException(new NotLoggedInException(), failure);
                };
                // After a refresh, the upload runs again with the same model, which builds and
                // sends the body again.
                RefreshToken(async () =>
                {
                    await AddDriverImage(saveDriverImageModel, success, failure, handleException);
                }, FailureLogin);
                return;
            }

            success();
        }

        /// <summary>
        /// Delete Driver Image artifact
        /// </summary>
        /// <param name="success"></param>
        /// <param name="failure"></param>
        /// <param name="handleException"></param>
        /// <param name="ImageGuid"></param>
        /// <param name="userName"></param>
        /// <param name="createdBy"></param>
        public static async Task DeleteDriverImage(Action success, Action failure, Action<AppException,Action> handleException, string ImageGuid, string userName, string createdBy)
        {
            var url = UrlStringForCall("DeleteDriverImageArtifact");
            // The table entry ends with "?", so the three parameters follow directly; none of the
            // values are escaped.
            url = url + "model.primaryArtifactImageGuid=" + ImageGuid + "&model.userName="+ userName + "&model.createdBy="+createdBy;
            string result = String.Empty;
            try
            {
                // MakeAsyncDelete returns "" on success, "unauthorized" on 401 and "error" for
                // every other status.
                result = await MakeAsyncDelete(url);
            }
            catch (AppException ae)
            {
                handleException(ae, failure);
                return;
            }
            
            if (result.Equals("error") || result.Equals("404") || result.Equals("500"))
            {
                failure();
                return;
            }

            if (result.Equals("unauthorized"))
            {
                Action FailureLogin = () =>
                {
                    handleException(new NotLoggedInException(), failure);
                };
                RefreshToken(async () =>
                {
                    await DeleteDriverImage(success, failure, handleException, ImageGuid, userName, createdBy);
                }, FailureLogin);
                return;
            }

            // Reached when the delete answered 2xx; MakeAsyncDelete discards the response body.
            success();
        }


        /// <summary>
        /// Downloads a file from the Driver Portal, and saves it to the user's documents folder
        /// </summary>
        /// <param name="file"></param>
        /// <param name="success"></param>
        /// <param name="failure"></param>
        /// <param name="handleException"></param>
        public static void DownloadFile(SDPFile file, Action<string,byte[]> success, Action failure,
Action<AppException, Action> handleException)
        {
            // Used for a failed refresh only; download errors call failure directly, without
            // handleException.
            Action FailureLogin = () =>
            {
				handleException(new NotLoggedInException(), failure);
            };

            // The download always runs through RefreshToken, with afterUnauthorized false, so a
            // new token is fetched only when the stored one is missing or expired; otherwise the
            // header is reset from the store and the download starts at once.
            RefreshToken(async () =>
            {
                var url = UrlStringForCall("DownloadFile");
                url = url + "?path=" + file.Path;
                // Same URL as GetURLFileAddress; for example, Path "A\B", FileName "x" and
                // Extension ".pdf" give "?path=A%2F%2FB%2F%2Fx.pdf".
                url = url.Replace("\\", "%2F%2F");
                url = url + "%2F%2F" + file.FileName + file.Extension;
                byte[] byteArray;
                try
                {
                    // MakeAsyncDownload throws for a failed status as well as a network error, and
                    // this catch turns every exception, 401 included, into failure.
                    byteArray = await MakeAsyncDownload(url);
                }
                catch
                {
                    failure();
                    return;
                }

                // An empty download counts as failure, so no empty file is written.
                if (byteArray.Length == 0)
                {
                    failure();
                    return;
                }

                //create a file to hold the result
                string localFilename = await SDPFileStorageHelper.WriteFileAsync(byteArray, file.Extension, file.FileName);

                // The callback receives both the local path of the saved copy and the bytes
                // themselves.
                success(localFilename,byteArray);

            }, FailureLogin, false);
            
        }

        /// <summary>
        /// Returns the URL address of a file to be downloaded
        /// </summary>
        /// <param name="file"></param>
        /// <param name="success"></param>
        /// <param name="failure"></param>
        /// <param name="handleException"></param>
		public static async Task GetURLFileAddress(SDPFile file, Action<string> success, Action failure, 
                                         Action<AppException, Action> handleException)
        {
            // Builds the same URL as DownloadFile but reads the response as text, which holds the
            // file's address.
            var url = UrlStringForCall("DownloadFile");
            url = url + "?path=" + file.Path;
            url = url.Replace("\\", "%2F%2F");
            url = url + "%2F%2F" + file.FileName + file.Extension; 

            string result = String.Empty;
            try{
                result = await MakeAsyncGet(url);
            } catch (AppException ae){
                handleException(ae, failure);
                return;
            }

            // Only "error" is tested; MakeAsyncGet's "" for a 404 falls to the last branch and
            // goes to the parser.
            if (result.Equals("error"))
            {
                failure();
            }
            else if (result.Equals("unauthorized"))
            {
                Action FailureLogin = () =>
                {
                    handleException(new NotLoggedInException(), failure);
                };
                RefreshToken(async () =>
                {
                    await GetURLFileAddress(file, success, failure, handleException);
                }, FailureLogin);
                return;
            }
            else
            {
                // The response text is passed to ParseOutURLFromFileURL, and its result is what
                // success receives.
                success(SDPStringSugar.ParseOutURLFromFileURL(result));
            }
        }

        #endregion


        #region Helper functions

        /// <summary>
        /// Calls the Token service to refresh the login token
        /// </summary>
        /// <param name="SuccessRefreshToken"></param>
        /// <param name="FailureRefreshToken"></param>
        /// <param name="afterUnauthorized">True when a call was just answered 401 with the header's token</param>
        private static async void RefreshToken(Action SuccessRefreshToken, Action FailureRefreshToken, bool afterUnauthorized = true)
        {
            //Check for connection first before making a call; thrown from this async void, the
            //exception would reach no caller, so the failure callback reports it.
            if (!CrossConnectivity.Current.IsConnected)
            {
                FailureRefreshToken();
                return;
            }

            try
            {
                // A new token is requested when the stored one is missing or past its local
                // expiry, or when it is the one the header held when the call was answered 401.
                // Otherwise the header takes the stored token (another service may have refreshed
                // it) and SuccessRefreshToken runs at once.
                if (!CheckTokenNotExpiredAndIsNotNull() || (afterUnauthorized && Client.DefaultRequestHeaders.Authorization?.Parameter == App.CredentialManager.CurrentToken))
                {
                    // The token URL and client credentials come from App.APIGatewayAuthentication
                    // and are posted as form fields under the client_credentials grant.
                    var uri = new Uri(App.APIGatewayAuthentication["token_url"]);
                    var content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("client_id", App.APIGatewayAuthentication["client_id"]),
                        new KeyValuePair<string, string>("client_secret", App.APIGatewayAuthentication["client_secret"]),
                        new KeyValuePair<string, string>("grant_type", "client_credentials")
                    });

                    // Sent through TokenClient, so the request carries none of Client's default
                    // headers.
                    HttpResponseMessage response = await TokenClient.PostAsync(uri, content);
                    if (response.IsSuccessStatusCode)
                    {
#pragma warning disable IDE0059 // Unnecessary assignment of a value
                        // If reading or parsing the token then throws, the header stays null; the
                        // next MakeAsync* call refills it from the stored token, since each of
                        // them checks for null.
                        Client.DefaultRequestHeaders.Authorization = null;
#pragma warning restore IDE0059 // Unnecessary assignment of a value

                        var contents = await response.Content.ReadAsStringAsync();


                        var settings = new Newtonsoft.Json.JsonSerializerSettings
                        {
                            NullValueHandling = NullValueHandling.Ignore,
                            MissingMemberHandling = MissingMemberHandling.Ignore
                        };
                        SDPToken token =
                        JsonConvert.DeserializeObject<SDPToken>(contents, settings);

                        // The token is stored first, and the header then reads CurrentToken back
                        // from the credential manager rather than from the parsed object.
                        App.CredentialManager.SetToken(token);

                        Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.CredentialManager.CurrentToken);
                        SuccessRefreshToken();
                    }
                    else
                    {
                        
                        // A non-success token response leaves both the stored token and the header
                        // as they were.
                        FailureRefreshToken();
                    }
                }
                else
                {
                    // Resetting the header from the store picks up a token that another caller
                    // refreshed since this header was set.
                    Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.CredentialManager.CurrentToken);
                    SuccessRefreshToken();
                }
            }
            catch
            {
                // Network errors, parse errors and any exception that SuccessRefreshToken throws
                // synchronously end here and report through FailureRefreshToken.
                FailureRefreshToken();
            }
        }

        /// <summary>
        /// Check if the current token is null or has expired
        /// </summary>
        /// <returns></returns>
        private static bool CheckTokenNotExpiredAndIsNotNull()
        {
            bool result = true;
            // The local clock is compared with the stored expiry, and an expiry equal to now still
            // counts as valid; a null token fails whatever its expiry.
            if(DateTime.Now > App.CredentialManager.CurrentTokenExpiration || App.CredentialManager.CurrentToken == null)
            {
                result = false;
            }
            return result;
        }
        
        /// <summary>
        /// Dictionary of header portions of driver portal call URLs, the UrlStringForCall function is used to create the full URL
        /// </summary>
        private static string UrlStringForCall(string callName, string id = "")
        {
            //dictionary of header convenient calls, based on a list of calls from the DP API Document
            Dictionary<string, string> APICalls = new Dictionary<string, string>
            {
                //Credential Manager
                { "GetCenters", "Centers" },
                { "GetCenterPhoneTypes", "CenterPhoneTypes/CenterNumber/" },

                //Concepts
                { "GetAllConceptsForCenter", "Concepts/Concept/" },

                //Locations
                { "LocationDetails", "Customers/BillToShipTo/" },
                { "LocationSearch", "Customers/SearchExtended?" },
                { "UpdateCustomerAddress", "Customers/CustomerUpdateAddressNotification" },

                //Driver Comments
                { "GetRouteStopDriverComments", "DriverCustomerComments" },

                //DriverArtifacts
                { "DriverArtifacts", "DriverArtifacts/DriverArtifacts?centerNumber=" },
                { "UpdateDriverArtifacts", "DriverArtifacts/SaveDriverArtifact/" + id },

                //Inbox
                { "AcknowledgeInboxItem", "PushNotifications/AcknowledgeNotification?id=" + id },
                { "GetInboxItemsForUser", "PushNotifications/PushNotificationMessagesApplicationUser?applicationTypeId=101&userId=" + id },

                //Settings
                { "GetSettingsForUser", "PushNotifications/PushNotificationPreferencesApplicationUser?applicationTypeId=101&userId=" + id },
                { "UpdateSettingsForUser", "PushNotifications/SavePreference" },

                //Subscriptions
                { "GetSubscribedRoutes", "PushNotifications/SubcribedRoutes?userId=" + id },
                { "SubscribeToRoute", "PushNotifications/SubscribeToRoute" },

                //Routes
                { "GetRouteDetails", "Routes/" + id },
                { "MyRoutes", "Routes/Employee/Routes/" + id},
                { "RouteSearch", "Routes/Search?" },
                { "GetStopDetails", "Routes/Stop/" },

                //Files
                { "DownloadFile", "Files/DownloadDriverPortalFile" },
                { "GetFileStructure", "Files/DriverFolderFiles" },
                { "GetDriverImageArtifact", "Files/ECMImage?artifactImageGUID=" },
                { "DeleteDriverImageArtifact", "Files/ECMImageDelete?" },
                { "GetDriverImageThumbArtifacts", "Files/ECMThumbnails?" },
                { "PutDriverImageArtifact", "Files/UploadECMImage" },

                //Login
                { "RecoverPin", "Users/ForgotPin" },
                { "AzurePushRegister", "Users/LoginAzure" },
                { "Login", "Users/Login" },
                { "Register", "Users/Register" },
                { "GetUserRouteSubscriptions", "Users/RouteSubscriptions?userId=" + id },
                { "AddUserRouteSubscription", "Users/SubscribeToRoute" },
                { "RemoveUserRouteSubscription", "Users/UnSubscribeToRoute?id=" + id }
                
            };

            //Check to see if the call name is valid
            if (APICalls.TryGetValue(callName, out string url))
            {
                // The table is rebuilt on every call so that id can be spliced into the entries
                // that contain it; other entries ignore id, and some callers append their own
                // value to the result.
                return BaseURLForAPI(url);
            }
            else
            {
                //This should return a 404 for all calls, these dictionary values are hard coded, it should never hit.
                return "Failed to lookup the correct URL, request key:" + callName;
            }
        
        }

        /// <summary>
        /// A complete URL created by appending an additional URL to the API base
        /// </summary>
        /// <param name="additionalUrl"></param>
        /// <returns></returns>
        public static string BaseURLForAPI(string additionalUrl)
        {
            // Plain concatenation with no separator added, so gateway_url must end in a slash for
            // a path such as "Files/DriverFolderFiles" to join correctly.
            return App.APIGatewayAuthentication["gateway_url"] + additionalUrl;
        }

        #region Call Types
        //Generic call to get and return response body async (GET)
        private static async Task<string> MakeAsyncGet(string url)
        {
            Uri uri;
            try
            {
                // The URL is used as a format string with one empty argument, so a "{0}" is
                // removed and a stray brace makes Format throw, which is wrapped as a
                // CallException.
                uri = new Uri(String.Format(url, string.Empty));
            }
            catch (Exception ex)
            {
                throw new CallException("Error in MakeAsyncGet: There was a problem create the API URI", ex);
            }

            // Restores the header from the stored token if a refresh left it null.
            if (Client.DefaultRequestHeaders.Authorization == null)
            {
                Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.CredentialManager.CurrentToken);
            }

            // Connectivity is checked after the URI is built, so a malformed URL reports a
            // CallException even when offline.
            if (!CrossConnectivity.Current.IsConnected)
            {
                throw new NoNetworkConnectionException();
            }

            try
            {
                HttpResponseMessage response = await Client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    return content;
                }
                // A 2xx answer returns its body, a 401 returns "unauthorized", a 404 returns ""
                // and anything else returns "error"; a successful empty body therefore looks the
                // same to callers as a 404.
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return "unauthorized";// Probably need to RefreshToken in the calling function
                }
                else if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    return "";
                }
                else
                {
                    return "error";
                }
            }
            catch (Exception ex)
            {
                // Network failures, and the 30-second timeout set in the constructor, surface here
                // from GetAsync and are rethrown as CallException.
                throw new CallException("Error in MakeAsyncGet", ex);
            }
        }

        //Generic call to get and return response body async (PUT)
        private static async Task<string> MakeAsyncPut(string url, Dictionary<string, object> body)
        {
            if (Client.DefaultRequestHeaders.Authorization == null)
            {
                Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.CredentialManager.CurrentToken);
            }

            // Built outside the try, so a malformed URL throws UriFormatException here rather than
            // a CallException.
            var uri = new Uri(url);
            // A null body sends an empty string with a JSON content type.
            string bodyString = body != null ? JsonConvert.SerializeObject(body) : "";
            if (!CrossConnectivity.Current.IsConnected)
            {
                throw new NoNetworkConnectionException();
            }

            try
            {
                HttpResponseMessage response = await Client.PutAsync(uri, new StringContent(bodyString, Encoding.UTF8, "application/json"));
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    return content;
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // Unlike GET, the PUT helper gives 404, 500 and 403 their own codes, and
                    // callers test for these strings.
                    return "unauthorized";// Probably need to RefreshToken in the calling function
                }
                else if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    return "404";
                }
                else if (response.StatusCode == HttpStatusCode.InternalServerError)
                {
                    return "500";
                }
                else if (response.StatusCode == HttpStatusCode.Forbidden)
                {
                    return "403";
                }
                else
                {
                    return "error";
                }
            }
            catch (Exception ex)
            {
                throw new CallException("Error in MakeAsyncPut", ex);
            }
        }

        //Generic call to get and return response body async (POST)
        private static async Task<string> MakeAsyncPost(string url, Dictionary<string, object> body)
        {
            if (Client.DefaultRequestHeaders.Authorization == null)
            {
                Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.CredentialManager.CurrentToken);
            }

            var uri = new Uri(url);
            // A null body serializes to the text "null", which is sent as the JSON content.
            string bodyString = JsonConvert.SerializeObject(body);
            if (!CrossConnectivity.Current.IsConnected)
            {
                throw new NoNetworkConnectionException();
            }

            try
            {
                HttpResponseMessage response = await Client.PostAsync(uri, new StringContent(bodyString, Encoding.UTF8, "application/json"));
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    return content;
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return "unauthorized"; // Probably need to RefreshToken in the calling function
                }
                else if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    return "404";
                }
                else if (response.StatusCode == HttpStatusCode.InternalServerError)
                {
                    return "500";
                }
                else if (response.StatusCode == HttpStatusCode.Forbidden)
                {
                    return "403";
                }
                else
                {
                    return "error";
                }
            }
            catch(Exception ex)
            {
                throw new CallException("Error in MakeAsyncPost", ex);
            }
        }

        //Generic call to get and return response body async (DELETE)
        private static async Task<string> MakeAsyncDelete(string url)
        {
            // The URL is formatted the same way as in MakeAsyncGet, but the Uri is built outside
            // the try, so its errors are not wrapped.
            Uri uri = new Uri(String.Format(url, string.Empty));

            if (Client.DefaultRequestHeaders.Authorization == null)
            {
                Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.CredentialManager.CurrentToken);
            }

            if (!CrossConnectivity.Current.IsConnected)
            {
                throw new NoNetworkConnectionException();
            }

            try
            {
                HttpResponseMessage response = await Client.DeleteAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    // The body is read and then discarded; a successful DELETE always returns "".
                    await response.Content.ReadAsStringAsync();
                    return "";
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return "unauthorized";// Probably need to RefreshToken in the calling function
                }
                else
                {
                    // Every status other than 2xx and 401, including 404, becomes "error".
                    return "error";
                }
            }
            catch (Exception ex)
            {
                throw new CallException("Error in MakeAsyncPost", ex);
            }

        }

        //Generic call to get file byte array async (GET)
        private static async Task<byte[]> MakeAsyncDownload(string url)
        {
            Uri uri;
            try
            {
                uri = new Uri(String.Format(url, string.Empty));
            }
            catch (Exception ex)
            {
                throw new CallException("Error in MakeAsyncDownload: There was a problem, create the API URI", ex);
            }

            if (Client.DefaultRequestHeaders.Authorization == null)
            {
                Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.CredentialManager.CurrentToken);
            }

            if (!CrossConnectivity.Current.IsConnected)
            {
                throw new NoNetworkConnectionException();
            }

            try
            {
                // GetByteArrayAsync throws on any non-success status, so this helper has no
                // sentinels and a 401 arrives as a CallException.
                return await Client.GetByteArrayAsync(uri);
            }
            catch(Exception ex)
            {
                throw new CallException("Error in MakeAsyncDownload", ex);
            }
        }

        #endregion

        #endregion

    }
}
