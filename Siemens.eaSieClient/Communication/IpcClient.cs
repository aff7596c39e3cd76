using Microsoft.Extensions.Logging;
using Siemens.Welrator.eaSie.Core;
using System;
using System.IO.Pipes;
using System.Text;

namespace Siemens.eaSieClient.Communication
{
    /// <summary>
    /// This class implements a named pipe client, which should be used to send ipc messages to a named pipe server.
    /// </summary>
    public class IpcClient : IIpcClient
    {
        /// <summary>
        /// Default timeout for connecting
        /// </summary>
        private const int Timeout = 1000;
        /// <summary>
        /// Size of the buffer for receiving messages.
        /// </summary>
        private const int BufferSize = 256000;

        /// <summary>
        /// Static, so only one connect-and-write start runs at a time across all clients in the
        /// process; the response is read later in SentHandler, outside the lock.
        /// </summary>
        private static readonly object lockObj = new object();

        private readonly string channelName;
        private readonly ILogger<IpcClient> logger = DependencyResolver.Resolve<ILogger<IpcClient>>();
        /// <summary>
        /// Ctor for creating a named pipe client.
        /// </summary>
        /// <param name="channelName">channelName of the named pipe client.</param>
        public IpcClient(string channelName)
        {
            this.channelName = channelName;
        }

        /// <summary>
        /// This method connects with a timeout and sends the message asynchronously.
        /// </summary>
        /// <param name="message">type of ipc message, which should be used</param>
        /// <param name="messageValue">custom message</param>
        public void Send(IpcMessageType message, string messageValue, Action<string, Exception> responseHandler)
        {
            NamedPipeClientStream client = null;
            try
            {
                lock (lockObj)
                {
                    client = new NamedPipeClientStream(
                                       ".",
                                       channelName,
                                       PipeDirection.InOut,
                                       PipeOptions.Asynchronous);
                    // Throws TimeoutException after Timeout ms (1000) when no server answers; the
                    // catch passes it to responseHandler as an IpcException.
                    client.Connect(Timeout);

                    var ipcMessage = new IpcMessage { MessageType = message, Message = messageValue };
                    // The wire format is IpcMessage.ToString in UTF-8; a null message type
                    // converts to MessageType 0.
                    byte[] ipcMessageInBytes = Encoding.UTF8.GetBytes(ipcMessage.ToString());
                    // The pipe and the handler travel as AsyncState so SentHandler can finish and
                    // dispose this connection.
                    var pipeState = new Tuple<NamedPipeClientStream, Action<string, Exception>>(client, responseHandler);

                    client.BeginWrite(ipcMessageInBytes, 0, ipcMessageInBytes.Length, SentHandler, pipeState);
                }
            }
            catch (Exception ex) when (ex is ArgumentNullException || !(ex is ArgumentNullException))
            {
                logger?.LogCritical(ex.Message, ex);
                client?.Dispose();
                responseHandler?.Invoke(string.Empty, new IpcException(ex.Message, ex));
            }
        }

        private void SentHandler(IAsyncResult result)
        {
            var (client, responseHandler) = (Tuple<NamedPipeClientStream, Action<string, Exception>>)result.AsyncState;
            try
            {
                client.EndWrite(result);

                // Without a handler no response is read; the pipe is closed right after the write.
                if (responseHandler != null)
                {
                    byte[] buffer = new byte[BufferSize];
                    // A single Read: the handler gets only what it returns, at most BufferSize
                    // bytes.
                    int bytesRead = client.Read(buffer, 0, BufferSize);
                    responseHandler.Invoke(Encoding.UTF8.GetString(buffer, 0, bytesRead), null);
                }

                client.Flush();
                client.Close();
                client.Dispose();
            }
            catch (Exception ex) when (ex is ArgumentNullException || !(ex is ArgumentNullException))
            {
                logger?.LogCritical(ex.Message, ex);
                client.Dispose();
                responseHandler?.Invoke(string.Empty, new IpcException(ex.Message, ex));
            }
        }
    }
}
