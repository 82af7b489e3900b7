/*
 * The request body is two bytes: the audio type first, then the vehicle id, although the
 * constructor takes them in the opposite order. The audio type is cast to a byte, so only its low
 * eight bits are sent.
 */
using Brivono.RCPlus.Protocals.Messaging;

namespace Brivono.RCPlus.Devices.EssVersion2.Messaging
{
    public class ReadAudioInfoRequestMessage : RequestMessage
    {
        public AudioType AudioType { get; set; }

        public byte VehicleId { get; set; }

        public ReadAudioInfoRequestMessage(byte vehicleId, AudioType audioType)
            : base(MessageIds.ReadAudioInfo, MessageIds.ReadAudioInfo_Resp)
        {
            AudioType = audioType;
            VehicleId = vehicleId;
        }

        protected override int WriteBody(byte[] buffer, int offset)
        {
            buffer[offset] = (byte)AudioType;
            offset++;
            buffer[offset] = VehicleId;
            offset++;
            return offset;
        }
    }
}
