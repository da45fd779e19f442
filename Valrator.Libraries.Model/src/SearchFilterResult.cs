/*
 * SearchFilterResult is a generic JSON envelope for one page of search results, carrying the
 * paging echo, a page count, the overall total and the page's items. The new() constraint limits T
 * to types with a public parameterless constructor. Clone duplicates the result list but not the
 * items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;


namespace Valrator.Libraries.Model
{
    [JsonObject]
    public class SearchFilterResult<T> : ICloneable where T : new()
    {
        [JsonProperty("pageNumber")]
        public int? PageNumber { get; set; }

        [JsonProperty("pageSize")]
        public int? PageSize { get; set; }

        [JsonProperty("pageCount")]
        public int? PageCount { get; set; }

        /// <summary>
        /// Not nullable, unlike the page members, so a missing value reads as 0.
        /// </summary>
        [JsonProperty("totalCount")]
        public long TotalCount { get; set; }

        [JsonProperty("results")]
        public List<T> Results { get; set; }


        /// <summary>
        /// Results gets a new list holding the same T references. For reference-type T, editing an
        /// item through the clone also edits the original.
        /// </summary>
        public virtual SearchFilterResult<T> Clone()
        {
            return new SearchFilterResult<T> {
                PageNumber = PageNumber,
                PageSize = PageSize,
                PageCount = PageCount,
                TotalCount = TotalCount,
                Results = Results?.ToList()
            };
        }

        object ICloneable.Clone() => Clone();
    }
}
