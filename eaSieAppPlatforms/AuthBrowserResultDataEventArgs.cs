using System;

namespace eaSieAppPlatforms
{
    /// <summary>
    /// Event data for IAuthenticatorEngine.AuthenticationCompleted.
    /// </summary>
    public class AuthBrowserResultDataEventArgs : EventArgs
    {
        /// <summary>
        /// Data the browser handed back at the end of the authentication
        /// </summary>
        public string BrowserResultData { get; set; }
    }
}
