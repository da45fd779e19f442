/*
 * Holds an activation record that Newtonsoft.Json maps to camelCase JSON keys, copies it through a
 * typed Clone and through the ICloneable interface, and formats a one-line text summary.
 */
using Newtonsoft.Json;

namespace Valrator.Libraries.Model
{
	[JsonObject]
	public class Activation : System.ICloneable
	{
        [JsonProperty("activationCode")]
        public string ActivationCode { get; set; }
        [JsonProperty("isPendingProvisioning")]
        public bool IsPendingProvisioning { get; set; }
        [JsonProperty("activatedAccount")]
        public Account ActivatedAccount { get; set; }
        [JsonProperty("activatedUnitFields")]
        public UnitFields ActivatedUnitFields { get; set; }
        /// <summary>
        /// Shallow copy: the copy shares the same Account and UnitFields instances as the source.
        /// </summary>
        public virtual Activation Clone()
        {
            return new Activation {
                ActivationCode = this.ActivationCode,
                IsPendingProvisioning = this.IsPendingProvisioning,
                ActivatedAccount = this.ActivatedAccount,
                ActivatedUnitFields = this.ActivatedUnitFields,
            };
        }
        /// <summary>
        /// Explicit ICloneable implementation delegates to the virtual typed Clone, so a subclass
        /// override also governs copies made through the interface.
        /// </summary>
        object System.ICloneable.Clone()
        {
            return this.Clone();
        }
        public override string ToString()
        {
            // IsPendingProvisioning does not appear in the summary; the account and unit fields
            // print through their own ToString.
            return $"[{nameof(Activation)}] {nameof(ActivationCode)}: {ActivationCode}, {nameof(ActivatedAccount)}: {ActivatedAccount}, {nameof(ActivatedUnitFields)}: {ActivatedUnitFields}";
        }
    }
}
