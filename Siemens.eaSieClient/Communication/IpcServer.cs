using Microsoft.Extensions.Logging;
using Siemens.Welrator.eaSie.Core;
using System;
using System.Globalization;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Siemens.eaSieClient.Communication
{
    /// <summary>
    /// This class implements a named pipe server, which would detect ipc messages.
    /// This server has locking mechanism, which handles only 1 request with the same time and set other requests into a queue.
    /// </summary>
    public class IpcServer : IIpcServer, IDisposable
    {
        /// <summary>
        /// MaxConnections should always be 1 to ensure the singleton nature of the application
        /// </summary>
        private const int MaxConnection = 1;
        /// <summary>
        /// Size of allocated pipe buffer.
        /// </summary>
        private const int PipeBufferSize = 256000;

        /// <summary>
        /// Size of allocated array for reveiving messages.
        /// </summary>
        private const int BufferSize = 256000;

        /// <summary>
        /// Milliseconds SentHandler blocks before listening again after a failure.
        /// </summary>
        private const int ReconnectTimeout = 500;

        private readonly object _mutex = new object();
        private readonly Func<NamedPipeServerStream> _createServer;
        /// <summary>
        /// The pipe from the latest Listen; Dispose releases only this one.
        /// </summary>
        private NamedPipeServerStream server;
        private readonly ILogger<IpcServer> _logger = DependencyResolver.Resolve<ILogger<IpcServer>>();

        /// <summary>
        /// This ctor constructs a NamedPipeServer, which can listen on a channel.
        /// </summary>
        /// <param name="channelName">A name of a channel for a NamedPipeServer.</param>
        public IpcServer(string channelName)
        {
            // MaxConnection 1 allows one instance of this pipe name at a time.
            _createServer = () => new NamedPipeServerStream(
                            channelName,
                            PipeDirection.InOut,
                            MaxConnection,
                            PipeTransmissionMode.Byte,
                            PipeOptions.Asynchronous,
                            PipeBufferSize,
                            PipeBufferSize);
        }

        /// <summary>
        /// This ctor constructs a NamedPipeServer, which can listen on a channel.
        /// </summary>
        /// <param name="channelName">A name of a channel for a NamedPipeServer.</param>
        public IpcServer(string channelName, Func<NamedPipeServerStream> namedPipeServerStream)
        {
            // The factory replaces the built-in one, so channelName is not used here.
            _createServer = namedPipeServerStream;
        }

        /// <summary>
        /// Creates a new pipe server and waits asynchronously for a connection.
        /// </summary>
        public void Listen()
        {
            try
            {
                lock (_mutex)
                {
                    // After Dispose no new pipe is created, which ends the listen cycle.
                    if (disposedValue) return;
                    server = _createServer();
                    server.BeginWaitForConnection(ConnectionCallback, server);
                }
            }
            catch (Exception ex) when (ex is ArgumentNullException ||
                                       ex is ArgumentOutOfRangeException ||
                                       ex is ArgumentException ||
                                       ex is NotSupportedException ||
                                       ex is System.IO.IOException ||
                                       ex is InvalidOperationException)
            {
                _logger?.LogCritical(ex, ex.Message);
                throw new IpcException(message: ex.Message,
                                        inner: ex);
            }
        }

        private void ConnectionCallback(IAsyncResult result)
        {
            // Runs the awaited handler off the I/O callback thread.
            Task.Run(async () =>
            {
                await ConnectionCallbackAsync(result).ConfigureAwait(false);
            });
        }

        private async Task ConnectionCallbackAsync(IAsyncResult result)
        {
            var pipeStream = (NamedPipeServerStream)result.AsyncState;

            try
            {
                pipeStream.EndWaitForConnection(result);

                byte[] buffer = new byte[PipeBufferSize];
                // A request is what one Read returns, at most PipeBufferSize bytes.
                int bytesRead = pipeStream.Read(buffer, 0, PipeBufferSize);
                string message = Encoding.UTF8.GetString(buffer, 0, bytesRead);

                // MessageHandler must be set before a client connects; its reply is sent back as
                // UTF-8.
                string response = await MessageHandler(message).ConfigureAwait(false);
                var responseInBytes = Encoding.UTF8.GetBytes(response.ToString(CultureInfo.InvariantCulture));
                pipeStream.BeginWrite(responseInBytes, 0, responseInBytes.Length, SentHandler, pipeStream);
            }
            catch (Exception ex) when (ex is ArgumentNullException ||
                                       ex is ArgumentOutOfRangeException ||
                                       ex is ArgumentException ||
                                       ex is NotSupportedException ||
                                       ex is System.IO.IOException ||
                                       ex is InvalidOperationException)
            {
                _logger?.LogCritical(ex, ex.Message);
                if (pipeStream != null)
                {
                    pipeStream.Close();
                }
                // A failed request closes this pipe and starts a new one, so the server keeps
                // listening.
                Listen();
            }
        }

        private void SentHandler(IAsyncResult result)
        {
            var pipeStream = (NamedPipeServerStream)result.AsyncState;

            try
            {
                // If the client left before the reply was written, the pipe is not reused: it is
                // closed and replaced.
                if (pipeStream != null && pipeStream.IsConnected)
                {
                    pipeStream.EndWrite(result);
                    pipeStream.Flush();
                    // WaitForPipeDrain is supported only on Windows.
                    if (OperatingSystem.IsWindows()) pipeStream.WaitForPipeDrain();
                    pipeStream.Disconnect();
                    // The same pipe waits for the next client: a new one would drop a client connecting meanwhile (Linux).
                    pipeStream.BeginWaitForConnection(ConnectionCallback, pipeStream);
                }
                else
                {
                    pipeStream?.Close();
                    Listen();
                }
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException || ex.InnerException != null && ex.InnerException is System.IO.IOException)
            {
                // Access and wrapped I/O failures are retried after ReconnectTimeout without
                // logging.
                if (pipeStream != null)
                {
                    pipeStream.Close();
                }
                //Sleep - try again
                Thread.Sleep(ReconnectTimeout);
                Listen();
            }
            catch (Exception ex) when (ex is ArgumentNullException || !(ex is ArgumentNullException))
            {
                // Every other exception is logged, followed by the same retry.
                _logger?.LogCritical(ex, ex.Message);
                if (pipeStream != null)
                {
                    pipeStream.Close();
                }
                //Sleep - try again
                Thread.Sleep(ReconnectTimeout);
                Listen();
            }
        }

        /// <summary>
        /// Sets message handler for receiving messages.
        /// </summary>
        public Func<string, Task<string>> MessageHandler { get; set; }

        #region IDisposable Support
        private bool disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing && server != null)
                {
                    // A connected pipe is disconnected before it is closed.
                    if (server.IsConnected)
                    {
                        server.Disconnect();
                        server.Close();
                    }
                    server.Dispose();
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
