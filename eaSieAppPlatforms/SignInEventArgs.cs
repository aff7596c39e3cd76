/*
 * Event data carrying a user name, fixed at construction.
 */
using System;

namespace eaSieAppPlatforms
{
    public class SignInEventArgs : EventArgs
    {
        public string UserName { get; }

        // avoid nulling
        public SignInEventArgs(string userName)
        {
            this.UserName = userName;
        }
    }
}
