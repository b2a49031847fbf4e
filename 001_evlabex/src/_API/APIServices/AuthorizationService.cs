/*
 * Sends the driver authentication calls (login, push registration, sign-up and PIN recovery) to
 * the server. Each public method gets its endpoint from UrlStringForCall, fills a request model
 * and passes it to a matching protected virtual Post...Request method. That method forwards to the
 * inherited PostRequest with the request and response types. Login, LoginAzure and Register read
 * the device token and device type from App.PushNotificationManager at call time, so the push
 * manager must be ready before these calls. RecoverDriverPIN sends no device data.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using evlabex._API.Authentication;
using evlabex._Models;
using evlabex._Models.Login;

namespace evlabex._API.APIServices
{
    public class AuthorizationService : BaseService, IAuthorizationService
    {
        #region constructor

        /// <summary>
        /// The constructors add no state of their own; each passes its arguments unchanged to the
        /// BaseService constructor of the same shape.
        /// </summary>
        public AuthorizationService(HttpClient httpClient, HttpClient tokenClient, HttpClient retryClient, ICrossConnectivityWrapper connectivity)
            : base(httpClient, tokenClient, retryClient, connectivity)
        {
        }

        public AuthorizationService(HttpClient httpClient, ICrossConnectivityWrapper connectivity)
            : base(httpClient, connectivity)
        {
        }

        public AuthorizationService()
            : base()
        {
        }

        #endregion

        public async Task<ServiceResponse<SDPLoginModel>> Login(string driverNumber, string pin)
        {
            var url = UrlStringForCall("Login");
            var result = await PostLoginRequest(url, new SDPPOSTLoginModel()
            {
                DriverNumber = driverNumber,
                Pin = pin,
                DeviceToken = App.PushNotificationManager.GetPushDataDeviceToken(),
                DeviceTypeId = App.PushNotificationManager.GetPushDataDeviceType()
            });

            return result;
        }

        /// <summary>
        /// Being protected virtual, this lets a subclass replace the network post for login while
        /// Login still builds the URL and the model.
        /// </summary>
        protected virtual async Task<ServiceResponse<SDPLoginModel>> PostLoginRequest(string url, SDPPOSTLoginModel model)
        {
            var result = await PostRequest<SDPPOSTLoginModel, SDPLoginModel>(url, model);
            return result;
        }

        public async Task<ServiceResponse<SDPAzurePushRegistrationModel>> LoginAzure(SDPPOSTAzurePushRegistration model)
        {
            // The caller's model is changed in place: any DeviceToken or DeviceTypeId it already
            // held is overwritten with the push manager's current values.
            model.DeviceToken = App.PushNotificationManager.GetPushDataDeviceToken();
            model.DeviceTypeId = App.PushNotificationManager.GetPushDataDeviceType();

            var url = UrlStringForCall("AzurePushRegister");
            var result = await PostLoginAzureRequest(url, model);

            return result;
        }

        protected virtual async Task<ServiceResponse<SDPAzurePushRegistrationModel>> PostLoginAzureRequest(string url, SDPPOSTAzurePushRegistration model)
        {
            var result = await PostRequest<SDPPOSTAzurePushRegistration, SDPAzurePushRegistrationModel>(url, model);
            return result;
        }

        public async Task<ServiceResponse<Boolean>> Register(string driverNumber, string lastName, string email, string pin)
        {
            var url = UrlStringForCall("Register");
            var result = await PostRegisterRequest(url, new SDPPOSTRegistrationModel()
            {
                DriverNumber = driverNumber,
                Pin = pin,
                Email = email,
                LastName = lastName,
                DeviceToken = App.PushNotificationManager.GetPushDataDeviceToken(),
                DeviceTypeId = App.PushNotificationManager.GetPushDataDeviceType().ToString()
            });

            return result;
        }

        protected virtual async Task<ServiceResponse<Boolean>> PostRegisterRequest(string url, SDPPOSTRegistrationModel model)
        {
            var result = await PostRequest<SDPPOSTRegistrationModel, Boolean>(url, model);
            return result;
        }

        public async Task<ServiceResponse<Boolean>> RecoverDriverPIN(string driverNumber, string lastName, string email)
        {
            // The request carries only driver number, email and last name; no PIN or device data
            // is sent.
            var url = UrlStringForCall("RecoverPin");
            var result = await PostRecoverDriverPINRequest(url, new SDPPOSTForgotPINModel()
            {
                DriverNumber = driverNumber,
                Email = email,
                LastName = lastName
            });

            return result;
        }

        protected virtual async Task<ServiceResponse<Boolean>> PostRecoverDriverPINRequest(string url, SDPPOSTForgotPINModel model)
        {
            var result = await PostRequest<SDPPOSTForgotPINModel, Boolean>(url, model);
            return result;
        }
    } //AuthorizationService

} // namespace evlabex._API.APIServices
