/*
 * Ends an audio upload with an empty body. The protected constructor lets the break, special and
 * valve variants reuse it under their own request and response ids.
 */
using Brivono.RCPlus;
using Brivono.RCPlus.Protocals.Messaging;

namespace Brivono.RCPlus.Devices.EssVersion1.Messaging
{
    #region WriteAudioFinishedRequestMessage

    public class WriteAudioFinishedRequestMessage : RequestMessage
    {
        protected WriteAudioFinishedRequestMessage(MessageIds messageId, MessageIds responseId)
            : base(messageId, responseId)
        {
        }

        public WriteAudioFinishedRequestMessage()
            : this(MessageIds.WriteAudioFinished, MessageIds.WriteAudioFinishedResponse)
        {
        }

        protected override int WriteBody(byte[] buffer, int offset)
        {
            return offset;
        }
    }
    #endregion
}
