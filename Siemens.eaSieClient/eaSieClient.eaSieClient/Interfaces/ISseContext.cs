using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace eaSieClient.eaSieClient.Interfaces
{
    /// <summary>
    /// An interface which represents a sse context. It contains a stream reading method and events.
    /// </summary>
    public interface ISseContext<T>
    {
        /// <summary>
        /// An async method which returns task.
        /// </summary>
        /// <param name="sseObject">Obect of type T.</param>
        Task Stream(T sseObject);

        /// <summary>
        /// An async method to write a payload of type hash.
        /// </summary>
        Task<int> WriteAsync(string payload);

        /// <summary>
        /// A StreamReader which is used for reading.
        /// </summary>
        StreamReader Reader { get; }

        /// <summary>
        /// An event handler for a sse object of type T is alive/kept alive.
        /// </summary>
        event EventHandler<SseObjectReceivedEventArgs<T>> SseStreamAlive;

        /// <summary>
        /// An event handler for a received sse object of type T.
        /// </summary>
        event EventHandler<SseObjectReceivedEventArgs<T>> SseObjectReceived;

        /// <summary>
        /// An event handler which can be invoked on sse object reception.
        /// </summary>
        /// <param name="sseObject">Sse Object(s)</param>
        void OnObjectReceived(T sseObject);

        /// <summary>
        /// Invokes an event handler for the case that the sse object is alive.
        /// </summary>
        /// <param name="sseObject">Sse Object(s)</param>
        void OnStreamAlive(T sseObject);

        /// <summary>
        /// Consumes an the current message and invokes the appropriate delegates.
        /// </summary>
        /// <param name="cancellationToken">an instance of <see cref="CancellationToken">CancellationToken</see>.</param>
        /// <returns>an amount of read bytes.</returns>
        Task<int> Consume(CancellationToken cancellationToken);
    }
}
