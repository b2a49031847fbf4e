/*
 * Exposes details from an MSAL AuthenticationResult. UniqueId is read from the wrapped result on
 * every access. GivenName and FamilyName are plain settable properties that start null and are not
 * filled from the result here. AuthenticationResultWrapper builds one of these from the same
 * result it wraps.
 */
using System;
using Microsoft.Identity.Client;
using Xamarin.Forms;



namespace evlabex._API.Authentication
{
    public class UserInfoWrapper : IUserInfoWrapper
    {
        #region constructor
        public UserInfoWrapper(AuthenticationResult result)
        {
            // A null result is rejected up front, so UniqueId can dereference Result without a
            // check.
            if (result == null)
            {
                throw new ArgumentNullException("result");
            }

            Result = result;
        }

        #endregion

        #region properties

        public AuthenticationResult Result
        {
            get;
        }

        public string UniqueId
        {
            get
            {
                return Result.UniqueId;
            }
        }

        /// <summary>
        /// Returns the given name
        /// </summary>
        public string GivenName { get; set; }

        /// <summary>
        /// Returns the family name
        /// </summary>
        public string FamilyName { get; set; }

        /// <summary>
        /// Returns the current time
        /// </summary>
        public DateTimeOffset? PasswordExpiresOn
        {
            get
            {
                return DateTime.Now;
            }
        }

        #endregion

        private bool _disposed = false;

        public void Dispose()
        {
            if (_disposed)
                return;

            _disposed = true;
        }
    } //UserInfoWrapper

} // namespace evlabex._API.Authentication
