using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;

namespace Valrator.Libraries.WebApi
{
    /// <summary>
    /// Answers 200 with the stream as a file download (Content-Disposition attachment with the
    /// file name). The stream is disposed with the response.
    /// </summary>
    public class FileStreamActionResult : IHttpActionResult
    {
        private readonly string _fileName;
        private readonly MediaTypeHeaderValue _contentType;
        private readonly Stream _stream;

        /// <summary>
        /// Each instance serves a single response, because the stream is read and then disposed
        /// with it. The arguments are not checked.
        /// </summary>
        public FileStreamActionResult(string fileName, MediaTypeHeaderValue contentType, Stream stream)
        {
            _fileName = fileName;
            _contentType = contentType;
            _stream = stream;
        }

        public Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken)
        {
            var response = new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new StreamContent(_stream)
            };
            response.Content.Headers.ContentType = _contentType;
            response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment") { FileName = _fileName };
            return Task.FromResult(response);
        }
    }
}
