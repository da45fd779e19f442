/*
 * Administrative calls against the switch: managing users, registering machines, reading audit
 * logs, setting NTP servers, factory reset and reboot. Each method serializes its argument as a
 * JSON body and returns the raw response without checking it, so callers must inspect the status
 * code. No state is kept between calls apart from the shared HttpClient.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Valrator.Libraries.WebApi;

namespace Valrator.Libraries.Switch.SwitchApi
{
    public class AdminApiClient : SwitchWebApiClient
    {
        public AdminApiClient(Uri uri, string username, string password)
            : base(uri, username, password)
        {
        }

        public AdminApiClient(Uri uri, NetworkCredential credentials)
            : base(uri, credentials)
        {
        }

        public AdminApiClient(HttpClient httpClient) : base(httpClient)
        {
        }

        public Task<HttpResponseMessage> GetAdminAsync(CancellationToken cancelToken = default(CancellationToken))
        {
            return HttpClient.GetAsync("api/admin", cancelToken);
        }

        public Task<HttpResponseMessage> AddUserAsync(AddUserDto addUserDto,
            CancellationToken cancelToken = default(CancellationToken))
        {
            // This uses the same route and verb as ChangePasswordAsync, so the switch can tell the
            // two apart only by the body; this one carries username and password but no
            // newPassword.
            return HttpClient.PutAsJsonAsync("api/admin/security", addUserDto, cancelToken);
        }

        public Task<HttpResponseMessage> DeleteUserAsync(DeleteUserDto deleteUserDto,
            CancellationToken cancelToken = default(CancellationToken))
        {
            // The user name travels in a JSON body on the DELETE request rather than in the path.
            return HttpClient.DeleteAsJsonAsync("api/admin/security", deleteUserDto, cancelToken);
        }

        public Task<HttpResponseMessage> ChangePasswordAsync(ChangeSwitchPasswordDto changePasswordDto,
            CancellationToken cancelToken = default(CancellationToken))
        {
            return HttpClient.PutAsJsonAsync("api/admin/security", changePasswordDto, cancelToken);
        }

        public Task<HttpResponseMessage> RegisterAsync(RegisterDto registerDto,
            CancellationToken cancelToken = default(CancellationToken))
        {
            // RegisterAsync and UnregisterAsync share one route and one DTO type, and differ only
            // in PUT versus DELETE.
            return HttpClient.PutAsJsonAsync("api/admin/register", registerDto, cancelToken);
        }

        public Task<HttpResponseMessage> UnregisterAsync(RegisterDto registerDto,
            CancellationToken cancelToken = default(CancellationToken))
        {
            return HttpClient.DeleteAsJsonAsync("api/admin/register", registerDto, cancelToken);
        }

        public Task<HttpResponseMessage> GetAuditLogsAsync(GetAuditLogsDto auditLogDto,
            CancellationToken cancelToken = default(CancellationToken))
        {
            // The start-time filter is sent as a PUT body. A null StartTime is still written, as
            // "startTime": null.
            return HttpClient.PutAsJsonAsync("api/admin/audit", auditLogDto, cancelToken);
        }

        public Task<HttpResponseMessage> SetNtpServersAsync(NtpServersDto ntpServersDto,
            CancellationToken cancelToken = default(CancellationToken))
        {
            return HttpClient.PutAsJsonAsync("api/admin/settings", ntpServersDto, cancelToken);
        }

        public Task<HttpResponseMessage> ResetToFactoryDefaultAsync(CancellationToken cancelToken = default(CancellationToken))
        {
            // An empty anonymous object serializes to {}, which gives these command-style
            // endpoints a valid JSON body.
            return HttpClient.PutAsJsonAsync("api/admin/default", new { }, cancelToken);
        }

        public Task<HttpResponseMessage> RebootAsync(CancellationToken cancelToken = default(CancellationToken))
        {
            return HttpClient.PutAsJsonAsync("api/admin/reboot", new { }, cancelToken);
        }
    }
}
