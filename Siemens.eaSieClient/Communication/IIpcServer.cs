using System;
using System.Threading.Tasks;

namespace Siemens.eaSieClient.Communication
{
    /// <summary>
    /// Contract for a local IPC communication channel based on named pipes.
    /// The message handler specified will be called with the
    /// </summary>
    public interface IIpcServer : IDisposable
    {
        /// <summary>
        /// Message handler used to deal with incoming messages.
        /// Can return a string value which will be returned as a ACK to the client.
        /// </summary>
        Func<string, Task<string>> MessageHandler { get; set; }

        /// <summary>
        /// Starts listening on the named pipe server.
        /// </summary>
        void Listen();
    }
}
