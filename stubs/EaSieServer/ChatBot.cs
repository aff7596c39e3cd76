// The stand-in for the eaSie backend: its chat bot. Each reply echoes the user's text; words in it ask for more:
// "buttons" (action buttons: the message's other words, else yes and no), "document" (a text document made from the
// message), "notify" (the reply is a notification), "link" (a link to the echo page), "later" (the reply comes five
// seconds later, as the backend's own notifications come when they come).
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Siemens.evviMex.ClientServices.Contracts;

namespace EaSieServer
{
    public static class ChatBot
    {
        private static readonly string[] Keywords = { "buttons", "document", "notify", "link", "later" };

        public static TimeSpan Delay(ChatCommand command)
        {
            return Words(command.ChatText).Contains("later") ? TimeSpan.FromSeconds(5) : TimeSpan.Zero;
        }

        public static ChatCommandAnswer Reply(ChatSession session, ChatCommand command, Uri baseAddress)
        {
            var text = command.ChatText.Trim();
            var words = Words(text);
            var otherWords = words.Where(w => !Keywords.Contains(w)).Distinct().ToArray();
            var chatText = (command.ChatLanguage == "de" ? "Du hast gesagt: " : "You said: ") + text;

            var answer = new ChatCommandAnswer
            {
                Id = Guid.NewGuid(),
                ChatText = chatText,
                ChatTextToSpeech = chatText,
                Timestamp = DateTime.UtcNow,
                IsNotification = words.Contains("notify")
            };

            if (words.Contains("buttons"))
            {
                var choices = otherWords.Length > 0 ? otherWords : new[] { "yes", "no" };
                answer.ChatActionButtons = choices.Select(c => new ChatActionButton { Text = c, Content = c }).ToList();
            }

            if (words.Contains("document"))
            {
                var documentId = Guid.NewGuid();
                var content = Encoding.UTF8.GetBytes($"eaSie document{Environment.NewLine}{text}{Environment.NewLine}");
                var fileName = (otherWords.FirstOrDefault() ?? "document") + ".txt";
                session.Documents[documentId] = new StoredDocument
                {
                    FileName = fileName,
                    ContentType = "text/plain",
                    Content = content,
                    ETag = "\"" + Convert.ToHexString(SHA256.HashData(content)).Substring(0, 32).ToLowerInvariant() + "\""
                };
                answer.Document = new Document
                {
                    FileName = fileName,
                    DocumentUriDetails = new Uri(baseAddress, $"api/chat/sessions/{session.Id}/documents/{documentId}").AbsoluteUri
                };
            }

            if (words.Contains("link"))
            {
                answer.Link = new Uri(baseAddress, "echo?text=" + Uri.EscapeDataString(text)).AbsoluteUri;
            }

            return answer;
        }

        private static string[] Words(string text)
        {
            return text.Split(new[] { ' ', ',', '.', '!', '?', ';', ':' }, StringSplitOptions.RemoveEmptyEntries)
                       .Select(w => w.ToLowerInvariant()).ToArray();
        }
    }
}
