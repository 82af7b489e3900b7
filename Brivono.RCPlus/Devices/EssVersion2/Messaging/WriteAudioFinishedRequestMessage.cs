using Brivono.RCPlus.Protocals.Messaging;

namespace Brivono.RCPlus.Devices.EssVersion2.Messaging
{
    public class WriteAudioFinishedRequestMessage : RequestMessage
    {
        /// <summary>
        /// This protected constructor lets a subclass reuse the empty body under other message ids.
        /// </summary>
        protected WriteAudioFinishedRequestMessage(MessageIds messageId, MessageIds responseId)
            : base(messageId, responseId)
        {
        }

        public WriteAudioFinishedRequestMessage()
            : this(MessageIds._50write_audio_finished, MessageIds._178write_audio_finished_response)
        {
        }

        protected override int WriteBody(byte[] buffer, int offset)
        {
            return offset;
        }
    }
}
