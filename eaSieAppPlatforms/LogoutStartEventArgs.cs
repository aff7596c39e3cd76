using System;

namespace eaSieAppPlatforms
{
    public class LogoutStartEventArgs : EventArgs
    {
        /// <summary>
        /// The private constructor is used only here, so this is the only instance with a null
        /// LogoutUri.
        /// </summary>
        public readonly static LogoutStartEventArgs EmptyUri = new LogoutStartEventArgs();

        public Uri LogoutUri { get; }

        public LogoutStartEventArgs(Uri logoutUri)
        {
            this.LogoutUri = logoutUri;
        }

        /// <summary>
        /// Flag logout might be executed without prior login (i.e. to invalidate a cached token)
        /// </summary>
        private LogoutStartEventArgs()
        {
        }
    }
}
