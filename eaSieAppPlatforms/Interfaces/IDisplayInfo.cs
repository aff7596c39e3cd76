/*
 * Screen width, height and pixel density as the platform reports them.
 */
namespace eaSieAppPlatforms.Interfaces
{
    public interface IDisplayInfo
    {
        double Width { get; }

        double Height { get; }

        double Density { get; }
    }
}
