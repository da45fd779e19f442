using System;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Newtonsoft.Json;

namespace Valrator.Libraries.WebApi
{
    /// <summary>
    /// Settings for one API client. Copies share every reference member, so the proxy, token,
    /// semaphore, HTTP client and validator are the same objects across copies.
    /// </summary>
    public class WebApiClientOptions : ICloneable
    {
        public Uri ApiUri { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public WebProxy WebProxy { get; set; }

        /// <summary>
        /// Bearer authentication may be done with an apiKey (the initial token) the result of which might be
        /// an encrypted token or the clients may select to "authenticate" themselves via the API and use the solved token.
        /// </summary>
        public AuthenticationToken AuthenticationToken { get; set; }
        public SemaphoreSlim TokenSemaphore { get; set; }
        public HttpClient HttpClient { get; set; }
        public Func<HttpRequestMessage, X509Certificate2, X509Chain, System.Net.Security.SslPolicyErrors, bool> CertificateValidator { get; set; }

        public WebApiClientOptions()
        {
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        public WebApiClientOptions(WebApiClientOptions other)
        {
            if (other != null)
            {
                this.ApiUri = other.ApiUri;
                this.Username = other.Username;
                this.Password = other.Password;
                this.WebProxy = other.WebProxy;
                this.AuthenticationToken = other.AuthenticationToken;
                // The semaphore is shared, not recreated, so copies made from one options object
                // wait on the same lock around the token.
                this.TokenSemaphore = other.TokenSemaphore;
                this.HttpClient = other.HttpClient;
                this.CertificateValidator = other.CertificateValidator;
            }
        }

        /// <summary>
        /// Clone function
        /// </summary>
        public virtual WebApiClientOptions Clone()
        {
            return new WebApiClientOptions(this);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Leaves out the password, so the text can be logged.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} - {1}", ApiUri, Username);
        }
    }
}
