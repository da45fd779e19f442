/*
 * Maps one threat record of the web API's JSON and is the element type of both threat list
 * responses. As in DeviceData, each property is a plain get/set pair and the rules live in
 * Json.NET attributes: JsonRequired keys must be present and non-null on read, and
 * NullValueHandling.Ignore keys are optional and dropped on write when null. Optional value-type
 * members are nullable so an absent key reads as null, with Running as the only exception.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Valrator.Libraries.WebApi.CylanceApi
{
	[JsonObject]
	public class ThreatData
	{
		private string threatName;

		private ThreatPriority priority;

		private bool autorun;

		private bool running;

		private string detectedBy;

		private bool? signed;

		private float? cylanceScore;

		private string avIndustry;

		private string classification;

		private string subClassification;

		private string certPublisher;

		private long _unsafe;

		private long quarantined;

		private long abnormal;

		private bool globalQuarantined;

		private bool safelisted;

		private DateTime? certTimestamp;

		private string certIssuer;

		private DateTime firstFound;

		private DateTime lastFound;

		private string sha256;

		private string md5;

		private long fileSize;

		private bool uniqueToCylance;

		private List<string> filePaths;

		private string status;

		[JsonProperty("threat_name")]
		[JsonRequired]
		public string ThreatName
		{
			get
			{
				return this.threatName;
			}
			set
			{
				this.threatName = value;
			}
		}

		/// <summary>
		/// Read and written as the ThreatPriority member name by StringEnumConverter.
		/// </summary>
		[JsonProperty("priority")]
		[JsonRequired]
		[JsonConverter(typeof(StringEnumConverter))]
		public ThreatPriority Priority
		{
			get
			{
				return this.priority;
			}
			set
			{
				this.priority = value;
			}
		}

		/// <summary>
		/// Required and non-nullable: a missing auto_run throws, unlike the optional autorun in
		/// DeviceData.
		/// </summary>
		[JsonProperty("auto_run")]
		[JsonRequired]
		public bool Autorun
		{
			get
			{
				return this.autorun;
			}
			set
			{
				this.autorun = value;
			}
		}

		/// <summary>
		/// Neither required nor nullable: a missing running key leaves the default false, so
		/// absence can't be told from false, and the key is always written.
		/// </summary>
		[JsonProperty("running")]
		public bool Running
		{
			get
			{
				return this.running;
			}
			set
			{
				this.running = value;
			}
		}

		[JsonProperty("detected_by")]
		[JsonRequired]
		public string DetectedBy
		{
			get
			{
				return this.detectedBy;
			}
			set
			{
				this.detectedBy = value;
			}
		}

		[JsonProperty("signed", NullValueHandling = NullValueHandling.Ignore)]
		public bool? Signed
		{
			get
			{
				return this.signed;
			}
			set
			{
				this.signed = value;
			}
		}

		/// <summary>
		/// Single precision: a JSON value such as 0.123456789 reads back as about 0.12345679.
		/// </summary>
		[JsonProperty("cylance_score", NullValueHandling = NullValueHandling.Ignore)]
		public float? CylanceScore
		{
			get
			{
				return this.cylanceScore;
			}
			set
			{
				this.cylanceScore = value;
			}
		}

		[JsonProperty("av_industry", NullValueHandling = NullValueHandling.Ignore)]
		public string AVIndustry
		{
			get
			{
				return this.avIndustry;
			}
			set
			{
				this.avIndustry = value;
			}
		}

		/// <summary>
		/// Required strings, stored as sent with no check on their contents.
		/// </summary>
		[JsonProperty("classification")]
		[JsonRequired]
		public string Classification
		{
			get
			{
				return this.classification;
			}
			set
			{
				this.classification = value;
			}
		}

		[JsonProperty("sub_classification")]
		[JsonRequired]
		public string SubClassification
		{
			get
			{
				return this.subClassification;
			}
			set
			{
				this.subClassification = value;
			}
		}

		[JsonProperty("cert_publisher", NullValueHandling = NullValueHandling.Ignore)]
		public string CertPublisher
		{
			get
			{
				return this.certPublisher;
			}
			set
			{
				this.certPublisher = value;
			}
		}

		/// <summary>
		/// Counts are long here, while DeviceData keeps its same-named counts as int.
		/// </summary>
		[JsonProperty("unsafe")]
		[JsonRequired]
		public long Unsafe
		{
			get
			{
				return this._unsafe;
			}
			set
			{
				this._unsafe = value;
			}
		}

		[JsonProperty("quarantined")]
		[JsonRequired]
		public long Quarantined
		{
			get
			{
				return this.quarantined;
			}
			set
			{
				this.quarantined = value;
			}
		}

		[JsonProperty("abnormal")]
		[JsonRequired]
		public long Abnormal
		{
			get
			{
				return this.abnormal;
			}
			set
			{
				this.abnormal = value;
			}
		}

		[JsonProperty("global_quarantined")]
		[JsonRequired]
		public bool GlobalQuarantined
		{
			get
			{
				return this.globalQuarantined;
			}
			set
			{
				this.globalQuarantined = value;
			}
		}

		[JsonProperty("safelisted")]
		[JsonRequired]
		public bool Safelisted
		{
			get
			{
				return this.safelisted;
			}
			set
			{
				this.safelisted = value;
			}
		}

		/// <summary>
		/// Optional: an absent or null key leaves null, and a null value is left out on write.
		/// </summary>
		[JsonProperty("cert_timestamp", NullValueHandling = NullValueHandling.Ignore)]
		public DateTime? CertTimestamp
		{
			get
			{
				return this.certTimestamp;
			}
			set
			{
				this.certTimestamp = value;
			}
		}

		[JsonProperty("cert_issuer", NullValueHandling = NullValueHandling.Ignore)]
		public string CertIssuer
		{
			get
			{
				return this.certIssuer;
			}
			set
			{
				this.certIssuer = value;
			}
		}

		/// <summary>
		/// Required dates; nothing checks that FirstFound is not later than LastFound.
		/// </summary>
		[JsonProperty("first_found")]
		[JsonRequired]
		public DateTime FirstFound
		{
			get
			{
				return this.firstFound;
			}
			set
			{
				this.firstFound = value;
			}
		}

		[JsonProperty("last_found")]
		[JsonRequired]
		public DateTime LastFound
		{
			get
			{
				return this.lastFound;
			}
			set
			{
				this.lastFound = value;
			}
		}

		/// <summary>
		/// Required hash strings, kept as sent with no format or length check.
		/// </summary>
		[JsonProperty("sha256")]
		[JsonRequired]
		public string Sha256
		{
			get
			{
				return this.sha256;
			}
			set
			{
				this.sha256 = value;
			}
		}

		[JsonProperty("md5")]
		[JsonRequired]
		public string MD5
		{
			get
			{
				return this.md5;
			}
			set
			{
				this.md5 = value;
			}
		}

		/// <summary>
		/// long, so sizes above 2 GiB fit; required, so a missing or null size throws.
		/// </summary>
		[JsonProperty("file_size")]
		[JsonRequired]
		public long FileSize
		{
			get
			{
				return this.fileSize;
			}
			set
			{
				this.fileSize = value;
			}
		}

		[JsonProperty("unique_to_cylance")]
		[JsonRequired]
		public bool UniqueToCylance
		{
			get
			{
				return this.uniqueToCylance;
			}
			set
			{
				this.uniqueToCylance = value;
			}
		}

		/// <summary>
		/// Optional list: null when absent and omitted from output when null; an empty array reads
		/// as an empty list.
		/// </summary>
		[JsonProperty("file_paths", NullValueHandling = NullValueHandling.Ignore)]
		public List<string> FilePaths
		{
			get
			{
				return this.filePaths;
			}
			set
			{
				this.filePaths = value;
			}
		}

		/// <summary>
		/// Free-form optional string; no set of allowed values is checked.
		/// </summary>
		[JsonProperty("status", NullValueHandling = NullValueHandling.Ignore)]
		public string Status
		{
			get
			{
				return this.status;
			}
			set
			{
				this.status = value;
			}
		}
	}
}
