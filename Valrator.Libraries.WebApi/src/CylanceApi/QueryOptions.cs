/*
 * Paging, sorting and filtering options carried by every request and response class here.
 * PageNumber and PageSize are required ints, so they are always written, as 0 if never set, and no
 * range check is made on either.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Valrator.Libraries.WebApi.CylanceApi
{
	[JsonObject]
	public class QueryOptions
	{
		private int pageNumber;

		private int pageSize;

		private List<Sort> sorts;

		private List<Filter> filters;

		[JsonProperty("page_number")]
		[JsonRequired]
		public int PageNumber
		{
			get
			{
				return this.pageNumber;
			}
			set
			{
				this.pageNumber = value;
			}
		}

		[JsonProperty("page_size")]
		[JsonRequired]
		public int PageSize
		{
			get
			{
				return this.pageSize;
			}
			set
			{
				this.pageSize = value;
			}
		}

		/// <summary>
		/// Sorts and Filters are omitted when null, but an empty list is still written as [].
		/// </summary>
		[JsonProperty("sorts", NullValueHandling = NullValueHandling.Ignore)]
		public List<Sort> Sorts
		{
			get
			{
				return this.sorts;
			}
			set
			{
				this.sorts = value;
			}
		}

		[JsonProperty("filters", NullValueHandling = NullValueHandling.Ignore)]
		public List<Filter> Filters
		{
			get
			{
				return this.filters;
			}
			set
			{
				this.filters = value;
			}
		}
	}
}
