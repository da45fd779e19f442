/*
 * Pairs a license with its signature as one JSON document, with static helpers to write, read and
 * check it. Verify serializes only the License, compactly, and checks the stored base64 signature
 * against those UTF-8 bytes using the embedded certificate's RSA public key and SHA-256.
 * Verification therefore passes only if the signer produced exactly the same JSON text. Clone
 * copies both parts through their own copy constructors.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Newtonsoft.Json;

#pragma warning disable 1591
namespace Valrator.Libraries.Core.Licensing
{
    [JsonObject]
    public class LicenseFile : ICloneable
    {
        [JsonProperty("license")]
        [JsonRequired]
        public License License { get; set; }

        [JsonProperty("signature")]
        [JsonRequired]
        public Signature Signature { get; set; }

        public LicenseFile()
            : this(null, null)
        {
        }

        public LicenseFile(License license)
            : this(license, null)
        {
        }

        public LicenseFile(License license, Signature signature)
        {
            // Null parts are replaced with empty ones, so neither property is null right after
            // construction.
            License = license ?? new License();
            Signature = signature ?? new Signature();
        }

        public LicenseFile(LicenseFile other)
            : this(other.License.Clone(), other.Signature.Clone())
        {
        }

        public LicenseFile Clone()
        {
            return new LicenseFile(this);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public static void Verify(LicenseFile licenseFile)
        {
            if (licenseFile == null)
            {
                throw new ArgumentNullException(nameof(licenseFile));
            }

            if (licenseFile.License == null || licenseFile.Signature == null)
            {
                throw new InvalidOperationException("Unable to verify the license signature.");
            }

            var certificate = new X509Certificate2(Convert.FromBase64String(licenseFile.Signature.Certificate));
            // The certificate's public key must come back as RSACryptoServiceProvider, or the cast
            // throws. The provider is disposed after use.
            using (var rsa = (RSACryptoServiceProvider) certificate.PublicKey.Key)
            {
                // Any change to the License fields, their order or the built name alters these
                // bytes and makes the check fail.
                var data = JsonConvert.SerializeObject(licenseFile.License, Formatting.None);
                var dataBytes = Encoding.UTF8.GetBytes(data);
                // Signature.Algorithm is not read here; the hash is SHA-256 in every case.
                var hashId = CryptoConfig.MapNameToOID("SHA256");
                var valueBytes = Convert.FromBase64String(licenseFile.Signature.Value);

                var isVerified = rsa.VerifyData(dataBytes, hashId, valueBytes);
                if (!isVerified)
                {
                    throw new CryptographicException("Unable to verify the license signature.");
                }
            }
        }

        public static string Serialize(LicenseFile licenseFile)
        {
            if (licenseFile == null)
            {
                throw new ArgumentNullException(nameof(licenseFile));
            }

            // The trailing newline ends the file text. Deserialize still accepts it, because JSON
            // allows trailing whitespace.
            return JsonConvert.SerializeObject(licenseFile, Formatting.None) + "\n";
        }

        public static LicenseFile Deserialize(string licenseText)
        {
            if (string.IsNullOrEmpty(licenseText))
            {
                throw new ArgumentNullException(nameof(licenseText));
            }

            // Json.NET throws if any JsonRequired property is missing from the text.
            return JsonConvert.DeserializeObject<LicenseFile>(licenseText);
        }
    }
}
#pragma warning restore 1591
