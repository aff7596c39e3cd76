// The stand-in for the eaSie backend: the chat sessions, each with its owner, the answers waiting for its message
// stream, and the documents its answers offer.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Channels;
using Siemens.evviMex.ClientServices.Contracts;

namespace EaSieServer
{
    public class StoredDocument
    {
        public string FileName { get; set; }
        public string ContentType { get; set; }
        public byte[] Content { get; set; }
        public string ETag { get; set; }
    }

    public class ChatSession
    {
        private CancellationTokenSource streamStop = new CancellationTokenSource();

        public ChatSession(Guid id, string owner)
        {
            Id = id;
            Owner = owner;
        }

        public Guid Id { get; }

        /// <summary>
        /// The subject (or client) whose token created the session.
        /// </summary>
        public string Owner { get; }

        public Channel<ChatCommandAnswer> Answers { get; } = Channel.CreateUnbounded<ChatCommandAnswer>();

        public ConcurrentDictionary<Guid, StoredDocument> Documents { get; } = new ConcurrentDictionary<Guid, StoredDocument>();

        /// <summary>
        /// Ends the open message stream, if any, and gives the token of the one opened next.
        /// </summary>
        public CancellationToken RestartStream()
        {
            var next = new CancellationTokenSource();
            Interlocked.Exchange(ref streamStop, next).Cancel();
            return next.Token;
        }

        public void StopStream()
        {
            streamStop.Cancel();
        }
    }

    public class ChatService
    {
        public ConcurrentDictionary<Guid, ChatSession> Sessions { get; } = new ConcurrentDictionary<Guid, ChatSession>();

        /// <summary>
        /// The owner's session with this id; else a new one, with this id unless it is empty or another owner's.
        /// </summary>
        public ChatSession GetOrCreate(Guid id, string owner)
        {
            if (Sessions.TryGetValue(id, out var session) && session.Owner == owner)
            {
                return session;
            }

            var newId = id == Guid.Empty || session != null ? Guid.NewGuid() : id;
            return Sessions.GetOrAdd(newId, key => new ChatSession(key, owner));
        }

        /// <summary>
        /// The session with this id if the owner holds it, else null.
        /// </summary>
        public ChatSession Find(Guid id, string owner)
        {
            return Sessions.TryGetValue(id, out var session) && session.Owner == owner ? session : null;
        }

        public bool End(Guid id, string owner)
        {
            var session = Find(id, owner);
            if (session == null || !Sessions.TryRemove(id, out _))
            {
                return false;
            }

            session.StopStream();
            session.Answers.Writer.TryComplete();
            return true;
        }
    }
}
