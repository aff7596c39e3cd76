using eaSie.Resources;
using Siemens.eaSieClient.DataModel;

namespace eaSie.Models
{
    /// <inheritdoc />
    public class ActionButton : eaSieAppPlatforms.Interfaces.IActionButton
    {
        /// <summary>
        /// The display label of the button
        /// </summary>
        public string DisplayText { get; set; }

        /// <summary>
        /// The content bevind the text connected to the client instance
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// Not set through the public text properties; passed in separately at construction.
        /// </summary>
        public Selection ActionButtonTextContent { get; set; }

        /// <summary>
        /// Initializes a new instance of an <see cref="ActionButton"/> class,
        /// </summary>
        /// <param name="text">The display text of the button.</param>
        /// <param name="content">The content of the <see cref="ActionButton"/>.</param>
        public ActionButton(string text, string content, Selection actionButtonTextContent)
        {
            // Values are stored as given; null or empty text and content are not rejected here.
            DisplayText = text;
            Content = content;

            ActionButtonTextContent = actionButtonTextContent;
        }
    }
}
