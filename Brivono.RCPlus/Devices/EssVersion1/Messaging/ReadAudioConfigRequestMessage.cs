/*
 * Builds the request for one audio configuration block. The block is chosen by a single index byte
 * that forms the whole body, and the reply comes back as ReadAudioConfigResponse.
 */
using Brivono.RCPlus;
using Brivono.RCPlus.Protocals.Messaging;

namespace Brivono.RCPlus.Devices.EssVersion1.Messaging
{
    public class ReadAudioConfigRequestMessage : RequestMessage
    {
        #region Properties

        public byte AudioIndex
        {
            get;
            set;
        }

        #endregion

        #region Constructor

        public ReadAudioConfigRequestMessage(byte audioIndex)
            : base(MessageIds.ReadAudioConfig, MessageIds.ReadAudioConfigResponse)
        {
            this.AudioIndex = audioIndex;
        }

        #endregion

        #region WriteBody Method

        /// <summary>
        /// The body is one byte, so the returned offset is one past the input.
        /// </summary>
        protected override int WriteBody(byte[] buffer, int offset)
        {
            buffer[offset++] = this.AudioIndex;
            
            return offset;
        }


        #endregion
    }
}
