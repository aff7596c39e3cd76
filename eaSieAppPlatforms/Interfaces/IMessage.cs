/*
 * A chat message as the app keeps it: from the user or the bot, with text, speech text, action
 * buttons and an optional link or document. Its document fields are settable, so they can be
 * filled in after the message is created, as with the ETag that a document download uses.
 */
using System;
using System.Collections.Generic;
using Siemens.evviMex.ClientServices.Contracts;

namespace eaSieAppPlatforms.Interfaces
{
    public interface IMessage
    {
        Guid Id { get; }

        DateTime Timestamp { get; }

        string User { get; }

        string Text { get; }

        string TextToSpeech { get; }

        bool IsBot { get; }

        bool IsNotification { get; }

        bool IsLoading { get; }

        IList<IActionButton> ActionButtons { get; }

        string Link { get; set; }

        string Path { get; set; }

        string ETag { get; set; }

        string DocumentName { get; set; }

        bool IsDocument { get; set; }

        Document DocumentDetails { get; set; }

        Guid AdapterUuid { get; }

        Guid DocumentId { get; }
    }
}
