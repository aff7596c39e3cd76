/*
 * Event data with an authority string and a cancellation flag, both fixed at construction.
 */
using System;

namespace eaSieAppPlatforms
{
    public class AuthenticationStartEventArgs : EventArgs
    {
        public string Authority { get; }
        public bool IsCancelled { get; }

        // avoid nulling
        public AuthenticationStartEventArgs(string authority)
        {
            // IsCancelled is left at its default of false by this constructor.
            Authority = authority;
        }

        public AuthenticationStartEventArgs(string authority, bool isCancelled)
        {
            this.Authority = authority;
            this.IsCancelled = isCancelled;
        }
    }
}
