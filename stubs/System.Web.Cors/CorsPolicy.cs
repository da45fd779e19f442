// Stand-in for System.Web.Cors.CorsPolicy (Microsoft.AspNet.Cors, not served here), with the members Startup sets:
// which origins may call, whether any method and any request header are allowed, and whether credentials may be sent.
using System.Collections.Generic;

namespace System.Web.Cors
{
    public class CorsPolicy
    {
        public bool AllowAnyHeader { get; set; }
        public bool AllowAnyMethod { get; set; }
        public bool SupportsCredentials { get; set; }
        /// <summary>Allowed origins ("scheme://host[:port]"), compared without regard to case.</summary>
        public IList<string> Origins { get; } = new List<string>();
    }
}
