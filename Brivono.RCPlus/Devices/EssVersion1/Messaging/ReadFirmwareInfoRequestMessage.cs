/*
 * Builds the firmware-information request. Its body is empty, so WriteBody returns the offset
 * unchanged, and it expects a ReadFirmwareInfoResponse reply.
 */
using Brivono.RCPlus;
using Brivono.RCPlus.Protocals.Messaging;


namespace Brivono.RCPlus.Devices.EssVersion1.Messaging
{
    /// <summary>
    /// This class implements ReadFirmwareInfo message.
    /// </summary>
    public class ReadFirmwareInfoRequestMessage : RequestMessage
    {
        public ReadFirmwareInfoRequestMessage()
            : base(MessageIds.ReadFirmwareInfo, MessageIds.ReadFirmwareInfoResponse)
        {
        }

        protected override int WriteBody(byte[] buffer, int offset)
        {
            return offset;
        }
    }
}
