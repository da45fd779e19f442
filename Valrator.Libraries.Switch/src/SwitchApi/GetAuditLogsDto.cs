/*
 * Optional filter for audit log requests. It has no JsonRequired, so StartTime may be null or
 * absent.
 */
using System;
using Newtonsoft.Json;

namespace Valrator.Libraries.Switch.SwitchApi
{
    [JsonObject]
    public class GetAuditLogsDto
    {
        private DateTime? startTime;

        [JsonProperty("startTime")]
        public DateTime? StartTime
        {
            get => startTime;
            set => startTime = value;
        }
    }
}
