/*
 * Holds the client, tenant, keychain group and redirect constants for Microsoft Identity Client
 * sign-in, and declares a disposable wrapper over an MSAL AuthenticationResult that exposes its
 * token, expiry, tenant, user info and id token and builds an authorization header.
 */
using System;
using Microsoft.Identity.Client;

namespace evlabex._API.Authentication
{
    public static class AuthenticationParameters
    {
        public const string ClientId = "YOUR_CLIENT_ID";
        public const string TenantId = "YOUR_TENANT_ID";
        public const string KeyChainSecurityGroup = "com.microsoft.adalcache";
        /// <summary>
        /// Uses the MSAL mobile redirect form of "msal" plus the client id, so it must agree with
        /// ClientId.
        /// </summary>
        public const string ReturnUri = "msalYOUR_CLIENT_ID://auth";
    }

    public interface IAuthenticationResultWrapper : IDisposable
    {
        AuthenticationResult Result { get; }
        string AccessTokenType { get; }
        string AccessToken { get; }
        DateTimeOffset ExpiresOn { get; }
        string TenantId { get; }
        IUserInfoWrapper UserInfo { get; }
        string IdToken { get; }
        string CreateAuthorizationHeader();
    }
}
