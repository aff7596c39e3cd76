using System;

namespace Siemens.eaSieClient.Communication
{
    /// <summary>
    /// Contract for a IPC client.
    /// </summary>
    public interface IIpcClient
    {
        /// <summary>
        /// Sends a message via a IPC connection and calls the default response handler
        /// </summary>
        /// <param name="message">Message type.</param>
        /// <param name="messageValue">Content of the message.</param>
        /// <param name="responseHandler">Callback that is called after recieving a response.</param>
        void Send(IpcMessageType message, string messageValue, Action<string, Exception> responseHandler);
    }
}
