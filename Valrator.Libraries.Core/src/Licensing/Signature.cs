/*
 * Carries the algorithm name, the base64 certificate and the base64 signature value that
 * LicenseFile.Verify reads. The constructors fill the three strings from left to right and leave
 * the rest null. The copy constructor backs Clone.
 */
using System;
using Newtonsoft.Json;

#pragma warning disable 1591
namespace Valrator.Libraries.Core.Licensing
{
    [JsonObject]
    public class Signature : ICloneable
    {
        [JsonProperty("algorithm")]
        [JsonRequired]
        public string Algorithm { get; set; }

        [JsonProperty("certificate")]
        [JsonRequired]
        public string Certificate { get; set; }

        [JsonProperty("value")]
        [JsonRequired]
        public string Value { get; set; }

        public Signature()
        {
        }

        public Signature(string algorithm)
            : this(algorithm, null)
        {
        }

        public Signature(string algorithm, string certificate)
            : this(algorithm, certificate, null)
        {
        }

        public Signature(string algorithm, string certificate, string value)
        {
            Algorithm = algorithm;
            Certificate = certificate;
            Value = value;
        }

        /// <summary>
        /// Strings are immutable, so copying the references gives an independent clone.
        /// </summary>
        public Signature(Signature other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            Algorithm = other.Algorithm;
            Certificate = other.Certificate;
            Value = other.Value;
        }

        public Signature Clone()
        {
            return new Signature(this);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public override string ToString()
        {
            // Prints the full certificate and value text, which can be long.
            return $"[Signature] Algorithm: {Algorithm}, Certificate: {Certificate}, Value: {Value}";
        }
    }
}
#pragma warning restore 1591
