/*
 * Ends a firmware upload with an empty body. The protected constructor lets a derived request send
 * the same empty body under different message ids.
 */
using Brivono.RCPlus;
using Brivono.RCPlus.Protocals.Messaging;

namespace Brivono.RCPlus.Devices.EssVersion1.Messaging
{
    #region WriteFirmwareFinishedRequestMessage

    public class WriteFirmwareFinishedRequestMessage : RequestMessage
    {
        protected WriteFirmwareFinishedRequestMessage(MessageIds messageId, MessageIds responseId)
            : base(messageId, responseId)
        {
        }

        public WriteFirmwareFinishedRequestMessage()
            : this(MessageIds.WriteFirmwareFinished, MessageIds.WriteFirmwareFinishedResponse)
        {
        }

        protected override int WriteBody(byte[] buffer, int offset)
        {
            return offset;
        }
    }
    #endregion
}
