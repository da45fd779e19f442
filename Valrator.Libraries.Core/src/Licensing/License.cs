/*
 * Holds the fields of a software license and maps them to JSON through Json.NET attributes, so one
 * object is both the in-memory license and the payload that gets signed and checked. Dates are cut
 * to whole seconds and tagged UTC on every write, which keeps the serialized text stable. When no
 * explicit name is stored, Name is built from customer, model, serial, first feature, port count
 * and expiration. The constructors chain so that shared checks and defaults run once, and the copy
 * constructor backs Clone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

#pragma warning disable 1591
namespace Valrator.Libraries.Core.Licensing
{
    [JsonObject]
    public class License : ICloneable
    {
        /// <summary>
        /// Holds whole seconds with UTC kind, because both the Date setter and the constructors
        /// truncate before storing.
        /// </summary>
        private DateTime _date;
        private DateTime? _expiration;
        /// <summary>
        /// Explicit name. When it is null or empty, the Name getter builds one instead.
        /// </summary>
        private string _name;

        [JsonProperty("customer", NullValueHandling = NullValueHandling.Ignore)]
        public string Customer { get; set; }

        [JsonProperty("date")]
        [JsonRequired]
        public DateTime Date
        {
            get { return _date; }

            // Drops sub-second ticks. TicksPerSecond is 10,000,000, so 123,456,789 ticks becomes
            // 120,000,000. The kind is relabeled as UTC; the clock value itself is not converted.
            set { _date = new DateTime(value.Ticks - (value.Ticks % TimeSpan.TicksPerSecond), DateTimeKind.Utc); }
        }

        [JsonProperty("expiration", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? Expiration
        {
            get { return _expiration; }

            // A present value gets the same truncation as Date. Null stays null, which keeps the
            // property out of the JSON.
            set { _expiration = value.HasValue ? new DateTime(value.Value.Ticks - (value.Value.Ticks % TimeSpan.TicksPerSecond), DateTimeKind.Utc) : new DateTime?(); }
        }

        [JsonProperty("features")]
        [JsonRequired]
        public IList<string> Features { get; set; }

        [JsonProperty("manufacturer")]
        [JsonRequired]
        public string Manufacturer { get; set; }

        [JsonProperty("modelName", NullValueHandling = NullValueHandling.Ignore)]
        public string ModelName { get; set; }

        [JsonProperty("models", NullValueHandling = NullValueHandling.Ignore)]
        public IList<string> Models { get; set; }

        [JsonProperty("name")]
        [JsonRequired]
        public string Name
        {
            // Name is a required JSON property, so this getter runs during serialization. A built
            // name is therefore written out, and after a round trip it comes back through the
            // setter as the explicit name.
            get
            {
                if (!string.IsNullOrEmpty(_name))
                {
                    return _name;
                }

                // Example: Customer C, ModelName M1, SerialNumber S9, Features [X] and no
                // expiration give "C - M1 (S9) - X License".
                string name = string.Empty;

                if (!string.IsNullOrEmpty(Customer))
                {
                    name += Customer;
                }

                // This separator is added only when a customer part comes first and a model or
                // serial follows. A serial with no model appears bare, without parentheses.
                if (!string.IsNullOrEmpty(ModelName) || !string.IsNullOrEmpty(SerialNumber))
                {
                    if (!string.IsNullOrEmpty(name))
                    {
                        name += " - ";
                    }

                    if (!string.IsNullOrEmpty(ModelName))
                    {
                        name += ModelName;
                        if (!string.IsNullOrEmpty(SerialNumber))
                        {
                            name += $" ({SerialNumber})";
                        }
                    }
                    else if (!string.IsNullOrEmpty(SerialNumber))
                    {
                        name += SerialNumber;
                    }
                }

                // Separates any prefix from the feature part. With no customer, model or serial,
                // the name starts with the feature.
                if (!string.IsNullOrEmpty(name))
                {
                    name += " - ";
                }

                name += Features.First() + " License";

                // The port count is shown only for the Monitor feature. For example, Ports 8 adds
                // " (8 ports)".
                if (Features.First() == Licensing.Features.Monitor)
                {
                    if (Ports.HasValue)
                    {
                        name += string.Format(" ({0} ports)", Ports);
                    }
                }

                if (_expiration.HasValue)
                {
                    // The short date uses the current culture, so the built text can differ
                    // between machines.
                    name += $" [{_expiration.Value.ToShortDateString()}]";
                }

                return name;
            }

            set { _name = value; }
        }

        [JsonProperty("ports", NullValueHandling = NullValueHandling.Ignore)]
        public int? Ports { get; set; }

        [JsonProperty("serialNumber", NullValueHandling = NullValueHandling.Ignore)]
        public string SerialNumber { get; set; }

        [JsonProperty("serials", NullValueHandling = NullValueHandling.Ignore)]
        public IList<string> Serials { get; set; }

        /// <summary>
        /// Every other constructor ends up here. It sets the manufacturer, stamps the creation time
        /// truncated to whole seconds in UTC, and starts an empty feature list.
        /// </summary>
        public License()
        {
            Manufacturer = Manufacturers.ValratorTechnologiesInc;

            var now = DateTime.UtcNow;
            _date = new DateTime(now.Ticks - (now.Ticks % TimeSpan.TicksPerSecond), DateTimeKind.Utc);

            Features = new List<string>();
        }

        public License(string name)
            : this()
        {
            // Rejects an empty string as well as null, and reports both as ArgumentNullException.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            _name = name;
        }

        public License(string modelName, string serialNumber)
            : this()
        {
            if (string.IsNullOrEmpty(modelName))
            {
                throw new ArgumentNullException(nameof(modelName));
            }

            if (string.IsNullOrEmpty(serialNumber))
            {
                throw new ArgumentNullException(nameof(serialNumber));
            }

            ModelName = modelName;
            SerialNumber = serialNumber;
        }

        public License(string modelName, string serialNumber, DateTime expiration)
            : this(modelName, serialNumber)
        {
            // The expiration must fall after the start of today in local time. The stored value is
            // then truncated to whole seconds and tagged UTC.
            if (expiration <= DateTime.Now.Date)
            {
                throw new ArgumentException("The expiration date must be in the future.", nameof(expiration));
            }

            _expiration = new DateTime(expiration.Ticks - (expiration.Ticks % TimeSpan.TicksPerSecond), DateTimeKind.Utc);
        }

        /// <summary>
        /// Each features overload repeats these checks because each one chains to a different base.
        /// The given list replaces the default empty one.
        /// </summary>
        public License(string modelName, string serialNumber, IList<string> features)
            : this(modelName, serialNumber)
        {
            if (features == null)
            {
                throw new ArgumentNullException(nameof(features));
            }

            if (!features.Any())
            {
                throw new ArgumentException("There must be at least one feature.", nameof(features));
            }

            Features = features;
        }

        public License(string modelName, string serialNumber, DateTime expiration, IList<string> features)
            : this(modelName, serialNumber, expiration)
        {
            if (features == null)
            {
                throw new ArgumentNullException(nameof(features));
            }

            if (!features.Any())
            {
                throw new ArgumentException("There must be at least one feature.", nameof(features));
            }

            Features = features;
        }

        public License(string name, string modelName, string serialNumber)
            : this(name)
        {
            if (string.IsNullOrEmpty(modelName))
            {
                throw new ArgumentNullException(nameof(modelName));
            }

            if (string.IsNullOrEmpty(serialNumber))
            {
                throw new ArgumentNullException(nameof(serialNumber));
            }

            ModelName = modelName;
            SerialNumber = serialNumber;
        }

        public License(string name, string modelName, string serialNumber, DateTime expiration)
            : this(name, modelName, serialNumber)
        {
            // In this overload the expiration is compared with the current UTC instant.
            if (expiration <= DateTime.UtcNow)
            {
                throw new ArgumentException("The expiration date must be in the future.", nameof(expiration));
            }

            _expiration = new DateTime(expiration.Ticks - (expiration.Ticks % TimeSpan.TicksPerSecond), DateTimeKind.Utc);
        }

        public License(string name, string modelName, string serialNumber, IList<string> features)
            : this(name, modelName, serialNumber)
        {
            if (features == null)
            {
                throw new ArgumentNullException(nameof(features));
            }

            if (!features.Any())
            {
                throw new ArgumentException("There must be at least one feature.", nameof(features));
            }

            Features = features;
        }

        public License(string name, string modelName, string serialNumber, DateTime expiration, IList<string> features)
            : this(name, modelName, serialNumber, expiration)
        {
            if (features == null)
            {
                throw new ArgumentNullException(nameof(features));
            }

            if (!features.Any())
            {
                throw new ArgumentException("There must be at least one feature.", nameof(features));
            }

            Features = features;
        }

        /// <summary>
        /// Lists are copied into new ones, so the clone can be changed without touching the source.
        /// The raw stored name is copied, not the built one.
        /// </summary>
        public License(License other)
            : this()
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            Customer = other.Customer;
            _date = other._date;
            _expiration = other._expiration;
            Features = other.Features.ToList();
            Manufacturer = other.Manufacturer;
            ModelName = other.ModelName;
            Models = other.Models?.ToList();
            _name = other._name;
            Ports = other.Ports;
            SerialNumber = other.SerialNumber;
            Serials = other.Serials?.ToList();
        }

        public License Clone()
        {
            return new License(this);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public override string ToString()
        {
            // Reads the raw stored name, so a license with no explicit name shows an empty name
            // here.
            return string.Format("[{0}] [{1}] {2} ({3})", nameof(License), _date, _name, string.Join(", ", Features));
        }
    }
}
#pragma warning restore 1591
