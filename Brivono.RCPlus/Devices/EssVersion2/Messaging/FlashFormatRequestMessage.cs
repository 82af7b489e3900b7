/*
 * Flash-format request paired with the FlashFormat_Resp id; WriteBody returns offset unchanged, so
 * the body is empty.
 */
using Brivono.RCPlus.Protocals.Messaging;

namespace Brivono.RCPlus.Devices.EssVersion2.Messaging
{
    public class FlashFormatRequestMessage : RequestMessage
    {
        public FlashFormatRequestMessage()
            : base(MessageIds.FlashFormat, MessageIds.FlashFormat_Resp)
        {
        }

        protected override int WriteBody(byte[] buffer, int offset)
        {
            return offset;
        }
    }
}
