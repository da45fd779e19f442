/*
 * Pairs an account id with a free-text note for JSON exchange. AccountId must be present when
 * deserializing, and Clone returns a new note with both values copied, the string being shared
 * since strings are immutable.
 */
using Newtonsoft.Json;

using System;

namespace Valrator.Libraries.Model
{
    [JsonObject]
    public class AccountNote : ICloneable
    {
        [JsonProperty("accountId"), JsonRequired]
        public long AccountId { get; set; }
        [JsonProperty("note")]
        public string Note { get; set; }
        public override string ToString()
        {
            return $"({AccountId}) {Note}]";
        }
        public AccountNote Clone()
        {
            return new AccountNote
            {
                AccountId = this.AccountId,
                Note = this.Note,
            };
        }
        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
