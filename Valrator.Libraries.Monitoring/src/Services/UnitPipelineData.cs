using System;
using System.Collections.Generic;
using Valrator.Libraries.Core.Settings;
using Valrator.Libraries.Model;

namespace Valrator.Libraries.Monitoring.Services
{
    /// <summary>
    /// The data of one run of the unit monitoring pipeline. MonitoringService fills the unit key,
    /// start time, settings and previous unit; each step adds what it gathers and hands the object
    /// on to the next step.
    /// </summary>
    public class UnitPipelineData
    {
        public UnitKeyData UnitKeyData { get; set; }

        public DateTimeOffset Start { get; set; }

        public MonitorAgentSettings AgentSettings { get; set; }

        public MonitoringSettings MonitoringSettings { get; set; }

        /// <summary>
        /// The unit of the previous run; null when no unit has been stored yet.
        /// </summary>
        public Unit OldUnit { get; set; }

        /// <summary>
        /// The unit gathered by this run (set by the device step).
        /// </summary>
        public Unit Unit { get; set; }

        /// <summary>
        /// When the sink API last answered a ping; null when the ping failed or was skipped.
        /// </summary>
        public DateTime? PingTimestamp { get; set; }

        public Account Account { get; set; }

        public UnitFields UnitFields { get; set; }

        public Activation Activation { get; set; }

        public IList<RegisteredSnmpDevice> RegisteredSnmpDevices { get; set; }

        public override string ToString()
        {
            return $"[{nameof(UnitPipelineData)}] {UnitKeyData} Start: {Start:O}, PingTimestamp: {PingTimestamp:O}, Account: {Account?.Name ?? "<none>"}, OldUnit: {OldUnit != null}, Unit: {Unit != null}";
        }
    }
}
