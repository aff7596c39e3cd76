/*
 * SQLite row for the "Messages" table. Message.Cast reads it back, mapping Message to Text,
 * IsEasie to IsBot, DocumentETag to ETag and DocumentPath to Path. Each setter stores its value
 * and raises PropertyChanged under a hard-coded name, even when the value has not changed.
 */
using System;
using System.ComponentModel;
using SQLite;
// ReSharper disable InconsistentNaming ... names given by SQLite.net

namespace eaSie.Models
{
    [Table("Messages")]
    public class MessageDb : INotifyPropertyChanged
    {
        #region privProportes

        private int _id;
        private string _guid;
        private DateTime _timestamp;
        private string _user;
        private string _message;
        private bool _isEasie;
        private bool _isNotification;
        private string _link;
        private string _documentName;
        private string _documentPath;
        private string _documentETag;

        #endregion

        #region properties        

        /// <summary>
        /// SQLite assigns this key on insert; it is separate from the message's Guid.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public int Id
        {
            get => _id;
            set
            {
                _id = value;
                OnPropertyChanged("Id");
            }
        }

        /// <summary>
        /// Stored as text; Message.Cast parses it back with Guid.Parse.
        /// </summary>
        public string Guid
        {
            get => _guid;
            set
            {
                _guid = value;
                OnPropertyChanged("Guid");
            }
        }

        public DateTime Timestamp
        {
            get => _timestamp;
            set
            {
                _timestamp = value;
                OnPropertyChanged("Timestamp");
            }
        }

        /// <summary>
        /// This NotNull resolves to SQLite's attribute here, so the User column is created NOT
        /// NULL.
        /// </summary>
        [NotNull]
        public string User
        {
            get => _user;
            set
            {
                _user = value;
                OnPropertyChanged("User");
            }
        }

        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                OnPropertyChanged("Message");
            }
        }
        /// <summary>
        /// Records whether the bot wrote the message; it maps to Message.IsBot.
        /// </summary>
        public bool IsEasie
        {
            get => _isEasie;
            set
            {
                _isEasie = value;
                OnPropertyChanged("IsEasie");
            }
        }

        public bool IsNotification
        {
            get => _isNotification;
            set
            {
                _isNotification = value;
                OnPropertyChanged("IsNotification");
            }
        }

        public string Link
        {
            get => _link;
            set
            {
                _link = value;
                OnPropertyChanged("Link");
            }
        }

        public string DocumentName
        {
            get => _documentName;
            set
            {
                _documentName = value;
                OnPropertyChanged("DocumentName");
            }
        }

        /// <summary>
        /// A non-empty value makes a loaded Message count as a document.
        /// </summary>
        public string DocumentPath
        {
            get => _documentPath;
            set
            {
                _documentPath = value;
                OnPropertyChanged("DocumentPath");
            }
        }

        public string DocumentETag
        {
            get => _documentETag;
            set
            {
                _documentETag = value;
                // Notification names are string literals, so renaming a property means updating
                // its string too.
                OnPropertyChanged("DocumentETag");
            }
        }
        #endregion
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // When nobody is subscribed, the event is skipped.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
