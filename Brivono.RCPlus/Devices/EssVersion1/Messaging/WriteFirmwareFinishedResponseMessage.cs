/*
 * Reply to the firmware-finished request, with no body. The protected constructor lets a derived
 * type use a different response id.
 */
using Brivono.RCPlus;

namespace Brivono.RCPlus.Devices.EssVersion1.Messaging
{
    #region WriteFirmwareFinishedResponseMessage

    public class WriteFirmwareFinishedResponseMessage : ResponseMessage
    {
        protected WriteFirmwareFinishedResponseMessage(MessageIds messageId)
            : base(messageId)
        {
        }

        public WriteFirmwareFinishedResponseMessage()
            : this(MessageIds.WriteFirmwareFinishedResponse)
        {
        }

        public override int ReadBody(byte[] buffer, int offset, int length)
        {
            return offset;
        }
    }
    #endregion
}
