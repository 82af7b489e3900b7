using Brivono.RCPlus.Protocals.Messaging;

namespace Brivono.RCPlus.Devices.EssVersion2.Messaging
{
    public class WriteAudioDataResponseMessage : ResponseMessage
    {
        public WriteAudioDataResponseMessage()
            : base(MessageIds._176write_audio_data_response)
        {
        }

        /// <summary>
        /// The data response has no body to read.
        /// </summary>
        public override int ReadBody(byte[] buffer, int offset, int length)
        {
            return offset;
        }
    }
}
