/*
 * Describes one power supply reported for a unit: identity, bay, status, hardware details,
 * electrical and temperature readings, and timestamps. The readings are nullable ints, so a
 * missing value stays null rather than becoming 0. ToString produces a long diagnostic line, and
 * Clone copies each member.
 */
using Newtonsoft.Json;
using System;

namespace Valrator.Libraries.Model
{
	[JsonObject()]
	public class PowerSupply : ICloneable
	{
		#region Properties declaration block
		[JsonProperty("powerSupplyId"), JsonRequired]
		public long PowerSupplyId { get; set; }

		[JsonProperty("powerSupplyKey"), JsonRequired]
		public string PowerSupplyKey { get; set; }

		[JsonProperty("unitId"), JsonRequired]
		public long UnitId { get; set; }

		[JsonProperty("name"), JsonRequired]
		public string Name { get; set; }

		[JsonProperty("status"), JsonRequired]
		public PowerSupplyStatus Status { get; set; }

		[JsonProperty("statusMessage", NullValueHandling = NullValueHandling.Include)]
		public string StatusMessage { get; set; }

		/// <summary>
		/// Required and non-nullable, so every payload must supply a bay number.
		/// </summary>
		[JsonProperty("bay"), JsonRequired]
		public int Bay { get; set; }

		[JsonProperty("manufacturer")]
		public string Manufacturer { get; set; }

		[JsonProperty("modelName")]
		public string ModelName { get; set; }

		[JsonProperty("serialNumber")]
		public string SerialNumber { get; set; }

		[JsonProperty("partNumber")]
		public string PartNumber { get; set; }

		/// <summary>
		/// The JSON key is firmwareVersion while the property is Firmware. The attribute, not the
		/// property name, decides the key.
		/// </summary>
		[JsonProperty("firmwareVersion")]
		public string Firmware { get; set; }

		[JsonProperty("lineStatus")]
		public string LineStatus { get; set; }

		/// <summary>
		/// Each reading below is an int?, so JSON may omit the key and null then means the value
		/// was not reported.
		/// </summary>
		[JsonProperty("outputWatts")]
		public int? OutputWatts { get; set; }

		[JsonProperty("outputCurrent")]
		public int? OutputCurrent { get; set; }

		[JsonProperty("outputVoltage")]
		public int? OutputVoltage { get; set; }

		[JsonProperty("inputVoltage")]
		public int? InputVoltage { get; set; }

		[JsonProperty("inputCurrent")]
		public int? InputCurrent { get; set; }

		[JsonProperty("powerConsumption")]
		public int? PowerConsumption { get; set; }

		[JsonProperty("temperature")]
		public int? Temperature { get; set; }

		[JsonProperty("createTimestamp", NullValueHandling = NullValueHandling.Ignore)]
		public DateTime? CreateTimestamp { get; set; }

		[JsonProperty("updateTimestamp", NullValueHandling = NullValueHandling.Ignore)]
		public DateTime? UpdateTimestamp { get; set; }
		#endregion

		#region Public methods
		public override string ToString()
		{
			// Only identity, bay, status, message and hardware ids appear here, not the readings,
			// firmware or line status. A null string argument prints as empty, so a null
			// StatusMessage leaves two adjacent dashes before "Manufacturer:".
			return String.Format("({0}) [{1}/{2}] {3} - Bay: {4} - Status: {5} - {6} - Manufacturer: {7} - Model: {8} - Serial: {9} - P/N: {10}", PowerSupplyId, UnitId, PowerSupplyKey, Name, Bay, Status, StatusMessage, Manufacturer, ModelName, SerialNumber, PartNumber);
		}

		public PowerSupply Clone()
		{
			// Every member is a string, an int or a nullable value, so the copy is independent of
			// its source.
			return new PowerSupply()
			{
				PowerSupplyId = PowerSupplyId,
				PowerSupplyKey = PowerSupplyKey,
				UnitId = UnitId,
				Name = Name,
				Status = Status,
				StatusMessage = StatusMessage,
				Bay = Bay,
				Manufacturer = Manufacturer,
				ModelName = ModelName,
				SerialNumber = SerialNumber,
				PartNumber = PartNumber,
				Firmware = Firmware,
				LineStatus = LineStatus,
				OutputWatts = OutputWatts,
				OutputCurrent = OutputCurrent,
				OutputVoltage = OutputVoltage,
				InputVoltage = InputVoltage,
				InputCurrent = InputCurrent,
				PowerConsumption = PowerConsumption,
				Temperature = Temperature,
				CreateTimestamp = CreateTimestamp,
				UpdateTimestamp = UpdateTimestamp,
			};
		}

		object ICloneable.Clone()
		{
			return Clone();
		}
		#endregion
	}
}
