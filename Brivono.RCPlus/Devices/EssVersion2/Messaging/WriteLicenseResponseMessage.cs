/*
 * Matches the license-write response id; ReadBody reads nothing and sets no Data, so nothing from
 * the body reaches the caller.
 */
using Brivono.RCPlus.Protocals.Messaging;

namespace Brivono.RCPlus.Devices.EssVersion2.Messaging
{
    public class WriteLicenseResponseMessage : ResponseMessage
    {
        public WriteLicenseResponseMessage()
            : base(MessageIds._243write_license_response)
        {
        }

        public override int ReadBody(byte[] buffer, int offset, int length)
        {
            return offset;
        }
    }
}
