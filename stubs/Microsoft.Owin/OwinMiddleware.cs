// Stand-in for Microsoft.Owin.OwinMiddleware (Katana, not served here): the base of a pipeline step that gets the
// next step in its constructor and handles the request in Invoke.
using System.Threading.Tasks;

namespace Microsoft.Owin
{
    public abstract class OwinMiddleware
    {
        protected OwinMiddleware(OwinMiddleware next)
        {
            Next = next;
        }

        protected OwinMiddleware Next { get; set; }

        public abstract Task Invoke(IOwinContext context);
    }
}
