using System;

namespace Siemens.evviMex.ClientServices.EventArguments
{
    /// <summary>
    /// Carries the id of the session whose stream closed, fixed at construction.
    /// </summary>
    public class SSEConnectionClosedEventArgs : EventArgs
    {
        public SSEConnectionClosedEventArgs(Guid chatRev)
        {
            ChatRev = chatRev;
        }

        /// <summary>
        /// The chat session whose message stream was closed.
        /// </summary>
        public Guid ChatRev { get; }
    }
}
