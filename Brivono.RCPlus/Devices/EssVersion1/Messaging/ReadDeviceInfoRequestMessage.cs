/*
 * Defines the device-info request: it pairs the fileset request and response message IDs, and
 * WriteBody returns the offset unchanged, so no body bytes follow.
 */
using Common.Logging;

using Brivono.RCPlus.Protocals;
namespace Brivono.RCPlus.Devices.EssVersion1.Messaging
{
    public class ReadDeviceInfoRequestMessage : RequestMessage
    {
        public ReadDeviceInfoRequestMessage() : base(MessageIds.FilesetMessageId_Request, MessageIds.FilesetMessageId_Response)
        {
        }

        protected override int WriteBody(byte[] buffer, int offset)
        {
            return offset;
        }
    }
}
