/*
 * Immutable record of a unit's identity and hardware details: every field is readonly, the
 * constructor sets each one once, and the properties only read them back. Clone builds a new
 * instance from the same eleven values, and ToString gives a short bracketed label.
 */
using System;

namespace Valrator.Libraries.Model
{
    public class UnitKeyData : ICloneable
    {
        private readonly UnitType _unitType;
        private readonly string _unitKey;
        private readonly string _serialNumber;
        private readonly string _modelName;
        private readonly string _manufacturer;
        private readonly DateTime? _manufactureTimestamp;
        private readonly SwitchType _switchType;
        private readonly Guid _machineId;
        private readonly string _machineName;
        private readonly DellPlatform? _dellPlatform;
        private readonly string _dellServiceTag;

        public UnitType UnitType => _unitType;
        public string UnitKey => _unitKey;
        public string SerialNumber => _serialNumber;
        public string ModelName => _modelName;
        public string Manufacturer => _manufacturer;
        public DateTime? ManufactureTimestamp => _manufactureTimestamp;
        public SwitchType SwitchType => _switchType;
        public Guid MachineId => _machineId;
        public string MachineName => _machineName;
        public DellPlatform? DellPlatform => _dellPlatform;
        public string DellServiceTag => _dellServiceTag;

        /// <summary>
        /// Stores each argument as given without validation, so null strings and null optional
        /// values pass through unchanged.
        /// </summary>
        public UnitKeyData(UnitType unitType, string unitKey, string serialNumber, string modelName, string manufacturer, 
            DateTime? manufactureTimestamp, SwitchType switchType, Guid machineId, string machineName, DellPlatform? dellPlatform, string dellServiceTag)
        {
            _unitType = unitType;
            _unitKey = unitKey;
            _serialNumber = serialNumber;
            _modelName = modelName;
            _manufacturer = manufacturer;
            _manufactureTimestamp = manufactureTimestamp;
            _switchType = switchType;
            _machineId = machineId;
            _machineName = machineName;
            _dellPlatform = dellPlatform;
            _dellServiceTag = dellServiceTag;
        }

        /// <summary>
        /// The explicit ICloneable.Clone below returns this typed copy as object, so both paths
        /// yield the same values.
        /// </summary>
        public UnitKeyData Clone() => new UnitKeyData(UnitType, UnitKey, SerialNumber, ModelName, Manufacturer, 
            ManufactureTimestamp, SwitchType, MachineId, MachineName, DellPlatform, DellServiceTag);
        object ICloneable.Clone() => Clone();

        /// <summary>
        /// For unit key K1, serial S1 and model M1, the result is "[UnitKeyData] [&lt;unit
        /// type&gt;] [K1] S1 (M1)". Null values format as empty text.
        /// </summary>
        public override string ToString() => $"[{nameof(UnitKeyData)}] [{UnitType}] [{UnitKey}] {SerialNumber} ({ModelName})";
    }
}
