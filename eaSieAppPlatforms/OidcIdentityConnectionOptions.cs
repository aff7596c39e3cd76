using System;

namespace eaSieAppPlatforms
{
    /// <summary>
    /// Plain settable bag. Nothing here checks that values are present or that the paths are
    /// relative.
    /// </summary>
    public class OidcIdentityConnectionOptions
    {
        /// <summary>
        /// The url and port of the identity provider.
        /// </summary>
        public Uri AuthorityUrl { get; set; }

        /// <summary>
        /// ClientId
        /// </summary>
        public string ClientId { get; set; }

        /// <summary>
        /// Http stuff
        /// </summary>
        public string Scope { get; set; }

        /// <summary>
        /// relative path of the redirect uri
        /// (placeholder `listener` should be appended url)
        /// </summary>
        public string RedirectPath { get; set; }

        /// <summary>
        /// relative path to the post redirect route
        /// (placeholder `popup` should be appended to url)
        /// </summary>
        public string PostLogoutRedirectPath { get; set; }
    }
}
