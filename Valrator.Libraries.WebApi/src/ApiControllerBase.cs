using System.Web.Http;
using Valrator.Libraries.CoreFramework;

namespace Valrator.Libraries.WebApi
{
    /// <summary>
    /// Base of the API controllers: an ApiController with the project's logger.
    /// </summary>
    public abstract class ApiControllerBase : ApiController
    {
        protected readonly Logger _logger;

        protected ApiControllerBase(Logger logger)
        {
            _logger = logger;
        }
    }
}
