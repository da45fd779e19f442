/*
 * An empty, concrete HttpHeaders subclass, needed because HttpHeaders itself is abstract and
 * cannot be created directly.
 */
namespace Valrator.Libraries.Switch.Ssdp {
    using System.Net.Http.Headers;

    public sealed class SsdpResponseHeaders : HttpHeaders {
        #region constructor

        public SsdpResponseHeaders() {
        }

        #endregion constructor

    }
}
