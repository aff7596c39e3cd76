// Stand-in for Xam.Plugin.Media: CrossMedia.Current.Initialize() and IsCameraAvailable, which ask the phone
// (PackageManager) whether it has a camera.
namespace Plugin.Media.Abstractions
{
    using System.Threading.Tasks;

    /// <summary>
    /// Initialize reads the camera flag from Phone.Features and always returns true; until it runs,
    /// IsCameraAvailable stays false.
    /// </summary>
    public interface IMedia
    {
        bool IsCameraAvailable { get; }

        Task<bool> Initialize();
    }
}

namespace Plugin.Media
{
    using System.Threading.Tasks;
    using Android.Content.PM;
    using Android.StandIn;
    using Plugin.Media.Abstractions;

    public static class CrossMedia
    {
        public static IMedia Current { get; } = new MediaImplementation();

        private sealed class MediaImplementation : IMedia
        {
            public bool IsCameraAvailable { get; private set; }

            public Task<bool> Initialize()
            {
                IsCameraAvailable = Phone.Features.Contains(PackageManager.FeatureCamera);
                return Task.FromResult(true);
            }
        }
    }
}
