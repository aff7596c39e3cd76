/*
 * Reads a Color by key from the running application's resources. Non-Color entries throw on the
 * cast.
 */
using eaSie.Interfaces;
using Xamarin.Forms;

namespace eaSie.Services
{
    internal class ApplicationFacade : IApplicationResources
    {
        public Color GetColorResource(string key)
        {
            return (Color) Application.Current.Resources[key];
        }
    }
}
