using eaSieClient.eaSieClient;
using eaSieClient.eaSieClient.Interfaces;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Siemens.eaSieClient.Common
{
    /// <summary>
    /// The context of a message stream: it reads the stream's frames (see <see cref="SseStreaming"/>) and raises an event
    /// for each object and keep-alive, or writes objects as frames.
    /// </summary>
    public class SseContext<T> : ISseContext<T>
    {
        /// <summary>
        /// Only one of _writer and Reader is set, depending on which constructor built the context.
        /// </summary>
        private readonly TextWriter _writer;
        private readonly ILogger _logger;

        public event EventHandler<SseObjectReceivedEventArgs<T>> SseStreamAlive;
        public event EventHandler<SseObjectReceivedEventArgs<T>> SseObjectReceived;

        public StreamReader Reader { get; }

        /// <summary>
        /// A context reading the frames of a received stream.
        /// </summary>
        public SseContext(StreamReader reader, ILogger logger)
        {
            Reader = reader;
            _logger = logger;
        }

        /// <summary>
        /// A context writing objects as frames of a sent stream.
        /// </summary>
        public SseContext(TextWriter writer, ILogger logger)
        {
            _writer = writer;
            _logger = logger;
        }

        public Task Stream(T sseObject)
        {
            return SseStreaming.WriteChunksFor(this, sseObject);
        }

        /// <summary>
        /// Flushes after every payload so each frame leaves at once; the result counts characters,
        /// not bytes.
        /// </summary>
        public async Task<int> WriteAsync(string payload)
        {
            await _writer.WriteAsync(payload).ConfigureAwait(false);
            await _writer.FlushAsync().ConfigureAwait(false);
            return payload.Length;
        }

        /// <summary>
        /// Handlers run synchronously on the reading task; an exception thrown by one ends
        /// ReadFromStream as an EaSieSseReadDataException.
        /// </summary>
        public void OnObjectReceived(T sseObject)
        {
            SseObjectReceived?.Invoke(this, new SseObjectReceivedEventArgs<T>(sseObject));
        }

        public void OnStreamAlive(T sseObject)
        {
            SseStreamAlive?.Invoke(this, new SseObjectReceivedEventArgs<T>(sseObject));
        }

        /// <summary>
        /// The registration is disposed when the read ends, so a later cancel no longer closes the
        /// reader.
        /// </summary>
        public async Task<int> Consume(CancellationToken cancellationToken)
        {
            // A cancelled stream is ended by closing its reader, which stops a read that waits for the next frame.
            using (cancellationToken.Register(() => Reader.Dispose()))
            {
                return await SseStreaming.ReadFromStream(this, cancellationToken, _logger).ConfigureAwait(false);
            }
        }
    }
}
