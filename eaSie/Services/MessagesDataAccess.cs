/*
 * Stores chat messages in a SQLite table and keeps an in-memory copy of the rows loaded at
 * construction. Add writes to both the copy and the table. UpdateMessage finds its row only in the
 * copy and writes the changed document fields back. GetUserItems and CountMessages query the table
 * directly. Each database call here runs under one static lock shared by all instances, and
 * DeleteAllMessages empties both stores and raises MessagesCleared.
 */
using eaSie.Models;
using eaSieAppPlatforms.Interfaces;
using selnoVik;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace eaSie.Services
{
    public class MessagesDataAccess : IMessagesRepository
    {
        private readonly SQLite.SQLiteConnection _database;
        private readonly ILogger _logger;

        // used for syncronisation of the database transactions
        private static readonly object s_CollisionLock = new object();

        /// <summary>
        /// Gets or sets the messages.
        /// </summary>
        /// <value>The messages.</value>
        private ObservableCollection<MessageDb> Messages { get; set; }

        /// <inheritdoc />
        public event EventHandler<EventArgs> MessagesCleared;

        /// <summary>
        /// CreateTable runs before the initial load so the table exists on a first start. The whole
        /// table is then copied into Messages.
        /// </summary>
        public MessagesDataAccess(IDatabaseConnection dbConnection, ILogger log)
        {
            if (dbConnection == null)
            {
                throw new ArgumentNullException(nameof(dbConnection));
            }
            _logger = log;
            _database = dbConnection.DbConnection();
            _database.CreateTable<MessageDb>();
            Messages = new ObservableCollection<MessageDb>(_database.Table<MessageDb>());
        }

        public void Add(IMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            // The message is mapped onto a row, with its id stored in string form; UpdateMessage
            // later uses that form to find the row.
            var msgDb = new MessageDb
            {
                Guid = message.Id.ToString(),
                Timestamp = message.Timestamp,
                User = message.User,
                Message = message.Text,
                IsEasie = message.IsBot,
                IsNotification = message.IsNotification,
                Link = message.Link,
                DocumentPath = message.Path
            };

            // The in-memory copy is updated first, outside the lock, and the insert follows.
            Messages.Add(msgDb);
            SaveMessageInDb(msgDb);
        }

        /// <inheritdoc />
        public IEnumerable<IMessage> GetUserItems(string userName)
        {
            var messages = new List<Message>();
            var messagesDb = GetFilteredMessagesByUser(userName);

            // Each row is converted through a new Message built with the logger, keeping the order
            // of the query result.
            foreach (var msgDb in messagesDb)
            {
                var newMessage = new Message(_logger);
                messages.Add(newMessage.Cast(msgDb));
            }

            return messages;
        }

        private IEnumerable<MessageDb> GetFilteredMessagesByUser(string userName)
        {
            lock (s_CollisionLock)
            {
                var query = _database.Table<MessageDb>().Where(msg => msg.User == userName);
                // ToList runs the query while the lock is held, so callers get a finished list
                // rather than a deferred query.
                return query.ToList();
            }
        }

        /// <inheritdoc />
        public bool UpdateMessage(IMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            // Only the in-memory copy is searched. A message must have been loaded at construction
            // or added through Add to be found; otherwise false is returned and the database is
            // not touched.
            var curMessage = Messages.FirstOrDefault(w => w.Guid == message.Id.ToString());

            if(curMessage == null)
            {
                return false;
            }
            curMessage.DocumentETag = message.ETag;
            curMessage.DocumentName = message.DocumentName;
            curMessage.DocumentPath = message.Path;
            curMessage.Link = message.Link;
            UpdateDbMessage(curMessage);
            return true;
        }

        /// <inheritdoc />
        public void DeleteAllMessages()
        {
            lock (s_CollisionLock)
            {
                var query = _database.Table<MessageDb>();
                // The always-true predicate deletes every row. The in-memory copy is cleared and
                // the event raised while still inside the lock.
                query.Delete(msg => true);

                Messages.Clear();
                OnMessagesCleared();
            }
        }

        public int CountMessages()
        {
            lock (s_CollisionLock)
            {
                var query = _database.Table<MessageDb>();
                return query.Count();
            }
        }

        public void DeleteDownloads()
        {
            // IFileAccess is resolved through the Xamarin DependencyService. When that yields
            // null, nothing is deleted.
            var fileAccess = DependencyService.Resolve<IFileAccess>();
            fileAccess?.DeleteDownloads(string.Empty);
        }

        private void SaveMessageInDb(MessageDb msg)
        {
            lock(s_CollisionLock)
            {
                _database.Insert(msg);
            }
        }

        private void UpdateDbMessage(MessageDb msg)
        {
            lock (s_CollisionLock)
            {
                _database.Update(msg);
            }
        }

        private void OnMessagesCleared()
        {
            MessagesCleared?.Invoke(this, EventArgs.Empty);
        }
    }
}
