using System;
using System.Collections.Generic;

namespace Siemens.evviMex.ClientServices.Contracts
{
    /// <summary>
    /// A message of the chat bot, received on the message stream.
    /// </summary>
    public class ChatCommandAnswer
    {
        public Guid Id { get; set; }

        public string ChatText { get; set; }

        public string ChatTextToSpeech { get; set; }

        public IEnumerable<ChatActionButton> ChatActionButtons { get; set; }

        /// <summary>
        /// Distinguishes pushed notifications from replies to a user's command.
        /// </summary>
        public bool IsNotification { get; set; }

        public DateTime Timestamp { get; set; }

        public string Link { get; set; }

        public Document Document { get; set; }

        /// <summary>
        /// The chat text; an answer without text is a keep-alive of the message stream (see SseStreaming).
        /// </summary>
        public override string ToString()
        {
            // A missing text gives an empty string, so string output never shows null.
            return ChatText ?? string.Empty;
        }
    }
}
