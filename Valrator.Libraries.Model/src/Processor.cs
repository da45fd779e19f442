/*
 * Processor is a JSON data record for a processor belonging to a unit, read and written by
 * Newtonsoft.Json under the camel-case names in its attributes. Every member marked JsonRequired
 * must be present and non-null when Json.NET deserializes it, or it throws. The two timestamps are
 * the only optional members. Clone builds an independent copy, and ToString gives a compact
 * one-line label.
 */
using System;
using Newtonsoft.Json;


namespace Valrator.Libraries.Model
{
    [JsonObject]
    public class Processor : ICloneable
    {
        [JsonProperty("processorId"), JsonRequired]
        public long ProcessorId { get; set; }

        [JsonProperty("processorKey"), JsonRequired]
        public string ProcessorKey { get; set; }

        [JsonProperty("unitId"), JsonRequired]
        public long UnitId { get; set; }

        [JsonProperty("name"), JsonRequired]
        public string Name { get; set; }

        [JsonProperty("status"), JsonRequired]
        public ProcessorStatus Status { get; set; }

        /// <summary>
        /// Not required, and a null value is still written out as an explicit "statusMessage": null
        /// rather than being dropped.
        /// </summary>
        [JsonProperty("statusMessage", NullValueHandling = NullValueHandling.Include)]
        public string StatusMessage { get; set; }

        [JsonProperty("clockSpeed"), JsonRequired]
        public long ClockSpeed { get; set; }

        [JsonProperty("physicalCores"), JsonRequired]
        public int PhysicalCores { get; set; }

        [JsonProperty("logicalCores"), JsonRequired]
        public int LogicalCores { get; set; }

        /// <summary>
        /// Both timestamps are omitted from the output while null, so a processor that was never
        /// saved serializes without them.
        /// </summary>
        [JsonProperty("createTimestamp", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? CreateTimestamp { get; set; }

        [JsonProperty("updateTimestamp", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? UpdateTimestamp { get; set; }


        public override string ToString()
        {
            // Worked example: ProcessorId 7, UnitId 3, ProcessorKey "cpu0" and Name "Xeon" format
            // as "(7) [3/cpu0] Xeon".
            return string.Format("({0}) [{1}/{2}] {3}", ProcessorId, UnitId, ProcessorKey, Name);
        }

        /// <summary>
        /// Copies each property by assignment. Every member is a value type, a nullable value type
        /// or an immutable string, so the copy shares nothing mutable with the source.
        /// </summary>
        public Processor Clone()
        {
            return new Processor {
                ProcessorId = ProcessorId,
                ProcessorKey = ProcessorKey,
                UnitId = UnitId,
                Name = Name,
                Status = Status,
                StatusMessage = StatusMessage,
                ClockSpeed = ClockSpeed,
                PhysicalCores = PhysicalCores,
                LogicalCores = LogicalCores,
                CreateTimestamp = CreateTimestamp,
                UpdateTimestamp = UpdateTimestamp
            };
        }

        /// <summary>
        /// Explicit ICloneable member that boxes the typed Clone result, so untyped callers get the
        /// same copy.
        /// </summary>
        object ICloneable.Clone() => Clone();
    }
}
