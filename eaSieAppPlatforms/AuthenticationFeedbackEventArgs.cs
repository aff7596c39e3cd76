/*
 * Event data carrying one NetworkCodeEnum status, fixed at construction.
 */
using System;

namespace eaSieAppPlatforms
{
    public class AuthenticationFeedbackEventArgs : EventArgs
    {
        public NetworkCodeEnum NetworkStatus { get;}

        public AuthenticationFeedbackEventArgs(NetworkCodeEnum status)
        {
            this.NetworkStatus = status;
        }
    }
}
