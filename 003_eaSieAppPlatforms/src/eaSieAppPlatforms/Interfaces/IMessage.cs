using System;
using System.Collections.Generic;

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

        Guid AdapterUuid { get; }

        Guid DocumentId { get; }
    }
}
