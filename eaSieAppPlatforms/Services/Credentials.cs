/*
 * Holds claims and tokens from an authentication result; strings start empty, Claims starts null,
 * and IsError is true whenever Error is non-empty.
 */
using System.Collections.Generic;
using System.Security.Claims;

namespace eaSieAppPlatforms.Services
{
    public class Credentials
    {
        public IEnumerable<Claim> Claims
        {
            get;
            set;
        }

        public bool IsError => !string.IsNullOrEmpty(this.Error);

        public string AccessToken { get; set; } = "";

        public string IdentityToken { get; set; } = "";

        public string Error { get; set; } = "";
    }
}
