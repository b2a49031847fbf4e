using System;
using Microsoft.Identity.Client;

namespace evlabex._API.Authentication
{
    /// <summary>
    /// A read-only view over an MSAL AuthenticationResult. Every token property reads through to
    /// the wrapped result at call time.
    /// </summary>
    public class AuthenticationResultWrapper : IAuthenticationResultWrapper
    {
        #region constructor
        /// <summary>
        /// Null is rejected, so Result is never null and the getters below need no null checks.
        /// </summary>
        public AuthenticationResultWrapper(AuthenticationResult result)
        {
            if (result == null)
            {
                throw new ArgumentNullException("result");
            }

            Result = result;

            // UserInfo has a setter, so callers may replace this wrapper built from the same
            // result.
            UserInfo = new UserInfoWrapper(result);
        }
        #endregion

        #region properties
        public AuthenticationResult Result
        {
            get;
        }

        /// <summary>
        /// The type of access token.
        /// </summary>
        public string AccessTokenType
        {
            get
            {
                return Result.TokenType;
            }
        }

        /// <summary>
        /// Gets the access token.
        /// </summary>
        public string AccessToken
        {
            get
            {
                return Result.AccessToken;
            }
        }

        /// <summary>
        /// The point in time in which the access token expires. The calling application should
        /// cache the access token in memory until this time.
        /// </summary>
        public DateTimeOffset ExpiresOn
        {
            get
            {
                return Result.ExpiresOn;
            }
        }

        /// <summary>
        /// An identifier for the tenant 
        /// </summary>
        public string TenantId
        {
            get
            {
                return Result.TenantId;
            }
        }

        /// <summary>
        /// Information about the user 
        /// </summary>
        public IUserInfoWrapper UserInfo
        {
            get; set;
        }

        /// <summary>
        /// The ID token
        /// </summary>
        public string IdToken
        {
            get
            {
                return Result.IdToken;
            }
        }
        #endregion

        #region public interface
        /// <summary>
        /// Returns an authorization header that has an authorization
        /// type of Bearer and the access token.
        /// </summary>
        /// <returns>An authorization header.</returns>
        public string CreateAuthorizationHeader()
        {
            return Result.CreateAuthorizationHeader();
        }
        #endregion

        private bool _disposed = false;

        /// <summary>
        /// Only sets a flag. The wrapper releases nothing, and repeated calls do nothing.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
                return;

            _disposed = true;
        }
    } //AuthenticationResultWrapper

} // namespace evlabex._API.Authentication
