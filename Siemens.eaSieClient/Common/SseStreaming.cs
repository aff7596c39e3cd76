/*
 * Frames JSON-serialized objects as ###CHUNKLEN###, the length, '#' and then the JSON text, and
 * reads that framing back. WriteChunksFor sends one object's frame through the context's
 * WriteAsync; ReadFromStream loops over the context's Reader, parses each header, deserializes the
 * counted characters and raises the context's keep-alive or object-received callbacks. Lengths
 * count characters, not bytes, on both sides.
 */
using eaSieClient.eaSieClient.Interfaces;
using Microsoft.Extensions.Logging;
using Siemens.eaSieClient.Exceptions;
using System;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Siemens.eaSieClient.Common
{
    public static class SseStreaming
    {
        /// <summary>
        /// The reader hard-codes '#' as the header terminator, so ChunkBeginPost must stay that
        /// character.
        /// </summary>
        public static readonly string ChunkBeginPre  = "###CHUNKLEN###";
        public static readonly string ChunkBeginPost = "#";

        public static async Task<int> WriteChunksFor<T>(ISseContext<T> sseContext, T sseObject)
        {
            int numChunks = 0;
            if (sseObject == null)
                return numChunks;

            var rawObj    = JsonSerializer.Serialize<T>(sseObject);
            int length    = rawObj?.Length ?? 0;
            var chunk     = $"{ChunkBeginPre}{length}{ChunkBeginPost}";
            var sb        = new StringBuilder(chunk);

            sb.Append(rawObj);

            // Each write reports the whole frame length, header included, which exceeds the
            // payload length, so a non-null object goes out in one write and 1 is returned;
            // {"a":1} makes a 16 + 7 = 23 character frame.
            var leftToWrite = length;
            while (leftToWrite > 0)
            {
                int numWritten = await WriteStringBufferAsync(sseContext, sb).ConfigureAwait(false);
                numChunks++;
                leftToWrite -= numWritten;
            }

            return numChunks;
        }

        public static async Task<int> ReadFromStream<T>(ISseContext<T> sseContext, CancellationToken cancellationToken, ILogger logger)
        {
            int numSseObjects = 0;
            try
            {
                StreamReader sr = sseContext?.Reader;
                if (sr == null)
                {
                    logger?.LogError("Stream Reader is Null");
                    throw new ArgumentNullException(nameof(sseContext));
                }

                // Cancellation is seen only between frames; a read already waiting for data keeps
                // waiting.
                while (!sr.EndOfStream && !cancellationToken.IsCancellationRequested)
                {
                    try
                    {
                        var toRead = await ReadLengthOfNextChunk(sr).ConfigureAwait(false);
                        // Zero covers a missing prefix, an unparsable length and end of stream;
                        // such input is skipped and reading resumes.
                        if (toRead <= 0)
                            continue;

                        var sseChunk = new char[toRead];
                        await sr.ReadBlockAsync(sseChunk, 0, toRead).ConfigureAwait(false);

                        T sseObject = JsonSerializer.Deserialize<T>(new string(sseChunk));

                        // An object whose ToString is empty counts as a keep-alive and is left out
                        // of the returned count.
                        if (string.IsNullOrEmpty(sseObject.ToString()))
                        {
                            sseContext.OnStreamAlive(sseObject);
                            continue;
                        }

                        logger?.LogDebug($"received SSE object: {sseObject}");
                        numSseObjects++;

                        sseContext.OnObjectReceived(sseObject);
                    }
                    catch (JsonException e)
                    {
                        logger?.LogError($"Failed to deserialize SSE object: {e}");
                    }
                }
                return numSseObjects;
            } // catch ObjectDisposedException if Reader was destroyed while we still fetch partial chunks
            catch(Exception e) when (e is not ArgumentNullException)
            {
                // Other failures, such as reading from a disposed reader, are wrapped here, while
                // a null reader keeps its ArgumentNullException.
                throw new EaSieSseReadDataException("Cant Read SSE Data", e);
            }
        }

        private static async Task<int> ReadLengthOfNextChunk(StreamReader sr)
        {
            var chunkBeginBuffer = new char[ChunkBeginPre.Length];
            var numRead          = await sr.ReadBlockAsync(chunkBeginBuffer, 0, chunkBeginBuffer.Length).ConfigureAwait(false);

            var lengthAsString   = new StringBuilder();
            // The buffer is exactly the prefix's length, so Contains means an exact match and
            // mismatched characters are dropped; for ###CHUNKLEN###23#{ the loop collects 2 and 3,
            // stops at '#' and leaves the reader at the brace.
            if(!new string(chunkBeginBuffer, 0, numRead).Contains(ChunkBeginPre))
                return 0;

            while (!sr.EndOfStream)
            {
                if (1 == await sr.ReadAsync(chunkBeginBuffer, 0, 1).ConfigureAwait(false))
                {
                    if (chunkBeginBuffer[0] == '#')
                        break;

                    lengthAsString.Append(chunkBeginBuffer[0]);
                }
            }

            // A failed parse leaves toRead at 0.
            Int32.TryParse(lengthAsString.ToString(), out int toRead);

            return toRead;
      }

        private static Task<int> WriteStringBufferAsync<T>(ISseContext<T> sseContext, StringBuilder sb)
        {
            // GetResult rethrows a failed write's exception before the frame length is returned.
            return sseContext
                .WriteAsync(sb.ToString())
                .ContinueWith(t => { t.GetAwaiter().GetResult(); return sb.Length; });
        }
    }
}
