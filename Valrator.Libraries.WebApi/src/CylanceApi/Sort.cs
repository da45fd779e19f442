/*
 * One sort key with a required Field name and a required Direction, which StringEnumConverter
 * writes as its member name. A null Field throws on write, and the keys are PascalCase Field and
 * Direction.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Valrator.Libraries.WebApi.CylanceApi
{
	[JsonObject]
	public class Sort
	{
		private string field;

		private SortDirection direction;

		[JsonProperty("Field")]
		[JsonRequired]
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

		[JsonProperty("Direction")]
		[JsonRequired]
		[JsonConverter(typeof(StringEnumConverter))]
		public SortDirection Direction
		{
			get
			{
				return this.direction;
			}
			set
			{
				this.direction = value;
			}
		}
	}
}
