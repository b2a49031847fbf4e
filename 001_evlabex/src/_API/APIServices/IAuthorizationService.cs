/*
 * Contract for driver login, staff gateway registration, driver registration and PIN recovery.
 * CredentialManager calls each of these inside a using block, which the IDisposable base allows.
 */
using evlabex._Models;
using evlabex._Models.Login;
using System;
using System.Threading.Tasks;

namespace evlabex._API.APIServices
{
    public interface IAuthorizationService : IDisposable
    {
        Task<ServiceResponse<SDPLoginModel>> Login(string driverNumber, string pin);

        Task<ServiceResponse<SDPAzurePushRegistrationModel>> LoginAzure(SDPPOSTAzurePushRegistration model);

        Task<ServiceResponse<Boolean>> Register(string driverNumber, string lastName, string email, string pin);

        Task<ServiceResponse<Boolean>> RecoverDriverPIN(string driverNumber, string lastName, string email);
    }
}
