/*
 * Matches FlashFormat_Resp replies; ReadBody consumes no bytes and sets no Data, so nothing from
 * the body reaches the caller.
 */
using Brivono.RCPlus.Protocals.Messaging;

namespace Brivono.RCPlus.Devices.EssVersion2.Messaging
{
    public class FlashFormatResponseMessage : ResponseMessage
    {
        public FlashFormatResponseMessage()
            : base(MessageIds.FlashFormat_Resp)
        {
        }

        public override int ReadBody(byte[] buffer, int offset, int length)
        {
            return offset;
        }
    }
}
