/*
 * Holds a runtime message button's text and content; ActionButtonTextContent starts as
 * Selection.Text, which deserialized JSON lacking that key keeps.
 */
using Newtonsoft.Json;

namespace Siemens.eaSieClient.DataModel.RuntimeTelegram
{
    public class RuntimeMessageActionButton
   {

        [JsonProperty("Text")]
        public string Text { get; set; }

        [JsonProperty("Content")]
        public string Content { get; set; }

        [JsonProperty("ActionButtonTextContent")]
        public Selection ActionButtonTextContent { get; set; }

        public RuntimeMessageActionButton()
      {
            ActionButtonTextContent = Selection.Text;
      }
   }
}
