using Xamarin.Forms;

namespace eaSie.Interfaces
{
    /// <summary>
    ///     Access to the resources of the application.
    /// </summary>
    public interface IApplicationResources
    {
        /// <summary>
        /// Returns the color stored under key in the resources of the app.
        /// </summary>
        Color GetColorResource(string key);
    }
}
