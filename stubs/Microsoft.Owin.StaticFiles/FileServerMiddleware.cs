// Stand-in for Katana's Microsoft.Owin.StaticFiles file server (FileServerOptions, DefaultFilesOptions,
// StaticFileOptions, StaticFileResponseContext, Owin.FileServerExtensions.UseFileServer), not served here.
// A GET or HEAD for a folder ending in "/" is served its first existing default file; a folder without the "/"
// is redirected to it. A file with a known content type is sent after OnPrepareResponse ran; anything else goes on
// down the pipeline (which answers 404).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Owin;
using Microsoft.Owin.FileSystems;
using Microsoft.Owin.StaticFiles;
using Microsoft.Owin.StaticFiles.ContentTypes;

namespace Microsoft.Owin.StaticFiles
{
    public class FileServerOptions
    {
        public IFileSystem FileSystem { get; set; }
        public DefaultFilesOptions DefaultFilesOptions { get; } = new DefaultFilesOptions();
        public StaticFileOptions StaticFileOptions { get; } = new StaticFileOptions();
    }

    public class DefaultFilesOptions
    {
        public IList<string> DefaultFileNames { get; set; } = new List<string> { "index.html" };
    }

    public class StaticFileOptions
    {
        public IContentTypeProvider ContentTypeProvider { get; set; } = new FileExtensionContentTypeProvider();
        /// <summary>Runs after status and headers are set and before the body is sent.</summary>
        public Action<StaticFileResponseContext> OnPrepareResponse { get; set; }
    }

    public class StaticFileResponseContext
    {
        public IOwinContext OwinContext { get; internal set; }
        public IFileInfo File { get; internal set; }
    }

    public class FileServerMiddleware : OwinMiddleware
    {
        private readonly FileServerOptions _options;

        public FileServerMiddleware(OwinMiddleware next, FileServerOptions options) : base(next)
        {
            _options = options ?? throw new ArgumentNullException(nameof(options));
            _options.FileSystem = _options.FileSystem ?? new PhysicalFileSystem(".");
        }

        public override async Task Invoke(IOwinContext context)
        {
            var request = context.Request;
            var isHead = string.Equals(request.Method, "HEAD", StringComparison.OrdinalIgnoreCase);
            if (!isHead && !string.Equals(request.Method, "GET", StringComparison.OrdinalIgnoreCase)
                || !_options.FileSystem.TryGetFileInfo(request.Path.Value, out var file))
            {
                await Next.Invoke(context);
                return;
            }

            var path = request.Path.Value ?? "/";
            if (file.IsDirectory)
            {
                if (!path.EndsWith("/"))
                {
                    context.Response.StatusCode = 301;
                    context.Response.Headers.Set("Location", request.PathBase.ToUriComponent() + new PathString(path + "/").ToUriComponent() + request.QueryString.ToUriComponent());
                    return;
                }
                file = null;
                foreach (var name in _options.DefaultFilesOptions.DefaultFileNames)
                    if (_options.FileSystem.TryGetFileInfo(path + name, out var candidate) && !candidate.IsDirectory)
                    {
                        file = candidate;
                        path += name;
                        break;
                    }
            }

            string contentType = null;
            if (file == null || !_options.StaticFileOptions.ContentTypeProvider.TryGetContentType(path, out contentType))
            {
                await Next.Invoke(context);
                return;
            }

            // This stub sets no ETag and ignores If-Modified-Since, If-None-Match and Range, so it
            // never answers 304 or 206 as Katana's static file middleware does.
            var response = context.Response;
            response.StatusCode = 200;
            response.ContentType = contentType;
            response.ContentLength = file.Length;
            response.Headers.Set("Last-Modified", file.LastModified.ToString("R"));
            _options.StaticFileOptions.OnPrepareResponse?.Invoke(new StaticFileResponseContext { OwinContext = context, File = file });
            if (isHead)
                return;
            using (var stream = file.CreateReadStream())
                await stream.CopyToAsync(response.Body, 64 * 1024, request.CallCancelled);
        }
    }
}

namespace Owin
{
    public static class FileServerExtensions
    {
        public static IAppBuilder UseFileServer(this IAppBuilder app, FileServerOptions options) => app.Use<FileServerMiddleware>(options);
    }
}
