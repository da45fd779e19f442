using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Valrator.Libraries.WebApi.RecaptchaApi
{
    public class RecaptchaApiClient : WebApiClient
    {
        /// <summary>
        /// The base address ends with "/", so the relative path "api/siteverify" is resolved under
        /// recaptcha/.
        /// </summary>
        public RecaptchaApiClient() : this(new Uri("https://www.google.com/recaptcha/"))
        {
        }

        /// <summary>
        /// Verifies against the service at apiUri instead.
        /// </summary>
        public RecaptchaApiClient(Uri apiUri) : base(apiUri, null)
        {
        }

        public Task<HttpResponseMessage> Verify(RecaptchaRequestDto recaptchaRequestDto, CancellationToken cancelToken = default)
        {
            // Note that we must publish all data to recaptcha as query string parameters
            return HttpClient.PostAsync($"api/siteverify?secret={recaptchaRequestDto.Secret}&response={Uri.EscapeDataString(recaptchaRequestDto.ResponseToken ?? string.Empty)}", null, cancelToken);
        }
    }
}
