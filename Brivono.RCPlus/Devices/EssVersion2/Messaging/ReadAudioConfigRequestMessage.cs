/*
 * Builds the request for a vehicle's audio configuration, which is answered by a ReadAudioConfig
 * response carrying 512 bytes.
 */
using Brivono.RCPlus.Protocals.Messaging;

namespace Brivono.RCPlus.Devices.EssVersion2.Messaging
{
    /// <summary>
    /// The request body is one byte, the vehicle id.
    /// </summary>
    public class ReadAudioConfigRequestMessage : RequestMessage
    {
        public byte VehicleId { get; set; }

        public ReadAudioConfigRequestMessage(byte vehicleId)
            : base(MessageIds.ReadAudioConfig, MessageIds.ReadAudioConfig_Resp)
        {
            VehicleId = vehicleId;
        }

        protected override int WriteBody(byte[] buffer, int offset)
        {
            // Writes the id as one raw byte and moves offset past it, so the body is exactly one
            // byte long.
            buffer[offset++] = VehicleId;
            return offset;
        }
    }
}
