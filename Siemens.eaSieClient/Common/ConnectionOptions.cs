/*
 * Holds backend connection settings plus the cached access token and its expiry, which
 * AuthRetriever reads and overwrites when refreshing.
 */
using System;

namespace Siemens.eaSieClient.Common
{
    public class ConnectionOptions
    {
        public ConnectionOptions()
        {
            // Defaults the scheme to https; a configured value replaces it.
            InfrastructureScheme = "https";
        }

        public Uri Authority { get; set; }

        [Obsolete("Stop using this. InfrastructurePathPrefix should be used everywhere for nginix sub-path.")]
        public Uri AdapterServiceEndpoint { get; set; }

        public string InfrastructureIp { get; set; }
        public int InfrastructurePort { get; set; }
        public string InfrastructureScheme { get; set; }
        public string InfrastructurePathPrefix { get; set; }

        public string AccessToken { get; set; }

        /// <summary>
        /// Checked only when AccessToken is non-empty.
        /// </summary>
        public DateTimeOffset AccessTokenValidTill { get; set; }
    }
}
