using System;

namespace eaSieAppPlatforms
{
    public class SignInEventArgs : EventArgs
    {
        private string UserName { get; }

        // avoid nulling
        public SignInEventArgs(string userName)
        {
            this.UserName = userName;
        }
    }
}
