/*
 * User settings backed by the plugin's key/value store, except the password, which goes to the
 * device's secure storage. ReadSettings rebuilds a user only when version "1" and a user id are
 * stored. The password comes from secure storage and the language and locale from the current
 * culture.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using eaSieAppPlatforms.Interfaces;
using eaSieAppPlatforms.Services;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Xamarin.Essentials;

namespace eaSie.Models.SettingModels
{
    [Serializable]
    public class UserSettingsApp : UserSettings
    {
        public static readonly string DefaultUserName = "eaSie Admin";
        private const string CurrVersion = "1";

        private static ISettings AppSettings => CrossSettings.Current;

        /// <summary>The password kept in the device's secure storage, empty when none is kept.</summary>
        internal static string StoredPassword => SecureStorage.GetAsync(PasswordString).Result ?? string.Empty;

        public UserSettingsApp(string clientId, string id, string password, string language, string locale)
            :base(clientId, id ,password, language, locale)
        {
            // Writes the version marker so that ReadSettings can accept these settings later.
            AppSettings.AddOrUpdateValue(VersionProp, CurrVersion);
        }

        /// <summary>
        /// Generates the client id as "UI_" followed by a new GUID, so each call gets a different
        /// client id.
        /// </summary>
        public UserSettingsApp(string id, string password, string language, string locale)
            :this(String.Format("UI_{0}", Guid.NewGuid()), id, password, language, locale)
        {
        }

        protected UserSettingsApp(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Values found in the plugin store win; anything missing there comes from the base class.
        /// </summary>
        public override object ValueReadVirtual(string key)
        {
            var res = AppSettings.GetValueOrDefault(key, null);

            if (res != null)
                return res;

            return base.ValueReadVirtual(key);
        }

        internal static IUserSettings ReadSettings()
        {
            var version = AppSettings.GetValueOrDefault(VersionProp, null);

            if (!string.IsNullOrEmpty(version))
            {
                var id = AppSettings.GetValueOrDefault(UserGuidString, null);

                if (!string.IsNullOrEmpty(id) && CurrVersion == version)
                {
                    // Example: with the current culture "de-DE", the language is "de" and the
                    // locale is "de-DE"; no stored language is read.
                    var credLang = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
                    var credLocale = CultureInfo.CurrentCulture.Name;
                    // Goes through the generating constructor, so the rebuilt settings get a fresh
                    // client id.
                    return new UserSettingsApp(id, StoredPassword, credLang, credLocale);
                }
            }

            return null;
        }

        public override void ValueSetVirtual(string key, object value)
        {
            // the password is kept in the device's secure storage, never in the preferences
            if (key == PasswordString)
            {
                // Clears any copy of the password from the plain settings store before writing it
                // to secure storage.
                AppSettings.Remove(key);
                if (value != null)
                    SecureStorage.SetAsync(key, value.ToString()).Wait();
                else
                    SecureStorage.Remove(key);
            }
            else if (value != null)
                AppSettings.AddOrUpdateValue(key, value.ToString());
            else
                AppSettings.Remove(key);

            // The base class receives every value, including the password and null values.
            base.ValueSetVirtual(key, value);
        }
    }
}
