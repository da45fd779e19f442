/*
 * Describes one query filter as a tree: a leaf sets Field, Operator and Value, while a node holds
 * child filters in Group joined by LogicalOperator. Every property is dropped from the JSON when
 * null, so only what is set is sent; nothing here checks which combination is set.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Valrator.Libraries.WebApi.CylanceApi
{
	public class Filter
	{
		private string field;

		private FilterOperator? _operator;

		/// <summary>
		/// Typed object: on write the runtime value is serialized as is; on read an integer comes
		/// back as long and an object as JObject.
		/// </summary>
		private object value;

		private List<Filter> group;

		private LogicalOperator? logicalOperator;

		[JsonProperty("Field", NullValueHandling = NullValueHandling.Ignore)]
		public string Field
		{
			get
			{
				return this.field;
			}
			set
			{
				this.field = value;
			}
		}

		[JsonProperty("Operator", NullValueHandling = NullValueHandling.Ignore)]
		[JsonConverter(typeof(StringEnumConverter))]
		public FilterOperator? Operator
		{
			get
			{
				return this._operator;
			}
			set
			{
				this._operator = value;
			}
		}

		[JsonProperty("Value", NullValueHandling = NullValueHandling.Ignore)]
		public object Value
		{
			get
			{
				return this.value;
			}
			set
			{
				this.value = value;
			}
		}

		[JsonProperty("Group", NullValueHandling = NullValueHandling.Ignore)]
		public List<Filter> Group
		{
			get
			{
				return this.group;
			}
			set
			{
				this.group = value;
			}
		}

		[JsonProperty("LogicalOperator", NullValueHandling = NullValueHandling.Ignore)]
		[JsonConverter(typeof(StringEnumConverter))]
		public LogicalOperator? LogicalOperator
		{
			get
			{
				return this.logicalOperator;
			}
			set
			{
				this.logicalOperator = value;
			}
		}
	}
}
