/*
 * Declares a disposable wrapper over an MSAL result's user, with read-only id and password expiry
 * but settable given and family names.
 */
using Microsoft.Identity.Client;
using System;

namespace evlabex._API.Authentication
{
    public interface IUserInfoWrapper : IDisposable
    {
        AuthenticationResult Result { get; }
        string UniqueId { get; }
        string GivenName { get; set; }
        string FamilyName { get; set; }
        DateTimeOffset? PasswordExpiresOn { get; }
    }
}
