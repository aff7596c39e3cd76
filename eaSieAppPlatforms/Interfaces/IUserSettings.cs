/*
 * The settings of one user: name, password, client id, language and locale, whether the user is
 * logged in, and on/off switches for features such as auto-login, notifications, speech, NFC,
 * local cache, feedback and analysis view. Each one can be read and written, and a call announces
 * them as changed.
 */
namespace eaSieAppPlatforms.Interfaces
{
    public interface IUserSettings
    {
        string Name { get; set; }

        string Password { get; set; }

        string ClientGuid { get; set; }

        string Language { get; set; }

        string Locale { get; set; }

        bool LoggedIn { get; set; }

        bool AutoLogInEnabled { get; set; }

        bool NotificationEnabled { get; set; }

        bool PushNotificationEnabled { get; set; }

        bool SpeechEnabled { get; set; }

        bool SpeechRecognitionEnabled { get; set; }

        bool NfcEnabled { get; set; }

        bool LocalCacheEnabled { get; set; }

        bool SendFeedbackEnabled { get; set; }

        bool AnalysisViewEnabled { get; set; }

        /// <summary>
        /// Tells the listeners that the settings have changed.
        /// </summary>
        void SendNotificationChanged();
    }
}
