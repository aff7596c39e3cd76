/*
 * Exposes a single OnActivate call for the platform's media access.
 */
namespace eaSieAppPlatforms.Interfaces
{
    public interface IMediaAccess
    {
        void OnActivate();
    }
}
