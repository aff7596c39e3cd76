using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Siemens.Welrator.eaSie.Core;
using System;
using System.Threading.Tasks;

namespace Siemens.eaSieClient.Communication
{
    /// <summary>
    /// Describes a series of methods in order to serialize and deserialize an ipc message
    /// </summary>
    public abstract class IpcAdapter : IDisposable
    {
        /// <summary>
        /// A NamedPipeServer, which listen on messages
        /// </summary>
        private readonly IIpcServer _ipcServer = DependencyResolver.Resolve<IIpcServer>();
        /// <summary>
        /// A namedPipeClien, which is used to send messages
        /// </summary>
        private readonly IIpcClient _ipcClient = DependencyResolver.Resolve<IIpcClient>();
        /// <summary>
        /// This constructor initialize and registers the named pipe server and client.
        /// </summary>
        protected IpcAdapter()
        {
            // The handler is attached before Listen, so no message arrives with no handler.
            // Listening starts in this base constructor, so the derived handler can run before the
            // derived constructor has finished.
            _ipcServer.MessageHandler += PipeMessageHandler;
            _ipcServer.Listen();
        }
        /// <summary>
        /// This function handles incoming messages from a named pipe.
        /// After deserialization of the message, it is recognized what to do with the message.
        /// </summary>
        /// <param name="message"> The serialized message</param>
        /// <returns></returns>
        protected abstract Task<string> PipeMessageHandler(string message);


        /// <summary>
        /// Desirialize the message.
        /// </summary>
        /// <typeparam name="T">type of message, which was serialized.</typeparam>
        /// <param name="response">the message which should be deserialized</param>
        /// <returns></returns>
        protected static T Deserialize<T>(string response)
        {
            // Malformed JSON throws to the caller. The JSON text "null" yields default(T).
            return JsonConvert.DeserializeObject<T>(response);
        }
        /// <summary>
        /// Helper function - serialize a generic message and returns a string
        /// </summary>
        /// <typeparam name="T">Type of the message</typeparam>
        /// <param name="response">Message, which should be serialized</param>
        /// <returns>a string</returns>
        protected static string Serialize<T>(T response)
        {
            return JsonConvert.SerializeObject(response);
        }
        /// <summary>
        /// Send an message without a response handler
        /// </summary>
        /// <param name="message">type of ipc message</param>
        /// <param name="messageValue">string message</param>
        protected void Send(IpcMessageType message, string messageValue)
        {
            // A null response handler means no reply is processed.
            _ipcClient.Send(message, messageValue, null);
        }
        /// <summary>
        /// Send an message with a response handler
        /// </summary>
        /// <typeparam name="T">type of the message</typeparam>
        /// <param name="message">type of ipc message</param>
        /// <param name="messageValue">arbitrary message</param>
        protected void Send<T>(IpcMessageType message, T messageValue, Action<string, Exception> responseHandler) where T : class
        {
            // A string argument binds to the non-generic overload and is sent as it stands. Only
            // other reference types are JSON-encoded here.
            string jsonMessage = JsonConvert.SerializeObject(messageValue);
            _ipcClient.Send(message, jsonMessage, responseHandler);
        }
        /// <summary>
        /// Send an message with a response handler
        /// </summary>
        /// <param name="message">type of ipc message</param>
        /// <param name="messageValue">string message</param>
        protected void Send(IpcMessageType message, string messageValue, Action<string, Exception> responseHandler)
        {
            _ipcClient.Send(message, messageValue, responseHandler);
        }
        /// <summary>
        /// Send an message without a response handler
        /// </summary>
        /// <param name="message">type of ipc message</param>
        /// <param name="messageValue">arbitrary message</param>
        protected void Send<T>(IpcMessageType message, T messageValue) where T : class
        {
            string jsonMessage = JsonConvert.SerializeObject(messageValue);
            _ipcClient.Send(message, jsonMessage, null);
        }
        /// <summary>
        /// Send an message with an empty value and a response handler
        /// </summary>
        /// <param name="message">type of ipc message</param>
        protected void Send(IpcMessageType message, Action<string, Exception> responseHandler)
        {
            // The value sent is an empty string, never null.
            _ipcClient.Send(message, string.Empty, responseHandler);
        }
        /// <summary>
        /// Send an message with an empty value and without a response handler
        /// </summary>
        /// <param name="message">type of ipc message</param>
        protected void Send(IpcMessageType message)
        {
            _ipcClient.Send(message, string.Empty, null);
        }
        #region IDisposable Support
        /// <summary>
        /// Helper variable for dispose.
        /// </summary>
        private bool _disposedValue;
        /// <summary>
        /// Default dispose method.
        /// Dispose the shutdown named pipe server listener.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // After the first call, repeated calls do nothing. The handler is detached before the
            // server is disposed.
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _ipcServer.MessageHandler -= PipeMessageHandler;
                    _ipcServer.Dispose();
                }
                _disposedValue = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
            // This class declares no finalizer. Suppressing it still covers derived types that add
            // one.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
