/*
 * Keeps the app's settings as key-value pairs in the Plugin.Settings store reached through
 * AppSettings. Each property reads its value with a default and writes changes back straight away.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace Local.Helpers
{
    /// <summary>
    /// This is the Settings static class that can be used in your Core solution or in any
    /// of your client applications. All settings are laid out the same exact way with getters
    /// and setters. 
    /// </summary>
    public static partial class Settings
    {
        /// <summary>
        /// Each key is the property's own name through nameof. Renaming a property therefore moves
        /// it to a new key, and values saved under the old name are no longer read.
        /// </summary>
        public static string UserName
        {
            // An unset key reads as the empty string.
            get => AppSettings.GetValueOrDefault(nameof(UserName), "");
            set => AppSettings.AddOrUpdateValue(nameof(UserName), value);
        }
        public static string UserPhoto
        {
            get => AppSettings.GetValueOrDefault(nameof(UserPhoto), "");
            set => AppSettings.AddOrUpdateValue(nameof(UserPhoto), value);
        }

        /// <summary>
        /// Device
        /// </summary>
        public static string DeviceOrientation
        {
            // Kept as a string; when unset it reads as "0".
            get => AppSettings.GetValueOrDefault(nameof(DeviceOrientation), "0");
            set => AppSettings.AddOrUpdateValue(nameof(DeviceOrientation), value);
        }

        /// <summary>
        /// Location
        /// </summary>
        public static string MapViewState
        {
            // Unset reads as "15", held as a string like every value here except the two bools.
            get => AppSettings.GetValueOrDefault(nameof(MapViewState), "15");
            set => AppSettings.AddOrUpdateValue(nameof(MapViewState), value);
        }
        public static string MiscMetersOrFeet
        {
            get => AppSettings.GetValueOrDefault(nameof(MiscMetersOrFeet), "");
            set => AppSettings.AddOrUpdateValue(nameof(MiscMetersOrFeet), value);
        }
        public static string LastLocationChanged
        {
            get => AppSettings.GetValueOrDefault(nameof(LastLocationChanged), "");
            set => AppSettings.AddOrUpdateValue(nameof(LastLocationChanged), value);
        }
        public static string LastLocationChangedMessages
        {
            get => AppSettings.GetValueOrDefault(nameof(LastLocationChangedMessages), "");
            set => AppSettings.AddOrUpdateValue(nameof(LastLocationChangedMessages), value);
        }

        /// <summary>
        /// Bool settings default to false, so on a fresh store the terms read as not accepted.
        /// </summary>
        public static bool TermsAccepted
        {
            get => AppSettings.GetValueOrDefault(nameof(TermsAccepted), false);
            set => AppSettings.AddOrUpdateValue(nameof(TermsAccepted), value);
        }
        public static bool AuthorizationRequest
        {
            get => AppSettings.GetValueOrDefault(nameof(AuthorizationRequest), false);
            set => AppSettings.AddOrUpdateValue(nameof(AuthorizationRequest), value);
        }
        public static string Version
        {
            get => AppSettings.GetValueOrDefault(nameof(Version), "");
            set => AppSettings.AddOrUpdateValue(nameof(Version), value);
        }
    }
}
