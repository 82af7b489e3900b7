/*
 * Serializes messages with Json.NET and parses JSON text back into Message objects. AddPayloadType
 * must register payload classes before parsing. ParseMessage looks up the payload class under the
 * key PayloadType.GetFullName builds from the header's type name and version. When nothing is
 * registered under that key, Payload stays null while the header and attachments still load. Every
 * access to the registry takes a lock, so registration and parsing may run on different threads.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Quadevo.ConnectedHome;

namespace Brivono.RCPlus.Packaging
{
    /// <summary>
    /// Builds, writes and reads JSON messages: {"header": {...}, "payload": {...}, "attachments": [...]}.
    /// The header names the payload class (full type name and version); parsing creates the
    /// payload from the class registered under that name, or leaves it null.
    /// </summary>
    public class MessageFactory
    {
        public const string PayloadVersion = "1";

        private static MessageFactory instance;

        public static MessageFactory Default
        {
            get
            {
                if (instance == null)
                {
                    instance = new MessageFactory();
                }
                return instance;
            }
        }

        private readonly Dictionary<string, PayloadType> payloadTypes = new Dictionary<string, PayloadType>();

        public void AddPayloadType(Type type)
        {
            var payloadType = new PayloadType(type, PayloadVersion);
            lock (this.payloadTypes)
            {
                // Registering a type whose FullName is already present replaces the earlier entry.
                this.payloadTypes[payloadType.FullName] = payloadType;
            }
        }

        public Message CreateMessage(Guid packageId, MessagePayload payload, PackageAttachment[] attachments, string name, string desc, string publisher, int revision, DateTime timestamp)
        {
            var header = new MessageHeader
            {
                MessageId = packageId,
                PayloadType = payload == null ? null : payload.GetType().FullName,
                PayloadVersion = PayloadVersion,
                Name = name,
                Description = desc,
                Publisher = publisher,
                Revision = revision,
                Timestamp = timestamp,
            };
            return new Message { Header = header, Payload = payload, Attachments = attachments };
        }

        public string FormatMessage(Message message, Formatting formatting)
        {
            return JsonConvert.SerializeObject(message, formatting);
        }

        public Message ParseMessage(string json)
        {
            JObject root = JObject.Parse(json);
            var message = new Message();
            JToken token = root["header"];
            // A missing header is replaced by an empty one, so later reads of message.Header never
            // meet null.
            message.Header = token == null ? new MessageHeader() : token.ToObject<MessageHeader>();
            token = root["attachments"];
            // An attachments value that is missing or not an array is ignored, leaving Attachments
            // null.
            if (token != null && token.Type == JTokenType.Array)
            {
                message.Attachments = token.ToObject<PackageAttachment[]>();
            }
            token = root["payload"];
            if (token != null && token.Type != JTokenType.Null && message.Header.PayloadType != null)
            {
                PayloadType payloadType;
                lock (this.payloadTypes)
                {
                    this.payloadTypes.TryGetValue(PayloadType.GetFullName(message.Header.PayloadType, message.Header.PayloadVersion), out payloadType);
                }
                if (payloadType != null)
                {
                    // When the registered type is not a MessagePayload, the as-cast gives null
                    // instead of throwing.
                    message.Payload = token.ToObject(payloadType.Type) as MessagePayload;
                }
            }
            return message;
        }
    }
}
