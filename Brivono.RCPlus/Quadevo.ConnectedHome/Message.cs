/*
 * Defines the JSON shape of a message: a header, a payload and an array of attachments, mapped to
 * lower-camel property names through Newtonsoft.Json attributes. In the header, the GUID is
 * serialized only through a string property, which writes 32 hex digits without hyphens and maps
 * any unparseable input to Guid.Empty instead of throwing. PayloadVersion defaults to "1".
 */
using Newtonsoft.Json;
using Brivono.RCPlus.Packaging;
using System;
using System.Collections.Generic;

namespace Quadevo.ConnectedHome
{
    /// <summary>
    /// JSON message packager
    /// </summary>
    [JsonObject]
    public class Message
    {
        [JsonProperty("header")]
        public MessageHeader Header { get; set; }

        [JsonProperty("payload")]
        public MessagePayload Payload { get; set; }

        [JsonProperty("attachments")]
        public PackageAttachment[] Attachments { get; set; }
    }

    [JsonObject]
    public class MessageHeader
    {
        /// <summary>
        /// Excluded from JSON; the packageId property below carries this value.
        /// </summary>
        [JsonIgnore]
        public Guid MessageId { get; set; }

        [JsonProperty("packageId")]
        public String MessageIdString
        {
            get { return MessageId.ToString("N").ToLower(); }
            // Any format Guid.TryParse accepts is taken; null or malformed text yields Guid.Empty.
            set
            {
                if (!Guid.TryParse(value, out Guid guid))
                    MessageId = Guid.Empty;
                else
                    MessageId = guid;
            }
        }

        [JsonProperty("payloadType")]
        public String PayloadType { get; set; }

        [JsonProperty("payloadVersion")]
        public String PayloadVersion { get; set; } = "1";

        [JsonProperty("name")]
        public String Name { get; set; }

        [JsonProperty("description")]
        public String Description { get; set; }

        [JsonProperty("publisher")]
        public String Publisher { get; set; }

        [JsonProperty("revision")]
        public Int32 Revision { get; set; }

        [JsonProperty("timestamp")]
        public DateTime Timestamp { get; set; }

        [JsonProperty("metadata")]
        public Dictionary<String, String> Metadata { get; set; }
    }
}
