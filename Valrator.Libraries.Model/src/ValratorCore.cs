/*
 * Defines JSON data models for cameras and their streams, camera defense and health status,
 * certificates, disks and FRU records, plus a CSV column helper. Newtonsoft attributes map each
 * property to a camelCase JSON key. [JsonRequired] makes deserialization fail when that key is
 * missing or null. Most types implement ICloneable: a strongly typed public Clone does the
 * copying, and an explicit interface method forwards to it, so non-generic callers get the same
 * copy. Camera and CameraStream clone through copy constructors, while the other types build new
 * instances with object initializers. CsvColumn pairs a header with a formatter and escapes each
 * value it produces for CSV output.
 */
namespace Valrator.Libraries.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Cryptography.X509Certificates;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Camera record as exchanged in JSON. The camera, its VMS service and its recording server
    /// each carry both a long Id and a string Key property.
    /// </summary>
    [JsonObject]
    public class Camera : ICloneable
    {
        [JsonProperty("cameraId")]
        [JsonRequired]
        public long CameraId { get; set; }
        [JsonProperty("cameraKey")]
        [JsonRequired]
        public string CameraKey { get; set; }
        /// <summary>
        /// AccountId has no [JsonRequired], so a payload without it deserializes with the default
        /// 0.
        /// </summary>
        [JsonProperty("accountId")]
        public long AccountId { get; set; }
        [JsonProperty("vmsServiceId")]
        [JsonRequired]
        public long VmsServiceId { get; set; }
        [JsonProperty("vmsServiceKey")]
        [JsonRequired]
        public string VmsServiceKey { get; set; }
        [JsonProperty("recordingServerId")]
        [JsonRequired]
        public long RecordingServerId { get; set; }
        [JsonProperty("recordingServerKey")]
        [JsonRequired]
        public string RecordingServerKey { get; set; }
        [JsonProperty("name")]
        [JsonRequired]
        public string Name { get; set; }
        [JsonProperty("status")]
        [JsonRequired]
        public CameraStatus Status { get; set; }
        [JsonProperty("statusMessage")]
        public string StatusMessage { get; set; }
        [JsonProperty("modelName")]
        [JsonRequired]
        public string ModelName { get; set; }
        [JsonProperty("address")]
        public string Address { get; set; }
        [JsonProperty("username")]
        public string Username { get; set; }
        [JsonProperty("channel")]
        public int Channel { get; set; }
        [JsonProperty("enabled")]
        [JsonRequired]
        public bool Enabled { get; set; }
        /// <summary>
        /// The nullable bool lets JSON carry three cases, true, false or absent/null, which the
        /// plain Enabled flag cannot.
        /// </summary>
        [JsonProperty("recordingEnabled")]
        public bool? RecordingEnabled { get; set; }
        [JsonProperty("recordingFramerate")]
        public int RecordingFramerate { get; set; }
        [JsonProperty("macAddress")]
        public string MacAddress { get; set; }
        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }
        [JsonProperty("firmwareVersion")]
        public string FirmwareVersion { get; set; }
        [JsonProperty("productId")]
        public string ProductId { get; set; }
        /// <summary>
        /// These *State properties are all nullable, so a missing value stays null rather than
        /// defaulting to false or 0.
        /// </summary>
        [JsonProperty("enabledState")]
        public bool? EnabledState { get; set; }
        [JsonProperty("startedState")]
        public bool? StartedState { get; set; }
        [JsonProperty("recordingState")]
        public bool? RecordingState { get; set; }
        [JsonProperty("errorState")]
        public bool? ErrorState { get; set; }
        [JsonProperty("storageBytesUsedState")]
        public long? StorageBytesUsedState { get; set; }
        [JsonProperty("createTimestamp")]
        [JsonRequired]
        public DateTime CreateTimestamp { get; set; }
        [JsonProperty("updateTimestamp")]
        [JsonRequired]
        public DateTime UpdateTimestamp { get; set; }
        /// <summary>
        /// Required, so a payload must include the key with a non-null array; an empty array is
        /// accepted.
        /// </summary>
        [JsonProperty("cameraStreams")]
        [JsonRequired]
        public List<CameraStream> CameraStreams { get; set; }

        public Camera()
        {
        }

        /// <summary>
        /// Copy constructor used by Clone. A null source leaves every property at its default (null
        /// strings, 0, false, DateTime.MinValue) instead of throwing.
        /// </summary>
        public Camera(Camera camera)
        {
            if (camera != null)
            {
                CameraId = camera.CameraId;
                CameraKey = camera.CameraKey;
                AccountId = camera.AccountId;
                VmsServiceId = camera.VmsServiceId;
                VmsServiceKey = camera.VmsServiceKey;
                RecordingServerId = camera.RecordingServerId;
                RecordingServerKey = camera.RecordingServerKey;
                Name = camera.Name;
                Status = camera.Status;
                StatusMessage = camera.StatusMessage;
                ModelName = camera.ModelName;
                Address = camera.Address;
                Username = camera.Username;
                Channel = camera.Channel;
                Enabled = camera.Enabled;
                RecordingEnabled = camera.RecordingEnabled;
                RecordingFramerate = camera.RecordingFramerate;
                MacAddress = camera.MacAddress;
                SerialNumber = camera.SerialNumber;
                FirmwareVersion = camera.FirmwareVersion;
                ProductId = camera.ProductId;
                EnabledState = camera.EnabledState;
                StartedState = camera.StartedState;
                RecordingState = camera.RecordingState;
                ErrorState = camera.ErrorState;
                StorageBytesUsedState = camera.StorageBytesUsedState;
                CreateTimestamp = camera.CreateTimestamp;
                UpdateTimestamp = camera.UpdateTimestamp;
                // ToList makes a new list, so adding or removing streams on the copy does not
                // affect the source. The CameraStream objects inside are shared, not cloned. A
                // null list stays null.
                CameraStreams = camera.CameraStreams?.ToList();
            }
        }

        public override string ToString()
        {
            // Example: CameraId 7, VmsServiceId 3, key "cam-a" and name "Lobby" give "(7)
            // [3/cam-a] Lobby".
            return string.Format("({0}) [{1}/{2}] {3}", CameraId, VmsServiceId, CameraKey, Name);
        }

        /// <summary>
        /// Public typed clone; the explicit ICloneable.Clone below forwards here, so both paths
        /// produce the same copy.
        /// </summary>
        public Camera Clone()
        {
            return new Camera(this);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }

    /// <summary>
    /// Three flags for one defense rule. All are required in JSON, and a new instance starts with
    /// all three false.
    /// </summary>
    [JsonObject]
    public class CameraDefenseRuleStatus : ICloneable
    {
        [JsonProperty("enabled")]
        [JsonRequired]
        public bool Enabled { get; set; }
        [JsonProperty("warning")]
        [JsonRequired]
        public bool Warning { get; set; }
        [JsonProperty("alerts")]
        [JsonRequired]
        public bool Alerts { get; set; }

        public override string ToString()
        {
            return string.Format("enabled: {0}, warning: {1}, alerts: {2}", Enabled, Warning, Alerts);
        }

        /// <summary>
        /// All fields are bools, so this object-initializer copy is fully independent of the
        /// source.
        /// </summary>
        public CameraDefenseRuleStatus Clone()
        {
            return new CameraDefenseRuleStatus
            {
                Enabled = Enabled,
                Warning = Warning,
                Alerts = Alerts
            };
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }

    [JsonObject]
    public class CameraDefenseStatus : ICloneable
    {
        /// <summary>
        /// Each rule starts as its own all-false instance, so Clone and ToString can dereference
        /// them on a freshly constructed object. No instance is shared between properties.
        /// </summary>
        public CameraDefenseStatus()
        {
            DeviceBinding = new CameraDefenseRuleStatus();
            DeviceGroups = new CameraDefenseRuleStatus();
            Firewall = new CameraDefenseRuleStatus();
            Whitelist = new CameraDefenseRuleStatus();
            PasswordProtection = new CameraDefenseRuleStatus();
        }

        [JsonProperty("deviceBinding")]
        [JsonRequired]
        public CameraDefenseRuleStatus DeviceBinding { get; set; }
        [JsonProperty("deviceGroups")]
        [JsonRequired]
        public CameraDefenseRuleStatus DeviceGroups { get; set; }
        [JsonProperty("firewall")]
        [JsonRequired]
        public CameraDefenseRuleStatus Firewall { get; set; }
        [JsonProperty("whitelist")]
        [JsonRequired]
        public CameraDefenseRuleStatus Whitelist { get; set; }
        [JsonProperty("passwordProtection")]
        [JsonRequired]
        public CameraDefenseRuleStatus PasswordProtection { get; set; }

        public override string ToString()
        {
            // Each rule renders through CameraDefenseRuleStatus.ToString, e.g. "Firewall: enabled:
            // True, warning: False, alerts: False".
            return string.Format("Device Binding: {0}; Device Groups: {1}; Firewall: {2}; Whitelist: {3}; Password Protection: {4}", DeviceBinding, DeviceGroups, Firewall, Whitelist, PasswordProtection);
        }

        /// <summary>
        /// Deep copy: each rule is cloned rather than referenced. All five properties must be
        /// non-null here, because Clone is called on each one and a null throws
        /// NullReferenceException.
        /// </summary>
        public CameraDefenseStatus Clone()
        {
            return new CameraDefenseStatus
            {
                DeviceBinding = DeviceBinding.Clone(),
                DeviceGroups = DeviceGroups.Clone(),
                Firewall = Firewall.Clone(),
                Whitelist = Whitelist.Clone(),
                PasswordProtection = PasswordProtection.Clone()
            };
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }

    /// <summary>
    /// Has no properties, so it serializes as an empty JSON object and every clone is an empty new
    /// instance.
    /// </summary>
    [JsonObject]
    public class CameraHealthStatus : ICloneable
    {
        public CameraHealthStatus()
        {
        }

        public override string ToString()
        {
            // Falls through to object's default, which returns the full type name.
            return base.ToString();
        }

        public CameraHealthStatus Clone()
        {
            return new CameraHealthStatus();
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }

    /// <summary>
    /// One stream of a camera, linked back to it by CameraId and CameraKey. Settings such as Codec,
    /// Bitrate and FramesPerSecond are kept as strings, while the *State properties hold nullable
    /// numeric or boolean readings.
    /// </summary>
    [JsonObject]
    public class CameraStream : ICloneable
    {
        [JsonProperty("cameraStreamId")]
        [JsonRequired]
        public long CameraStreamId { get; set; }
        [JsonProperty("cameraStreamKey")]
        [JsonRequired]
        public string CameraStreamKey { get; set; }
        [JsonProperty("accountId")]
        public long AccountId { get; set; }
        [JsonProperty("cameraId")]
        [JsonRequired]
        public long CameraId { get; set; }
        [JsonProperty("cameraKey")]
        [JsonRequired]
        public string CameraKey { get; set; }
        [JsonProperty("name")]
        [JsonRequired]
        public string Name { get; set; }
        [JsonProperty("status")]
        [JsonRequired]
        public CameraStreamStatus Status { get; set; }
        [JsonProperty("statusMessage")]
        public string StatusMessage { get; set; }
        [JsonProperty("recordEnabled")]
        public bool? RecordEnabled { get; set; }
        [JsonProperty("liveDefault")]
        public bool? LiveDefault { get; set; }
        [JsonProperty("liveMode")]
        public string LiveMode { get; set; }
        [JsonProperty("profileName")]
        public string ProfileName { get; set; }
        [JsonProperty("codec")]
        public string Codec { get; set; }
        [JsonProperty("resolution")]
        public string Resolution { get; set; }
        [JsonProperty("bitrate")]
        public string Bitrate { get; set; }
        [JsonProperty("framesPerSecond")]
        public string FramesPerSecond { get; set; }
        [JsonProperty("maxGopSize")]
        public string MaxGopSize { get; set; }
        [JsonProperty("streamingMode")]
        public string StreamingMode { get; set; }
        [JsonProperty("recordingStreamState")]
        public bool? RecordingStreamState { get; set; }
        [JsonProperty("liveStreamState")]
        public bool? LiveStreamState { get; set; }
        [JsonProperty("imageResolutionWidthState")]
        public int? ImageResolutionWidthState { get; set; }
        [JsonProperty("imageResolutionHeightState")]
        public int? ImageResolutionHeightState { get; set; }
        [JsonProperty("videoFormatState")]
        public string VideoFormatState { get; set; }
        [JsonProperty("fpsState")]
        public double? FpsState { get; set; }
        [JsonProperty("bpsState")]
        public long? BpsState { get; set; }
        [JsonProperty("createTimestamp")]
        [JsonRequired]
        public DateTime CreateTimestamp { get; set; }
        [JsonProperty("updateTimestamp")]
        [JsonRequired]
        public DateTime UpdateTimestamp { get; set; }

        public CameraStream()
        {
        }

        /// <summary>
        /// Every property is a value type, nullable value type or string, so this member-wise copy
        /// yields an independent object. A null source leaves all properties at their defaults.
        /// </summary>
        public CameraStream(CameraStream cameraStream)
        {
            if (cameraStream != null)
            {
                CameraStreamId = cameraStream.CameraStreamId;
                CameraStreamKey = cameraStream.CameraStreamKey;
                AccountId = cameraStream.AccountId;
                CameraId = cameraStream.CameraId;
                CameraKey = cameraStream.CameraKey;
                Name = cameraStream.Name;
                Status = cameraStream.Status;
                StatusMessage = cameraStream.StatusMessage;
                RecordEnabled = cameraStream.RecordEnabled;
                LiveDefault = cameraStream.LiveDefault;
                LiveMode = cameraStream.LiveMode;
                ProfileName = cameraStream.ProfileName;
                Codec = cameraStream.Codec;
                Resolution = cameraStream.Resolution;
                Bitrate = cameraStream.Bitrate;
                FramesPerSecond = cameraStream.FramesPerSecond;
                MaxGopSize = cameraStream.MaxGopSize;
                StreamingMode = cameraStream.StreamingMode;
                RecordingStreamState = cameraStream.RecordingStreamState;
                LiveStreamState = cameraStream.LiveStreamState;
                ImageResolutionWidthState = cameraStream.ImageResolutionWidthState;
                ImageResolutionHeightState = cameraStream.ImageResolutionHeightState;
                VideoFormatState = cameraStream.VideoFormatState;
                FpsState = cameraStream.FpsState;
                BpsState = cameraStream.BpsState;
                CreateTimestamp = cameraStream.CreateTimestamp;
                UpdateTimestamp = cameraStream.UpdateTimestamp;
            }
        }

        public override string ToString()
        {
            // Example: stream 12 on camera 7 with key "s1" and name "Main" gives "(12) [7/s1]
            // Main".
            return string.Format("({0}) [{1}/{2}] {3}", CameraStreamId, CameraId, CameraStreamKey, Name);
        }

        /// <summary>
        /// Virtual, so a derived stream type can return its own copy; ICloneable.Clone goes through
        /// the override too.
        /// </summary>
        public virtual CameraStream Clone()
        {
            return new CameraStream(this);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }

    /// <summary>
    /// Flattened, serializable summary of an X.509 certificate. Identity for equality and hashing
    /// is the thumbprint only.
    /// </summary>
    [JsonObject]
    public class Certificate : ICloneable, IEquatable<Certificate>
    {
        [JsonProperty("subject")]
        [JsonRequired]
        public string Subject { get; set; }
        [JsonProperty("issuer")]
        [JsonRequired]
        public string Issuer { get; set; }
        [JsonProperty("validFrom")]
        [JsonRequired]
        public DateTime ValidFrom { get; set; }
        [JsonProperty("validTo")]
        [JsonRequired]
        public DateTime ValidTo { get; set; }
        [JsonProperty("thumbprint")]
        [JsonRequired]
        public string Thumbprint { get; set; }
        [JsonProperty("signatureAlgorithm")]
        [JsonRequired]
        public string SignatureAlgorithm { get; set; }
        [JsonProperty("keyAlgorithm")]
        [JsonRequired]
        public string KeyAlgorithm { get; set; }
        [JsonProperty("keySize")]
        [JsonRequired]
        public int KeySize { get; set; }
        [JsonProperty("isValid")]
        [JsonRequired]
        public bool IsValid { get; set; }

        public Certificate()
        {
        }

        /// <summary>
        /// Copies values out of the X509Certificate2 once, at construction. Later changes to the
        /// certificate's trust state do not update IsValid.
        /// </summary>
        public Certificate(X509Certificate2 certificate)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException("certificate");
            }
            Subject = certificate.Subject;
            Issuer = certificate.Issuer;
            // X509Certificate2 reports NotBefore and NotAfter in local time, so ValidFrom and
            // ValidTo are local times too.
            ValidFrom = certificate.NotBefore;
            ValidTo = certificate.NotAfter;
            Thumbprint = certificate.Thumbprint;
            SignatureAlgorithm = certificate.SignatureAlgorithm.FriendlyName;
            KeyAlgorithm = certificate.PublicKey.Oid.FriendlyName;
            // KeySize is in bits, e.g. 2048 for an RSA-2048 key.
            KeySize = certificate.PublicKey.Key.KeySize;
            // Verify performs X.509 chain validation and returns a bool. The result is stored here
            // and never re-evaluated.
            IsValid = certificate.Verify();
        }

        /// <summary>
        /// All fields are strings, DateTimes, ints or bools, so this copy shares no mutable state
        /// with the source.
        /// </summary>
        public Certificate Clone()
        {
            return new Certificate
            {
                Subject = Subject,
                Issuer = Issuer,
                ValidFrom = ValidFrom,
                ValidTo = ValidTo,
                Thumbprint = Thumbprint,
                SignatureAlgorithm = SignatureAlgorithm,
                KeyAlgorithm = KeyAlgorithm,
                KeySize = KeySize,
                IsValid = IsValid
            };
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public bool Equals(Certificate other)
        {
            // string.Equals(string) is ordinal and case-sensitive, so thumbprints "AB12" and
            // "ab12" count as different certificates. Subject, dates and the other fields play no
            // part.
            return other != null && Thumbprint.Equals(other.Thumbprint);
        }

        public override bool Equals(object obj)
        {
            // Reference check first. A null or non-Certificate obj becomes null through the
            // as-cast and compares false.
            return this == obj || Equals(obj as Certificate);
        }

        /// <summary>
        /// The hash is built from the thumbprint alone, matching Equals, so a thumbprint change
        /// changes the hash. Do not mutate an instance while it sits in a hash-based collection.
        /// </summary>
        public override int GetHashCode()
        {
            return Thumbprint == null ? 0 : Thumbprint.GetHashCode();
        }
    }

    /// <summary>
    /// Describes one CSV column for rows of type T: a header text and a function that turns a row
    /// into that column's raw value.
    /// </summary>
    public class CsvColumn<T>
    {
        public string Header { get; set; }
        public Func<T, string> Formatter { get; set; }

        public CsvColumn(string header, Func<T, string> formatter)
        {
            Header = header;
            Formatter = formatter;
        }

        /// <summary>
        /// Formatter must be set. Its output is escaped before returning, so the cell can be joined
        /// with commas directly.
        /// </summary>
        public string Format(T item)
        {
            return EscapeValue(Formatter.Invoke(item));
        }

        /// <summary>
        /// Normalizes and quotes a single cell value. Null or empty input is returned unchanged, so
        /// a null formatter result stays null.
        /// </summary>
        public static string EscapeValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            // Quotes are stripped before whitespace, so a value already wrapped in quotes is not
            // wrapped twice. Every leading or trailing quote goes, so ""x"" becomes x. Quotes
            // inside surrounding spaces survive, because Trim('"') meets the spaces first: a value
            // of space, quote, x, quote, space keeps its quotes and is then escaped below.
            value = value.Trim('\"').Trim();
            if (value.Contains('\"') || value.Contains(',') || value.Contains('\n'))
            {
                // Standard CSV quoting: inner quotes are doubled and the whole value is wrapped.
                // Example: say "hi", ok becomes "say ""hi"", ok". A value without a quote, comma
                // or newline is returned trimmed but unquoted.
                value = "\"" + value.Replace("\"", "\"\"") + "\"";
            }
            return value;
        }
    }

    /// <summary>
    /// Plain record with no required properties, so any missing key deserializes as null.
    /// </summary>
    [JsonObject]
    public class DellFru
    {
        [JsonProperty("manufacturer")]
        public string Manufacturer { get; set; }
        [JsonProperty("modelName")]
        public string ModelName { get; set; }
        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }
        [JsonProperty("version")]
        public string Version { get; set; }
    }

    /// <summary>
    /// Disk record. ParentRaidStatus, the SCSI ids, SmartData and the timestamps are nullable and
    /// may be absent from JSON.
    /// </summary>
    [JsonObject]
    public class Disk : ICloneable
    {
        [JsonProperty("diskId")]
        [JsonRequired]
        public long DiskId { get; set; }
        [JsonProperty("diskKey")]
        [JsonRequired]
        public string DiskKey { get; set; }
        [JsonProperty("unitId")]
        [JsonRequired]
        public long UnitId { get; set; }
        [JsonProperty("name")]
        [JsonRequired]
        public string Name { get; set; }
        [JsonProperty("parentRaidStatus")]
        public RaidArrayStatus? ParentRaidStatus { get; set; }
        [JsonProperty("status")]
        [JsonRequired]
        public DiskStatus Status { get; set; }
        /// <summary>
        /// Include forces "statusMessage": null to be written even when serializer settings drop
        /// nulls, so consumers always see the key.
        /// </summary>
        [JsonProperty("statusMessage", NullValueHandling = NullValueHandling.Include)]
        public string StatusMessage { get; set; }
        [JsonProperty("bay")]
        [JsonRequired]
        public int Bay { get; set; }
        [JsonProperty("scsiBusId")]
        public int? ScsiBusId { get; set; }
        [JsonProperty("scsiTargetId")]
        public int? ScsiTargetId { get; set; }
        [JsonProperty("locate")]
        public bool Locate { get; set; }
        [JsonProperty("type")]
        [JsonRequired]
        public DiskType Type { get; set; }
        [JsonProperty("capacity")]
        [JsonRequired]
        public long Capacity { get; set; }
        [JsonProperty("modelName")]
        [JsonRequired]
        public string ModelName { get; set; }
        [JsonProperty("serialNumber")]
        [JsonRequired]
        public string SerialNumber { get; set; }
        [JsonProperty("firmware")]
        [JsonRequired]
        public string Firmware { get; set; }
        /// <summary>
        /// Ignore omits the key when the list is null, overriding any serializer-wide setting; an
        /// empty list is still written.
        /// </summary>
        [JsonProperty("smartData", NullValueHandling = NullValueHandling.Ignore)]
        public List<SmartAttribute> SmartData { get; set; }
        /// <summary>
        /// Unlike Camera, the timestamps here are optional and left out of JSON when null.
        /// </summary>
        [JsonProperty("createTimestamp", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? CreateTimestamp { get; set; }
        [JsonProperty("updateTimestamp", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? UpdateTimestamp { get; set; }

        public override string ToString()
        {
            return string.Format("({0}) [{1}/{2}] {3}", DiskId, UnitId, DiskKey, Name);
        }

        public Disk Clone()
        {
            Disk disk = new Disk
            {
                DiskId = DiskId,
                DiskKey = DiskKey,
                UnitId = UnitId,
                Name = Name,
                ParentRaidStatus = ParentRaidStatus,
                Status = Status,
                StatusMessage = StatusMessage,
                Bay = Bay,
                ScsiBusId = ScsiBusId,
                ScsiTargetId = ScsiTargetId,
                Locate = Locate,
                Type = Type,
                Capacity = Capacity,
                ModelName = ModelName,
                SerialNumber = SerialNumber,
                Firmware = Firmware
            };
            // ToList copies only the list container; the SmartAttribute items are shared with the
            // source. A null list stays null.
            disk.SmartData = SmartData?.ToList();
            disk.CreateTimestamp = CreateTimestamp;
            disk.UpdateTimestamp = UpdateTimestamp;
            return disk;
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
