/*
 * Request with an empty body that uses the WriteAudioFinished ids by default; the protected
 * constructor lets a derived request reuse the empty body with other message and response ids.
 */
using Brivono.RCPlus.Protocals.Messaging;

namespace Brivono.RCPlus.Devices.EssVersion2.Messaging
{
    public class WriteAudioFinishedRequestMessage : RequestMessage
    {
        protected WriteAudioFinishedRequestMessage(MessageIds messageId, MessageIds responseId)
            : base(messageId, responseId)
        {
        }

        public WriteAudioFinishedRequestMessage()
            : this(MessageIds.WriteAudioFinished, MessageIds.WriteAudioFinished_Resp)
        {
        }

        protected override int WriteBody(byte[] buffer, int offset)
        {
            return offset;
        }
    }
}
