/*
 * Checks a reCAPTCHA response token end to end. It wraps the secret and token in a request DTO,
 * sends it through a RecaptchaApiClient, reads the JSON reply into a RecaptchaResponseDto and
 * throws unless Success is true. A normal return means the token passed.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Valrator.Libraries.WebApi.RecaptchaApi
{
    public class RecaptchaHelper
    {
        /// <summary>
        /// Verifies a challenge response to google reCaptcha service
        /// </summary>
        /// <param name="secret"></param>
        /// <param name="responseToken"></param>
        /// <param name="apiUri">The verification service; null for Google's.</param>
        public static async Task EnsureResponseTokenIsValid(string secret, string responseToken, Uri apiUri = null)
        {
            var recaptchaRequestDto = new RecaptchaRequestDto()
            {
                Secret = secret,
                ResponseToken = responseToken
            };

            RecaptchaResponseDto recaptchaResponseDto;
            // A null apiUri selects the client's default service address; the using block disposes
            // the client once the reply body has been read, before Success is tested.
            using (var recaptchaClient = apiUri == null ? new RecaptchaApiClient() : new RecaptchaApiClient(apiUri))
            {
                var response = await recaptchaClient.Verify(recaptchaRequestDto);
                recaptchaResponseDto = await response.Content.ReadAsAsync<RecaptchaResponseDto>();
            }

            if (!recaptchaResponseDto.Success)
            {
                throw new Exception(string.Format("reCaptcha response token not valid: {0} :: {1}", responseToken, recaptchaResponseDto));
            }
        }
    }
}
