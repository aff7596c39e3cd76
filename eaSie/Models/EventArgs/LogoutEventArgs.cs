/*
 * Event data naming the user who logs out; the name cannot change after construction.
 */
using Siemens.evviMex.ClientServices.Contracts;

namespace eaSie.Models.EventArgs
{
    public class LogoutEventArgs : System.EventArgs
    {
        public string User { get; private set; }

        public LogoutEventArgs(string userName)
        {
            User = userName;
        }
    }
}
