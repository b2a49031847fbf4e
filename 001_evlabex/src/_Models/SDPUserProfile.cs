using evlabex._Helpers;
using evlabex._Logic;

namespace evlabex._Models
{
    /// <summary>
    /// The signed-in user, built by CredentialManager after a driver or staff login. The flags
    /// and centers below also write their PreferenceKeys, so the login page can read them on the
    /// next start.
    /// </summary>
    public class SDPUserProfile
    {
        public SDPUserProfile()
        {
        }

        public string ID { get; set; }

        /// <summary>
        /// Id used by the push endpoints (inbox, preferences, route alerts). Drivers use their ID.
        /// </summary>
        public string NotificationID { get; set; }

        public string FirstName { get; set; }
        public string LastName { get; set; }

        public string FullName
        {
            get => $"{FirstName} {LastName}";
        }

        bool _isDriver;
        public bool IsDriver
        {
            get => _isDriver;
            set
            {
                _isDriver = value;
                PreferencesHelper.Set(PreferenceKeys.UserIsDriver.ToString(), value);
            }
        }

        string _defaultCenter;
        /// <summary>
        /// A TalmemexCenterNo; "-1" means the user has no default center.
        /// </summary>
        public string DefaultCenter
        {
            get => _defaultCenter;
            set
            {
                _defaultCenter = value;
                PreferencesHelper.Set(PreferenceKeys.UserDefaultCenter.ToString(), value);
            }
        }

        /// <summary>
        /// The center the user picked in Settings. Until one is picked it is the default center,
        /// or "-1" when there is none, so it always holds a number.
        /// </summary>
        public string SavedCenter
        {
            get
            {
                var savedCenter = PreferencesHelper.Get(PreferenceKeys.UserSavedCenter.ToString(), "");
                if (!string.IsNullOrWhiteSpace(savedCenter))
                {
                    return savedCenter;
                }

                return string.IsNullOrWhiteSpace(DefaultCenter) ? "-1" : DefaultCenter;
            }
            set => PreferencesHelper.Set(PreferenceKeys.UserSavedCenter.ToString(), value);
        }

        bool _inTrainingMode;
        public bool InTrainingMode
        {
            get => _inTrainingMode;
            set
            {
                _inTrainingMode = value;
                PreferencesHelper.Set(PreferenceKeys.TrainingMode.ToString(), value);
            }
        }

        bool _hasLoggedInBefore;
        public bool HasLoggedInBefore
        {
            get => _hasLoggedInBefore;
            set
            {
                _hasLoggedInBefore = value;
                PreferencesHelper.Set(PreferenceKeys.UserHasLoggedInBefore.ToString(), value);
            }
        }
    }
}
