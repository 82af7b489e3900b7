/*
 * Response with an empty body matched to WriteAudioFinished_Resp by default; the protected
 * constructor lets a subclass bind the same no-op ReadBody to another id.
 */
using Brivono.RCPlus.Protocals.Messaging;

namespace Brivono.RCPlus.Devices.EssVersion2.Messaging
{
    public class WriteAudioFinishedResponseMessage : ResponseMessage
    {
        protected WriteAudioFinishedResponseMessage(MessageIds messageId)
            : base(messageId)
        {
        }

        public WriteAudioFinishedResponseMessage()
            : this(MessageIds.WriteAudioFinished_Resp)
        {
        }

        public override int ReadBody(byte[] buffer, int offset, int length)
        {
            return offset;
        }
    }
}
