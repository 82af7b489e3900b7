/*
 * Reply to a device-info write. Its one-byte body is kept as ResultCode, and the values are not
 * interpreted here.
 */
using Brivono.RCPlus;
using Brivono.RCPlus.Protocals.Messaging;

namespace Brivono.RCPlus.Devices.EssVersion1.Messaging
{
    public class WriteDeviceInfoResponseMessage : ResponseMessage
    {
        public byte ResultCode { get; set; }

        public WriteDeviceInfoResponseMessage()
            : base(MessageIds.WriteDeviceInfoResponse)
        {
        }

        public override int ReadBody(byte[] buffer, int offset, int length)
        {
            this.ResultCode = buffer[offset];
            return offset + 1;
        }
    }
}
