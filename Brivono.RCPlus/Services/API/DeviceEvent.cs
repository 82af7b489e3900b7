/*
 * Carries one device event as the JSON body sent to the server, each property written under the
 * fixed lower-case field name given by its JsonProperty attribute, such as isn or macs.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Brivono.RCPlus.Services.API
{
    /// <summary>
    /// 上报给服务器的设备事件
    /// </summary>
    public class DeviceEvent
    {
        /// <summary>
        /// StringEnumConverter writes the member name of the event type rather than its number.
        /// </summary>
        [JsonProperty("type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public DeviceEventType EventType { get; set; }
        [JsonProperty("isn")]
        public string DeviceISN { get; set; }
        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }
        [JsonProperty("regionId")]
        public uint RegionId { get; set; }
        [JsonProperty("machineName")]
        public string MachineName { get; set; }
        [JsonProperty("osVersion")]
        public string OSVersion { get; set; }
        [JsonProperty("macs")]
        public string[] MacAddresses { get; set; }
        [JsonProperty("userId")]
        public long UserId { get; set; }
        [JsonProperty("userName")]
        public string UserName { get; set; }
        /// <summary>
        /// Json.NET writes this in its default ISO 8601 form, keeping the DateTime's kind.
        /// </summary>
        [JsonProperty("timestamp")]
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Assigns every value unchecked; a null string or array is written as JSON null under
        /// default serializer settings.
        /// </summary>
        public DeviceEvent(DeviceEventType eventType, string deviceIsn, string serialNumber, uint regionId,
                           string machineName, string osVersion, string[] macAddresses,
                           long userId, string userName, DateTime timestamp)
        {
            EventType = eventType;
            DeviceISN = deviceIsn;
            SerialNumber = serialNumber;
            RegionId = regionId;
            MachineName = machineName;
            OSVersion = osVersion;
            MacAddresses = macAddresses;
            UserId = userId;
            UserName = userName;
            Timestamp = timestamp;
        }
    }
}
