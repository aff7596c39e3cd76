/*
 * View model for one chat message. It can be built from local text, from a server
 * ChatCommandAnswer, or filled from a stored MessageDb row through Cast. Document data arrives
 * either as URI details in an answer or as a stored path. The adapter and document ids are parsed
 * on demand from those URI details.
 */
using System;
using System.Collections.Generic;
using eaSie.ViewModels;
using eaSieAppPlatforms.Interfaces;
using Microsoft.Extensions.Logging;
using Siemens.evviMex.ClientServices.Contracts;
using Siemens.eaSieClient.DataModel;

namespace eaSie.Models
{
    public class Message : BaseViewModel, IMessage
    {
        private readonly ILogger logger;

        public Message(ILogger log)
        {
            logger = log;
        }

        /// <summary>
        /// Chains with notify false and an empty link.
        /// </summary>
        public Message(string msg, string username, bool isEaSie, ILogger logger)
            : this(msg, username, isEaSie, false, "", logger)
        {
        }

        public Message(string msg, string username, bool isEaSie, bool notify, string link, ILogger logger)
            : this(logger)
        {
            // Every locally created message gets a fresh id and the current UTC time. Its speech
            // text is identical to its display text.
            Id = Guid.NewGuid();
            Text = msg;
            Timestamp = DateTime.UtcNow;
            User = username;
            TextToSpeech = msg;
            IsNotification = notify;
            IsBot = isEaSie;
            Link = link;
            IsDocument = false;
        }

        /// <summary>
        /// IsBot and User are set even when answer is null. In that case Id stays Guid.Empty and
        /// Text and ActionButtons stay null.
        /// </summary>
        public Message(ChatCommandAnswer answer, string userName, ILogger logger)
            : this(logger)
        {
            IsBot = true;
            User = userName;
            if (answer != null)
            {
                Id = answer.Id;
                Text = answer.ChatText;
                // Falls back to the display text when the answer has no separate speech text.
                TextToSpeech = answer.ChatTextToSpeech ?? answer.ChatText;
                ActionButtons = GetActionButtonsFromAnswer(answer.ChatActionButtons);
                IsNotification = answer.IsNotification;
                Timestamp = answer.Timestamp;
                Link = answer.Link;

                // Counts as a document only when the URI details are non-empty. In that case Link
                // is overwritten with the document URI.
                if (answer.Document != null && !string.IsNullOrEmpty(answer.Document.DocumentUriDetails))
                {
                    IsDocument = true;
                    // Writes the backing field directly, bypassing the DocumentName setter.
                    documentName = answer.Document.FileName;
                    Link = answer.Document.DocumentUriDetails;

                    DocumentDetails = new Document
                    {
                        FileName = answer.Document.FileName,
                        DocumentUriDetails = answer.Document.DocumentUriDetails
                    };

                    logger.LogDebug("Received a message with document details: " + DocumentDetails?.DocumentUriDetails);
                }
            }
        }

        public Guid Id { get; set; }
        public int DatabaseId { get; set; }
        public string Path { get => documentPath; set => SetProperty(ref documentPath, value); }
        public string DocumentName { get => documentName; set => SetProperty(ref documentName, value); }
        public string ETag { get => eTag; set => SetProperty(ref eTag, value); }
        public string Text { get; set; }
        public string TextToSpeech { get; set; }
        public string Link { get; set; }
        public DateTime Timestamp { get; private set; }
        public string User { get; private set; }
        public bool IsBot { get; private set; }
        public bool IsDocument { get; set; }
        public bool IsNotification { get; private set; }
        public Document DocumentDetails { get; set; }
        /// <summary>
        /// Get-only and assigned only in the answer constructor, so messages built any other way
        /// have null here.
        /// </summary>
        public IList<IActionButton> ActionButtons { get; }
        /// <summary>
        /// Maps loading state onto the base view model's IsBusy flag.
        /// </summary>
        public bool IsLoading { get => IsBusy; set => IsBusy = value; }
        /// <summary>
        /// Example: for details ".../A/.../B" where A and B are GUIDs, AdapterUuid is A and
        /// DocumentId is B. With a single GUID, AdapterUuid is Guid.Empty.
        /// </summary>
        public Guid AdapterUuid => GetDocumentUriGuid(1);
        public Guid DocumentId => GetDocumentUriGuid(0);

        // The document URI details end with the ids of the adapter and of the document: .../{adapterUuid}/.../{documentId}
        private Guid GetDocumentUriGuid(int positionFromEnd)
        {
            var guids = new List<Guid>();
            // Splitting also on '?' and '#' keeps query and fragment text out of the path
            // segments. Null details give an empty string, which yields no GUIDs.
            foreach (var segment in (DocumentDetails?.DocumentUriDetails ?? string.Empty).Split('/', '?', '#'))
            {
                if (Guid.TryParse(segment, out var guid))
                {
                    guids.Add(guid);
                }
            }

            // Counts from the end. Position 0 picks the last GUID and 1 the one before it; if
            // there are too few GUIDs, the result is Guid.Empty.
            return guids.Count > positionFromEnd ? guids[guids.Count - 1 - positionFromEnd] : Guid.Empty;
        }

        /// <summary>
        /// Turns server buttons into text-selection action buttons. A null input gives an empty
        /// list.
        /// </summary>
        private static IList<IActionButton> GetActionButtonsFromAnswer(IEnumerable<ChatActionButton> actionButtons)
        {
            var adaptiveCards = new List<IActionButton>();

            if (actionButtons == null)
            {
                return adaptiveCards;
            }

            foreach (ChatActionButton actionButton in actionButtons)
            {
                // Buttons that lack either a label or content are skipped.
                if (string.IsNullOrEmpty(actionButton.Text) || string.IsNullOrEmpty(actionButton.Content))
                {
                    continue;
                }

                adaptiveCards.Add(new ActionButton(actionButton.Text, actionButton.Content, Selection.Text));
            }
            return adaptiveCards;
        }

        /// <summary>
        /// Overwrites this instance from the stored row and returns it for chaining. Guid.Parse
        /// throws if the stored id string is not a valid GUID.
        /// </summary>
        public Message Cast(MessageDb msg)
        {
            if (msg == null)
                throw new ArgumentNullException(nameof(msg));

            Id = Guid.Parse(msg.Guid);
            User = msg.User;
            Text = msg.Message;
            Timestamp = msg.Timestamp;
            IsBot = msg.IsEasie;
            IsNotification = msg.IsNotification;
            Link = msg.Link;
            DocumentName = msg.DocumentName;
            ETag = msg.DocumentETag;
            Path = msg.DocumentPath;

            // A non-empty stored path marks the message as a document. This line only sets the
            // flag to true and never resets it.
            if (!string.IsNullOrEmpty(Path))
            {
                IsDocument = true;
            }

            return this;
        }

        #region privProperties

        /// <summary>
        /// Defaults to empty strings, so these properties are not null until they are assigned.
        /// </summary>
        private string documentPath = string.Empty;
        private string documentName = string.Empty;
        private string eTag = string.Empty;

        #endregion
    }
}
