using System.Security;

namespace Siemens.eaSieClient.Common
{
    /// <summary>
    /// Holds OpenId Environment settings.
    /// </summary>
    public class SecretsConfiguration
    {
        /// <summary>
        /// Gets the OpenId Api client secret - we try to not echo it, e.g. in log messages.
        /// </summary>
        public SecureString ApiClientSecret { get; }

        /// <summary>
        /// Gets the OpenId Api name.
        /// </summary>
        public string ApiName { get; }

        /// <summary>
        /// Gets the OpenId Api scope needed to query a token.
        /// </summary>
        public string ApiScope { get; }

        /// <summary>
        /// Stores the three values as given, with no null or empty checks. The SecureString is held
        /// by reference, so disposing it elsewhere affects this instance.
        /// </summary>
        public SecretsConfiguration(string apiName, string scope, SecureString secret)
        {
            ApiName = apiName;
            ApiScope = scope;
            ApiClientSecret = secret;
        }
    }
}
