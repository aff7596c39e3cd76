/*
 * Shares a settable platform service container and a static shutdown event raised through
 * OnShutDown.
 */
using System;
using eaSieAppPlatforms.Interfaces;
using Plugin.Settings.Abstractions;
using Xamarin.Forms;

namespace eaSie
{
    public static class AppInitiator
    {
        public static IServiceContainer PlatformContainer { get; set; }

        public static event EventHandler<EventArgs> ShutDown;

        public static void OnShutDown()
        {
            // Null sender, since the class is static.
            ShutDown?.Invoke(null, EventArgs.Empty);
        }
    }
}
