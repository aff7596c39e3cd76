/*
 * Static entry points for unhandled-exception events and analytics start-up.
 */
using System;

namespace eaSieAppPlatforms
{
    public static class AppDiagnostics
    {
        public static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            if (args != null)
            {
                var exceptionDetails = (Exception)args.ExceptionObject;
            }
        }

        public static void StartAppcenterAnalytics(string envName)
        {
        }
    }
}
