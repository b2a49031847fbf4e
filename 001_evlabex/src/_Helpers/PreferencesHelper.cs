using Xamarin.Forms;

namespace evlabex._Helpers
{
    /// <summary>
    /// Small typed wrapper over the app's persisted key/value store. Keys are always
    /// PreferenceKeys.X.ToString(). Values live in Application.Current.Properties, which Forms
    /// keeps on the device; Xamarin.Essentials Preferences is not used here.
    /// </summary>
    public static class PreferencesHelper
    {
        #region public interface

        /// <summary>
        /// Returns the stored text, or defaultValue when the key is missing or holds another type.
        /// </summary>
        public static string Get(string key, string defaultValue)
        {
            if (Application.Current.Properties.TryGetValue(key, out object value) && value is string text)
            {
                return text;
            }

            return defaultValue;
        }

        /// <summary>
        /// Returns the stored flag, or defaultValue when the key is missing or holds another type.
        /// </summary>
        public static bool Get(string key, bool defaultValue)
        {
            if (Application.Current.Properties.TryGetValue(key, out object value) && value is bool flag)
            {
                return flag;
            }

            return defaultValue;
        }

        public static void Set(string key, string value)
        {
            Application.Current.Properties[key] = value;
            // Not awaited: the value is readable at once, and the save to disk runs on its own.
            Application.Current.SavePropertiesAsync();
        }

        public static void Set(string key, bool value)
        {
            Application.Current.Properties[key] = value;
            Application.Current.SavePropertiesAsync();
        }

        #endregion
    } //PreferencesHelper

} // namespace evlabex._Helpers
