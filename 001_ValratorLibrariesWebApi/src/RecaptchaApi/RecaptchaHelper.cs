using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Valrator.Libraries.WebApi.RecaptchaApi
{
    /// <summary>
    /// Checks a reCAPTCHA token with the verification service.
    /// </summary>
    public class RecaptchaHelper
    {
        /// <summary>
        /// Verifies a challenge response to google reCaptcha service
        /// </summary>
        /// <param name="secret"></param>
        /// <param name="responseToken"></param>
        public static async Task EnsureResponseTokenIsValid(string secret, string responseToken)
        {
            var recaptchaRequestDto = new RecaptchaRequestDto()
            {
                Secret = secret,
                ResponseToken = responseToken
            };

            RecaptchaResponseDto recaptchaResponseDto;
            // A new client is created for each check and disposed once the response has been read.
            using (var recaptchaClient = new RecaptchaApiClient())
            {
                var response = await recaptchaClient.Verify(recaptchaRequestDto);
                // An HTTP error status is not checked here; a body that does not parse throws from
                // ReadAsAsync.
                recaptchaResponseDto = await response.Content.ReadAsAsync<RecaptchaResponseDto>();
            }

            if (!recaptchaResponseDto.Success)
            {
                throw new Exception(string.Format("reCaptcha response token not valid: {0} :: {1}", responseToken, recaptchaResponseDto));
            }
        }
    }
}
