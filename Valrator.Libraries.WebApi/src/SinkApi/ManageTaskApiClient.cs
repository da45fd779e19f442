/*
 * Drives a unit's managed tasks over the sink API. GET reads the scheduled task, PUT of a
 * task-instance DTO marks start and completion, a task file is fetched by its id through the
 * stream variant of GET, and a task instance is POSTed to the upload path. Every call puts the
 * unit key in the path and returns the response unread.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Valrator.Libraries.Model;
using Valrator.Libraries.WebApi.CloudApi;

namespace Valrator.Libraries.WebApi.SinkApi
{
    public class ManageTaskApiClient : SinkApiClient
    {
        public ManageTaskApiClient(WebApiClientOptions options) : base(options)
        {
        }

        public Task<HttpResponseMessage> GetScheduledTaskAsync(string unitKey, CancellationToken cancelToken = default)
        {
            // string.Format writes a null unitKey as empty text, so the path becomes api/manage/
            // with no key.
            return GetAsync(string.Format("api/manage/{0}", unitKey), cancelToken);
        }

        public Task<HttpResponseMessage> StartTaskAsync(string unitKey, ManageTaskInstanceDto taskInstanceDto, CancellationToken cancelToken = default)
        {
            return PutAsJsonAsync(string.Format("api/manage/{0}/start", unitKey), taskInstanceDto, cancelToken);
        }

        public Task<HttpResponseMessage> CompleteTaskAsync(string unitKey, ManageTaskInstanceDto taskInstanceDto, CancellationToken cancelToken = default)
        {
            return PutAsJsonAsync(string.Format("api/manage/{0}/complete", unitKey), taskInstanceDto, cancelToken);
        }

        public Task<HttpResponseMessage> GetTaskFileAsync(string unitKey, ManageTaskFile taskFile, CancellationToken cancelToken = default)
        {
            // Only ManageTaskFileId is read from taskFile, and a null taskFile throws
            // NullReferenceException before any request goes out.
            return GetAsStreamAsync(string.Format("api/manage/{0}/file/{1}", unitKey, taskFile.ManageTaskFileId), cancelToken);
        }

        public Task<HttpResponseMessage> UploadTaskFileAsync(string unitKey, ManageTaskInstanceDto taskInstanceDto, CancellationToken cancelToken = default)
        {
            // Upload goes out as POST while start and complete use PUT, all with the same DTO type
            // as the body.
            return PostAsJsonAsync(string.Format("api/manage/{0}/uploadFile", unitKey), taskInstanceDto, cancelToken);
        }
    }
}
