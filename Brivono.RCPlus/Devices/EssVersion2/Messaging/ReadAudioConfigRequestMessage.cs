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
            : base(MessageIds._72read_audio_config, MessageIds._200read_audio_config_response)
        {
            VehicleId = vehicleId;
        }

        protected override int WriteBody(byte[] buffer, int offset)
        {
            buffer[offset++] = VehicleId;
            return offset;
        }
    }
}
