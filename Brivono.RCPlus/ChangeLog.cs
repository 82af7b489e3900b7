/*
 * Holds one change-log entry, a change type and its text, for JSON through Newtonsoft. The type is
 * written as its enum member name rather than as a number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace Brivono.RCPlus
{
    public class ChangeLog
    {
        [JsonProperty("type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public ChangeType Type { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }

        public ChangeLog() { }
        public ChangeLog(ChangeType type, string desc) 
        {
            this.Type = type;
            this.Description = desc;
        }
    }
}
