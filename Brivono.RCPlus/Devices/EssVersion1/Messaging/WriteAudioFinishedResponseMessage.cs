/*
 * Reply to the audio-finished request, with no body to read. Subclasses for the break, special and
 * valve uploads pass their own ids through the protected constructor.
 */
using Brivono.RCPlus;

namespace Brivono.RCPlus.Devices.EssVersion1.Messaging
{
    #region WriteAudioFinishedResponseMessage

    public class WriteAudioFinishedResponseMessage : ResponseMessage
    {
        protected WriteAudioFinishedResponseMessage(MessageIds messageId)
            : base(messageId)
        {
        }

        public WriteAudioFinishedResponseMessage()
            : this(MessageIds.WriteAudioFinishedResponse)
        {
        }

        public override int ReadBody(byte[] buffer, int offset, int length)
        {
            return offset;
        }
    }
    #endregion
}
