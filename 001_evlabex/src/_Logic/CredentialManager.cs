using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using evlabex._API.APIServices;
using evlabex._API.Authentication;
using evlabex._API.Exceptions;
using evlabex._Helpers;
using evlabex._Models;
using evlabex._Models.Login;
using Xamarin.Forms;

namespace evlabex._Logic
{
    /// <summary>
    /// Holds the gateway token and the signed-in user with their centers. The constructor does
    /// nothing: a service's constructor reads App.CredentialManager, so services are created per
    /// call, never here.
    /// </summary>
    public class CredentialManager : BaseManager
    {
        #region constructor

        public CredentialManager()
        {
        }

        #endregion

        #region properties

        /// <summary>
        /// The bearer token; null until the first token request.
        /// </summary>
        public string CurrentToken { get; private set; }

        /// <summary>
        /// Local time. MinValue until a token is set, which makes the first request refresh.
        /// </summary>
        public DateTime CurrentTokenExpiration { get; private set; } = DateTime.MinValue;

        /// <summary>
        /// Null until a login succeeds, and again after Logout.
        /// </summary>
        public SDPUserProfile CurrentUser { get; private set; }

        /// <summary>
        /// Every center, sorted by CenterName. Loaded before a login reports success, so the tabs
        /// always find a list.
        /// </summary>
        public List<SDPCenter> CurrentUserCenterList { get; private set; }

        /// <summary>
        /// The center matching the user's DefaultCenter, or a blank center when there is none.
        /// </summary>
        public SDPCenter CurrentUserDefaultCenter
        {
            get
            {
                return CurrentUserCenterList?.FirstOrDefault(c => c.TalmemexCenterNo == CurrentUser?.DefaultCenter) ?? new SDPCenter();
            }
        }

        #endregion

        #region public interface

        public void SetToken(SDPToken token)
        {
            CurrentToken = token.AccessToken;
            CurrentTokenExpiration = DateTime.Now.AddSeconds(token.ExpiresIn);
        }

        /// <summary>
        /// Driver login. A wrong number or PIN gives the title the login page looks for to clear
        /// the PIN field.
        /// </summary>
        public async Task<LogicResult> Login(string driverNumber, string pin)
        {
            ServiceResponse<SDPLoginModel> response;
            using (var service = new AuthorizationService())
            {
                response = await service.Login(driverNumber, pin);
            }

            var result = ResultForResponse(response, "Unable to Log In", "We were unable to log you in. Please try again.");
            if (!result.Successful)
            {
                if (!(result.Exception is NoNetworkConnectionException)
                    && (response.StatusCode == HttpStatusCode.BadRequest || response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.NotFound))
                {
                    result.Exception = null;
                    result.ErrorTitle = "Invalid PIN or Driver Number";
                    result.ErrorText = "The Driver Number or PIN you entered is incorrect. Please try again.";
                }

                return result;
            }

            var centersResult = await LoadCenterList();
            if (!centersResult.Successful)
            {
                return centersResult;
            }

            // The profile's setters also store UserIsDriver and UserHasLoggedInBefore.
            CurrentUser = new SDPUserProfile
            {
                ID = response.Model.ID,
                NotificationID = response.Model.ID,
                FirstName = response.Model.FirstName,
                LastName = response.Model.LastName,
                DefaultCenter = response.Model.DefaultCenter,
                IsDriver = true,
                HasLoggedInBefore = true
            };
            PreferencesHelper.Set(PreferenceKeys.DriverNumber.ToString(), driverNumber);

            return result;
        }

        /// <summary>
        /// Staff login: signs in with Microsoft (silently when an account is cached, else
        /// interactively), then registers the user with the gateway. A failed sign-in, including
        /// a cancelled one, comes back as a failed result.
        /// </summary>
        public async Task<LogicResult> AzureLogin()
        {
            AuthenticationResult authenticationResult = null;
            try
            {
                var accounts = await App.PublicClientApplication.GetAccountsAsync();
                var account = accounts.FirstOrDefault();
                if (account != null)
                {
                    try
                    {
                        authenticationResult = await App.PublicClientApplication.AcquireTokenSilent(App.Scopes, account).ExecuteAsync();
                    }
                    catch (MsalUiRequiredException)
                    {
                    }
                }

                if (authenticationResult == null)
                {
                    authenticationResult = await App.PublicClientApplication.AcquireTokenInteractive(App.Scopes)
                        .WithParentActivityOrWindow(App.ParentWindow)
                        .ExecuteAsync();
                }
            }
            catch (Exception)
            {
                return new LogicResult
                {
                    Successful = false,
                    StatusCode = HttpStatusCode.Unauthorized,
                    ErrorTitle = "Unable to Sign In",
                    ErrorText = "We were unable to sign you in with your Microsoft account. Please try again."
                };
            }

            var authResult = new AuthenticationResultWrapper(authenticationResult);
            // The wrapper leaves the names empty; the ID token carries them when available.
            authResult.UserInfo.GivenName = authenticationResult.ClaimsPrincipal?.FindFirst("given_name")?.Value;
            authResult.UserInfo.FamilyName = authenticationResult.ClaimsPrincipal?.FindFirst("family_name")?.Value;

            return await AzureLogin(authResult);
        }

        /// <summary>
        /// The gateway half of the staff login, for an already signed-in Microsoft account.
        /// </summary>
        public async Task<LogicResult> AzureLogin(IAuthenticationResultWrapper authResult)
        {
            var model = new SDPPOSTAzurePushRegistration
            {
                UserName = authResult.Result.Account?.Username,
                FirstName = authResult.UserInfo.GivenName,
                LastName = authResult.UserInfo.FamilyName
            };

            ServiceResponse<SDPAzurePushRegistrationModel> response;
            using (var service = new AuthorizationService())
            {
                response = await service.LoginAzure(model);
            }

            var result = ResultForResponse(response, "Unable to Log In", "We were unable to log you in. Please try again.");
            if (!result.Successful)
            {
                return result;
            }

            var centersResult = await LoadCenterList();
            if (!centersResult.Successful)
            {
                return centersResult;
            }

            CurrentUser = new SDPUserProfile
            {
                ID = response.Model.ID,
                NotificationID = response.Model.NotificationID,
                FirstName = response.Model.FirstName,
                LastName = response.Model.LastName,
                DefaultCenter = response.Model.DefaultCenter,
                IsDriver = false,
                HasLoggedInBefore = true
            };

            return result;
        }

        /// <summary>
        /// Forgets the user and their centers and signs out of Microsoft. The token is kept: it
        /// belongs to the app, not to the user.
        /// </summary>
        public void Logout()
        {
            CurrentUser = null;
            CurrentUserCenterList = null;

            MessagingCenter.Send("", "ClearCookies");
            MessagingCenter.Send("", "ClearNotifications");

            RemoveAzureAccounts();
        }

        public async Task<LogicResult> RecoverDriverPIN(string driverNumber, string lastName, string email)
        {
            using (var service = new AuthorizationService())
            {
                var response = await service.RecoverDriverPIN(driverNumber, lastName, email);
                return ResultForResponse(response, "Unable to Recover PIN", "We could not find a driver with that Driver Number, last name and email. Please check them and try again.");
            }
        }

        public async Task<LogicResult> RegisterUser(string driverNumber, string lastName, string email, string pin)
        {
            using (var service = new AuthorizationService())
            {
                var response = await service.Register(driverNumber, lastName, email, pin);
                return ResultForResponse(response, "Unable to Register", "We were unable to register this Driver Number. It may already be registered.");
            }
        }

        #endregion

        #region Private Methods

        private async Task<LogicResult<List<SDPCenter>>> LoadCenterList()
        {
            using (var service = new RouteService())
            {
                var response = await service.GetAllCenters();
                var result = ResultForResponse(response, "Unable to Load Centers", "We were unable to load the list of centers. Please try again.");
                if (result.Successful)
                {
                    CurrentUserCenterList = (response.Model ?? new List<SDPCenter>()).OrderBy(c => c.CenterName).ToList();
                }

                return result;
            }
        }

        /// <summary>
        /// Runs on its own after Logout; a failure leaves the cached account, which only means
        /// the next staff sign-in can be silent.
        /// </summary>
        private async void RemoveAzureAccounts()
        {
            try
            {
                var accounts = await App.PublicClientApplication.GetAccountsAsync();
                foreach (var account in accounts)
                {
                    await App.PublicClientApplication.RemoveAsync(account);
                }
            }
            catch { }
        }

        #endregion
    } //CredentialManager

} // namespace evlabex._Logic
