// Stand-in for Katana's Microsoft.Owin.StaticFiles.ContentTypes (IContentTypeProvider, FileExtensionContentTypeProvider),
// not served here: maps a file's extension to its content type through an editable table of common web types.
// Like the original, the table has no ".json" entry (the project's ContentTypeProvider adds it).
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Owin.StaticFiles.ContentTypes
{
    public interface IContentTypeProvider
    {
        bool TryGetContentType(string subpath, out string contentType);
    }

    public class FileExtensionContentTypeProvider : IContentTypeProvider
    {
        public FileExtensionContentTypeProvider()
        {
            // This table holds far fewer extensions than Katana's, which lists hundreds, so many
            // extensions give false here where Katana finds a type.
            Mappings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { ".htm", "text/html" },
                { ".html", "text/html" },
                { ".css", "text/css" },
                { ".js", "application/javascript" },
                { ".map", "text/plain" },
                { ".txt", "text/plain" },
                { ".log", "text/plain" },
                { ".csv", "application/octet-stream" },
                { ".xml", "text/xml" },
                { ".pdf", "application/pdf" },
                { ".zip", "application/x-zip-compressed" },
                { ".png", "image/png" },
                { ".jpg", "image/jpeg" },
                { ".jpeg", "image/jpeg" },
                { ".gif", "image/gif" },
                { ".bmp", "image/bmp" },
                { ".ico", "image/x-icon" },
                { ".svg", "image/svg+xml" },
                { ".webp", "image/webp" },
                { ".woff", "font/x-woff" },
                { ".woff2", "font/woff2" },
                { ".ttf", "application/octet-stream" },
                { ".otf", "font/otf" },
                { ".eot", "application/vnd.ms-fontobject" },
                { ".mp4", "video/mp4" },
                { ".webm", "video/webm" },
                { ".mp3", "audio/mpeg" },
                { ".wav", "audio/wav" },
            };
        }

        public IDictionary<string, string> Mappings { get; }

        public bool TryGetContentType(string subpath, out string contentType)
        {
            contentType = null;
            var extension = Path.GetExtension(subpath ?? string.Empty);
            return extension.Length > 0 && Mappings.TryGetValue(extension, out contentType);
        }
    }
}
