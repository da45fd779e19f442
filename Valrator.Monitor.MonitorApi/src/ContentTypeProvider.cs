/*
 * Extends the OWIN extension-to-MIME lookup so static .json files are served as application/json.
 */
using Microsoft.Owin.StaticFiles.ContentTypes;

namespace Valrator.Monitor.MonitorApi
{
    public class ContentTypeProvider : FileExtensionContentTypeProvider
    {
        public ContentTypeProvider()
        {
            Mappings.Add(".json", "application/json");
        }
    }
}
