/*
 * Carries one runtime message's language, text, speech and action buttons, serialized by
 * Newtonsoft under the attributed names.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Siemens.eaSieClient.DataModel.RuntimeTelegram
{
    public class RuntimeMessageContent
   {
        [JsonProperty("LanguageId")]
        public string LanguageId { get; set; }

        [JsonProperty("Text")]
        public string Text { get; set; }

        [JsonProperty("Speech")]
        public string Speech { get; set; }

        [JsonProperty("ActionButtons")]
        public IList<RuntimeMessageActionButton> ActionButtons { get; set; }

        public RuntimeMessageContent(IEnumerable<RuntimeMessageActionButton> _actionButtons)
        {
            Speech = string.Empty;
            LanguageId = string.Empty;
            Text = string.Empty;

            // ToList copies the buttons into a new list and throws ArgumentNullException on a null
            // sequence; the strings above start empty, not null.
            ActionButtons = _actionButtons.ToList();
        }

   }
}
