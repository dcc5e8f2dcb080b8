// Helpers/Settings.cs
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace BelroFen.Droid.Helpers
{
    /// <summary>
    /// This is the Settings static class that can be used in your Core solution or in any
    /// of your client applications. All settings are laid out the same exact way with getters
    /// and setters. 
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Backed by the Plugin.Settings shared store for the platform.
        /// </summary>
        private static ISettings AppSettings
        {
            get
            {
                return CrossSettings.Current;
            }
        }

        #region Setting Constants

        private const string UserKey = "user_key";
        
        #endregion

        public static int User
        {
            get
            {
                // -1 means no user has been stored.
                return AppSettings.GetValueOrDefault(UserKey, -1, null);
            }
            set
            {
                // A null file name keeps the value in the default preferences.
                AppSettings.AddOrUpdateValue(UserKey, value, null);
            }
        }

        private static readonly string TokenDefault = string.Empty;



    }
}
