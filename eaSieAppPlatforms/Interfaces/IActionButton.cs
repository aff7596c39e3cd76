/*
 * A chat action button as the app shows it: display text, sent content and a Selection.
 */
using Siemens.eaSieClient.DataModel;

namespace eaSieAppPlatforms.Interfaces
{
    public interface IActionButton
    {
        string DisplayText { get; }

        string Content { get; }

        Selection ActionButtonTextContent { get; }
    }
}
