namespace Valrator.Libraries.Switch.Model
{
    using Newtonsoft.Json;
    using global::System;
    using global::System.Collections.Generic;


    /// <summary>
    /// Licence details; null members are left out when serialized.
    /// </summary>
    [JsonObject]
    public class License
    {
        /// <summary>
        /// Gets or sets the customer.
        /// </summary>
        /// <value>
        /// The customer.
        /// </value>
        [JsonProperty("customer", NullValueHandling = NullValueHandling.Ignore)]
        public string Customer
        {
            get
            {
                return this.customer;
            }

            set
            {
                this.customer = value;
            }
        }

        /// <summary>
        /// Gets or sets the date.
        /// </summary>
        /// <value>
        /// The date.
        /// </value>
        [JsonProperty("date", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime Date
        {
            // Non-nullable DateTime, so NullValueHandling.Ignore never omits it on write, and a
            // missing "date" reads as DateTime.MinValue.
            get
            {
                return this.date;
            }

            set
            {
                this.date = value;
            }
        }

        /// <summary>
        /// Gets or sets the expiration.
        /// </summary>
        /// <value>
        /// The expiration.
        /// </value>
        [JsonProperty("expiration", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? Expiration
        {
            // Nullable, so a licence with no expiration stays null and is omitted when written.
            get
            {
                return this.expiration;
            }

            set
            {
                this.expiration = value;
            }
        }

        /// <summary>
        /// Gets or sets the features.
        /// </summary>
        /// <value>
        /// The features.
        /// </value>
        [JsonProperty("features", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> Features
        {
            // Null when absent, not an empty list; callers must check before use.
            get
            {
                return this.features;
            }

            set
            {
                this.features = value;
            }
        }

        /// <summary>
        /// Gets or sets the manufacturer.
        /// </summary>
        /// <value>
        /// The manufacturer.
        /// </value>
        [JsonProperty("manufacturer", NullValueHandling = NullValueHandling.Ignore)]
        public string Manufacturer
        {
            get
            {
                return this.manufacturer;
            }

            set
            {
                this.manufacturer = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the model.
        /// </summary>
        /// <value>
        /// The name of the model.
        /// </value>
        [JsonProperty("modelName", NullValueHandling = NullValueHandling.Ignore)]
        public string ModelName
        {
            get
            {
                return this.modelName;
            }

            set
            {
                this.modelName = value;
            }
        }

        /// <summary>
        /// Gets or sets the models.
        /// </summary>
        /// <value>
        /// The models.
        /// </value>
        [JsonProperty("models", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> Models
        {
            // Null when absent, not empty.
            get
            {
                return this.models;
            }

            set
            {
                this.models = value;
            }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        [JsonProperty("name", NullValueHandling = NullValueHandling.Ignore)]
        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                this.name = value;
            }
        }

        /// <summary>
        /// Gets or sets the serial number.
        /// </summary>
        /// <value>
        /// The serial number.
        /// </value>
        [JsonProperty("serialNumber", NullValueHandling = NullValueHandling.Ignore)]
        public string SerialNumber
        {
            get
            {
                return this.serialNumber;
            }

            set
            {
                this.serialNumber = value;
            }
        }

        /// <summary>
        /// Gets or sets the serials.
        /// </summary>
        /// <value>
        /// The serials.
        /// </value>
        [JsonProperty("serials", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> Serials
        {
            // Null when absent; no check ties it to SerialNumber.
            get
            {
                return this.serials;
            }

            set
            {
                this.serials = value;
            }
        }

        /// <summary>
        /// The customer
        /// </summary>
        string customer;
        /// <summary>
        /// The date
        /// </summary>
        DateTime date;
        /// <summary>
        /// The expiration
        /// </summary>
        DateTime? expiration;
        /// <summary>
        /// The features
        /// </summary>
        List<string> features;
        /// <summary>
        /// The manufacturer
        /// </summary>
        string manufacturer;
        /// <summary>
        /// The model name
        /// </summary>
        string modelName;
        /// <summary>
        /// The models
        /// </summary>
        List<string> models;
        /// <summary>
        /// The name
        /// </summary>
        string name;
        /// <summary>
        /// The serial number
        /// </summary>
        string serialNumber;
        /// <summary>
        /// The serials
        /// </summary>
        List<string> serials;
    }
}
